/*
 * Runs a puzzle game in which a 3D mesh is broken into separate triangles and the player drags to
 * rotate it until it matches its resting orientation, together with the scrolling level menu,
 * colour themes and saved star progress. Awake sizes the camera and loads the level prefabs; Start
 * restores the theme, builds the menu with InitMenu and LoadLevelData, and opens level 0 straight
 * away while it has no stars. StartLevel runs ShowGame, which calls LoadLevel (instantiate plus
 * SplitMesh), then InitObjects, then AnimateIntro. While polyImage exists, Update drives game
 * input, triangle facing, the solve check and the tutorial; otherwise it scrolls the menu.
 * CheckSolve starts AnimateSolve, which stores stars in levelData and PlayerPrefs, and ShowMenu
 * destroys polyImage to put Update back into menu mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PolygonObject : MonoBehaviour
{
    public Material defaultObjectMaterial;
    public Material animObjectMaterial;
    /// <summary>
    /// Two anchors whose world positions give the start and end points of the tutorial hand's path.
    /// </summary>
    public Transform[] boundsAnchors;
    public Image tutorialHand;
    public TrailRenderer tutorialTrail;
    public GameObject[] themeIcon;
    public GameObject[] starEffect;
    /// <summary>
    /// The active theme colours, copied from the preset arrays at index preset. Update compares the
    /// first two each frame to detect a theme change.
    /// </summary>
    public Color themeColor;
    public Color themeColor2;
    public Color themeColor3;
    /// <summary>
    /// Parallel arrays indexed by preset. NextPreset wraps back to 0 at presetColor.Length.
    /// </summary>
    public Color[] presetColor;
    public Color[] presetColor2;
    public Color[] presetColor3;
    [HideInInspector]
    public int preset;
    /// <summary>
    /// Repainted by UpdateTheme. imageColor2 needs at least 17 entries because entry 16 is then set
    /// to white or black.
    /// </summary>
    public Image[] imageColor1;
    public Image[] imageColor2;
    public Image[] imageColor3;
    /// <summary>
    /// Entry 1 receives the localized "next" label and entry 5 the more-stars message.
    /// </summary>
    public Text[] txtColor2;
    public GameObject btnBack;
    public GameObject btnTheme;
    public GameObject btnMenu;
    public GameObject btnHelp;
    public CanvasGroup fadeGroup;
    /// <summary>
    /// Triangle children of polyImage, parallel to polyObjetsPos, which holds their local positions
    /// after the random depth offset. AnimateSolve scales from those stored positions.
    /// </summary>
    List<Transform> polyObjets;
    List<Vector3> polyObjetsPos;
    /// <summary>
    /// The solved orientation as Euler angles, recorded in LoadLevel. CheckSolve measures deviation
    /// from it; defaultQuat holds the same pose as a quaternion.
    /// </summary>
    Vector3 defaultRotation;
    /// <summary>
    /// The current level instance. Update treats the game as in-level exactly while this is
    /// non-null.
    /// </summary>
    GameObject polyImage;
    Quaternion defaultQuat;
    [HideInInspector]
    public int levelPackSize = 12;
    public GameObject levelBtnPrefab;
    public GameObject separatorPrefab;
    /// <summary>
    /// solved blocks input and solve checks after a win. intro is true while AnimateIntro runs.
    /// </summary>
    bool solved, intro;
    /// <summary>
    /// Up vector that UpdateFacing passes to LookAt.
    /// </summary>
    public Vector3 worldUp;
    public Camera gameCamera;
    /// <summary>
    /// Every prefab under Resources/PolyObjects. Its length sets the level count, and a level id is
    /// an index into it.
    /// </summary>
    public Object[] resourceObjects;
    public AudioClip[] sndStar;
    public AudioClip sndSolve;
    public GameObject objSoundToggle;
    public GameObject objEffect;
    public Material effectMaterial;
    [HideInInspector]
    public int level;
    public Material polygonMaterial;
    /// <summary>
    /// World size of the orthographic view, set in Awake and used by SplitMesh to fit the model.
    /// </summary>
    private float cameraWidth, cameraHeight;
    private float boundsWidth, boundsHeight;
    public RectTransform imageBounds;
    public RectTransform btnsParent;
    [HideInInspector]
    public float screenAspect;
    [HideInInspector]
    public float levelDuration;
    [HideInInspector]
    public List<Separator> separatorScript;
    public Text resultText;
    public GameObject objResultStars;
    public GameObject[] objStar;
    public Text levelDurationText;
    Coroutine introRoutine;
    public Color[] colorGold;
    public GameObject objMoreStars;
    public GameObject objQuit;

    /// <summary>
    /// Pixel deltas are multiplied by sensitivity / Screen.width. A full-width drag therefore gives
    /// 170 degrees of rotation in game and 800 units in the menu, whatever the resolution.
    /// </summary>
    float gameSensitivity = 170;
    float menuSensitivity = 800;

    /// <summary>
    /// -Vector2.one means no touch. Comparing the current value with the last one separates the
    /// start of a press, a drag and a release.
    /// </summary>
    Vector2 touchPos, lastTouchPos;
    GameObject[] menuBtns;
    LevelBtn[] menuBtnsScript;
    /// <summary>
    /// The range that btnsParent's local y may scroll within before it springs back.
    /// </summary>
    float menuMaxY, menuMinY;

    [HideInInspector]
    public int[] levelData;
    /// <summary>
    /// The last theme colours applied, polled in Update.
    /// </summary>
    Color lastTheme1;
    Color lastTheme2;
    /// <summary>
    /// Clock for the tutorial hand animation.
    /// </summary>
    float timeCounter;
    [HideInInspector]
    public float touchDeltaX, touchDeltaY, dragDelta;
    /// <summary>
    /// levelAcc and menuAcc are smoothed drag velocities that provide inertia after release.
    /// menuSmooth is the growing lerp factor for the spring-back.
    /// </summary>
    float levelAccX, levelAccY, menuAcc, menuSmooth;
    /// <summary>
    /// How long the orientation has stayed within tolerance.
    /// </summary>
    float solvedTime;
    /// <summary>
    /// Index list shared by every single-triangle mesh that SplitMesh creates.
    /// </summary>
    private int[] vertOrder = new int[] { 0, 1, 2 };
    float solveDelay;
    /// <summary>
    /// True while AnimateHelp runs. It blocks CheckSolve and further help requests.
    /// </summary>
    bool animateHelp;
    float activeH;
    /// <summary>
    /// The order of the loaded array defines the level numbering.
    /// </summary>
    void LoadObjects()
    {
        resourceObjects = Resources.LoadAll("PolyObjects", typeof(GameObject));
    }

    void Awake()
    {
        screenAspect = (float)Screen.width / (float)Screen.height;
        Input.multiTouchEnabled = false;
        // An orthographic size of 3 / aspect keeps the visible width at 6 world units. For
        // example, 1080x1920 gives aspect 0.5625, size 5.33, height 10.67 and width 6.
        gameCamera.orthographicSize = 3f / screenAspect;
        cameraWidth = gameCamera.orthographicSize * screenAspect * 2;
        cameraHeight = gameCamera.orthographicSize * 2;
        btnBack.SetActive(false);
        btnMenu.SetActive(false);
        btnHelp.SetActive(false);
        LoadObjects();
        // The last played level, used in Start to scroll the menu to it.
        level = PlayerPrefs.GetInt("lastLevel");
    }

    void Start()
    {
        preset = PlayerPrefs.GetInt("theme");
        themeColor = presetColor[preset];
        themeColor2 = presetColor2[preset];
        themeColor3 = presetColor3[preset];
        // InitMenu must run before UpdateTheme, because UpdateTheme calls UpdateGold, which reads
        // menuBtnsScript and levelData.
        InitMenu();
        // Builds a scroll offset from the button's negated local y, minus half of 480 /
        // screenAspect, plus 122.5. The offset is applied only inside (menuMinY, menuMaxY).
        float y = -menuBtnsScript[level].transform.localPosition.y - 480 / screenAspect * .5f + 122.5f;
        if (y > menuMinY && y < menuMaxY) btnsParent.localPosition = new Vector3(btnsParent.localPosition.x, y, btnsParent.localPosition.z);

        // The toggle object is shown while sound is off.
        objSoundToggle.SetActive(!CommonScript.sounds);

        UpdateTheme();
        themeIcon[0].SetActive(preset == 0);
        themeIcon[1].SetActive(preset == 1);

        // A first level with 0 never solved, so the game opens straight into it without a fade-in.
        if (levelData[0] == 0)
        {
            level = 0;
            StartCoroutine(ShowGame(false));
        }

        txtColor2[1].text = LocalizationManager.i.GetText(LString.NEXT) + " >";
    }

    /// <summary>
    /// Only assigns the new colours. Update sees the change on the next frame and calls
    /// UpdateTheme, which repaints everything.
    /// </summary>
    public void NextPreset()
    {
        preset++;
        if (preset >= presetColor.Length)
        {
            preset = 0;
        }
        themeColor = presetColor[preset];
        themeColor2 = presetColor2[preset];
        themeColor3 = presetColor3[preset];
        themeIcon[0].SetActive(preset == 0);
        themeIcon[1].SetActive(preset == 1);
        PlayerPrefs.SetInt("theme", preset);

        // Preset 0 uses white accents and every other preset uses black. The trail colours have
        // zero alpha at both ends.
        if (preset == 0)
        {
            tutorialTrail.startColor = new Color(1, 1, 1, 0);
            tutorialTrail.endColor = new Color(1, 1, 1, 0);
            imageColor2[16].color = Color.white;
            effectMaterial.color = presetColor2[preset];
        }
        else
        {
            tutorialTrail.startColor = new Color(0, 0, 0, 0);
            tutorialTrail.endColor = new Color(0, 0, 0, 0);
            imageColor2[16].color = Color.black;
            effectMaterial.color = Color.black;
        }
    }

    /// <summary>
    /// The loops run first, so the override of imageColor2[16] below replaces the themeColor2 the
    /// loop just gave it.
    /// </summary>
    public void UpdateTheme()
    {
        gameCamera.backgroundColor = themeColor;
        for (int i = 0; i < imageColor1.Length; i++) imageColor1[i].color = themeColor;
        for (int i = 0; i < imageColor2.Length; i++) imageColor2[i].color = themeColor2;
        for (int i = 0; i < imageColor3.Length; i++) imageColor3[i].color = themeColor3;
        for (int i = 0; i < txtColor2.Length; i++) txtColor2[i].color = themeColor2;
        if (preset == 0)
        {
            tutorialTrail.startColor = new Color(1, 1, 1, 0);
            tutorialTrail.endColor = new Color(1, 1, 1, 0);
            imageColor2[16].color = Color.white;
            effectMaterial.color = presetColor2[preset];
        }
        else
        {
            tutorialTrail.startColor = new Color(0, 0, 0, 0);
            tutorialTrail.endColor = new Color(0, 0, 0, 0);
            imageColor2[16].color = Color.black;
            effectMaterial.color = Color.black;
        }
        UpdateGold();
    }

    /// <summary>
    /// Needs the triangle children that SplitMesh created, so it must follow LoadLevel. Each child
    /// is pushed up to 1.5 units along its own back axis before its position is recorded, giving
    /// the shape random depth.
    /// </summary>
    void InitObjects()
    {
        polyObjets = new List<Transform>();
        polyObjetsPos = new List<Vector3>();

        foreach (Transform child in polyImage.transform)
        {
            polyObjets.Add(child);
            child.Translate(Vector3.back * Random.Range(-1.5f, 1.5f));
            polyObjetsPos.Add(child.localPosition);
        }
    }

    /// <summary>
    /// Lays the buttons out in two columns at x = ±107, with rows 245 apart starting at y = -200.
    /// For example, i = 5 lands at (107, -690). Each separator adds -60 to index, which moves every
    /// later button down.
    /// </summary>
    void InitMenu()
    {
        menuBtns = new GameObject[resourceObjects.Length];
        menuBtnsScript = new LevelBtn[resourceObjects.Length];
        separatorScript = new List<Separator>();

        LoadLevelData();

        float xDist, yDist;
        float x = 107;
        float y = 245;
        int index = 0;
        GameObject goSep;
        for (int i = 0; i < menuBtns.Length; i++)
        {

            xDist = -x + (x * 2) * (i % 2);
            yDist = -200 - (i / 2) * y;
            menuBtns[i] = Instantiate(levelBtnPrefab,
                                Vector3.zero,
                                Quaternion.Euler(0, 0, 0),
                                btnsParent);
            menuBtnsScript[i] = menuBtns[i].GetComponent<LevelBtn>();
            menuBtnsScript[i].SetId(i, resourceObjects[i] as GameObject, this, levelData[i]);

            menuBtns[i].transform.localPosition = new Vector3(xDist, yDist + index, -5);
            // A separator follows the last level of each pack except the final one.
            if (i % levelPackSize == levelPackSize - 1 && i < menuBtns.Length - 1)
            {
                int p = i / levelPackSize + 1;

                float d = 0.5f + (i / levelPackSize) * .03f; //% de jugadores que completan cada dificultad por 3 estrellas
                if (d > .95f) d = .95f;
                // For example, with 12 levels per pack, i = 11 gives p = 1, d = 0.5 and s = 18,
                // while i = 23 gives p = 2, d = 0.53 and s = (int)38.16 = 38. d reaches its 0.95
                // cap at pack index 15.
                int s = (int)(p * levelPackSize * 3 * d);
                goSep = Instantiate(separatorPrefab,
                Vector3.zero,
                Quaternion.Euler(0, 0, 0),
                btnsParent);
                goSep.transform.localPosition = new Vector3(0, yDist + index - 240, -5);
                index -= 60;
                separatorScript.Add(goSep.GetComponent<Separator>());
                separatorScript[separatorScript.Count - 1].UpdateValues(p, s, this);
            }
        }

        float bMaxY = 480 / screenAspect - 100;
        // y still holds the 245 row spacing here. The bottom limit is the last button's depth
        // adjusted by the view height.
        menuMaxY = Mathf.Abs(menuBtns[menuBtns.Length - 1].transform.localPosition.y + (bMaxY - y));
        menuMinY = 0;
        resultText.gameObject.SetActive(false);
        objResultStars.SetActive(false);
    }

    /// <summary>
    /// A pack turns gold only when every one of its levels has 3 stars. Integer division skips a
    /// trailing partial pack: with 30 levels and 12 per pack, levels 24 to 29 are never checked.
    /// </summary>
    void UpdateGold()
    {
        for (int i = 0; i < menuBtnsScript.Length / levelPackSize; i++)
        {
            bool gold = true;
            for (int j = 0; j < levelPackSize; j++)
            {
                if (levelData[i * levelPackSize + j] != 3)
                {
                    gold = false;
                    break;
                }
            }
            if (gold)
            {
                for (int j = 0; j < levelPackSize; j++)
                {
                    menuBtnsScript[i * levelPackSize + j].SetGold();
                }
            }
        }
    }

    public void UpdateMenu()
    {
        UpdateSeparators();
        for (int i = 0; i < menuBtnsScript.Length; i++)
        {
            menuBtnsScript[i].UpdateStatus();
        }
        UpdateGold();
    }

    /// <summary>
    /// CommonScript's "Initialized" flag separates first run from later runs. On first run the data
    /// is seeded and saved at once. Later, PlayerPrefs.GetInt returns 0 for a missing key, so a
    /// level without a stored key reads as 0.
    /// </summary>
    public void LoadLevelData()
    {
        levelData = new int[resourceObjects.Length];

        if (CommonScript.i.GetBool("Initialized") == false)
        {
            CommonScript.i.SaveBool("Initialized", true);
            for (int i = 0; i < levelData.Length; i++)
            {
                if (i < levelPackSize)
                {
                    levelData[i] = 0;
                }
                else
                {
                    levelData[i] = -1;
                }
            }
            SaveLevelData();
        }
        else
        {
            for (int i = 0; i < levelData.Length; i++)
            {
                levelData[i] = PlayerPrefs.GetInt("levelData[" + i + "]");
            }
        }
    }

    /// <summary>
    /// Writes one key per level, "levelData[i]", matching what LoadLevelData reads.
    /// </summary>
    public void SaveLevelData()
    {
        for (int i = 0; i < levelData.Length; i++)
        {
            PlayerPrefs.SetInt("levelData[" + i + "]", levelData[i]);
        }
    }

    void Update()
    {
        // Polls for a theme change so that any code which changes the colours triggers a full
        // repaint.
        if (lastTheme1 != themeColor || lastTheme2 != themeColor2)
        {
            lastTheme1 = themeColor;
            lastTheme2 = themeColor2;
            for (int i = 0; i < menuBtnsScript.Length; i++)
            {
                menuBtnsScript[i].UpdateTheme();
            }
            for (int i = 0; i < separatorScript.Count; i++)
            {
                separatorScript[i].UpdateTheme();
            }
            UpdateTheme();
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // In a level, Escape returns to the menu. In the menu it opens the quit dialog.
            if (btnMenu.activeInHierarchy || btnBack.activeInHierarchy)
            {
                StartCoroutine(ShowMenu());
            }
            else
            {
                ShowQuit();
            }
        }

        // ShowMenu destroys polyImage, which switches these per-frame calls back to menu handling.
        if (polyImage != null)
        {
            UpdateGameInput();
            UpdateFacing();
            CheckSolve();
            UpdateTutorial();
        }
        else if (btnsParent.gameObject.activeInHierarchy)
        {
            UpdateMenuInput();
            UpdateMenuItems();
        }
    }

    /// <summary>
    /// Runs for levels 0 to 2 only. Lerp clamps t at 1, so the hand slides from x1 to x2 during the
    /// first second and rests until 1.5 s. It then jumps back and the trail is cleared so no line
    /// follows the jump.
    /// </summary>
    private void UpdateTutorial()
    {
        if (level > 2) return;

        timeCounter += Time.deltaTime;

        Vector3 x1, x2;
        if (level == 0)
        {
            x1 = new Vector3(boundsAnchors[0].position.x, 0, tutorialHand.transform.position.z);
            x2 = new Vector3(boundsAnchors[1].position.x, 0, tutorialHand.transform.position.z);
        }
        else if (level == 1)
        {
            x1 = new Vector3(0, boundsAnchors[0].position.y, tutorialHand.transform.position.z);
            x2 = new Vector3(0, boundsAnchors[1].position.y, tutorialHand.transform.position.z);
        }
        else
        {
            // For the diagonal, the anchors' x values serve as both coordinates, so the hand moves
            // from (a0, a1) to (a1, a0).
            x1 = new Vector3(boundsAnchors[0].position.x, boundsAnchors[1].position.x, tutorialHand.transform.position.z);
            x2 = new Vector3(boundsAnchors[1].position.x, boundsAnchors[0].position.x, tutorialHand.transform.position.z);
        }
        tutorialHand.transform.position = Vector3.Lerp(x1, x2, timeCounter);
        if (timeCounter > 1.5f)
        {
            timeCounter = 0;
            tutorialHand.transform.position = x1;
            tutorialTrail.Clear();
        }
    }

    public void StartLevel(int levelId)
    {
        level = levelId;
        StartCoroutine(ShowGame());
    }

    /// <summary>
    /// Saves lastLevel, then covers the screen before swapping content. The intro starts before the
    /// fade-out, so its spin is visible as the screen clears, and the star display is reset
    /// afterwards.
    /// </summary>
    IEnumerator ShowGame(bool fadeIn = true)
    {
        PlayerPrefs.SetInt("lastLevel", level);
        objEffect.SetActive(false);
        if (fadeIn)
        {
            yield return StartCoroutine(FadeIn(.7f));
        }

        tutorialTrail.Clear();
        btnsParent.gameObject.SetActive(false);
        btnTheme.SetActive(false);
        btnBack.SetActive(true);
        // LoadLevel must come before InitObjects so that the triangle children exist.
        LoadLevel(level);
        InitObjects();
        worldUp = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
        worldUp = Vector3.up;
        solved = false;
        timeCounter = 0;
        levelAccY = 0;
        levelAccX = 0;

        introRoutine = StartCoroutine(AnimateIntro());
        yield return StartCoroutine(FadeOut(.5f));

        objResultStars.SetActive(true);
        levelDurationText.text = "0′ 00″";
        starEffect[0].SetActive(false);
        starEffect[1].SetActive(false);
        starEffect[2].SetActive(false);
        objStar[0].SetActive(true);
        objStar[1].SetActive(true);
        objStar[2].SetActive(true);
    }

    public void MenuClicked()
    {
        StartCoroutine(ShowMenu());
    }

    /// <summary>
    /// Stops a running intro so it cannot keep driving an object that is about to be destroyed. The
    /// level is destroyed only once the fade has covered the screen.
    /// </summary>
    IEnumerator ShowMenu()
    {
        if (intro) StopCoroutine(introRoutine);

        float y = -menuBtnsScript[level].transform.localPosition.y - 480 / screenAspect * .5f + 122.5f;
        if (y > menuMinY && y < menuMaxY) btnsParent.localPosition = new Vector3(btnsParent.localPosition.x, y, btnsParent.localPosition.z);

        yield return StartCoroutine(FadeIn(.3f));
        tutorialHand.gameObject.SetActive(false);
        UpdateMenu();
        Destroy(polyImage);
        btnsParent.gameObject.SetActive(true);
        btnBack.SetActive(false);
        btnMenu.SetActive(false);
        btnTheme.SetActive(true);
        resultText.gameObject.SetActive(false);
        objResultStars.SetActive(false);
        btnHelp.SetActive(false);
        yield return StartCoroutine(FadeOut(.7f));
    }

    /// <summary>
    /// Has three cases. While dragging it rotates by the delta; on a new press it clears the
    /// velocity; with no touch it coasts on the decaying velocity.
    /// </summary>
    void UpdateGameInput()
    {
        if (solved || intro) return;
        if (Input.GetMouseButton(0))
        {
            touchPos = Input.mousePosition;
        }
        else if (Input.touchCount > 0)
        {
            touchPos = Input.touches[0].position;
        }
        else
        {
            touchPos = -Vector2.one;
        }

        if (touchPos != -Vector2.one && lastTouchPos != -Vector2.one)
        {
            // touchDeltaX is last minus current, so a drag to the right gives a negative value.
            // For example, a 100 px drag on a 1080-wide screen gives about 15.7 degrees.
            touchDeltaX = (lastTouchPos.x - touchPos.x) * (gameSensitivity / Screen.width);
            touchDeltaY = (touchPos.y - lastTouchPos.y) * (gameSensitivity / Screen.width);
            //Tutorial restrictions
            ApplyTutorialInput();
            if (Mathf.Abs(touchDeltaX) > 1 || Mathf.Abs(touchDeltaY) > 1)
            {
                // Large deltas are applied as several smaller world-space rotations. For example,
                // (X 3.4, Y 1.2) becomes 3 steps of (1.13, 0.4) about the world X and Y axes.
                int steps = (int)(Mathf.Abs(touchDeltaX) < Mathf.Abs(touchDeltaY) ? Mathf.Abs(touchDeltaY) : Mathf.Abs(touchDeltaX));
                for (int i = 0; i < steps; i++)
                {
                    polyImage.transform.Rotate(new Vector3(touchDeltaY / steps, touchDeltaX / steps, 0), Space.World);
                }
            }
            else
            {
                polyImage.transform.Rotate(new Vector3(touchDeltaY, touchDeltaX, 0), Space.World);
            }
            // Adding and halving keeps a running average weighted toward recent frames, which
            // becomes the release velocity.
            levelAccY += touchDeltaY;
            levelAccY *= .5f;
            levelAccX += touchDeltaX;
            levelAccX *= .5f;
        }
        else if (touchPos != -Vector2.one && lastTouchPos == -Vector2.one)
        {
            levelAccY = 0;
            levelAccX = 0;
        }
        else
        {
            // Each frame removes 2.7 × deltaTime of the velocity and rotates by velocity ×
            // deltaTime × 10.
            levelAccY -= levelAccY * .9f * (Time.deltaTime * 3);
            levelAccX -= levelAccX * .9f * (Time.deltaTime * 3);
            polyImage.transform.Rotate(new Vector3(levelAccY, levelAccX, 0) * Time.deltaTime * 10, Space.World);
        }
        lastTouchPos = touchPos;
    }

    /// <summary>
    /// Level 0 keeps only rightward drags, since a positive X delta means the finger moved left.
    /// Level 1 keeps only downward drags, since a positive Y delta means up. Level 2 accepts only
    /// drags that go both right and down, averaged into an equal diagonal: for example, (-2, -4)
    /// becomes (-3, -3). Every other case is zeroed.
    /// </summary>
    void ApplyTutorialInput()
    {
        if (level == 0)
        {
            touchDeltaY = 0;
            if (touchDeltaX > 0)
            {
                touchDeltaX = 0;
            }
        }
        else if (level == 1)
        {
            touchDeltaX = 0;
            if (touchDeltaY > 0)
            {
                touchDeltaY = 0;
            }
        }
        else if (level == 2)
        {
            if (touchDeltaX < 0 && touchDeltaY < 0)
            {
                float f = (touchDeltaX + touchDeltaY) / 2;
                touchDeltaX = f;
                touchDeltaY = f;
            }
            else if (touchDeltaX > 0 && touchDeltaY > 0)
            {
                touchDeltaX = 0;
                touchDeltaY = 0;
            }
            else
            {
                touchDeltaX = 0;
                touchDeltaY = 0;
            }
        }
    }

    void UpdateMenuInput()
    {
        // Scrolling is frozen while the more-stars or quit dialog is open.
        if (objMoreStars.activeInHierarchy || objQuit.activeInHierarchy) return;
        if (Input.GetMouseButton(0))
        {
            touchPos = Input.mousePosition;
        }
        else if (Input.touchCount > 0)
        {
            touchPos = Input.touches[0].position;
        }
        else
        {
            touchPos = -Vector2.one;
        }
        touchDeltaX = (lastTouchPos.x - touchPos.x) * (menuSensitivity / Screen.width);
        touchDeltaY = (touchPos.y - lastTouchPos.y) * (menuSensitivity / Screen.width);

        if (touchPos != -Vector2.one && lastTouchPos != -Vector2.one)
        {
            // Moves the list in its own local space by 1% of the scaled delta.
            btnsParent.Translate(0, (touchDeltaY * .01f), 0);
            dragDelta += Mathf.Abs(touchDeltaX) + Mathf.Abs(touchDeltaY);
            menuAcc += touchDeltaY;
            menuAcc *= .5f;
        }
        else if (touchPos != -Vector2.one && lastTouchPos == -Vector2.one)
        {
            dragDelta = 0;
            menuAcc = 0;
        }
        else
        {
            btnsParent.Translate(0, menuAcc * .01f, 0);
            menuAcc -= menuAcc * .9f * (Time.deltaTime * 3);
        }
        lastTouchPos = touchPos;
        // After release, a list left outside its range is lerped back with a factor that grows
        // every frame. menuSmooth resets once the list is in range or touched again.
        if (touchPos == -Vector2.one)
        {
            if (btnsParent.localPosition.y < menuMinY)
            {
                menuSmooth += Time.deltaTime;
                btnsParent.localPosition = new Vector3(btnsParent.localPosition.x,
                    Mathf.Lerp(btnsParent.localPosition.y, menuMinY, menuSmooth * 2),
                    btnsParent.localPosition.z);
            }
            else if (btnsParent.localPosition.y > menuMaxY)
            {
                menuSmooth += Time.deltaTime;
                btnsParent.localPosition = new Vector3(btnsParent.localPosition.x,
                    Mathf.Lerp(btnsParent.localPosition.y, menuMaxY, menuSmooth * 2),
                    btnsParent.localPosition.z);
            }
            else
            {
                menuSmooth = 0;
            }
        }
        else
        {
            menuSmooth = 0;
        }
    }

    /// <summary>
    /// Points each triangle along world -Z with worldUp as its up. As the parent rotates, only the
    /// triangles' positions change and their orientation stays fixed.
    /// </summary>
    void UpdateFacing()
    {
        for (int i = 0; i < polyObjets.Count; i++)
        {
            polyObjets[i].LookAt(polyObjets[i].position + Vector3.back, worldUp);
        }
    }

    void CheckSolve()
    {
        if (solved || intro || animateHelp) return;
        // Tutorial levels count as solved on the first frame in tolerance. Later levels need 0.3
        // s.
        solveDelay = 0.3f;
        if (level < 3) solveDelay = 0;

        levelDuration += Time.deltaTime;
        // Shows minutes and zero-padded seconds. For example, 75.4 s shows as 1′ 15″ and 65 s as
        // 1′ 05″.
        levelDurationText.text = (int)(levelDuration / 60) + "′ " + ((int)levelDuration % 60 < 10 ? "0" : "") + (int)levelDuration % 60 + "″";
        if (levelDuration > 15 && objStar[2].activeInHierarchy)
        {
            objStar[2].SetActive(false);
        }
        else if (levelDuration > 30 && objStar[1].activeInHierarchy)
        {
            objStar[1].SetActive(false);
        }

        if (levelDuration > 30 && !btnHelp.activeInHierarchy)
        {
            btnHelp.SetActive(true);
        }

        float palanceRangeGame = 2;
        Vector3 angleDiff = new Vector3(Mathf.Abs(Mathf.DeltaAngle(defaultRotation.x, polyImage.transform.eulerAngles.x)),
            Mathf.Abs(Mathf.DeltaAngle(defaultRotation.y, polyImage.transform.eulerAngles.y)),
            Mathf.Abs(Mathf.DeltaAngle(defaultRotation.z, polyImage.transform.eulerAngles.z)));
        // X and Y must each be within 2 degrees, and Z within 13 minus both of those deviations.
        // For example, x = 1.5 and y = 2 allow z up to 9.5. DeltaAngle takes the shortest
        // difference, so 359 against 1 counts as 2.
        if (angleDiff.x <= palanceRangeGame && angleDiff.y <= palanceRangeGame && angleDiff.z <= 13 - angleDiff.x - angleDiff.y)
        {
            solvedTime += Time.deltaTime;
            if (solvedTime >= solveDelay)
            {
                if (preset == 1) effectMaterial.color = Color.black;
                CommonScript.i.playSound(sndSolve, 1f);
                objEffect.SetActive(true);
                tutorialHand.gameObject.SetActive(false);
                btnBack.SetActive(false);
                solved = true;
                StartCoroutine(AnimateSolve());
            }
        }
        else
        {
            solvedTime = 0;
        }
    }

    /// <summary>
    /// Sets the rating from the time: under 15 s gives 3 and under 30 s gives 2, and neither lowers
    /// an existing higher score. 1 is written only over 0.
    /// </summary>
    IEnumerator AnimateSolve()
    {
        starEffect[0].SetActive(false);
        starEffect[1].SetActive(false);
        starEffect[2].SetActive(false);
        btnHelp.SetActive(false);

        // Must read the value before it is overwritten, because the check looks for the old 0.
        if (levelData[level] == 0) menuBtnsScript[level].animate = true;
        if (levelDuration < 15 && levelData[level] <= 3)
            levelData[level] = 3;
        else if (levelDuration < 30 && levelData[level] <= 2)
            levelData[level] = 2;
        else if (levelData[level] == 0) levelData[level] = 1;

        levelDurationText.text = (int)(levelDuration / 60) + "′ " + ((int)levelDuration % 60 < 10 ? "0" : "") + (int)levelDuration % 60 + "″";

        // Saves only this level's key.
        PlayerPrefs.SetInt("levelData[" + level + "]", levelData[level]);

        float time = 0;
        Quaternion startAnimAngle = polyImage.transform.rotation;
        // time advances at twice frame time, so the snap to the solved pose takes about 0.5 s.
        while (time < 1)
        {
            time += Time.deltaTime * 2;
            polyImage.transform.rotation = Quaternion.Slerp(startAnimAngle, defaultQuat, time);
            yield return null;
        }

        time = 0;
        float posMaxMult = 1.2f;
        float div = 0;
        CommonScript.i.SndWin();
        // A one-second pulse. The multiplier goes from 1 to 1.2 and back, scaling each triangle's
        // recorded position, while the material brightens to 0.4 white at the midpoint and fades
        // out.
        while (time < 1)
        {
            time += Time.deltaTime;
            if (time < .5f)
            {
                div = Mathf.SmoothStep(1, posMaxMult, time * 2);
                polygonMaterial.color = Color.white * time * 2 * .4f;
            }
            else
            {
                div = Mathf.SmoothStep(posMaxMult, 1, (time - .5f) * 2);
                polygonMaterial.color = Color.white * (1 - (time - .5f) * 2) * .4f;
            }
            for (int i = 0; i < polyObjets.Count; i++)
            {
                polyObjets[i].localPosition = polyObjetsPos[i] * div;
            }
            yield return null;
        }
        objResultStars.SetActive(true);
        yield return new WaitForSeconds(.3f);
        if (preset == 1) effectMaterial.color = presetColor2[preset];

        objStar[0].GetComponent<Animator>().Play("result");
        objStar[0].SetActive(true);
        yield return new WaitForSeconds(.1f);
        CommonScript.i.playSound(sndStar[0], 0.1f);
        starEffect[0].SetActive(true);
        yield return new WaitForSeconds(.1f);
        
        // Stars appear in turn, with sound and effect: the second only under 30 s and the third
        // only under 15 s.
        if (levelDuration < 30)
        {
            objStar[1].GetComponent<Animator>().Play("result");
            objStar[1].SetActive(true);
            yield return new WaitForSeconds(.1f);
            CommonScript.i.playSound(sndStar[1], 0.1f);
            starEffect[1].SetActive(true);
            yield return new WaitForSeconds(.1f);
        }

        if (levelDuration < 15)
        {
            objStar[2].GetComponent<Animator>().Play("result");
            objStar[2].SetActive(levelDuration < 15);
            yield return new WaitForSeconds(.1f);
            CommonScript.i.playSound(sndStar[2], 0.1f);
            starEffect[2].SetActive(true);
            yield return new WaitForSeconds(.1f);
        }

        resultText.gameObject.SetActive(true);
        yield return new WaitForSeconds(.3f);
        btnMenu.SetActive(true);
    }

    public void HelpClicked()
    {
        if (!animateHelp)
        {
            StartCoroutine(AnimateHelp());
        }
    }
    /// <summary>
    /// Turns the model to 5–9 degrees off the solved pose in X and Y, since the integer
    /// Random.Range(0, 5) gives 0 to 4. That is outside the 2-degree tolerance, so the help never
    /// solves the level. The null checks cover the level being destroyed mid-animation.
    /// </summary>
    IEnumerator AnimateHelp()
    {
        animateHelp = true;
        float time = 0;
        Quaternion startAnimAngle = polyImage.transform.rotation;
        Quaternion helpAngle = Quaternion.Euler(defaultQuat.eulerAngles.x + 5 + Random.Range(0, 5), defaultQuat.eulerAngles.y + 5 + Random.Range(0, 5), defaultQuat.eulerAngles.z);

        while (time < 1)
        {
            time += Time.deltaTime;
            if (polyImage != null) polyImage.transform.rotation = Quaternion.Slerp(startAnimAngle, helpAngle, time);
            yield return null;
        }
        animateHelp = false;
    }

    /// <summary>
    /// SmoothStep clamps, so the overlay ends fully opaque.
    /// </summary>
    IEnumerator FadeIn(float duration)
    {
        fadeGroup.alpha = 0;
        fadeGroup.gameObject.SetActive(true);
        float time = 0;
        while (time < duration)
        {
            time += Time.deltaTime;
            fadeGroup.alpha = Mathf.SmoothStep(0, 1, time / duration);
            yield return null;
        }
    }

    /// <summary>
    /// The overlay is deactivated at the end.
    /// </summary>
    IEnumerator FadeOut(float duration)
    {
        fadeGroup.alpha = 1;
        float time = 0;
        while (time < duration)
        {
            time += Time.deltaTime;
            fadeGroup.alpha = Mathf.SmoothStep(1, 0, time / duration);
            yield return null;
        }
        fadeGroup.gameObject.SetActive(false);
    }

    /// <summary>
    /// The random spread grows by 3 degrees per level, capped at 100 from level 34. For example,
    /// level 20 gives X and Y tilts of ±30 to 89 and Z between -20 and 19. Scale grows by 0.03 per
    /// 0.02 s wait, so the intro lasts at least about 0.68 s. Resetting levelDuration at the end
    /// keeps the intro out of the timer.
    /// </summary>
    IEnumerator AnimateIntro()
    {
        intro = true;
        float time = 0;
        int rRange = level * 3;
        if (rRange > 100) rRange = 100;
        int rAngleX = (30 + Random.Range(0, rRange)) * (Random.Range(0, 2) == 0 ? 1 : -1);
        int rAngleY = (30 + Random.Range(0, rRange)) * (Random.Range(0, 2) == 0 ? 1 : -1);
        int rAngleZ = 0;
        if (level > 10) rAngleZ = Random.Range(-level, level);

        // The 180 offsets match the solved pose, Euler(180, 0, 180), set in LoadLevel.
        Quaternion targetAnimAngle = Quaternion.Euler(180 + rAngleX, rAngleY, 180 + rAngleZ);
        if (level == 0)
        {
            targetAnimAngle = Quaternion.Euler(new Vector3(180, 45, 180));
        }
        else if (level == 1)
        {
            targetAnimAngle = Quaternion.Euler(new Vector3(360, 0, 180));
        }
        else if (level == 2)
        {
            polyImage.transform.rotation = Quaternion.Euler(new Vector3(180, 0, 180));
            targetAnimAngle = polyImage.transform.rotation;
        }

        Quaternion startAnimAngle = Quaternion.Euler(polyImage.transform.eulerAngles.x - Random.Range(100, 260), polyImage.transform.eulerAngles.y - Random.Range(100, 260), polyImage.transform.eulerAngles.z - Random.Range(100, 260));
        float scale = polyImage.transform.localScale.x;
        while (time < 1)
        {
            time += 0.03f;
            if (time > 1) time = 1;
            if (polyImage != null) polyImage.transform.localScale = scale * Vector3.one * time;
            if (level == 2)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (polyImage != null) polyImage.transform.Rotate(-1, -1, 0, Space.World);
                }
            }
            else
            {
                if (polyImage != null) polyImage.transform.rotation = Quaternion.Slerp(startAnimAngle, targetAnimAngle, time);
            }
            yield return new WaitForSeconds(.02f);
        }

        if (level < 3) tutorialHand.gameObject.SetActive(true);
        levelDuration = 0;
        intro = false;
    }

    /// <summary>
    /// The modulo wraps ids past the prefab count. polyImage must be assigned before SplitMesh
    /// because SplitMesh parents the triangles to it. The rest pose is recorded after the rotation.
    /// </summary>
    void LoadLevel(int _level)
    {

        Destroy(polyImage);
        polyImage = Instantiate(resourceObjects[_level % resourceObjects.Length],
                           Vector3.zero,
                           Quaternion.identity,
                           this.transform) as GameObject;
        SplitMesh(polyImage);
        polyImage.transform.rotation = Quaternion.Euler(180, 0, 180);
        defaultRotation = polyImage.transform.eulerAngles;
        defaultQuat = polyImage.transform.rotation;
    }

    /// <summary>
    /// Turns every triangle of every submesh into its own GameObject with a single-triangle mesh.
    /// The mesh is re-centred on the centroid and placed there, and the original renderer is
    /// hidden. The bounds start at 0, so they always include the origin.
    /// </summary>
    private void SplitMesh(GameObject objMesh)
    {

        float xMax = 0;
        float xMin = 0;
        float yMax = 0;
        float yMin = 0;

        MeshFilter MF = objMesh.GetComponent<MeshFilter>();
        MeshRenderer MR = objMesh.GetComponent<MeshRenderer>();
        Mesh M = MF.mesh;
        Vector3[] verticesN = M.vertices;
        Vector3[] normalsN = M.normals;
        Color[] colorsN = M.colors;

        for (int j = 0; j < M.subMeshCount; j++)
        {
            int[] trianglesN = M.GetTriangles(j);
            for (int i = 0; i < trianglesN.Length; i += 3)
            {
                var vertices = new Vector3[3];
                var normals = new Vector3[3];
                Color[] colors = new Color[3];
                var newV = Vector3.zero;
                for (int n = 0; n < 3; n++)
                {
                    var ind = trianglesN[i + n];
                    vertices[n] = verticesN[ind];
                    normals[n] = normalsN[ind];
                    colors[n] = colorsN[ind];
                    newV += verticesN[ind];


                    if (vertices[n].x > xMax)
                    {
                        xMax = vertices[n].x;
                    }
                    if (vertices[n].x < xMin)
                    {
                        xMin = vertices[n].x;
                    }
                    if (vertices[n].y > yMax)
                    {
                        yMax = vertices[n].y;
                    }
                    if (vertices[n].y < yMin)
                    {
                        yMin = vertices[n].y;
                    }
                }
                newV /= 3;

                for (int n = 0; n < 3; n++)
                {
                    vertices[n] -= newV;
                }

                var triangulated = new Mesh();
                triangulated.vertices = vertices;
                triangulated.normals = normals;
                triangulated.colors = colors;

                triangulated.triangles = vertOrder;

                GameObject o = new GameObject("Triangle " + i / 3);
                o.transform.position = newV;
                o.transform.parent = this.polyImage.transform;
                o.transform.localPosition = newV;
                o.transform.localScale = Vector3.one * 1;
                o.AddComponent<MeshRenderer>().material = MR.materials[j];

                var ff = o.AddComponent<MeshFilter>();
                ff.mesh = triangulated;
                // The material of each submesh's first triangle becomes polygonMaterial, so the
                // last submesh's material wins.
                if (i == 0) polygonMaterial = MR.materials[j];
            }
        }
        MR.enabled = false;

        // The sign flip swaps the roles of min and max, but Abs below keeps the width and height
        // positive.
        xMax *= -objMesh.transform.localScale.x;
        xMin *= -objMesh.transform.localScale.x;
        yMax *= -objMesh.transform.localScale.y;
        yMin *= -objMesh.transform.localScale.y;

        float realWidth = Mathf.Abs(xMax - xMin);
        float realHeight = Mathf.Abs(yMax - yMin);
        float ratioReal = realWidth / realHeight;

        float ratioBounds = imageBounds.rect.width / imageBounds.rect.height;
        // Treats 800 UI units as the full camera height when converting the rect to world units.
        float boundsWidth = imageBounds.rect.width / (800 / cameraHeight);
        float boundsHeight = imageBounds.rect.height / (800 / cameraHeight);
        float scaleValue;
        // A model wider than the bounds fits by width, otherwise by height, so the scale reduces
        // to bounds / real size. For example, a 4×2 model in a 3×3 area gives 0.75.
        if (ratioReal > ratioBounds)
        {
            scaleValue = cameraWidth / realWidth * (boundsWidth / cameraWidth);
        }
        else
        {
            scaleValue = cameraHeight / realHeight * (boundsHeight / cameraHeight);
        }
        objMesh.transform.localScale = objMesh.transform.localScale * scaleValue;
        objMesh.transform.position = new Vector3(realWidth / 2 * scaleValue - xMin * scaleValue, -(realHeight / 2 * scaleValue - yMin * scaleValue) + imageBounds.position.y, objMesh.transform.position.z);
    }

    /// <summary>
    /// Sums the stars of every level before pack packId, skipping negative values. For example,
    /// packId 2 with 12 per pack covers levels 0 to 23.
    /// </summary>
    public int GetStarCount(int packId)
    {
        int stars = 0;
        for (int i = 0; i < packId * levelPackSize; i++)
        {
            if (levelData[i] > 0) stars += levelData[i];
        }
        return stars;
    }

    void UpdateSeparators()
    {
        for (int i = 0; i < separatorScript.Count; i++)
        {
            separatorScript[i].UpdateValues();
        }
    }

    /// <summary>
    /// The flag is read from the toggle's new state, so the SetActive call must come first.
    /// </summary>
    public void ToggleSounds()
    {
        objSoundToggle.SetActive(!objSoundToggle.activeInHierarchy);
        CommonScript.sounds = !objSoundToggle.activeInHierarchy;
        CommonScript.i.SaveBool("sounds", CommonScript.sounds);
        if (CommonScript.sounds)
            CommonScript.i.playMusic();
        else
            CommonScript.i.StopMusic();
    }

    /// <summary>
    /// Hides buttons and separators outside the world-space band from -activeH to activeH + 3. For
    /// example, an orthographic size of 5.33 gives a band of -6.4 to 9.4.
    /// </summary>
    public void UpdateMenuItems()
    {
        activeH = gameCamera.orthographicSize * 1.2f;
        for (int i = 0; i < menuBtns.Length; i++)
        {
            if (menuBtns[i].transform.position.y > activeH + 3)
            {
                menuBtns[i].SetActive(false);
            }
            else if (menuBtns[i].transform.position.y < -activeH)
            {
                menuBtns[i].SetActive(false);
            }
            else
            {
                menuBtns[i].SetActive(true);
            }
        }
        for (int i = 0; i < separatorScript.Count; i++)
        {
            if (separatorScript[i].transform.position.y > activeH + 3)
            {
                separatorScript[i].gameObject.SetActive(false);
            }
            else if (separatorScript[i].transform.position.y < -activeH)
            {
                separatorScript[i].gameObject.SetActive(false);
            }
            else
            {
                separatorScript[i].gameObject.SetActive(true);
            }
        }
    }

    public void ShowMoreStars(int value)
    {
        // Replaces the [X] token in the localized text with value.
        txtColor2[5].text = LocalizationManager.i.GetText(LString.MORE_STARS).Replace("[X]", value + "");
        objMoreStars.SetActive(true);
    }

    public void HideMoreStars()
    {
        objMoreStars.SetActive(false);
    }
    public void ShowQuit()
    {
        objQuit.SetActive(true);
    }

    public void HideQuit()
    {
        objQuit.SetActive(false);
    }

    public void Quit()
    {
        Application.Quit();
    }
}
