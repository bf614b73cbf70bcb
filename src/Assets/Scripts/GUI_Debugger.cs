/*
 * Writes text to the log, either prefixed with game time and level name, or bare.
 */
using UnityEngine;

public class GUI_Debugger
{
    public static void PrintScreen(string text)
    {
        Debug.Log(string.Format("[{0:0.00}s {1}] {2}", Time.time, Application.loadedLevelName, text));
    }

    public static void PrintScreenNoExtraData(string text)
    {
        Debug.Log(text);
    }
}
