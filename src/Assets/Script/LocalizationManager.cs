/*
 * Loads every language's strings from one XML resource into per-language dictionaries and answers
 * lookups for the chosen language. init must run before any lookup, because it creates the
 * dictionary that initStrings fills. It then maps a Unity language name such as German to a code,
 * and any unlisted name falls back to en.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class LocalizationManager {
	public static LocalizationManager instance;
	string[] languages = new string[]{"en", "de", "fr", "es", "pt", "it", "ru"};
	private Dictionary<string, string> unityLanguages = new Dictionary<string, string>();
	private string _currentLanguage = "en";

	Dictionary <string, Dictionary<string, string>> localizedContent = null;

	public static LocalizationManager i
	{
		get
		{
			if (instance == null)
				instance = new LocalizationManager();
			return instance;
		}
	}

	public LocalizationManager() {
		unityLanguages.Add ("English", "en");
		unityLanguages.Add ("German", "de");
		unityLanguages.Add ("French", "fr");
		unityLanguages.Add ("Spanish", "es");
		unityLanguages.Add ("Portuguese", "pt");
		unityLanguages.Add ("Italian", "it");
		unityLanguages.Add ("Russian", "ru");
		// Slovak is mapped to the English strings.
		unityLanguages.Add ("Slovak", "en");
	}

	public string GetText(string ID) {
		try {
			Debug.Log ("ID " + ID);
			// A missing language or id returns an empty string instead of throwing.
			return localizedContent[_currentLanguage][ID];
		} catch (KeyNotFoundException) {
			Debug.Log ("ID " + ID);
			return "";
		}
	}

	public void initStrings() {
		XmlSerializer serializer = new XmlSerializer(typeof(XMLLocalizedStringContainer));
		TextAsset asset = Resources.Load("localized_texts/LStrings") as TextAsset;
		Stream stream = new MemoryStream(asset.bytes, false);
		XMLLocalizedStringContainer str = serializer.Deserialize(stream) as XMLLocalizedStringContainer;
		stream.Close();

		//Load languages strings
		for (int i = 0; i < languages.Length; i++) {
			Dictionary <string, string> temp = new Dictionary<string,string>();
			string lang = languages[i];
			for (int j = 0; j < str.xmlLocalizedStringNodes.Count; j++) {
				// Reads the node's field named after the language code by reflection, so each
				// entry in languages needs a matching field. A duplicate id makes Add throw.
				string newStr =(string)str.xmlLocalizedStringNodes[j].GetType().GetField(lang).GetValue(str.xmlLocalizedStringNodes[j]);
				temp.Add(str.xmlLocalizedStringNodes[j].id, newStr);
			}
			localizedContent.Add(lang, temp);
		}
	}

	public static SystemLanguage GetApplicationSystemLanguage() {
		string lang = "English";
		try {
			//To get the AndroidJavaObject Locale.getDefault(); and Locale.US
			AndroidJavaClass cls_Locale = new AndroidJavaClass("java/util/Locale");
			AndroidJavaObject objLocale = cls_Locale.CallStatic<AndroidJavaObject>("getDefault");
			AndroidJavaObject objLocale_US = cls_Locale.GetStatic<AndroidJavaObject>("US");
			// Gets the default locale's language name written in US English, such as German, so
			// that Enum.Parse can match it to a SystemLanguage name.
			lang = objLocale.Call<string>("getDisplayLanguage", objLocale_US);
		} catch {
			// If any of the Java calls fails, for example when not running on Android, Unity's
			// reported system language is used instead.
			return Application.systemLanguage;
		}
		SystemLanguage lg;
		try {
			lg = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), lang);
		} catch {
			// A name with no matching SystemLanguage member becomes Unknown, which init then maps
			// to en.
			lg = SystemLanguage.Unknown;
		}
		return lg;
	}

	public void init(string currentLanguage) {
		localizedContent = new Dictionary<string, Dictionary<string, string>>();
		initStrings ();
		string lang = "";
		if (unityLanguages.TryGetValue (currentLanguage, out lang)) {
			_currentLanguage = lang;
		} else {
			_currentLanguage = "en";
		}
	}
}
