/*
 * Drives one level button in a level grid, reading all its state from the shared PolygonObject
 * controller. SetId must run first, because it stores the controller, spawns the level's preview
 * object and calls UpdateStatus. UpdateStatus shows a number, a lock or the preview, depending on
 * levelData, and recolors the button with the theme. A click either starts the level or reports
 * the missing stars, and AnimateComplete plays a reveal on the preview when the button is enabled
 * with animate set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class LevelBtn : MonoBehaviour
{
	public Image[] btnFrame;
	private PolygonObject gameController;
	public int id;
	public int data;
	public Transform levelImagePos;
	public Text levelNum;
	private GameObject objImage;
	public Image imgLock;
	public Sprite[] imgStar;
	public Image[] objStar;
	[HideInInspector]
	public bool animate;
	public Animator animator;
	private Vector3 defaultRot;

	void Awake() {
		// Captured once so that Update can pin the second frame image to this rotation on every
		// frame.
		defaultRot = btnFrame[1].transform.localEulerAngles;
	}

	void Update() {
		btnFrame[1].transform.localEulerAngles = defaultRot;
	}

	void OnEnable() {
		if (animate) {
			StartCoroutine(AnimateComplete());
		}
	}

	public void SetId(int _id, GameObject _objImage, PolygonObject _controller, int _data) {
		gameController = _controller;
		id = _id;
		data = _data;
		// The copy is parented under levelImagePos, turned 180 degrees about Y and scaled to 35
		// times its prefab scale.
		objImage = Instantiate<GameObject> (_objImage, Vector3.zero, Quaternion.Euler (0f, 180f, 0f), levelImagePos);
		objImage.transform.localPosition = Vector3.zero;
		objImage.transform.localScale = objImage.transform.localScale * 35;
		UpdateStatus();
	}

	public void Clicked() {
		// A drag of more than 50 units counts as scrolling, not as a click.
		if (gameController.dragDelta > 50f) {
			return;
		}
		if (gameController.levelData [id] == -1) {
			// For a locked level with id 25 and pack size 20, group is 1, so the shortfall is
			// separator 0's target stars minus GetStarCount(1).
			int group = id / gameController.levelPackSize;
			gameController.ShowMoreStars(gameController.separatorScript [group - 1].targetStars - gameController.GetStarCount(group));
		} else {
			objImage.GetComponent<MeshRenderer>().material = gameController.defaultObjectMaterial;
			gameController.StartLevel (id);
		}
	}

	public void UpdateStatus() {
		// A levelData value of 0 means open but unplayed, -1 means locked, and any other value
		// shows the preview. The same value is the filled star count, so 2 fills stars 0 and 1.
		if (gameController.levelData [id] == 0) {
			objImage.SetActive (false);
			levelNum.gameObject.SetActive (true);
			levelNum.text = (id + 1).ToString ();
			imgLock.gameObject.SetActive (false);
		} else if (gameController.levelData [id] == -1) {
			objImage.SetActive (false);
			levelNum.gameObject.SetActive (false);
			imgLock.gameObject.SetActive (true);
		} else {
			objImage.SetActive (true);
			levelNum.gameObject.SetActive (false);
			imgLock.gameObject.SetActive (false);
		}
		SetStars (gameController.levelData [id]);
		UpdateTheme ();
	}

	private void SetStars(int cnt) {
		for (int i = 0; i < 3; i++) {
			objStar [i].sprite = imgStar [(i < cnt) ? 1 : 0];
		}
	}

	public void UpdateTheme() {
		btnFrame [0].color = gameController.themeColor2;
		btnFrame [1].color = gameController.themeColor2;
		imgLock.color = gameController.themeColor2;
		levelNum.color = gameController.themeColor2;
		for (int i = 0; i < 3; i++) {
			objStar [i].color = gameController.themeColor2;
		}
	}

	public void SetGold() {
		btnFrame [0].color = gameController.colorGold[gameController.preset];
		btnFrame [1].color = gameController.colorGold[gameController.preset];
		imgLock.color = gameController.colorGold[gameController.preset];
		levelNum.color = gameController.colorGold[gameController.preset];
		for (int i = 0; i < 3; i++) {
			objStar [i].color = gameController.colorGold[gameController.preset];
		}
	}

	public IEnumerator AnimateComplete() {
		MeshRenderer objRenderer = objImage.GetComponent<MeshRenderer> ();
		objRenderer.material = gameController.animObjectMaterial;
		objRenderer.material.SetColor ("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0f));
		yield return new WaitForSeconds (0.3f);
		gameObject.GetComponent<Animator>().Play("Pressed", 0);
		yield return new WaitForSeconds (0.2f);
		animate = false;
		float time = 0f;
		// Tint alpha rises from 0 to 0.5 over two seconds. time is clamped to 2 so that the last
		// frame lands exactly on 0.5.
		while (time < 2f) {
			time+=Time.deltaTime;
			if (time > 2f) {
				time = 2f;
			}
			objRenderer.material.SetColor ("_TintColor", new Color(0.5f, 0.5f, 0.5f, time / 4f));
			yield return null;
		}
		objImage.GetComponent<MeshRenderer>().material = gameController.defaultObjectMaterial;
	}
}
