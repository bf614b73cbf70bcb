// The host's part, and no more: what Unity's scene and the player would do. It creates the objects of
// the game's scene, sets the menus' choices from the arguments, runs frames at a fixed rate and gives
// the player's lines from standard input: "SECONDS KEY" (up, down, left, right, attack, pressed for one
// frame at that time), and "SECONDS pause", "SECONDS resume", "SECONDS seek MS" on the playing clip.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
    const float FrameTime = 1f / 30f;

    static readonly Dictionary<string, KeyCode> Keys = new Dictionary<string, KeyCode>
    {
        ["up"] = KeyCode.UpArrow, ["down"] = KeyCode.DownArrow, ["left"] = KeyCode.LeftArrow,
        ["right"] = KeyCode.RightArrow, ["attack"] = KeyCode.Space,
    };

    // [--data FOLDER] [--game DRAGONS_LAIR_1|DRAGONS_LAIR_2|SPACE_ACE] [--difficulty CADET|CAPTAIN|ACE]
    // [--mode HOME_MODE|Arcade|PlayingTahoma] [--scene-list] [--autoplay] [--timing-list]
    static void Main(string[] args)
    {
        string Option(string name, string fallback)
        {
            int i = Array.IndexOf(args, name);
            return i >= 0 ? args[i + 1] : fallback;
        }

        Define.androidDataPath = Option("--data", Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets"));
        Application.streamingAssetsPath = Define.androidDataPath;
        Define.CurrentGame = Enum.Parse<Define.CurrentGameType>(Option("--game", "DRAGONS_LAIR_1"));
        GameManager.CurrentDiffculty = Enum.Parse<GameManager.Diffculty>(Option("--difficulty", "CAPTAIN"));
        GameManager.CurrentGameMode = Enum.Parse<GameManager.GameMode>(Option("--mode", "HOME_MODE"));
        VideoImporter.DoingXMLSceneList = args.Contains("--scene-list");
        GameManager.DoingAutoPlay = VideoQuestXMLMaker.DoingAutoPlay = args.Contains("--autoplay");
        bool timingList = args.Contains("--timing-list");

        var lines = Console.In.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Select(words => (time: float.Parse(words[0], CultureInfo.InvariantCulture), words))
            .OrderBy(line => line.time);
        var player = new Queue<(float time, string[] words)>(lines);

        Application.LoadLevel(timingList ? "Build_TimingListScene" : "Game");
        string level = Application.loadedLevelName;
        new GameObject("GameManager").AddComponent<GameManager>();
        if (timingList)
        {
            new GameObject("UI Root").AddComponent<VideoQuestXMLMaker>();
        }
        new GameObject("VideoImporter").AddComponent<VideoImporter>();

        while (true)
        {
            Input.keys.Clear();
            while (player.Count > 0 && player.Peek().time <= Time.time)
            {
                Give(player.Dequeue().words);
            }
            Host.RunFrame(FrameTime);

            if (Application.loadedLevelName != level)
            {
                Console.WriteLine("Level loaded: " + Application.loadedLevelName);
                break;
            }
            if (GameManager.ExitScreen.activeSelf || !Host.Objects.Select(o => o.GetComponent<MediaPlayerCtrl>())
                .Any(video => video != null && video.GetCurrentState() != MediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR))
            {
                break;
            }
        }
        Console.WriteLine("Score: " + GameManager.instance.Score + ", lives left: " + GameManager.instance.Lives);
    }

    static GeneralPlayVideoClip PlayingClip()
    {
        return Host.Objects.Select(o => o.GetComponent<GeneralPlayVideoClip>()).LastOrDefault(clip => clip != null);
    }

    static void Give(string[] line)
    {
        switch (line[1])
        {
            case "pause": PlayingClip().ForcePauseVideo(); break;
            case "resume": PlayingClip().ForceUnPauseVideo(); break;
            case "seek": PlayingClip().JumpVideo(int.Parse(line[2])); break;
            default: Input.keys.Add(Keys[line[1]]); break;
        }
    }
}
