using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A new scene on a new prefs file, driven with the player's own commands.
static class Play {
	public static Player Start(params string[] prefs) {
		return StartIn("en-US", prefs);
	}

	public static Player StartIn(string culture, params string[] prefs) {
		// The language comes from the current culture; tests run one at a time, so setting it here
		// reaches the scene.
		CultureInfo.CurrentCulture = new CultureInfo(culture);
		// A new file per player, so no test reads another's stars or settings.
		string file = Path.Combine(Path.GetTempPath(), "polygonai-" + System.Guid.NewGuid() + ".txt");
		// Without saved prefs no file is written, and the game takes the first-start path.
		if (prefs.Length > 0) File.WriteAllLines(file, new[] { "Initialized=1", "sounds=1", "theme=1" }.Concat(prefs));
		return new Player(file);
	}

	// Saved stars of the first levels; the rest of pack 1 open, pack 2 locked.
	public static string[] Saved(params int[] stars) {
		// Saved(2) gives levelData[0]=2, then 0 for indexes 1 to 11 and -1 for 12 to 23.
		return Enumerable.Range(0, 24).Select(i => "levelData[" + i + "]=" + (i < stars.Length ? stars[i] : i < 12 ? 0 : -1)).ToArray();
	}

	// The view after the last command.
	public static string Run(this Player player, params string[] commands) {
		string view = null;
		foreach (string command in commands) view = player.Run(command);
		return view;
	}

	public static Transform Picture(Player player) {
		return player.game.transform.Cast<Transform>().Single();
	}

	// A horizontal, then a vertical drag read off the shown rotation, as the README tells a player.
	public static void Solve(Player player) {
		// 480/170 drag units per degree: a y of 225 needs 45 × 480 / 170 ≈ 127 to the right.
		player.Drag((Picture(player).eulerAngles.y - 180) * 480 / 170, 0, null);
		player.Drag(0, Mathf.DeltaAngle(0, Picture(player).eulerAngles.x) * 480 / 170, null);
		player.Run("wait 4");
	}
}
