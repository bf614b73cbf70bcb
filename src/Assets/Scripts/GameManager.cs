/*
 * Holds the game's running state: score and lives on the single instance, and static flags and
 * lists that scene code reads and writes between scenes. Awake publishes the instance and builds
 * the inactive exit screen, so helpers using instance or ExitScreen work only after the component
 * is added. GetNextArcadeScene picks the following scene from VideoImporter's list and sends redo
 * scenes ahead of the last one.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// a component of the game's scene: the game's state, score and lives
[RequireComponent(typeof(AudioSource))]
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; IncreaseScore, the beeps and SaveGame all go through it.
    /// </summary>
    public static GameManager instance;

    public enum GameMode
    {
        HOME_MODE,
        Arcade,
        PlayingTahoma
    }

    public enum Diffculty
    {
        CADET,
        CAPTAIN,
        ACE
    }

    public class Pickup
    {
        public string type;
        public bool PickedUp = false;
    }

    public string GameOverScene = "GameOver";
    public int Lives = 3;
    public int Score = 0;
    public AudioClip GoodMoveBeep = new AudioClip { name = "GoodMoveBeep" };
    public AudioClip BadMoveBeep = new AudioClip { name = "BadMoveBeep" };

    public static GameMode CurrentGameMode = GameMode.HOME_MODE;
    public static Diffculty CurrentDiffculty = Diffculty.CAPTAIN;

    public static string CurrentSceneName;
    public static GameObject CurrentVideoClip;
    public static bool buttonPressed = false;
    public static bool DoingAutoPlay = false;
    public static bool DoingGameOver = false;
    public static string OriginalSceneForAlt;
    public static bool Doing_AltScene = false;
    public static bool DoingSkipScene = false;
    public static string SkipSceneVideoClip;
    public static string GameOverVideoClip;
    public static string CheckPtScene;
    public static bool DoingReDoList = false;
    public static List<string> ReDoList = new List<string>();
    public static bool ForceReplayOfLastScene = false;
    public static bool PassedLastScene = false;
    public static Dictionary<string, bool> FlippedScenes = new Dictionary<string, bool>();
    public static Dictionary<string, int> EnergizeActions = new Dictionary<string, int>();
    public static List<Pickup> InGamePickups = new List<Pickup>();

    // options
    public static bool ShowingMoveGuide = true;
    public static bool ShowingArcadeCabient = false;

    public static GameObject ExitScreen;

    // the furthest scene reached in the scene list's order
    public static int ArcadeSceneIndex = -1;

    public void Awake()
    {
        instance = this;
        // Created in Awake, not Start, so it exists as soon as the component is added; once
        // active, the host's frame loop stops.
        ExitScreen = new GameObject("ExitScreen");
        ExitScreen.SetActive(false);
    }

    public static void IncreaseScore(int points)
    {
        instance.Score += points;
    }

    public static void TriggerGoodMoveBeep()
    {
        instance.PlayBeep(instance.GoodMoveBeep);
    }

    public static void TriggerBadMoveBeep()
    {
        instance.PlayBeep(instance.BadMoveBeep);
    }

    void PlayBeep(AudioClip beep)
    {
        // RequireComponent ensures an AudioSource is present; each beep replaces the clip before
        // playing.
        AudioSource source = GetComponent<AudioSource>();
        source.clip = beep;
        source.Play();
    }

    // the next scene in the list's order; the failed scenes are played again before the last one
    public static string GetNextArcadeScene()
    {
        if (ForceReplayOfLastScene)
        {
            return CurrentSceneName;
        }

        List<VideoImporter.SceneData> scenes = VideoImporter.Scenes;
        // FindIndex gives -1 for an unknown name, so Max keeps the furthest index reached: with
        // ArcadeSceneIndex 4 and the current scene at index 2, next is 5.
        int next = System.Math.Max(ArcadeSceneIndex, scenes.FindIndex(s => s.name == CurrentSceneName)) + 1;

        // The last scene, index Count - 1, is held back while redo scenes remain: with 10 scenes
        // and next 9, the index becomes 8 and the first redo scene is returned, so the next call
        // computes 9 again.
        if (next >= scenes.Count - 1 && ReDoList.Count > 0)
        {
            ArcadeSceneIndex = next - 1;
            DoingReDoList = true;
            return ReDoList[0];
        }

        ArcadeSceneIndex = next;
        // Past the list's end the sentinel GAME_COMPLETE is returned, which CreateNextScene turns
        // into loading the game-over level.
        return next < scenes.Count ? scenes[next].name : "GAME_COMPLETE";
    }

    public static void SaveGame()
    {
        File.WriteAllLines(Path.Combine(VideoImporter.DataFolder, "savegame.txt"), new string[] {
            CurrentSceneName, instance.Score.ToString(), instance.Lives.ToString(), CurrentDiffculty.ToString() });
    }

    public static void PickUpItem(string type)
    {
        // The type must match a pickup registered by VideoImporter.Start; the first match is
        // marked.
        InGamePickups.Find(p => p.type == type).PickedUp = true;
    }

    // stops the scene
    public static void OpenExitScreen(bool missedTreasures)
    {
        ExitScreen.SetActive(true);
        GUI_Debugger.PrintScreen(missedTreasures ? "Exit screen: a treasure was missed" : "Exit screen");
    }
}
