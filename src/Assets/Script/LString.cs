/*
 * Holds the string keys passed to LocalizationManager.GetText. Each must equal an id in the
 * localized text resource, or GetText returns an empty string.
 */
using UnityEngine;


public class LString
{
	public static string LANG_ID = "lang_id";
	public static string TAP_TO_CONTINUE = "TAP_TO_CONTINUE";
	public static string LEVEL = "LEVEL";
	public static string QUIT = "QUIT";
	public static string YES = "YES";
	public static string NO = "NO";
	public static string WELL_DONE = "WELL_DONE";
	public static string NEXT = "NEXT";
	public static string MORE_STARS = "MORE_STARS";
	public static string HELP = "HELP";
}
