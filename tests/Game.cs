using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game started as the example starts it: the scene's objects on the shipped data, or on a scene
// list of the test's own, with the frames run by the stand-in's frame loop.
static class Game
{
    /// <summary>
    /// Run rounds seconds to whole frames of 0.05 s, so Run(1.45f) runs 29 frames and Run(0.02f)
    /// runs none.
    /// </summary>
    public const float Frame = 0.05f;
    public static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets");

    public static VideoImporter.ActionData Move(Define.ActionKeyType key)
    {
        // Every move scores 10.
        return new VideoImporter.ActionData { startFrame = 1f, endFrame = 2f, correctKeys = { key }, displayMoves = { key }, score = 10 };
    }

    // a 3 s scene on a shipped clip; each of its actions respawns at the scene and goes on to next
    public static VideoImporter.SceneData Scene(string name, string next, params VideoImporter.ActionData[] actions)
    {
        // This changes the caller's actions. Any GoToSceneOnComplete or GoToSceneOnDeath set on
        // them before this call is overwritten, and a death always replays the same scene.
        foreach (var action in actions)
        {
            action.GoToSceneOnComplete = next;
            action.GoToSceneOnDeath = name;
        }
        // Every scene shares the 3 s clip S01.mp4 and the death clip S01D.mp4, whatever its name.
        return new VideoImporter.SceneData { name = name, clip = "DragonsLair/S01.mp4", clipDuration = 3f, mainDeath = "DragonsLair/S01D.mp4", actions = actions.ToList() };
    }

    // the objects are created; nothing runs until Run
    public static void Start(Define.CurrentGameType game, VideoImporter.SceneData[] scenes = null, string level = "Game")
    {
        Application.LoadLevel(level);
        Host.RunFrame(0f);
        // GameManager and the other classes below keep static state from test to test, so each
        // start resets it. Tests also run one at a time for the same reason.
        GameManager.CurrentSceneName = null;
        GameManager.ReDoList.Clear();
        GameManager.FlippedScenes.Clear();
        GameManager.EnergizeActions.Clear();
        GameManager.InGamePickups.Clear();
        GameManager.DoingReDoList = GameManager.ForceReplayOfLastScene = GameManager.DoingAutoPlay = false;
        GameManager.ArcadeSceneIndex = -1;
        GameManager.CurrentGameMode = GameManager.GameMode.HOME_MODE;
        GameManager.CurrentDiffculty = GameManager.Diffculty.CAPTAIN;
        VideoImporter.DoingXMLSceneList = VideoImporter.playingReverse = false;
        AchievementsMananger.Completed.Clear();
        Define.bumblingIntact = Define.infantalizedIntact = Define.goGoAceIntact = Define.butterflyIntact = true;
        Define.CurrentGame = game;
        Define.androidDataPath = Shipped;
        if (scenes != null)
        {
            // A scene list gets its own temporary folder with copies of the shipped clips, so the
            // XML never lands in the shipped data.
            Define.androidDataPath = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(Define.androidDataPath, "DragonsLair"));
            foreach (string clip in Directory.GetFiles(Path.Combine(Shipped, "DragonsLair")))
                File.Copy(clip, Path.Combine(Define.androidDataPath, "DragonsLair", Path.GetFileName(clip)));
            // The file is named after the enum value, for example DRAGONS_LAIR_1.xml.
            using (var file = File.Create(Path.Combine(Define.androidDataPath, game + ".xml")))
                new XmlSerializer(typeof(List<VideoImporter.SceneData>)).Serialize(file, scenes.ToList());
        }
        new GameObject("GameManager").AddComponent<GameManager>();
        if (level == "Build_TimingListScene")
            new GameObject("UI Root").AddComponent<VideoQuestXMLMaker>();
        new GameObject("VideoImporter").AddComponent<VideoImporter>();
    }

    public static void Run(float seconds)
    {
        // Math.Round absorbs float error. For example, 0.35f / 0.05f is not exactly 7.
        for (int i = 0; i < Math.Round(seconds / Frame); i++)
            Host.RunFrame(Frame);
    }

    public static void Press(KeyCode key)
    {
        // The key is held for exactly one frame. A press also moves every clock on by 0.05 s.
        Input.keys.Add(key);
        Host.RunFrame(Frame);
        Input.keys.Clear();
    }

    // the clips playing, by their objects' names
    public static string Playing => string.Join(", ", Host.Objects.Where(o => o.GetComponent<GeneralPlayVideoClip>() != null).Select(o => o.name));

    public static VideoController Controller => GameManager.CurrentVideoClip.GetComponent<VideoController>();

    public static void StopClips()
    {
        foreach (var obj in Host.Objects.Where(o => o.GetComponent<GeneralPlayVideoClip>() != null))
            UnityEngine.Object.Destroy(obj);
        // The zero-length frame lets the destroys take effect without moving any clip's clock.
        Host.RunFrame(0f);
    }

    // plays the scene alone; with a key, pressed in its window at 1.45 s; then runs the seconds after
    public static string PlayScene(string scene, KeyCode? key, float after)
    {
        // The previous clips are removed first, so only this scene shows up in Playing.
        StopClips();
        VideoImporter.CreateNextScene(scene);
        Run(1.5f);
        if (key != null)
            Press(key.Value);
        Run(after);
        return Playing;
    }
}
