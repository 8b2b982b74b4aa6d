/*
 * Shows a level pack's star progress and unlocks the pack once its target is reached. Locking is
 * tracked in the controller's levelData: the pack's first slot holding -1 means locked, and
 * unlocking sets all its slots to 0 and saves. Text and images are tinted with themeColor2. The
 * three-argument UpdateValues must run first, because the parameterless overload reuses the
 * controller, id and target it stores.
 */
using UnityEngine;
using UnityEngine.UI;

public class Separator : MonoBehaviour
{
	[HideInInspector]
	public PolygonObject gameController;
	public Text txt;
	[HideInInspector]
	public int targetStars;
	[HideInInspector]
	public int id;

	public Image[] images;

	// Start is called before the first frame update
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void UpdateValues(int _id, int _target, PolygonObject _controller)
	{
		gameController = _controller;
		id = _id;
		targetStars = _target;
		int starCount = gameController.GetStarCount(id);

		// Once the target is exceeded only the count is shown, so 12 stars against a target of 10
		// gives "12", while exactly 10 gives "10/10".
		if (starCount > targetStars)
		{
			txt.text = starCount.ToString();
		}
		else
		{
			txt.text = starCount + "/" + targetStars;
		}

		// For id 2 with levelPackSize 10, the pack is locked when levelData[20] is -1.
		if (starCount >= targetStars && gameController.levelData[id*gameController.levelPackSize] == -1)
		{
			UnlockPack();
		}

		txt.color = gameController.themeColor2;
		for (int x = 0; x < images.Length; x++)
		{
			images[x].color = gameController.themeColor2;
		}
	}

	/// <summary>
	/// Uses the fields set by the three-argument overload; if that has not run, gameController is
	/// still null.
	/// </summary>
	public void UpdateValues()
	{
		int starCount = gameController.GetStarCount(id);

		if (starCount > targetStars)
		{
			txt.text = starCount.ToString();
		}
		else
		{
			txt.text = starCount + "/" + targetStars;
		}

		if (starCount >= targetStars && gameController.levelData[id* gameController.levelPackSize] == -1)
		{
			UnlockPack();
		}

		UpdateTheme();
	}

	private void UnlockPack()
	{
		// Clears slots from id*size up to (id+1)*size, not including the end, so id 2 with size 10
		// sets 20 through 29.
		for (int i = id * gameController.levelPackSize; i < ((id + 1) * gameController.levelPackSize); i++)
		{
			gameController.levelData[i] = 0;
		}
		gameController.SaveLevelData();
	}

	public void UpdateTheme()
	{
		txt.color = gameController.themeColor2;
		for (int i = 0; i < images.Length; i++)
		{
			images[i].color = gameController.themeColor2;
		}
	}
}
