/*
 * Drives the game end to end through Play, which starts a Player on a fresh temporary prefs file,
 * then checks the text view each command returns, the game's own fields and the saved prefs file.
 * Play.Saved writes stars per level, so most tests begin in the menu with some levels solved;
 * Play.Start with no prefs writes no file, and J1 and J4 expect that to open level 1 straight
 * away. Commands run in order and only the last view is returned, so the waits give screens and
 * animations time to finish.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// One test a job of JOBS.md, through the player's scene and commands.
public class JobTests {
	[Fact]
	public void J1_FirstStartOpensLevel1WithMusicAndTheMenuBuilt() {
		Player p = Play.Start();
		string view = p.Run("wait 2");
		Assert.Contains("LEVEL 1: rotation (0.0, 225.0, 0.0), the hand shows the move", view);
		Assert.Contains("theme 1 [light icon]", view);
		Assert.Contains("music on", view);
		Assert.Equal("Yes", LocalizationManager.i.GetText(LString.YES));
		Assert.Equal(25, p.game.btnsParent.Cast<Transform>().Count());
	}

	[Fact]
	public void J2_MenuShowsNumbersLocksPicturesStarsSeparatorAndSpringsBack() {
		Player p = Play.Start(Play.Saved(2));
		Assert.StartsWith("MENU (scrolled 0): [1: picture **.] [2: 2 ...] [3: 3 ...] [4: 4 ...] [5: 5 ...] [6: 6 ...]\n", p.View());
		string view = p.Run("drag 0 900");
		// With 2 saved stars the first separator reads 2 of the 18 needed, and level 13 opens pack
		// 2, which Saved leaves locked.
		Assert.Contains("-- 2/18 --", view);
		Assert.Contains("[13: lock ...]", view);
		Assert.DoesNotContain("[1: ", view);
		Assert.Contains("scrolled -", p.Run("drag 0 -1500"));
		Assert.StartsWith("MENU (scrolled 0)", p.Run("wait 2"));
	}

	[Fact]
	public void J3_LevelIsSplitAtRandomDepthsAndTurnedAgainstTheClock() {
		Player p = Play.Start(Play.Saved(3, 3, 3));
		p.Run("tap level 4", "wait 3");
		Transform picture = Play.Picture(p);
		// Exactly two distinct local z values among the picture's children show its pieces sit at
		// two depths.
		Assert.Equal(2, picture.Cast<Transform>().Select(t => t.localPosition.z).Distinct().Count());
		Vector3 before = picture.eulerAngles;
		p.Run("drag 100 0");
		// A 100-pixel drag to the right should turn the picture by -100 × 170 / 480 ≈ -35.4
		// degrees around y, the scale Play.Solve inverts; DeltaAngle keeps the wrap at 360 out of
		// the comparison.
		Assert.Equal(-100 * 170 / 480f, Mathf.DeltaAngle(before.y, picture.eulerAngles.y), 0);
		Assert.Equal(0, Mathf.DeltaAngle(before.x, picture.eulerAngles.x), 0);
		string view = p.Run("wait 16");
		// Three seconds of opening plus 16 waited show 15 to 19 s and 2 stars; at about 31 s it
		// drops to 1 star and the help button appears.
		Assert.Matches("time 0′ 1[5-9]″, stars 2", view);
		Assert.Contains("buttons: sound back\n", view);
		view = p.Run("wait 15");
		Assert.Contains("stars 1", view);
		Assert.Contains("buttons: sound back help\n", view);
	}

	[Fact]
	public void J4_SolvingSavesStarsAndTheMenuCountsThem() {
		Player p = Play.Start();
		// Level 1 opens at y 225, and Solve's formula gives (225 − 180) × 480 / 170 ≈ 127 pixels,
		// so this one drag solves it.
		Assert.Contains("sound: solve", p.Run("wait 2", "drag 127 0"));
		string view = p.Run("wait 3");
		Assert.Contains("stars 3", view);
		Assert.Contains("texts: Well Done | 0′ 0", view);
		Assert.Contains("NEXT >", view);
		Assert.Contains("buttons: sound next\n", view);
		Assert.Contains("levelData[0]=3", File.ReadAllText(PlayerPrefs.path));
		Assert.Contains("[1: picture ***]", p.Run("tap next", "wait 2"));
		Assert.Equal("Pressed", p.Level(1).animator.state);
		Assert.Equal("3/18", p.game.separatorScript[0].txt.text);
	}

	[Fact]
	public void J5_HelpTurnsThePictureNearItsTrueView() {
		Player p = Play.Start(Play.Saved(3, 3, 3));
		// Waiting 33 s passes the point at which J3 sees the help button appear.
		p.Run("tap level 4", "wait 33", "tap help", "wait 1.5");
		Vector3 r = Play.Picture(p).eulerAngles;
		// Help should leave x within 4.9 to 10 degrees of 0 and y within that of 180, the rotation
		// Solve drags to.
		Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(0, r.x)), 4.9f, 10);
		Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(180, r.y)), 4.9f, 10);
		// Back to the menu while help still turns the picture: the next level still counts and solves.
		p.Run("tap help", "wait 0.2", "tap back", "wait 2", "tap level 5", "wait 3");
		Play.Solve(p);
		Assert.Contains("texts: Well Done | 0′ 0", p.View());
	}

	[Fact]
	public void J6_LockedLevelAsksForMoreStarsAndATapEndingAScrollOpensNothing() {
		Player p = Play.Start(Play.Saved(3));
		string view = p.Run("drag 0 900", "tap level 13");
		Assert.Contains("DIALOG: more stars", view);
		// The 18 stars the separator asks for, less the 3 saved, leave 15 to find.
		Assert.Contains("texts: You need 15 more stars to open this pack", view);
		Assert.DoesNotContain("DIALOG", p.Run("tap ok"));
		// The last drag ends on level 2 but still counts as a scroll, so the view stays on the
		// menu.
		Assert.StartsWith("MENU", p.Run("drag 0 -900", "wait 2", "drag 0 40 level 2", "wait 2"));
	}

	[Fact]
	public void J7_ThemeRecoloursEverythingAndIsKept() {
		Player p = Play.Start(Play.Saved(3));
		Assert.Contains("theme 0 [dark icon]: background (0.12, 0.12, 0.15), foreground (1, 1, 1)", p.Run("tap theme"));
		Assert.Equal(Color.white, p.Level(2).levelNum.color);
		Assert.Equal(Color.white, p.game.separatorScript[0].txt.color);
		Assert.Equal(Color.white, p.game.imageColor2[0].color);
		Assert.Contains("theme 0 [dark icon]", new Player(PlayerPrefs.path).View());
	}

	[Fact]
	public void J8_SoundToggleSilencesMusicAndEffectsAndIsKept() {
		Player p = Play.Start();
		Assert.Contains("music off [sound off mark]", p.Run("tap sound"));
		Assert.EndsWith("sound: -", p.Run("wait 2", "drag 127 0"));
		Assert.EndsWith("sound: -", p.Run("wait 3"));
		p = new Player(PlayerPrefs.path);
		Assert.Contains("music off [sound off mark]", p.View());
		Assert.Contains("music on;", p.Run("tap sound"));
	}

	[Fact]
	public void J9_BackReturnsToTheMenuAtThatLevelAndEscapeAsksToQuit() {
		Player p = Play.Start(Play.Saved(3, 3, 3));
		// Leaving level 6 returns to a menu scrolled to 412 rather than 0; the second line shows
		// escape inside a level does the same as back.
		Assert.StartsWith("MENU (scrolled 412)", p.Run("tap level 6", "wait 3", "tap back", "wait 2"));
		Assert.StartsWith("MENU", p.Run("tap level 6", "wait 3", "key escape", "wait 2"));
		Assert.Contains("DIALOG: quit", p.Run("key escape"));
		Assert.DoesNotContain("DIALOG", p.Run("tap no"));
		// Once the game quits, the view is only this line.
		Assert.Equal("(the game has quit)", p.Run("key escape", "tap yes"));
	}

	// The labels show the four case styles: upper-first, unformatted, upper and lower.
	[Fact]
	public void J10_LabelsFollowTheSystemLanguageInTheirCaseStyle() {
		Player p = Play.StartIn("de-DE");
		string view = p.Run("wait 2", "drag 127 0", "wait 3");
		Assert.Contains("texts: Gut Gemacht | 0′ 01″ | WEITER >", view);
		Assert.Contains("texts: Spiel beenden? | JA | nein", p.Run("key escape", "wait 2", "key escape"));
		Assert.Contains("texts: Du brauchst noch 15 Sterne für dieses Paket", p.Run("tap no", "drag 0 900", "tap level 13"));
	}

	[Fact]
	public void J11_StarsAndTheLastLevelSurviveARestart() {
		Player p = Play.Start(Play.Saved(3, 3, 3));
		p.Run("tap level 6", "wait 3");
		Play.Solve(p);
		// The prefs file is read again by a new Player: levels 4 and 5 stay unsolved while level 6
		// and the menu position are kept.
		Assert.StartsWith("MENU (scrolled 412): [1: picture ***] [2: picture ***] [3: picture ***] [4: 4 ...] [5: 5 ...] [6: picture ***] [7: 7 ...]", new Player(PlayerPrefs.path).View());
	}
}
