/*
 * Fills the Text component on the same object in Awake with the string LocalizationManager returns
 * for StringID. Literal "\n" sequences become line breaks, and the casing chosen in caseType is
 * applied.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public enum CASE_TYPE
{
	UPPER_FIRST = 1,
	LOWER = 2,
	UPPER = 3,
	UNFORMATTED = 4
}

public class SetLocalizedText : MonoBehaviour
{
	public string StringID;
	public CASE_TYPE caseType = CASE_TYPE.UPPER_FIRST;
	int lastLang;

	private void Awake()
	{
		LocalizeText();
	}

	void OnEnable()
	{
		
	}

	void LocalizeText()
	{
		if (caseType == CASE_TYPE.UPPER_FIRST)
		{
			// Lowercasing comes first because ToTitleCase leaves all-caps words unchanged; each
			// word is then capitalized under the current thread culture.
			GetComponent<Text>().text = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(LocalizationManager.i.GetText(StringID).Replace("\\n", "\n").ToLower());
		}
		else if (caseType == CASE_TYPE.UPPER)
		{
			GetComponent<Text>().text = LocalizationManager.i.GetText(StringID).Replace("\\n", "\n").ToUpper();
		}
		else if (caseType == CASE_TYPE.LOWER)
		{
			GetComponent<Text>().text = LocalizationManager.i.GetText(StringID).Replace("\\n", "\n").ToLower();
		}
		else
		{
			// UNFORMATTED, and any value outside the listed cases, ends up here.
			GetComponent<Text>().text = LocalizationManager.i.GetText(StringID).Replace("\\n", "\n");
		}
	}
}
