/*
 * Drives the game end to end through the Game helper: each test starts the scene's objects on the
 * shipped data or on a scene list of its own, runs frames of 0.05 s, presses keys for a single
 * frame, and then checks which clip objects exist, the score, the lives and GameManager's statics.
 * Times are counted against the 1–2 s action window that Game.Move gives and the 3 s clip that
 * Game.Scene sets. A test therefore usually runs 1.5 s, presses, and runs past the clip's end.
 * Statics that Game.Start does not reset are set and restored inside the test, which relies on the
 * assembly's disabled test parallelization.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Key = Define.ActionKeyType;

// one test for each thing the game does
public class FeatureTests
{
    /// <summary>
    /// Game.Playing lists object names, and a death clip's object takes this prefix and the clip's
    /// path; S01D is the mainDeath that Game.Scene gives every scene.
    /// </summary>
    const string Death = "CurrentVideoClip_DragonsLair/S01D.mp4";

    [Fact]
    public void StartPlaysTheFirstSceneFromTheDataFolderOrTheStreamingAssets()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1);
        Game.Run(0.5f);
        var clip = GameObject.Find("S01 - Drawbridge").GetComponent<GeneralPlayVideoClip>();
        Assert.Equal("file://" + Game.Shipped + "/DragonsLair/S01.mp4", clip.MP4_Path);
        // Durations are in milliseconds, read by MediaPlayerCtrl from the MP4's mvhd box.
        Assert.Equal(3000f, clip.GetClipDuration());
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, clip.videoPanelMobile.GetComponent<MediaPlayerCtrl>().GetCurrentState());

        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1);
        // Neither this flag nor streamingAssetsPath is reset by Game.Start, so both are set after
        // it; MediaPlayerCtrl.Load then resolves the relative path against streamingAssetsPath.
        Define.DoingFromStreamedAssetsFolder = true;
        Application.streamingAssetsPath = Game.Shipped;
        Game.Run(0.5f);
        // Restored before the asserts, so a failing assert cannot leave it set for later tests.
        Define.DoingFromStreamedAssetsFolder = false;
        clip = GameObject.Find("S01 - Drawbridge").GetComponent<GeneralPlayVideoClip>();
        Assert.Equal("DragonsLair/S01.mp4", clip.MP4_Path);
        Assert.Equal(3000f, clip.GetClipDuration());
    }

    [Fact]
    public void RightMoveScoresAndTheNextSceneIsPlayedAndSaved()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1);
        // 1.5 s is 30 frames of Game.Frame; the press takes one frame more.
        Game.Run(1.5f);
        Game.Press(KeyCode.UpArrow);
        Game.Run(1.6f);
        Assert.Equal("S02 - Tentacles", Game.Playing);
        Assert.Equal(379, GameManager.instance.Score);
        // With no scene list the save file sits in the shipped folder, and its first line holds
        // the scene reached.
        Assert.Equal("S02 - Tentacles", File.ReadLines(Path.Combine(Game.Shipped, "savegame.txt")).First());

        // Intro has no actions, so only its clip's end moves on: 3.1 s is 62 frames, just past the
        // 3 s clipDuration.
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] { Game.Scene("Intro", "A"), Game.Scene("A", "GAME_COMPLETE", Game.Move(Key.UP)) });
        Game.Run(3.1f);
        Assert.Equal("A", Game.Playing);
    }

    [Fact]
    public void WrongMovePlaysTheDeathClipAndCostsALife()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1);
        Game.Run(1.5f);
        Game.Press(KeyCode.DownArrow);
        // One frame after the wrong key, the death clip is already playing and the lives have gone
        // from 3 to 2.
        Game.Run(0.1f);
        Assert.Equal(Death, Game.Playing);
        Assert.Equal(2, GameManager.instance.Lives);
        // 1.1 s covers the 1000 ms S01D death clip, after which the next scene plays.
        Game.Run(1.1f);
        Assert.Equal("S02 - Tentacles", Game.Playing);
    }

    [Fact]
    public void ActionOfAnotherDifficultyIsSkipped()
    {
        // Under CAPTAIN, the difficulty Game.Start sets, the CADET-only first action is passed
        // over, so the action index is already 1.
        var cadetOnly = Game.Move(Key.DOWN);
        cadetOnly.difficulty = Define.ActionDifficulty.CADET;
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] { Game.Scene("A", "GAME_COMPLETE", cadetOnly, Game.Move(Key.UP)) });
        Game.Run(0.2f);
        Assert.Equal(1, Game.Controller.currentActionIndex);
    }

    [Fact]
    public void ArcadeFailedSceneIsPlayedAgainBeforeTheLast()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] {
            Game.Scene("A", "B", Game.Move(Key.UP)), Game.Scene("B", "C", Game.Move(Key.UP)), Game.Scene("C", "GAME_COMPLETE", Game.Move(Key.UP)) });
        // Set after Game.Start, which resets the mode to HOME_MODE.
        GameManager.CurrentGameMode = GameManager.GameMode.Arcade;
        Game.Run(1.5f);
        Game.Press(KeyCode.DownArrow);
        Game.Run(1.2f);
        // A fails, its 1 s death clip ends within the 1.2 s, and arcade goes on to B while keeping
        // A on ReDoList.
        Assert.Equal("B", Game.Playing);
        Assert.Equal(new[] { "A" }, GameManager.ReDoList);
        Game.Run(1.5f);
        Game.Press(KeyCode.UpArrow);
        Game.Run(1.6f);
        // A is replayed before C, the last scene, and its success empties ReDoList.
        Assert.Equal("A", Game.Playing);
        Game.Run(1.4f);
        Game.Press(KeyCode.UpArrow);
        Game.Run(1.6f);
        Assert.Equal("C", Game.Playing);
        Assert.Empty(GameManager.ReDoList);
    }

    [Fact]
    public void DragonsLair2SceneKeepsItsFlipOnceChosen()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_2, new[] {
            Game.Scene("1", "3", Game.Move(Key.UP)), Game.Scene("3", "4", Game.Move(Key.UP)), Game.Scene("13", "4", Game.Move(Key.UP)) });
        // Select is lazy: the eight plays run only when Assert.Single enumerates the Distinct
        // sequence, which happens before FlippedScenes is read below.
        var played = Enumerable.Range(0, 8).Select(i =>
        {
            // Each pass restarts scene 1 and skips to its next clip; flip must be set exactly when
            // that clip is scene 13, and all eight passes must give the same clip.
            VideoImporter.CreateNextScene("1");
            Game.Run(0.1f);
            Game.Controller.TriggerNextClip();
            Game.Run(0.1f);
            Assert.Equal(GameManager.CurrentSceneName == "13", Game.Controller.clip.flip);
            return GameManager.CurrentVideoClip.name;
        });
        Assert.Single(played.Distinct());
        Assert.Equal(GameManager.FlippedScenes["3"] ? "13" : "3", GameManager.CurrentSceneName);
    }

    [Fact]
    public void SpaceAceNextSceneIsChosenByNumber()
    {
        // The empty next scene leaves the choice to the game; from 2 the test accepts 4 or 5.
        Game.Start(Define.CurrentGameType.SPACE_ACE, new[] {
            Game.Scene("2", "", Game.Move(Key.UP)), Game.Scene("4", "", Game.Move(Key.UP)), Game.Scene("5", "", Game.Move(Key.UP)) });
        Game.Run(1.5f);
        Game.Press(KeyCode.UpArrow);
        Game.Run(1.6f);
        Assert.Contains(Game.Playing, new[] { "4", "5" });
    }

    [Fact]
    public void ActionFlagsTakeTheirBranches()
    {
        VideoImporter.ActionData Flagged(string flag)
        {
            var action = Game.Move(Key.UP);
            action.flags.Add(flag);
            return action;
        }
        // Next's only action has its window at 20–21, past the 3 s clip, so arriving at Next asks
        // for no move during the runs that follow.
        var next = Game.Move(Key.UP);
        next.startFrame = 20f;
        next.endFrame = 21f;
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] {
            Game.Scene("AltScene", "Next", Flagged("AltScene")), Game.Scene("gotoNextScene", "Next", Flagged("gotoNextScene")),
            Game.Scene("AutoKill", "Next", Flagged("AutoKill")), Game.Scene("optional", "Next", Flagged("optional")),
            Game.Scene("respawn", "Next", Flagged("respawn")), Game.Scene("skip", "Next", Flagged("skip")),
            Game.Scene("plain", "Next", Game.Move(Key.UP)), Game.Scene("Next", "GAME_COMPLETE", next) });
        // Set after Game.Start, which clears it.
        VideoImporter.DoingXMLSceneList = true;
        Game.Run(0.1f);

        // Each PlayScene stops the clips, plays the scene alone, presses at 1.5 s and returns the
        // clips still playing; the flag's own static is checked after.
        Assert.Equal("Next", Game.PlayScene("AltScene", KeyCode.UpArrow, 0.1f));
        Assert.True(GameManager.Doing_AltScene);
        Assert.Equal("Next", Game.PlayScene("gotoNextScene", KeyCode.UpArrow, 0.1f));
        Assert.True(GameManager.DoingSkipScene);
        Assert.Equal("Next", Game.PlayScene("skip", KeyCode.UpArrow, 0.1f));
        // AutoKill ends in the death clip even on the right key.
        Assert.Equal(Death, Game.PlayScene("AutoKill", KeyCode.UpArrow, 0.1f));
        // With optional, no key is pressed at all, and after 1.6 s the game has still moved on to
        // Next.
        Assert.Equal("Next", Game.PlayScene("optional", null, 1.6f));
        Assert.Equal("Next", Game.PlayScene("respawn", KeyCode.DownArrow, 1.6f));
        // No restore is needed here: the next Game.Start clears it.
        GameManager.DoingAutoPlay = true;
        Assert.Equal("Next", Game.PlayScene("plain", null, 1.6f));
        // After all seven scenes, two lives are left out of three.
        Assert.Equal(2, GameManager.instance.Lives);
    }

    [Fact]
    public void SceneListRoutingGoesToTheActionsNextScene()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] {
            Game.Scene("A", "C", Game.Move(Key.UP)), Game.Scene("B", "C", Game.Move(Key.UP)), Game.Scene("C", "GAME_COMPLETE", Game.Move(Key.UP)) });
        // With scene-list routing, A's action leads to C, skipping B, which follows A in the list.
        VideoImporter.DoingXMLSceneList = true;
        Game.Run(1.5f);
        Game.Press(KeyCode.UpArrow);
        Game.Run(1.6f);
        Assert.Equal("C", Game.Playing);
    }

    [Fact]
    public void MoveGuideHighlightsTheExpectedMovesOrTheFirstAndTakesTheCabinetLayout()
    {
        var twoMoves = Game.Move(Key.UP);
        // The display moves become LEFT, UP; both are lit yellow and RIGHT stays inactive.
        twoMoves.displayMoves.Insert(0, Key.LEFT);
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] { Game.Scene("A", "GAME_COMPLETE", twoMoves) });
        Game.Run(1.5f);
        var guide = Game.Controller;
        Assert.Equal(new[] { Color.yellow, Color.yellow, Define.InactiveColor },
            new[] { guide.LeftFeedbackSprite.color, guide.UpFeedbackSprite.color, guide.RightFeedbackSprite.color });

        // Neither this option nor ShowingArcadeCabient is reset by Game.Start, so each is restored
        // right after its run.
        SystemOptionSettings.OnlyDisplayFirstActionInput = true;
        VideoImporter.CreateNextScene("A");
        Game.Run(1.5f);
        SystemOptionSettings.OnlyDisplayFirstActionInput = false;
        guide = Game.Controller;
        // Only the first move, LEFT, is lit.
        Assert.Equal(new[] { Color.yellow, Define.InactiveColor }, new[] { guide.LeftFeedbackSprite.color, guide.UpFeedbackSprite.color });

        GameManager.ShowingArcadeCabient = true;
        VideoImporter.CreateNextScene("A");
        Game.Run(1.5f);
        GameManager.ShowingArcadeCabient = false;
        guide = Game.Controller;
        // With the cabinet overlay, the guide's feedback objects are hidden and the guide moves to
        // the cabinet position.
        Assert.False(guide.UpFeedback.activeSelf || guide.LeftFeedback.activeSelf || guide.AttackFeedback.activeSelf);
        Assert.Equal(Define.DragonsLairCabientOverlayPos, guide.transform.localPosition);
    }

    [Fact]
    public void ClipControls()
    {
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1);
        // S01D is 1000 ms long; 0.5 s into a fade-in puts the texture's alpha about halfway.
        var clip = VideoImporter.CreateClip("DragonsLair/S01D.mp4");
        clip.DoFadeIn = true;
        bool finished = false;
        clip.onFinishedPlayingVideoClip.Add(new EventDelegate(() => finished = true));
        Game.Run(0.5f);
        var video = clip.videoPanelMobile.GetComponent<MediaPlayerCtrl>();
        Assert.Equal(1000f, clip.GetClipDuration());
        Assert.InRange(clip._texture.alpha, 0.4f, 0.6f);

        // A forced pause holds for the full second of frames.
        clip.ForcePauseVideo();
        Game.Run(1f);
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, video.GetCurrentState());
        clip.ForceUnPauseVideo();
        // From 900 ms, 0.1 s reaches the 1000 ms end: the finish delegates run, yet the clip still
        // reports that it is playing.
        clip.JumpVideo(900);
        Game.Run(0.1f);
        Assert.True(finished);
        Assert.True(clip.Playing());

        // On mobile the fade works on the panel material's _Alpha instead of the texture; the flag
        // is restored at once.
        Application.isMobilePlatform = true;
        clip.TriggerFadeOut();
        Game.Run(0.5f);
        Application.isMobilePlatform = false;
        Assert.InRange(clip.videoPanelMobile.GetComponent<Renderer>().material.GetFloat("_Alpha"), 0.4f, 0.6f);

        clip.PlayVideoClip();
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, video.GetCurrentState());
        clip.PauseVideo();
        Assert.False(clip.videoPanelMobile.activeSelf);
        // After destruction and one frame, the player is back in NOT_READY, the state that
        // MediaPlayerCtrl.UnLoad sets.
        Object.Destroy(clip.gameObject);
        Game.Run(0.05f);
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY, video.GetCurrentState());
    }

    [Fact]
    public void TimingListSceneReplaysTheSceneAfterAWrongKeysDeathVideo()
    {
        var move = Game.Move(Key.UP);
        move.deathClip = "DragonsLair/S02D.mp4";
        // This level adds the VideoQuestXMLMaker object, so a death plays the action's own
        // deathClip and then scene A again.
        Game.Start(Define.CurrentGameType.DRAGONS_LAIR_1, new[] { Game.Scene("A", "B", move) }, "Build_TimingListScene");
        Game.Run(1.5f);
        Game.Press(KeyCode.DownArrow);
        Game.Run(0.1f);
        Assert.Equal("CurrentVideoClip_DragonsLair/S02D.mp4", Game.Playing);
        Game.Run(1.1f);
        Assert.Equal("A", Game.Playing);
        Game.Run(1.5f);
        Game.Press(KeyCode.UpArrow);
        Game.Run(1.6f);
        // Success leaves nothing playing and costs no life.
        Assert.Equal("", Game.Playing);
        Assert.Equal(3, GameManager.instance.Lives);

        // With autoplay on in the timing scene, the scene runs to its end without a key and
        // likewise leaves nothing playing.
        VideoQuestXMLMaker.DoingAutoPlay = true;
        VideoImporter.CreateNextScene("A");
        Game.Run(3.2f);
        VideoQuestXMLMaker.DoingAutoPlay = false;
        Assert.Equal("", Game.Playing);
    }
}
