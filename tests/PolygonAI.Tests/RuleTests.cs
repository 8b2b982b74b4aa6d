/*
 * Checks the rules the jobs rely on through the same Play helpers: how solve time maps to stars
 * and which result is kept, when pack 2 opens, when a pack turns gold, which drags tutorial levels
 * ignore, and the language fallback. SolveLevel plays one level from the menu and returns the
 * stars stored for it once back in the menu.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the jobs rest on.
public class RuleTests {
	static int SolveLevel(Player p, int level, int seconds) {
		p.Run("tap level " + level, "wait 3", "wait " + seconds);
		Play.Solve(p);
		p.Run("tap next", "wait 2");
		// levelData is zero-based, so level 4 is index 3.
		return p.game.levelData[level - 1];
	}

	// Solved about 1.5 to 3 s after the wait begins: at 28, 17, 13 and 32 s.
	[Fact]
	public void StarsGoByTimeAndABetterEarlierResultIsKept() {
		Player p = Play.Start(Play.Saved(3, 3, 3));
		Assert.Equal(2, SolveLevel(p, 4, 26));
		Assert.Equal(2, SolveLevel(p, 4, 15));
		Assert.Equal(3, SolveLevel(p, 4, 11));
		// A slower run after a 3 leaves the stored 3 in place.
		Assert.Equal(3, SolveLevel(p, 4, 15));
		Assert.Equal(1, SolveLevel(p, 5, 30));
	}

	[Fact]
	public void PackOpensWhenItsSeparatorsTargetIsReachedAndNotBefore() {
		// Saved stars of 12, plus 3 for solving level 1, make 15 of 18, one level short, so level
		// 13 stays at -1.
		Player p = Play.Start(Play.Saved(0, 3, 3, 3, 3));
		p.Run("wait 2", "drag 127 0", "wait 3", "tap next", "wait 2");
		Assert.Equal("15/18", p.game.separatorScript[0].txt.text);
		Assert.Equal(-1, p.game.levelData[12]);
		p = Play.Start(Play.Saved(0, 3, 3, 3, 3, 3));
		p.Run("wait 2", "drag 127 0", "wait 3", "tap next", "wait 2");
		Assert.Equal("18/18", p.game.separatorScript[0].txt.text);
		Assert.Contains("[13: 13 ...]", p.Run("drag 0 900"));
	}

	[Fact]
	public void PackIsGoldOnlyWhenAllTwelveLevelsHaveThreeStars() {
		int[] stars = Enumerable.Repeat(3, 12).ToArray();
		Assert.Contains("[1: picture *** gold]", Play.Start(Play.Saved(stars)).View());
		stars[11] = 2;
		Assert.DoesNotContain("gold", Play.Start(Play.Saved(stars)).View());
	}

	[Fact]
	public void TutorialLevelsTurnOnlyByTheMoveTheHandShows() {
		Player p = Play.Start();
		p.Run("wait 2");
		// Each of these drags goes against the hand's move, so the picture's angles must not
		// change at all.
		AssertStill(p, "drag -100 0", "drag 0 100", "drag 0 -100");
		p = Play.Start(Play.Saved(3));
		p.Run("tap level 2", "wait 3");
		AssertStill(p, "drag 0 100", "drag 100 0", "drag -100 0");
		p = Play.Start(Play.Saved(3, 3));
		p.Run("tap level 3", "wait 3");
		AssertStill(p, "drag -100 100", "drag 100 100", "drag -100 -100");
	}

	static void AssertStill(Player p, params string[] drags) {
		Vector3 before = Play.Picture(p).eulerAngles;
		p.Run(drags);
		Assert.Equal(before, Play.Picture(p).eulerAngles);
	}

	[Fact]
	public void UnknownLanguageFallsBackToEnglishAndAnUnknownIdGivesNothing() {
		Player p = Play.StartIn("ja-JP");
		Assert.Contains("texts: Quit the game? | YES | no", p.Run("wait 2", "key escape", "wait 2", "key escape"));
		// An unknown id gives an empty string rather than the id or null.
		Assert.Equal("", LocalizationManager.i.GetText("NO_SUCH_ID"));
	}
}
