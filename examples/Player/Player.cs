// The host's part, in place of Unity's player: builds what the game's scene would hold, runs the frames
// on the engine stand-in, turns typed commands into taps, drags and keys, and prints a text view of the
// screen (the renderer's stand-in). Sounds, sprites, materials and animations are blank placeholders.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Player {
	/// <summary>
	/// The game controller under test; the constructor fills its scene fields, and View and the
	/// commands read them back.
	/// </summary>
	public PolygonObject game;
	public CommonScript common;
	/// <summary>
	/// Maps each tappable name, which is also the word typed after "tap", to its object; View lists
	/// the names whose objects are active.
	/// </summary>
	Dictionary<string, GameObject> buttons = new Dictionary<string, GameObject>();
	/// <summary>
	/// Maps the same names to the action a tap runs. Button always fills both maps together.
	/// </summary>
	Dictionary<string, System.Action> handlers = new Dictionary<string, System.Action>();
	/// <summary>
	/// Every label in the order it was made; View prints the active, non-empty ones in this order.
	/// </summary>
	List<Text> labels = new List<Text>();

	static void Main() {
		Player player = new Player("PlayerPrefs.txt");
		System.Console.WriteLine(player.View());
		string line;
		// The loop ends at end of input or once a handler such as Quit sets Application.quit.
		while (!Application.quit && (line = System.Console.ReadLine()) != null) {
			// With piped input the command is echoed, so the transcript shows each command above
			// its result.
			if (System.Console.IsInputRedirected) System.Console.WriteLine("> " + line);
			System.Console.WriteLine(player.Run(line));
		}
	}

	// The scene: Common first, then the camera, the canvas (800 UI units are the camera's height) and the controller.
	public Player(string prefsFile) {
		Engine.Reset();
		// Cleared here because Frames stops as soon as it is set, which would otherwise leave a
		// new Player frozen.
		Application.quit = false;
		// Setting the path loads the saved values at once, so it must come before the game first
		// reads them.
		PlayerPrefs.path = prefsFile;
		// Only ScreenPoint and Drag's default start use these sizes, to place taps and drags in
		// pixels.
		Screen.width = 480;
		Screen.height = 800;

		GameObject commonObject = Root("Common");
		common = commonObject.AddComponent<CommonScript>();
		common.menuMusic = new AudioClip { name = "music" };
		common.audioClips = new AudioClip[] { new AudioClip { name = "win" } };
		// View reads common.audioSource[0] as the music and [1] as the effects, so the music
		// source is added first.
		commonObject.AddComponent<AudioSource>().clip = common.menuMusic;
		commonObject.AddComponent<AudioSource>();

		GameObject camera = Root("Main Camera");
		GameObject controller = Root("PolygonAI");
		game = controller.AddComponent<PolygonObject>();
		game.gameCamera = camera.AddComponent<Camera>();
		GameObject canvas = Root("Canvas");
		Transform ui = canvas.transform;
		// With this scale, a node at UI y 400, such as "Top", sits at world y 5.
		ui.localScale = Vector3.one * (10f / 800);

		// Each colour array has two entries, one per theme. View indexes colorGold by game.preset,
		// so these arrays must stay the same length.
		game.presetColor = new Color[] { new Color(0.12f, 0.12f, 0.15f, 1), new Color(0.95f, 0.95f, 0.92f, 1) };
		game.presetColor2 = new Color[] { Color.white, Color.black };
		game.presetColor3 = new Color[] { new Color(0.4f, 0.4f, 0.45f, 1), new Color(0.7f, 0.7f, 0.68f, 1) };
		game.colorGold = new Color[] { new Color(1, 0.8f, 0.2f, 1), new Color(0.75f, 0.55f, 0, 1) };
		game.defaultObjectMaterial = new Material { name = "default" };
		game.animObjectMaterial = new Material { name = "anim" };
		game.effectMaterial = new Material { name = "effect" };
		game.sndSolve = new AudioClip { name = "solve" };
		game.sndStar = new AudioClip[] { new AudioClip { name = "star 1" }, new AudioClip { name = "star 2" }, new AudioClip { name = "star 3" } };

		game.btnsParent = Node("Levels", Node("Top", ui, 0, 400).transform, 0, 0).AddComponent<RectTransform>();
		game.imageBounds = Node("ImageBounds", ui, 0, 20).AddComponent<RectTransform>();
		game.imageBounds.rect = new Rect { width = 440, height = 440 };
		game.boundsAnchors = new Transform[] { Node("Anchor 0", ui, -150, 150).transform, Node("Anchor 1", ui, 150, -150).transform };

		// Each Button call registers its name as a tap command. "back" and "next" both run
		// MenuClicked.
		Image sound = Button("sound", ui, -60, 350, game.ToggleSounds);
		Image soundOff = Img("sound off", sound.transform, 0, 0);
		game.objSoundToggle = soundOff.gameObject;
		Image theme = Button("theme", ui, 180, 350, game.NextPreset);
		game.btnTheme = theme.gameObject;
		Image[] themeIcons = { Img("theme 0", theme.transform, 0, 0), Img("theme 1", theme.transform, 0, 0) };
		game.themeIcon = themeIcons.Select(i => i.gameObject).ToArray();
		Image back = Button("back", ui, -180, 350, game.MenuClicked);
		game.btnBack = back.gameObject;
		Image help = Button("help", ui, 180, -330, game.HelpClicked);
		game.btnHelp = help.gameObject;
		Image next = Button("next", ui, 0, -330, game.MenuClicked);
		game.btnMenu = next.gameObject;

		// A label with an id gets a SetLocalizedText that fills its text. A null id leaves the
		// text for the game to set, as with the timer.
		game.resultText = Label("Result", ui, LString.WELL_DONE, CASE_TYPE.UPPER_FIRST);
		game.objResultStars = Node("ResultStars", ui, 0, 250);
		game.levelDurationText = Label("Timer", game.objResultStars.transform, null);
		Image[] stars = new Image[3], effects = new Image[3];
		for (int i = 0; i < 3; i++) {
			// Star i sits at x = i * 60 - 60, so the three stars sit at -60, 0 and 60. Each effect
			// shares its star's spot.
			stars[i] = Img("star " + i, game.objResultStars.transform, i * 60 - 60, 0);
			stars[i].gameObject.AddComponent<Animator>();
			effects[i] = Img("star effect " + i, game.objResultStars.transform, i * 60 - 60, 0);
			effects[i].gameObject.SetActive(false);
		}
		game.objStar = stars.Select(i => i.gameObject).ToArray();
		game.starEffect = effects.Select(i => i.gameObject).ToArray();
		Image effect = Img("effect", ui, 0, 0);
		game.objEffect = effect.gameObject;
		game.tutorialHand = Img("hand", ui, 0, 0);
		game.tutorialHand.gameObject.SetActive(false);
		game.tutorialTrail = game.tutorialHand.gameObject.AddComponent<TrailRenderer>();

		game.fadeGroup = Node("Fade", ui, 0, 0).AddComponent<CanvasGroup>();
		game.fadeGroup.gameObject.SetActive(false);
		game.objMoreStars = Node("MoreStars", ui, 0, 0);
		game.objMoreStars.SetActive(false);
		Text message = Label("Message", game.objMoreStars.transform, null);
		Image ok = Button("ok", game.objMoreStars.transform, 0, -100, game.HideMoreStars);
		game.objQuit = Node("QuitDialog", ui, 0, 0);
		game.objQuit.SetActive(false);
		Text question = Label("Question", game.objQuit.transform, LString.QUIT, CASE_TYPE.UNFORMATTED);
		Image yes = Button("yes", game.objQuit.transform, -100, -100, game.Quit);
		Image no = Button("no", game.objQuit.transform, 100, -100, game.HideQuit);
		Text nextLabel = Label("NextLabel", next.transform, null);
		Text helpLabel = Label("HelpLabel", help.transform, LString.HELP, CASE_TYPE.UPPER);
		Text yesLabel = Label("YesLabel", yes.transform, LString.YES, CASE_TYPE.UPPER);
		Text noLabel = Label("NoLabel", no.transform, LString.NO, CASE_TYPE.LOWER);

		game.imageColor1 = new Image[] { Img("more stars panel", game.objMoreStars.transform, 0, 0), Img("quit panel", game.objQuit.transform, 0, 0) };
		// Twelve images, then three stars (indexes 12-14) and three effects (15-17). The hand is
		// inserted at index 16, between star effect 0 and star effect 1.
		List<Image> foreground = new List<Image> { sound, soundOff, theme, themeIcons[0], themeIcons[1], back, help, next, effect, ok, yes, no };
		foreground.AddRange(stars.Concat(effects));
		foreground.Insert(16, game.tutorialHand);
		game.imageColor2 = foreground.ToArray();
		game.imageColor3 = new Image[] { game.fadeGroup.gameObject.AddComponent<Image>() };
		// View reads txtColor2[0], the timer, as the theme's foreground colour.
		game.txtColor2 = new Text[] { game.levelDurationText, nextLabel, game.resultText, helpLabel, question, message, yesLabel, noLabel };

		// The prefabs: assets under an inactive holder, so that only their copies wake and update.
		Transform prefabs = Root("Prefabs").transform;
		GameObject levelButton = Node("LevelBtn", prefabs, 0, 0);
		LevelBtn btn = levelButton.AddComponent<LevelBtn>();
		btn.animator = levelButton.AddComponent<Animator>();
		btn.btnFrame = new Image[] { Img("frame", levelButton.transform, 0, 0), Img("frame 2", levelButton.transform, 0, 0) };
		btn.levelImagePos = Node("picture", levelButton.transform, 0, 20).transform;
		btn.levelNum = Node("number", levelButton.transform, 0, 20).AddComponent<Text>();
		btn.imgLock = Img("lock", levelButton.transform, 0, 20);
		btn.imgStar = new Sprite[] { new Sprite { name = "star empty" }, new Sprite { name = "star full" } };
		btn.objStar = new Image[3];
		// The button's stars sit at x -50, 0 and 50, below its number.
		for (int i = 0; i < 3; i++) btn.objStar[i] = Img("star " + i, levelButton.transform, i * 50 - 50, -90);
		GameObject separator = Node("Separator", prefabs, 0, 0);
		Separator sep = separator.AddComponent<Separator>();
		sep.txt = Node("text", separator.transform, 0, 0).AddComponent<Text>();
		sep.images = new Image[] { Img("line 0", separator.transform, -150, 0), Img("line 1", separator.transform, 150, 0) };
		game.levelBtnPrefab = levelButton;
		game.separatorPrefab = separator;

		// Activation order decides which object wakes first: Common, then the camera, the canvas
		// and the controller. One frame then runs their start-up.
		commonObject.SetActive(true);
		camera.SetActive(true);
		canvas.SetActive(true);
		controller.SetActive(true);
		Frames(1);
	}

	static GameObject Root(string name) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	static GameObject Node(string name, Transform parent, float x, float y) {
		GameObject go = new GameObject(name);
		// Children of an inactive root stay hidden through the hierarchy even though they are
		// active themselves.
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	static Image Img(string name, Transform parent, float x, float y) {
		return Node(name, parent, x, y).AddComponent<Image>();
	}

	Image Button(string name, Transform parent, float x, float y, System.Action handler) {
		Image image = Img(name, parent, x, y);
		// A name used twice overwrites the earlier button and handler.
		buttons[name] = image.gameObject;
		handlers[name] = handler;
		return image;
	}

	Text Label(string name, Transform parent, string id, CASE_TYPE caseType = CASE_TYPE.UNFORMATTED) {
		Text text = Node(name, parent, 0, 0).AddComponent<Text>();
		labels.Add(text);
		if (id != null) {
			SetLocalizedText localized = text.gameObject.AddComponent<SetLocalizedText>();
			localized.StringID = id;
			localized.caseType = caseType;
		}
		return text;
	}

	public void Frames(int count) {
		// Each frame advances 1/60 second, so 60 frames are one second. A quit during the loop
		// skips the remaining frames.
		for (int i = 0; i < count && !Application.quit; i++) Engine.Frame(1f / 60);
	}

	public LevelBtn Level(int number) {
		// N is 1-based and the button's id is 0-based. Separators have no LevelBtn and are skipped
		// by the null check. An unknown N makes First throw, which Parse turns into the help text.
		return game.btnsParent.Cast<Transform>().Select(t => t.GetComponent<LevelBtn>()).First(b => b != null && b.id == number - 1);
	}

	Vector3 ScreenPoint(Transform t) {
		// Pixels per world unit. With 800 pixels of height and an orthographicSize of 5, that is
		// 80, so world (1, -2) maps to (240 + 80, 400 - 160) = (320, 240).
		float pixels = Screen.height / (2 * game.gameCamera.orthographicSize);
		return new Vector3(Screen.width / 2 + t.position.x * pixels, Screen.height / 2 + t.position.y * pixels, 0);
	}

	// A press and a release on one spot, then the button's handler if the button is shown.
	public void Tap(GameObject target, System.Action handler) {
		Input.mousePosition = ScreenPoint(target.transform);
		// The mouse stays down for two frames, so the game sees the press before the release.
		Input.mouseButtonDown = true;
		Frames(2);
		Input.mouseButtonDown = false;
		// A hidden button does not respond, as on screen. The last frame lets the handler's
		// effects show in the view.
		if (target.activeInHierarchy) handler();
		Frames(1);
	}

	// Press, move over several frames (dy up), hold still, release. A drag that starts on a level
	// button and is released over it is also that button's click, as a scene's button takes it.
	public void Drag(float dx, float dy, LevelBtn on) {
		Vector3 start = on == null ? new Vector3(Screen.width / 2, Screen.height / 2, 0) : ScreenPoint(on.transform);
		// At least 10 steps, and one step per 4 pixels of the longer axis. For example, dy 200
		// gives 50 steps over 51 frames, since both ends are included.
		int steps = System.Math.Max(10, (int)(System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy)) / 4));
		Input.mouseButtonDown = true;
		for (int i = 0; i <= steps; i++) {
			Input.mousePosition = start + new Vector3(dx, dy, 0) * ((float)i / steps);
			Frames(1);
		}
		// Five still frames before the release, so the game sees the pointer at rest.
		Frames(5);
		Input.mouseButtonDown = false;
		if (on != null && on.gameObject.activeInHierarchy) {
			// Measured against the button's current place, which may have moved if the drag
			// scrolled the menu. The release counts as a click only within 100 pixels across and
			// 115 pixels up or down.
			Vector3 offset = Input.mousePosition - ScreenPoint(on.transform);
			if (System.Math.Abs(offset.x) < 100 && System.Math.Abs(offset.y) < 115) on.Clicked();
		}
		Frames(1);
	}

	public string Run(string command) {
		// Runs of spaces give no empty words, so "tap  sound" works. An empty line gives no words
		// and falls to the help text.
		System.Action action = Parse(command.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
		if (action == null) return "commands: tap theme|sound|back|next|help|ok|yes|no, tap level N, drag DX DY [level N], key escape, wait SECONDS";
		action();
		// After a quit only a notice is returned, since the scene has stopped.
		return Application.quit ? "(the game has quit)" : View();
	}

	System.Action Parse(string[] w) {
		// Missing words, bad numbers, unknown button names and unknown levels all throw
		// SystemException subclasses. Each one is caught and gives null, so Run prints the help
		// text.
		try {
			// "tap level" is tested before the plain "tap", or "level" would be looked up as a
			// button name.
			if (w[0] == "tap" && w[1] == "level") {
				// The level button is found now, at parse time, and that same object is used when
				// the action runs.
				LevelBtn btn = Level(int.Parse(w[2]));
				return () => Tap(btn.gameObject, btn.Clicked);
			} else if (w[0] == "tap") {
				GameObject target = buttons[w[1]];
				return () => Tap(target, handlers[w[1]]);
			} else if (w[0] == "drag") {
				float dx = Number(w[1]), dy = Number(w[2]);
				// The level part is used only when N is present. "drag 0 10 level" has four words,
				// so it drags from the screen centre.
				LevelBtn on = w.Length > 4 && w[3] == "level" ? Level(int.Parse(w[4])) : null;
				return () => Drag(dx, dy, on);
			} else if (w[0] == "key" && w[1] == "escape") {
				return () => {
					// Added before the frame so that frame's GetKeyDown sees the key.
					Input.keysDown.Add(KeyCode.Escape);
					Frames(1);
				};
			} else if (w[0] == "wait") {
				// Seconds become rounded frames, so 0.5 gives 30 frames.
				int frames = (int)System.Math.Round(Number(w[1]) * 60);
				return () => Frames(frames);
			}
		} catch (System.SystemException) {
		}
		return null;
	}

	static float Number(string s) {
		// The invariant culture makes "1.5" parse the same under any locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static string Format(Vector3 v) {
		return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", v.x, v.y, v.z);
	}

	static string Format(Color c) {
		// Alpha is left out; only r, g and b are printed.
		return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", c.r, c.g, c.b);
	}

	// What a player would see, a line a part; the last sound is the one played since the last view.
	public string View() {
		StringBuilder view = new StringBuilder();
		if (game.btnsParent.gameObject.activeInHierarchy) {
			view.Append("MENU (scrolled " + (int)game.btnsParent.localPosition.y + "):");
			foreach (Transform item in game.btnsParent) {
				LevelBtn btn = item.GetComponent<LevelBtn>();
				if (!item.gameObject.activeInHierarchy) continue;
				if (btn == null) {
					view.Append("\n  -- " + item.GetComponent<Separator>().txt.text + " --\n ");
					continue;
				}
				// A button shows its number, a lock, or its picture, tested in that order. For
				// example, " [3: 3 **. gold]" is level 3 with two full stars and a gold frame.
				string shows = btn.levelNum.gameObject.activeSelf ? btn.levelNum.text : btn.imgLock.gameObject.activeSelf ? "lock" : "picture";
				// A star counts as full only when its sprite is the button's second star sprite.
				string stars = string.Concat(btn.objStar.Select(s => s.sprite == btn.imgStar[1] ? "*" : "."));
				view.Append(" [" + (btn.id + 1) + ": " + shows + " " + stars + (btn.btnFrame[0].color == game.colorGold[game.preset] ? " gold" : "") + "]");
			}
			view.AppendLine();
		}
		// Each child of the controller is printed as a level picture with its rotation.
		foreach (Transform picture in game.transform) {
			view.AppendLine("LEVEL " + (game.level + 1) + ": rotation " + Format(picture.eulerAngles) + (game.tutorialHand.gameObject.activeInHierarchy ? ", the hand shows the move" : ""));
			if (game.objResultStars.activeInHierarchy) view.AppendLine("time " + game.levelDurationText.text + ", stars " + game.objStar.Count(s => s.activeInHierarchy));
		}
		if (game.objMoreStars.activeInHierarchy) view.AppendLine("DIALOG: more stars");
		if (game.objQuit.activeInHierarchy) view.AppendLine("DIALOG: quit");
		if (game.fadeGroup.gameObject.activeInHierarchy) view.AppendLine("fading (alpha " + game.fadeGroup.alpha.ToString("0.00", CultureInfo.InvariantCulture) + ")");
		view.AppendLine("buttons: " + string.Join(" ", buttons.Where(b => b.Value.activeInHierarchy).Select(b => b.Key)));
		view.AppendLine("texts: " + string.Join(" | ", labels.Where(t => t.gameObject.activeInHierarchy && t.text != "").Select(t => t.text)));
		AudioSource effects = common.audioSource[1];
		// themeIcon[0] being active is printed as the dark icon.
		view.Append("theme " + game.preset + " " + (game.themeIcon[0].activeSelf ? "[dark icon]" : "[light icon]") + ": background " + Format(game.gameCamera.backgroundColor) + ", foreground " + Format(game.txtColor2[0].color));
		view.Append("; music " + (common.audioSource[0].isPlaying ? "on" : "off") + (game.objSoundToggle.activeSelf ? " [sound off mark]" : "") + "; sound: " + (effects.lastPlayed ? effects.lastPlayed.name : "-"));
		// Cleared so the next view reports only sounds played after this one.
		effects.lastPlayed = null;
		return view.ToString();
	}
}
