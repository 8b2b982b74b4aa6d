/*
 * Holds the game's audio and settings in one place. Awake starts localization from the device
 * language, caches the AudioSources, then reads or seeds preferences and starts music if sound is
 * on. Element 0 of audioSource plays the looping music and element 1 plays one-shot effects, and
 * both are gated by the static sounds flag.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CommonScript : MonoBehaviour {
	public AudioClip menuMusic;
	public AudioClip[] audioClips;

	private static CommonScript instance;
	[HideInInspector]
	public int language;
	[HideInInspector]
	public AudioSource[] audioSource;

	/// <summary>
	/// Finds the object named Common by name when this is accessed before Awake has assigned
	/// instance.
	/// </summary>
	public static CommonScript i
	{
		get
		{
			if (instance == null)
				instance = GameObject.Find ("Common").GetComponent<CommonScript>();
			return instance;
		}
	}

	void Awake() {
		LocalizationManager.i.init (LocalizationManager.GetApplicationSystemLanguage ().ToString());
		audioSource = GetComponents<AudioSource>();
		instance = this;
		InitData ();
	}

	public static bool sounds = true;

	public void InitData() {
		// Unless the Initialized preference reads 1, defaults are written here: sound on and theme
		// 1.
		if (!GetBool ("Initialized")) {
			sounds = true;
			SaveBool ("sounds", sounds);
			PlayerPrefs.SetInt ("theme", 1);
		} else {
			sounds = GetBool ("sounds");
		}
		if (sounds) {
			playMusic ();
		}
	}

	void Update() {
	}

	public void playMusic() {
		if (sounds) {
			if (audioSource [0]) {
				if (!audioSource [0].isPlaying) {
					audioSource [0].Play ();
				}
			} else {
				// If element 0 is missing, the sources are fetched again and the call is retried.
				audioSource = gameObject.GetComponents<AudioSource> ();
				playMusic ();
			}
		}
	}

	public void StopMusic() {
		audioSource [0].Stop ();
	}

	public void playSound(AudioClip clip, float volume) {
		playSound (clip, 1f, volume);
	}

	public void playSound(AudioClip clip, float pitch, float volume) {
		if (sounds) {
			audioSource [1].PlayOneShot (clip, volume);
		}
	}

	public void SaveBool(string name, bool value) {
		PlayerPrefs.SetInt (name, (value) ? 1 : 0);
	}

	/// <summary>
	/// A key that was never saved reads as 0, so an unsaved flag is false.
	/// </summary>
	public bool GetBool(string name) {
		if (PlayerPrefs.GetInt (name) == 1) {
			return true;
		}
		return false;
	}

	private float stagePitch = 1f;

	public static int SND_WIN = 0;

	public void SndWin() {
		playSound(audioClips[SND_WIN], 0.15f);
	}
}
