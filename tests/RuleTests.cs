/*
 * Checks the separate rules that the features rest on: which inputs count as moves, action windows
 * and death clips, respawn and game over, difficulty filters, arcade replays, pickups, Space Ace
 * routing and scene-name roots. Each test builds a scene list with Game.Scene and Game.Move. It
 * then either plays scenes through Game.PlayScene or restarts them with
 * VideoImporter.CreateNextScene and inspects the VideoController and GameManager statics after a
 * frame. Where the outcome can be one of several scenes, as in Space Ace routing, the assertion
 * accepts any of them.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Key = Define.ActionKeyType;
using Level = GameManager.Diffculty;

// the rules that the features rest on
public class RuleTests
{
    /// <summary>
    /// The name of the object playing the mainDeath clip that Game.Scene gives every scene.
    /// </summary>
    const string Death = "CurrentVideoClip_DragonsLair/S01D.mp4";

    [Fact]
    public void ArrowsDPadStickAndJoystickButtonsAreMoves()
    {
        // Six actions, one per input kind, with 0.2 s windows every 0.3 s: the first at 0.3–0.5
        // and the last at 1.8–2.0.
        var actions = new[] { Key.UP, Key.DOWN, Key.LEFT, Key.RIGHT, Key.ATTACK, Key.ATTACK }.Select((key, i) =>
        {
            var action = Game.Move(key);
            action.startFrame = 0.3f * i + 0.3f;
            action.endFrame = action.startFrame + 0.2f;
            return action;
        });
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] { Game.Scene("A", "GAME_COMPLETE", actions.ToArray()) });
        // 7 frames land inside the first window; each loop pass then advances 0.3 s, one window
        // per axis.
        Game.Run(0.35f);
        foreach (var (axis, value) in new[] { ("Vertical", 1f), ("Vertical_DPAD", -1f), ("Horizontal", -1f), ("Horizontal_DPAD", 1f) })
        {
            // Each axis is held for a single frame and then cleared, so it counts as one press.
            Input.axes[axis] = value;
            Game.Run(0.05f);
            Input.axes.Clear();
            Game.Run(0.25f);
        }
        // The two joystick buttons fall in the two ATTACK windows; after all six inputs the scene
        // is still A.
        Game.Press(KeyCode.JoystickButton0);
        Game.Run(0.25f);
        Game.Press(KeyCode.JoystickButton16);
        Assert.Equal(50, GameManager.instance.Score);
        Assert.Equal("A", Game.Playing);
    }

    [Fact]
    public void MoveOutsideItsWindowOnlyBeepsAndEachDeathPlaysItsClip()
    {
        var perKey = Game.Move(Key.UP);
        perKey.deathKeys.Add(Key.DOWN);
        // Indexed by ActionKeyType: seven entries for NONE to ANY, so index 2, DOWN, names
        // S03.mp4.
        perKey.deathKeyVideos.AddRange(new[] { "NO_CLIP", "NO_CLIP", "DragonsLair/S03.mp4", "NO_CLIP", "NO_CLIP", "NO_CLIP", "NO_CLIP" });
        perKey.deathClip = "DragonsLair/S02D.mp4";
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] { Game.Scene("A", "B", perKey), Game.Scene("B", "GAME_COMPLETE", Game.Move(Key.UP)) });
        Game.Run(0.5f);
        // At 0.5 s the 1–2 window has not opened, so the press only beeps and A keeps playing.
        Game.Press(KeyCode.DownArrow);
        Assert.Equal("A", Game.Playing);
        Assert.Equal("BadMoveBeep", GameManager.instance.GetComponent<AudioSource>().clip.name);

        Assert.Equal("CurrentVideoClip_DragonsLair/S03.mp4", Game.PlayScene("A", KeyCode.DownArrow, 0.1f));
        // LEFT is neither a correct key nor in deathKeys, so it gets the action's deathClip.
        Assert.Equal("CurrentVideoClip_DragonsLair/S02D.mp4", Game.PlayScene("A", KeyCode.LeftArrow, 0.1f));
        // With no key, once the window has closed at 1.5 s plus 0.6 s, the scene's mainDeath
        // plays.
        Assert.Equal(Death, Game.PlayScene("B", null, 0.6f));
    }

    [Fact]
    public void DeathRespawnsAtGoToSceneOnDeathUntilTheLastLifeEndsTheGame()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] { Game.Scene("A", "B", Game.Move(Key.UP)), Game.Scene("B", "GAME_COMPLETE", Game.Move(Key.UP)) });
        // Set after Game.Start, which clears it.
        VideoImporter.DoingXMLSceneList = true;
        Game.Run(1.5f);
        Game.Press(KeyCode.DownArrow);
        Game.Run(1.2f);
        Assert.Equal("A", Game.Playing);

        // With one life left, the next wrong key sets DoingGameOver at once; after the death clip
        // the GameOver level loads and achievement 1 is recorded.
        GameManager.instance.Lives = 1;
        Game.Run(1.45f);
        Game.Press(KeyCode.DownArrow);
        Assert.True(GameManager.DoingGameOver);
        Game.Run(1.1f);
        Assert.Equal("GameOver", Application.loadedLevelName);
        Assert.Contains(1, AchievementsMananger.Completed);
    }

    [Fact]
    public void ActionsAreFilteredByDifficulty()
    {
        VideoImporter.ActionData Later(Define.ActionDifficulty difficulty)
        {
            var action = Game.Move(Key.UP);
            action.startFrame = 10f;
            action.endFrame = 11f;
            action.difficulty = difficulty;
            return action;
        }
        // Values in declaration order, ALL to NO_ACE, so (int)mark picks the row of plays and
        // (int)level picks the column.
        var marks = Enum.GetValues<Define.ActionDifficulty>();
        // for each ActionDifficulty in order: whether its action plays at CADET, CAPTAIN, ACE
        string[] plays = { "111", "100", "010", "001", "011", "101", "110" };
        // Each mark gets two scenes, with its action first or between two ALL actions; all windows
        // are at 10–11, so the 0.05 s runs never reach one.
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, marks.SelectMany(mark => new[] {
            Game.Scene("first " + mark, "", Later(mark), Later(Define.ActionDifficulty.ALL)),
            Game.Scene("second " + mark, "", Later(Define.ActionDifficulty.ALL), Later(mark), Later(Define.ActionDifficulty.ALL)) }).ToArray());
        Game.Run(0.05f);
        foreach (var level in Enum.GetValues<Level>())
        {
            GameManager.CurrentDiffculty = level;
            foreach (var mark in marks)
            {
                // For example, NO_CADET is 4, whose row is "011": skipped at CADET, played at
                // CAPTAIN and ACE.
                bool played = plays[(int)mark][(int)level] == '1';
                Game.StopClips();
                VideoImporter.CreateNextScene("first " + mark);
                Game.Run(0.05f);
                // A skipped first action leaves the index at 1.
                Assert.Equal(played ? 0 : 1, Game.Controller.currentActionIndex);
                VideoImporter.CreateNextScene("second " + mark);
                Game.Run(0.05f);
                // Stepping past the first ALL action lands on the marked one if it plays,
                // otherwise on the third.
                Game.Controller.SetupNextActionFrame();
                Assert.Equal(played ? 1 : 2, Game.Controller.currentActionIndex);
            }
        }
    }

    [Fact]
    public void ArcadeFallingPlatformIsReplayedAtOnce()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] {
            Game.Scene("S20 - Falling Platform 9 levels", "B", Game.Move(Key.UP)), Game.Scene("B", "GAME_COMPLETE", Game.Move(Key.UP)) });
        // Set after Game.Start, which resets the mode.
        GameManager.CurrentGameMode = GameManager.GameMode.Arcade;
        Game.Run(1.5f);
        Game.Press(KeyCode.DownArrow);
        Game.Run(1.2f);
        // A failed scene with this name is replayed at once instead of being put on ReDoList.
        Assert.Equal("S20 - Falling Platform 9 levels", Game.Playing);
        Assert.Empty(GameManager.ReDoList);
    }

    [Fact]
    public void DragonsLair2PickupPlaysItsClipAndAMissedTreasureOpensTheExitScreen()
    {
        VideoImporter.ActionData Treasure(string type, Key key)
        {
            // An UP action that also carries a pickup key, type and clip, leading to scene 2 on
            // pickup.
            var action = Game.Move(Key.UP);
            action.pickupKeys.Add(key);
            action.pickupType = type;
            action.PickupClip = "DragonsLair/S02D.mp4";
            action.GoToSceneOnPickup = "2";
            return action;
        }
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_2, new[] { Game.Scene("1", "2", Treasure("Sword", Key.LEFT)), Game.Scene("2", "7", Treasure("Harp", Key.DOWN)) });
        Game.Run(1.5f);
        // LEFT is the Sword's pickup key: its clip plays, and only the first of the two pickups is
        // marked.
        Game.Press(KeyCode.LeftArrow);
        Assert.Equal("CurrentVideoClip_DragonsLair/S02D.mp4", Game.Playing);
        Assert.Equal(new[] { true, false }, GameManager.InGamePickups.Select(p => p.PickedUp));
        Game.Run(1.1f);
        Assert.Equal("2", Game.Playing);

        Game.Run(1.45f);
        // UP instead of the Harp's DOWN misses the treasure: the exit screen opens,
        // butterflyIntact is cleared and no clip is left.
        Game.Press(KeyCode.UpArrow);
        Game.Run(1.6f);
        Assert.True(GameManager.ExitScreen.activeSelf);
        Assert.False(Define.butterflyIntact);
        Assert.Equal("", Game.Playing);
    }

    [Fact]
    public void SpaceAceNextSceneNumbersForEachDifficulty()
    {
        // Each route holds a scene, the difficulty, and the space-separated scenes the test
        // accepts next.
        var routes = new (string scene, Level level, string next)[] {
            ("8", Level.CADET, "16 17"), ("8", Level.CAPTAIN, "12 13"), ("8", Level.ACE, "10 11"), ("12", Level.CAPTAIN, "16 17"),
            ("1101", Level.ACE, "12 13"), ("20", Level.CAPTAIN, "22_JUMP 23_JUMP"), ("20", Level.ACE, "22 23"), ("22_JUMP", Level.CADET, "24") };
        // Scene 24 is appended so the route to it has a scene and it can be played last.
        Game.Start(Define.CurrentGameType.SPACE_ACE, routes.Select(r => Game.Scene(r.scene, "", Game.Move(Key.UP))).Append(Game.Scene("24", "", Game.Move(Key.UP))).ToArray());
        Game.Run(0.05f);
        foreach (var route in routes)
        {
            Game.StopClips();
            GameManager.CurrentDiffculty = route.level;
            VideoImporter.CreateNextScene(route.scene);
            Game.Run(0.05f);
            // TriggerNextClip chooses the next scene at once; no frame runs before
            // CurrentSceneName is read.
            Game.Controller.TriggerNextClip();
            Assert.Contains(GameManager.CurrentSceneName, route.next.Split(' '));
        }
        VideoImporter.CreateNextScene("24");
        Game.Run(0.05f);
        // From 24 the game ends on the GameOver level.
        Game.Controller.TriggerNextClip();
        Assert.Equal("GameOver", Application.loadedLevelName);
    }

    [Fact]
    public void SpaceAceMissAlternateKeyEnergizeAndTheLastScene()
    {
        var missed = Game.Move(Key.UP);
        missed.GoToSceneOnMiss = "3";
        missed.flags.Add("energize");
        var energize = Game.Move(Key.UP);
        energize.flags.Add("energize");
        var alternate = Game.Move(Key.UP);
        alternate.flags.Add("AltScene");
        alternate.altSceneKeys.Add(Key.LEFT);
        var last = Game.Move(Key.UP);
        var scenes = new[] {
            Game.Scene("2", "", missed), Game.Scene("3", "", Game.Move(Key.UP)), Game.Scene("4", "", energize),
            Game.Scene("6", "9", alternate), Game.Scene("9", "", Game.Move(Key.UP)), Game.Scene("2401", "", last) };
        // Set after Game.Scene, which overwrites GoToSceneOnDeath with the scene's own name.
        last.GoToSceneOnDeath = "GAME_COMPLETE";
        Game.Start(Define.CurrentGameType.SPACE_ACE, scenes);
        Game.Run(0.05f);

        // With no key, the miss sends 2 to its GoToSceneOnMiss, 3, and clears goGoAceIntact.
        Assert.Equal("3", Game.PlayScene("2", null, 0.6f));
        Assert.False(Define.goGoAceIntact);
        // Energize with its key records achievement 0 and clears infantalizedIntact.
        Game.PlayScene("4", KeyCode.UpArrow, 0f);
        Assert.Contains(0, AchievementsMananger.Completed);
        Assert.False(Define.infantalizedIntact);
        // The alternate key LEFT goes to 6's next scene, 9, without a life lost.
        Assert.Equal("9", Game.PlayScene("6", KeyCode.LeftArrow, 0.05f));
        Assert.Equal(3, GameManager.instance.Lives);

        // After this death clip, GoToSceneOnDeath, GAME_COMPLETE, loads GameOver.
        Assert.Equal(Death, Game.PlayScene("2401", KeyCode.UpArrow, 1.6f));
        Game.Run(1.1f);
        Assert.Equal("GameOver", Application.loadedLevelName);
    }

    [Fact]
    public void SceneRootAndScenesThatAreNotPlayed()
    {
        // 15 gives 5 and 17 gives 7, while 5 and 1 are their own roots.
        Assert.Equal(new[] { "5", "5", "1", "7" }, new[] { "15", "5", "1", "17" }.Select(VideoImporter.GetSceneRoot));

        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1);
        Game.Run(0.05f);
        // An unknown name leaves the shipped first scene playing.
        VideoImporter.CreateNextScene("S99 - Not in the list");
        Game.Run(0.05f);
        Assert.Equal("S01 - Drawbridge", Game.Playing);
        // GAME_COMPLETE loads GameOver at once, with no frame run.
        VideoImporter.CreateNextScene("GAME_COMPLETE");
        Assert.Equal("GameOver", Application.loadedLevelName);
    }
}
