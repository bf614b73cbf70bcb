/*
 * Runs one interactive video scene. Each frame it advances a clock, checks whether the current
 * action's window from the imported scene data is open, and reads keyboard and gamepad input. It
 * sends each press, or each missed window, through TriggerAction. TriggerAction scores the action
 * and then does one of three things: SetupNextActionFrame moves to the next eligible action,
 * VideoImporter branches to another scene, or VideoImporter plays a death clip, after which
 * WaitingToBeDestroyed destroys the object. Once actions are completed (or none apply), Update
 * waits for the clip duration, and TriggerNextClip then picks the next scene by game type. Shared
 * state lives in static fields of GameManager, Define and VideoImporter, and beingDestroyed blocks
 * all further handling once teardown starts.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Needs a GeneralPlayVideoClip on the same object; Reset and Start copy it into clip.
/// </summary>
[RequireComponent(typeof(GeneralPlayVideoClip))]
public class VideoController : MonoBehaviour 
{
    /// <summary>
    /// Static switch shared by every instance; in this class it only gates the on-screen message in
    /// PlayDeathScene.
    /// </summary>
    public static bool DoingDebug = false;

    public GeneralPlayVideoClip clip;
    /// <summary>
    /// Imported scene description. Its actions list is walked by currentActionIndex, and its name,
    /// clipDuration and mainDeath feed scene routing and the death-clip fallbacks. It must be
    /// filled before Start, which reads actions immediately.
    /// </summary>
    public VideoImporter.SceneData clipData;
    /// <summary>
    /// Index into clipData.actions of the action being judged. It only moves forward, through
    /// SetupNextActionFrame, which skips actions whose window has passed or whose difficulty does
    /// not match.
    /// </summary>
    public int currentActionIndex = 0;
    public bool failed;
    /// <summary>
    /// True while timePassed lies inside the current action's startFrame..endFrame window. Update
    /// recomputes it every frame, and the feedback methods read it to decide what to show.
    /// </summary>
    public bool currentActionActive = false;

    /// <summary>
    /// Button objects that MobileFeedback and TableFeedback switch on or off; the UISprite fields
    /// below are only recoloured, by HighlightAction.
    /// </summary>
    public GameObject UpFeedback;
    public GameObject DownFeedback;
    public GameObject LeftFeedback;
    public GameObject RightFeedback;
    public GameObject AttackFeedback;
    public GameObject AnyFeedback;

    public UISprite UpFeedbackSprite;
    public UISprite DownFeedbackSprite;
    public UISprite LeftFeedbackSprite;
    public UISprite RightFeedbackSprite;
    public UISprite AttackFeedbackSprite;
    public UISprite AnyFeedbackSprite;

    /// <summary>
    /// Set by GoToNextClip or by the timing-list test path once no action remains. From then on
    /// Update stops reading input and only waits for the clip to reach its duration.
    /// </summary>
    bool CompletedAllActions = false;
    /// <summary>
    /// Seconds since this clip started, summed from Time.deltaTime in Update. Action startFrame and
    /// endFrame are compared against it, and it stops growing while the exit screen is open.
    /// </summary>
    [HideInInspector]
    public float timePassed;
    
    public bool isDeathClip = false;
    /// <summary>
    /// When true, Update never ends the clip by itself after the actions are done, because the
    /// duration check is skipped.
    /// </summary>
    public bool isDyingVideo = false;
    /// <summary>
    /// Set by JustEnergized and MissedEnergize. The guarded checks in TriggerAction test it, so
    /// only the first energize outcome for this clip is recorded.
    /// </summary>
    bool energizeTriggered = false;

    /// <summary>
    /// Set in WaitingToBeDestroyed. Update, TriggerAction, SetupNextActionFrame, GoToNextClip and
    /// the debug path all return early once it is true, so a clip already being removed cannot act
    /// on input or timeouts again.
    /// </summary>
    private bool beingDestroyed = false;
    /// <summary>
    /// Read by UpdateBuildTimingListTestScene: if it is set when the window closes, it is cleared
    /// and the scene advances instead of playing a death video.
    /// </summary>
    private bool passedCurrentFrame = false;
   
    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; this fills clip from
    /// the sibling component so the inspector field starts linked.
    /// </summary>
    public void Reset()
    {
        if (gameObject.GetComponent<GeneralPlayVideoClip>() != null)
        {
            clip = gameObject.GetComponent<GeneralPlayVideoClip>();
        }
    }
    /// <summary>
    /// Registers this object as the current clip, places the overlay for the cabinet view and sets
    /// the initial button visibility. It then checks that the first action suits the current
    /// difficulty; if it does not, SetupNextActionFrame moves on to the next action that does.
    /// </summary>
    public void Start()
    {
        if (clip == null)
        {
            clip = gameObject.GetComponent<GeneralPlayVideoClip>();
        }

        GameManager.CurrentVideoClip = gameObject;
        SetupBtnsForCabinet();
        MobileFeedback();

        // Clips with no actions skip the difficulty check entirely.
        if (clipData.actions.Count > currentActionIndex)
        {
            // Maps difficulty tags to player levels. A single-level tag (ACE, CADET, CAPTAIN)
            // matches only that level, and a NO_ tag matches the other two. For example, NO_CADET
            // matches CAPTAIN or ACE but not CADET. ALL is handled by the next test, not here.
            bool matchesDifficulty =
                (clipData.actions[currentActionIndex].difficulty == Define.ActionDifficulty.ACE &&
                    GameManager.CurrentDiffculty == GameManager.Diffculty.ACE) ||
                (clipData.actions[currentActionIndex].difficulty == Define.ActionDifficulty.CADET &&
                    GameManager.CurrentDiffculty == GameManager.Diffculty.CADET) ||
                (clipData.actions[currentActionIndex].difficulty == Define.ActionDifficulty.CAPTAIN &&
                    GameManager.CurrentDiffculty == GameManager.Diffculty.CAPTAIN) ||
                (clipData.actions[currentActionIndex].difficulty == Define.ActionDifficulty.NO_CADET &&
                    (GameManager.CurrentDiffculty == GameManager.Diffculty.CAPTAIN ||
                    GameManager.CurrentDiffculty == GameManager.Diffculty.ACE)) ||
                (clipData.actions[currentActionIndex].difficulty == Define.ActionDifficulty.NO_CAPTAIN &&
                    (GameManager.CurrentDiffculty == GameManager.Diffculty.CADET ||
                    GameManager.CurrentDiffculty == GameManager.Diffculty.ACE)) ||
                (clipData.actions[currentActionIndex].difficulty == Define.ActionDifficulty.NO_ACE &&
                    (GameManager.CurrentDiffculty == GameManager.Diffculty.CAPTAIN ||
                    GameManager.CurrentDiffculty == GameManager.Diffculty.CADET));

            // Example: a CADET action while playing ACE gives matchesDifficulty false, so the
            // first action is skipped. SetupNextActionFrame starts from the following index and
            // also drops actions whose endFrame has already passed.
            if (clipData.actions[currentActionIndex].difficulty != Define.ActionDifficulty.ALL && !matchesDifficulty)
            {
                SetupNextActionFrame();
            }
        }
    }

    /// <summary>
    /// Per-frame driver. While actions remain, it refreshes the window state, turns held input into
    /// at most one action per frame and checks for a missed window. After that it only waits for
    /// the clip to end.
    /// </summary>
    public void Update()
    {
        if (beingDestroyed == true)
        {
            return;
        }

        // Outside the timing-list build scene, the clock and input pause while the exit screen is
        // shown. In that scene GameManager.ExitScreen is not consulted at all.
        if (Application.loadedLevelName != "Build_TimingListScene")
        {
            if (GameManager.ExitScreen.activeInHierarchy)
            {
                return;
            }
        }

        // Added before the window test, so both the window and any timeout are judged against this
        // frame's time.
        timePassed += Time.deltaTime;

        // Interactive phase. It needs at least one action, and the current action must not carry
        // the respawn flag; otherwise control falls to the clip-ending branch below.
        if (CompletedAllActions == false && clipData.actions.Count > 0 && clipData.actions[currentActionIndex].flags.Contains("respawn") == false)
        {

            // Both bounds are inclusive, matching the test in TriggerAction, so a press exactly at
            // endFrame still counts.
            if (clipData.actions[currentActionIndex].startFrame <= timePassed && timePassed <= clipData.actions[currentActionIndex].endFrame)
            {
                currentActionActive = true;
            }
            else
            {
                currentActionActive = false;
            }

            // Feedback is refreshed before input is read, using the window state just computed.
            UpdateFeedback();

            // check if input
            if (Input.GetKey(KeyCode.UpArrow) || Input.GetAxis("Vertical") > 0 || Input.GetAxis("Vertical_DPAD") > 0)
            {
                // Only the first matching input in this chain is handled each frame, in the order
                // up, down, left, right, attack. For example, holding up and attack together is
                // read as up.
                OnUp();
            }
            else if (Input.GetKey(KeyCode.DownArrow) || Input.GetAxis("Vertical") < 0 || Input.GetAxis("Vertical_DPAD") < 0)
            {
                OnDown();
            }
            else if (Input.GetKey(KeyCode.LeftArrow) || Input.GetAxis("Horizontal") < 0 || Input.GetAxis("Horizontal_DPAD") < 0)
            {
                OnLeft();
            }
            else if (Input.GetKey(KeyCode.RightArrow) || Input.GetAxis("Horizontal") > 0 || Input.GetAxis("Horizontal_DPAD") > 0)
            {
                OnRight();
            }
            else if (Input.GetKey(KeyCode.Space) || Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.JoystickButton16))
            {
                // Space uses GetKey, while the joystick buttons use GetKeyDown and so report only
                // on the frame they go down. Repeats from held keys and axes are stopped by the
                // buttonPressed latch.
                OnAttack();
            }
            else
            {
                // Clearing the latch when nothing is held is what lets the next press through the
                // On* handlers; without it, a held input would never re-arm.
                GameManager.buttonPressed = false;
            }

            // Normal play checks for a missed window; the XML test scene applies its own advance
            // rules instead.
            if(VideoQuestXMLMaker.DoingXMLTestScene == false)
            {
                 UpdateGameClip();
            }
            else
            {
                UpdateBuildTimingListTestScene();
            }
        }
        else
        {
            UpdateFeedback();
            // The clip ends once timePassed comes within 0.05 s of clipDuration. For example, a
            // duration of 12.0 switches scenes when timePassed reaches 11.95. Dying videos never
            // switch here.
            float time = clipData.clipDuration;

            if (timePassed + .05f >= time && !isDyingVideo)
            {
                if (clipData.name != "2401") // this is finally over
                {
                    TriggerNextClip();
                }
                else
                {
                    // TriggerNextClip starts destruction itself, but PlayDeathScene does not,
                    // hence the explicit coroutine on this path.
                    PlayDeathScene();
                    StartCoroutine(WaitingToBeDestroyed());
                }
            }
        }
    }

    /// <summary>
    /// Once the clock passes the current action's endFrame without a handled press, the action is
    /// judged as missed by sending NONE through TriggerAction.
    /// </summary>
    public void UpdateGameClip()
    {
        if (timePassed > clipData.actions[currentActionIndex].endFrame)
        {
            TriggerAction(Define.ActionKeyType.NONE);
        }
    }

    /// <summary>
    /// Adds the current action's score. A normal action always scores. An optional action scores
    /// only when _action is among its correctKeys, so an optional action passed with a wrong key
    /// scores nothing.
    /// </summary>
    public void UpdateScore(bool _isOptionalClip, Define.ActionKeyType _action)
    {
        if (!_isOptionalClip)
        {
            GameManager.IncreaseScore(clipData.actions[currentActionIndex].score);

        }
        else if (clipData.actions[currentActionIndex].correctKeys.Contains(_action))
        {
            GameManager.IncreaseScore(clipData.actions[currentActionIndex].score);
        }
    }

    /// <summary>
    /// The On* handlers share GameManager.buttonPressed as a latch. The first frame of a press
    /// triggers the action and sets the latch, and Update clears it once no input is held, so a
    /// held key fires once.
    /// </summary>
    public void OnUp()
    {
        if (GameManager.buttonPressed == false)
        {
            TriggerAction(Define.ActionKeyType.UP);
            GameManager.buttonPressed = true;
        }
    }
    public void OnDown()
    {
        if (GameManager.buttonPressed == false)
        {
            TriggerAction(Define.ActionKeyType.DOWN);
            GameManager.buttonPressed = true;
        }
    }
    public void OnLeft()
    {
        if (GameManager.buttonPressed == false)
        {
            TriggerAction(Define.ActionKeyType.LEFT);
            GameManager.buttonPressed = true;
        }
    }
    public void OnRight()
    {
        if (GameManager.buttonPressed == false)
        {
            TriggerAction(Define.ActionKeyType.RIGHT);
            GameManager.buttonPressed = true;
        }
    }
    public void OnAttack()
    {
        if (GameManager.buttonPressed == false)
        {
            TriggerAction(Define.ActionKeyType.ATTACK);
            GameManager.buttonPressed = true;
        }
    }

    /// <summary>
    /// Records a successful energize. It completes achievement 0 and, except on the object named
    /// "24", clears Define.infantalizedIntact. It also sets energizeTriggered so the guarded checks
    /// do not record it again.
    /// </summary>
    public void JustEnergized()
    {
        AchievementsMananger.CompletedAchievement(0);

        if (gameObject.name != "24")
        {
            Debug.Log("Energized in scene " + gameObject.name);
            Define.infantalizedIntact = false;
        }

        energizeTriggered = true;
    }

    /// <summary>
    /// Records a missed energize by clearing Define.goGoAceIntact, and sets energizeTriggered so
    /// later guarded checks skip it.
    /// </summary>
    public void MissedEnergize()
    {
        Debug.Log("Missed energizing in scene " + gameObject.name);
        Define.goGoAceIntact = false;
        energizeTriggered = true;
    }

    /// <summary>
    /// Judges one input, or NONE for a missed window, against the current action and takes exactly
    /// one outcome: jump to a miss or alternate scene, advance to the next action, go to the next
    /// clip, pick up an item, or die. Branch order matters because earlier rules win. The order is:
    /// SPACE_ACE altSceneKeys, AutoKill, AltScene for other games, gotoNextScene, correct keys,
    /// pickups, death keys, then the default death.
    /// </summary>
    public void TriggerAction(Define.ActionKeyType _action)
    {
        if (beingDestroyed == true)
        {
            return;
        }

        // The XML test scene uses a reduced rule set with no scoring or scene routing.
        if(VideoQuestXMLMaker.DoingXMLTestScene)
        {
            TriggerActionDebugSettings(_action);
            return;
        }

        // With no actions, or an action without correctKeys, the input is only reported on screen
        // and the action stays pending.
        if (clipData.actions.Count == 0)
        {
            GUI_Debugger.PrintScreenNoExtraData("There was no clip data found for " + gameObject.name);
            return;
        }

        if (clipData.actions[currentActionIndex].correctKeys.Count == 0)
        {
            GUI_Debugger.PrintScreenNoExtraData("No correct keys have been setup for this action " + gameObject.name);
            return;
        }

        // Inclusive window test. For example, with startFrame 2.0 and endFrame 3.5, a press at 3.5
        // is on time, while one at 3.6 only beeps.
        bool isTimmingCorrect = clipData.actions[currentActionIndex].startFrame <= timePassed && timePassed <= clipData.actions[currentActionIndex].endFrame;
      
        // NONE means the window ended without a press. In SPACE_ACE with a GoToSceneOnMiss target,
        // the miss jumps straight to that scene. Otherwise the miss is treated as on time, and the
        // flag rules below decide between passing and dying.
        if (_action == Define.ActionKeyType.NONE)
        {
            // if no action was given, send to GoToSceneOnMiss
            if (Define.CurrentGame == Define.CurrentGameType.SPACE_ACE && clipData.actions[currentActionIndex].GoToSceneOnMiss != "NO_CLIP")
            {
                // Actions marked ignoreOnReverse set the static reverse flag before the jump.
                // While it is set, SetupNextActionFrame skips difficulty-limited actions marked
                // ignoreOnReverse, and the SPACE_ACE path of TriggerNextClip clears it again.
                if(clipData.actions[currentActionIndex].ignoreOnReverse)
                {
                    VideoImporter.playingReverse = true;
                }

                // This scene's energize action is looked up by object name in
                // GameManager.EnergizeActions; timing out on it counts as a missed energize.
                if (!energizeTriggered && GameManager.EnergizeActions.ContainsKey(gameObject.name) && GameManager.EnergizeActions[gameObject.name] == currentActionIndex)
                {
                    MissedEnergize();
                }

                VideoImporter.CreateNextScene(clipData.actions[currentActionIndex].GoToSceneOnMiss);
                // Returning here skips the flag rules, so a miss with a GoToSceneOnMiss target
                // never scores or plays a death clip.
                StartCoroutine(WaitingToBeDestroyed());
                return;
            }

            // For NONE, the window test becomes timePassed >= endFrame, which always holds when
            // the call comes from UpdateGameClip.
            isTimmingCorrect = (timePassed >= clipData.actions[currentActionIndex].endFrame);
        }
        
        // Respawn-flagged actions and presses outside the window both reach the final else, which
        // only plays the bad-move beep.
        if (isTimmingCorrect && clipData.actions[currentActionIndex].flags.Contains("respawn") == false)
        {
            
            // ANY among correctKeys lets every key, NONE included, through the passing branch
            // below, unless an earlier flag branch claims the input first.
            bool ignoreComboKeys = clipData.actions[currentActionIndex].correctKeys.Contains(Define.ActionKeyType.ANY);
            bool isOptionalClip = clipData.actions[currentActionIndex].flags.Contains("optional");
            bool gotoNextScene = clipData.actions[currentActionIndex].flags.Contains("gotoNextScene");
            bool autoKill = clipData.actions[currentActionIndex].flags.Contains("AutoKill");
            bool useAltScene = clipData.actions[currentActionIndex].flags.Contains("AltScene");

            // SPACE_ACE alternate route. A key listed in altSceneKeys scores and jumps to
            // GoToSceneOnComplete, even if the same key is also a death key, because this check
            // comes first.
            if (Define.CurrentGame == Define.CurrentGameType.SPACE_ACE && useAltScene == true && clipData.actions[currentActionIndex].altSceneKeys.Contains(_action))
            {
                if (_action != Define.ActionKeyType.NONE)
                {
                    GameManager.TriggerGoodMoveBeep();
                }

                UpdateScore(isOptionalClip, _action);

                // Leaving by the alternate route forfeits this scene's energize action if it is
                // the current one and no outcome has been recorded yet.
                if (!energizeTriggered && GameManager.EnergizeActions.ContainsKey(gameObject.name) && GameManager.EnergizeActions[gameObject.name] == currentActionIndex)
                {
                    MissedEnergize();
                }

                currentActionActive = false;

                VideoImporter.CreateNextScene(clipData.actions[currentActionIndex].GoToSceneOnComplete);
                StartCoroutine(WaitingToBeDestroyed());
                return;
            }

            // AutoKill kills on any on-time input, correct or not. It uses the action's deathClip,
            // or else the scene's mainDeath.
            if (autoKill == true)
            {
                string deathClipName = clipData.actions[currentActionIndex].deathClip != "NO_CLIP" ? clipData.actions[currentActionIndex].deathClip : clipData.mainDeath;
                // Queued before the death clip starts, so DRAGONS_LAIR_1 Arcade mode can replay
                // this scene; see AddSceneToRedoList.
                AddSceneToRedoList();
                VideoImporter.PlayDeathScene(deathClipName, clipData.actions[currentActionIndex].GoToSceneOnDeath);
                StartCoroutine(WaitingToBeDestroyed());
                return;
            }
            else if (useAltScene == true && Define.CurrentGame != Define.CurrentGameType.SPACE_ACE)
            {
                // Outside SPACE_ACE, AltScene uses correctKeys to enter the alternate scene, and
                // autoplay always takes it. The current clip name is stored in
                // OriginalSceneForAlt, so a death inside the alternate scene re-queues the scene
                // that led there.
                if (clipData.actions[currentActionIndex].correctKeys.Contains(_action) || GameManager.DoingAutoPlay)
                {
                    if (_action != Define.ActionKeyType.NONE)
                    {
                        GameManager.TriggerGoodMoveBeep();
                    }

                    if (Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_1) // AIS238
                    {
                        Define.bumblingIntact = false;
                    }
                  
                    if (gameObject.name == "S08 - Giddy Goons" && currentActionIndex == 2) //AIS242
                    {
                        AchievementsMananger.CompletedAchievement(9);
                    }

                    GameManager.OriginalSceneForAlt = clip.name;
                    GameManager.Doing_AltScene = true;

                    UpdateScore(isOptionalClip, _action);

                    VideoImporter.CreateNextScene(clipData.actions[currentActionIndex].GoToSceneOnComplete);
                    StartCoroutine(WaitingToBeDestroyed());
                    return;
                }
                else
                {
                    // A wrong key, or a NONE that does not match, does not kill here. It beeps for
                    // a real key and moves on to the next eligible action, which may end the
                    // actions through GoToNextClip.
                    if (_action != Define.ActionKeyType.NONE)
                    {
                        GameManager.TriggerBadMoveBeep();
                    }

                    // try again
                    SetupNextActionFrame();
                }
            }
            else if (gotoNextScene == true)
            {
                // A correct key ends this scene early. DoingSkipScene is set, and
                // SkipSceneVideoClip takes the action's deathClip field, before TriggerNextClip
                // routes onward.
                if (clipData.actions[currentActionIndex].correctKeys.Contains(_action) || GameManager.DoingAutoPlay)
                {
                    if (_action != Define.ActionKeyType.NONE)
                    {
                        GameManager.TriggerGoodMoveBeep();
                    }

                    if (gameObject.name == "S20 - Falling Platform 9 levels" || gameObject.name == "S38 - Falling Platform 9 Levels Reverse")
                    {
                        // Achievement 8 is granted only when the action at index 17 of either
                        // named scene is passed this way.
                        if (currentActionIndex == 17)
                        {
                            AchievementsMananger.CompletedAchievement(8);
                        }
                    }

                    GameManager.DoingSkipScene = true;
                    GameManager.SkipSceneVideoClip = clipData.actions[currentActionIndex].deathClip;

                    TriggerNextClip();
                }
                else
                {
                    if (_action != Define.ActionKeyType.NONE)
                    {
                        GameManager.TriggerBadMoveBeep();
                    }

                    // try again
                    SetupNextActionFrame();
                }
            }
            else if (clipData.actions[currentActionIndex].correctKeys.Contains(_action) || ignoreComboKeys == true || isOptionalClip == true || GameManager.DoingAutoPlay == true)
            {
                // Passing branch. The beep, the DRAGONS_LAIR_1 bumbling flag and the energize
                // check apply only to a real key. A timed-out NONE that passes (optional, ANY,
                // autoplay, or NONE in correctKeys) stays silent.
                if (_action != Define.ActionKeyType.NONE)
                {
                    GameManager.TriggerGoodMoveBeep();

                    if (Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_1) // AIS238
                    {
                        Define.bumblingIntact = false;
                    }

                    if (Define.CurrentGame == Define.CurrentGameType.SPACE_ACE && !energizeTriggered && GameManager.EnergizeActions.ContainsKey(gameObject.name) && GameManager.EnergizeActions[gameObject.name] == currentActionIndex)
                    {
                        JustEnergized();
                    }
                }

                // On the last action, the pass goes to GoToNextClip without UpdateScore.
                // TriggerNextClip later credits the score of the action at currentActionIndex.
                if (currentActionIndex + 1 >= clipData.actions.Count)
                {
                    if(VideoQuestXMLMaker.DoingXMLTestScene == false)
                        GoToNextClip();

                    return;
                }

                if(VideoQuestXMLMaker.DoingXMLTestScene == true)
                {
                    SetupNextActionFrame();
                    return;
                }

                // Scored before SetupNextActionFrame moves the index, so the score of the action
                // just passed is used.
                UpdateScore(isOptionalClip, _action);

                SetupNextActionFrame();


                // update for GameOverScene info
                if (clipData.actions[currentActionIndex].GameOverClip != "NO_CLIP")
                {
                    // These read the action at the index after SetupNextActionFrame has run, so
                    // they take the upcoming action's values. If that call reached GoToNextClip
                    // instead, the index is unchanged and the passed action's values are used.
                    GameManager.GameOverVideoClip = clipData.actions[currentActionIndex].GameOverClip;
                }

                // CheckPtScene is overwritten on every pass, while GameOverVideoClip changes only
                // when the action names a clip.
                GameManager.CheckPtScene = clipData.actions[currentActionIndex].checkpt;

            }
            else if (Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_2 && clipData.actions[currentActionIndex].pickupKeys.Contains(_action) &&  _action != Define.ActionKeyType.NONE)
            {
                // DRAGONS_LAIR_2 pickups. A real key in pickupKeys that did not pass above
                // collects the item and plays the pickup clip, which then leads to
                // GoToSceneOnPickup.
                if (_action != Define.ActionKeyType.NONE)
                {
                    GameManager.TriggerGoodMoveBeep();
                }

                GameManager.PickUpItem(clipData.actions[currentActionIndex].pickupType);
                string pickupClipName = clipData.actions[currentActionIndex].PickupClip;

                VideoImporter.PlayPickupScene(pickupClipName, clipData.actions[currentActionIndex].GoToSceneOnPickup);
                StartCoroutine(WaitingToBeDestroyed());
            }
            else if (clipData.actions[currentActionIndex].deathKeys.Contains(_action) && _action != Define.ActionKeyType.NONE)
            {
                // A real key listed in deathKeys dies with a key-specific clip when one is set.
                GameManager.TriggerBadMoveBeep();

                if (gameObject.name == "S13 - Closing Walls" && currentActionIndex == 1) // AIS248
                {
                    AchievementsMananger.CompletedAchievement(10);
                }

                AddSceneToRedoList();
                
                // Clip choice falls through three levels: deathKeyVideos indexed by the key's enum
                // value, then the action's deathClip, then the scene's mainDeath. deathKeyVideos
                // therefore needs an entry at the index of every key that appears in deathKeys.
                string deathClipName = clipData.actions[currentActionIndex].deathKeyVideos[(int)_action] != "NO_CLIP" ? clipData.actions[currentActionIndex].deathKeyVideos[(int)_action] :
                    clipData.actions[currentActionIndex].deathClip != "NO_CLIP" ? clipData.actions[currentActionIndex].deathClip : clipData.mainDeath;
                VideoImporter.PlayDeathScene(deathClipName, clipData.actions[currentActionIndex].GoToSceneOnDeath);
                StartCoroutine(WaitingToBeDestroyed());
            }
            else if (Define.CurrentGame != Define.CurrentGameType.SPACE_ACE || 
                (Define.CurrentGame == Define.CurrentGameType.SPACE_ACE && clipData.actions[currentActionIndex].deathClip != "NO_CLIP"))
            {
                // Default outcome for any other on-time key or an unpassed NONE. Outside SPACE_ACE
                // it is always a death; in SPACE_ACE it is a death only when the action names its
                // own deathClip.
                if (_action != Define.ActionKeyType.NONE)
                {
                    GameManager.TriggerBadMoveBeep();
                }

                string deathClipName = clipData.actions[currentActionIndex].deathClip != "NO_CLIP" ? clipData.actions[currentActionIndex].deathClip : clipData.mainDeath;
                AddSceneToRedoList();
                VideoImporter.PlayDeathScene(deathClipName, clipData.actions[currentActionIndex].GoToSceneOnDeath);
                StartCoroutine(WaitingToBeDestroyed());
            }
            else if (Define.CurrentGame == Define.CurrentGameType.SPACE_ACE && clipData.actions[currentActionIndex].deathClip == "NO_CLIP")
            {
                // SPACE_ACE actions without a deathClip never kill on a wrong key. The action is
                // scored as if passed (optional actions only with a correct key), and play moves
                // on.
                UpdateScore(isOptionalClip, _action);

                // if we run out of actions, play game over
                if (currentActionIndex + 1 >= clipData.actions.Count)
                {
                    GoToNextClip();
                }
                else
                {
                    SetupNextActionFrame();
                }
            }
            else
            {
                Debug.Log("Uh Oh!");
            }
        }
        else
        {
            // Input outside the window, or on a respawn action, is punished only with the beep and
            // leaves the action pending.
            GameManager.TriggerBadMoveBeep();
        }
    }

    /// <summary>
    /// Visibility comes from MobileFeedback and colour from HighlightAction. AnyFeedback is shown
    /// and hidden by HighlightAction, not by MobileFeedback.
    /// </summary>
    public void UpdateFeedback()
    {
        // Mobile's does not support the table, so we have to show the feedback buttons in the mobile as well
        MobileFeedback();

        HighlightAction();
    }

    /// <summary>
    /// Turns the move-guide sprites yellow for the current action's displayMoves while its window
    /// is open and the guide is on, and back to Define.InactiveColor otherwise. Each colour is
    /// written only when it differs from the current one.
    /// </summary>
    public void HighlightAction()
    {
        Color highlightColor = Color.yellow;
        Color inactiveColor = Define.InactiveColor;

        if (currentActionActive && GameManager.ShowingMoveGuide == true)
        {
            // AnyFeedback appears when ANY is anywhere in displayMoves, even when only the first
            // move is highlighted.
            if (AnyFeedback.activeInHierarchy == false && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.ANY))
                AnyFeedback.SetActive(true);

            // With OnlyDisplayFirstActionInput, only displayMoves[0] is lit. For example, [LEFT,
            // ATTACK] lights just Left. An empty displayMoves lights nothing.
            if (SystemOptionSettings.OnlyDisplayFirstActionInput)
            {
                if (clipData.actions[currentActionIndex].displayMoves.Count > 0)
                {
                    if (UpFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves[0] == Define.ActionKeyType.UP)
                    {
                        UpFeedbackSprite.color = highlightColor;
                    }
                    if (DownFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves[0] == Define.ActionKeyType.DOWN)
                    {
                        DownFeedbackSprite.color = highlightColor;
                    }
                    if (LeftFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves[0] == Define.ActionKeyType.LEFT)
                    {
                        LeftFeedbackSprite.color = highlightColor;
                    }
                    if (RightFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves[0] == Define.ActionKeyType.RIGHT)
                    {
                        RightFeedbackSprite.color = highlightColor;
                    }
                    if (AttackFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves[0] == Define.ActionKeyType.ATTACK)
                    {
                        AttackFeedbackSprite.color = highlightColor;
                    }
                    if (AnyFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves[0] == Define.ActionKeyType.ANY)
                    {
                        AnyFeedbackSprite.color = highlightColor;
                    }
                }
            }
            else
            {
                if (UpFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.UP))
                {
                    UpFeedbackSprite.color = highlightColor;
                }
                if (DownFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.DOWN))
                {
                    DownFeedbackSprite.color = highlightColor;
                }
                if (LeftFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.LEFT))
                {
                    LeftFeedbackSprite.color = highlightColor;
                }
                if (RightFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.RIGHT))
                {
                    RightFeedbackSprite.color = highlightColor;
                }
                if (AttackFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.ATTACK))
                {
                    AttackFeedbackSprite.color = highlightColor;
                }
                if (AnyFeedbackSprite.color != highlightColor && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.ANY))
                {
                    AnyFeedbackSprite.color = highlightColor;
                }
            }
        }
        else
        {
            // Outside the window every sprite is reset, so a highlight never outlives its action's
            // window.
            if (AnyFeedback.activeInHierarchy == true)
                AnyFeedback.SetActive(false);

            if (UpFeedbackSprite.color != inactiveColor)
            {
                UpFeedbackSprite.color = inactiveColor;
            }
            if (DownFeedbackSprite.color != inactiveColor)
            {
                DownFeedbackSprite.color = inactiveColor;
            }
            if (LeftFeedbackSprite.color != inactiveColor)
            {
                LeftFeedbackSprite.color = inactiveColor;
            }
            if (RightFeedbackSprite.color != inactiveColor)
            {
                RightFeedbackSprite.color = inactiveColor;
            }
            if (AttackFeedbackSprite.color != inactiveColor)
            {
                AttackFeedbackSprite.color = inactiveColor;
            }
            if (AnyFeedbackSprite.color != inactiveColor)
            {
                AnyFeedbackSprite.color = inactiveColor;
            }
        }

    }

    /// <summary>
    /// Decides which direction and attack buttons are visible. When the guide is on, or mouse
    /// control is in use, two cases apply. In the cabinet view, the four directions are hidden and
    /// Attack shows only while the window is open and Attack is among the displayed moves.
    /// Otherwise all five buttons show. In every other case all five are hidden.
    /// </summary>
    public void MobileFeedback()
    {
        if (GameManager.ShowingMoveGuide == true || (GameManager.ShowingMoveGuide == false && UICamera.currentScheme == UICamera.ControlScheme.Mouse))
        {
            if (GameManager.ShowingArcadeCabient == true)
            {
                if (UpFeedback.activeInHierarchy == true)
                    UpFeedback.SetActive(false);
                if (DownFeedback.activeInHierarchy == true)
                    DownFeedback.SetActive(false);
                if (LeftFeedback.activeInHierarchy == true)
                    LeftFeedback.SetActive(false);
                if (RightFeedback.activeInHierarchy == true)
                    RightFeedback.SetActive(false);

                if(currentActionActive)
                {
                    if (SystemOptionSettings.OnlyDisplayFirstActionInput)
                    {
                        if (clipData.actions[currentActionIndex].displayMoves.Count > 0)
                        {
                            // Compares against the wanted state so SetActive is called only on a
                            // change. For example, displayMoves[0] = UP hides Attack if it is
                            // showing.
                            if (AttackFeedback.activeInHierarchy != (clipData.actions[currentActionIndex].displayMoves[0] == Define.ActionKeyType.ATTACK))
                            {
                                AttackFeedback.SetActive(clipData.actions[currentActionIndex].displayMoves[0] == Define.ActionKeyType.ATTACK);
                            }
                        }
                        else if (AttackFeedback.activeInHierarchy == true)
                        {
                            AttackFeedback.SetActive(false);
                        }
                    }
                    else if (AttackFeedback.activeInHierarchy != clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.ATTACK))
                    {
                        AttackFeedback.SetActive(clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.ATTACK));
                    }
                }
                else if (AttackFeedback.activeInHierarchy == true)
                {
                    AttackFeedback.SetActive(false);
                }
            }
            else
            {
                if (UpFeedback.activeInHierarchy == false)
                    UpFeedback.SetActive(true);
                if (DownFeedback.activeInHierarchy == false)
                    DownFeedback.SetActive(true);
                if (LeftFeedback.activeInHierarchy == false)
                    LeftFeedback.SetActive(true);
                if (RightFeedback.activeInHierarchy == false)
                    RightFeedback.SetActive(true);
                if (AttackFeedback.activeInHierarchy == false)
                    AttackFeedback.SetActive(true);
            }
        }
        else
        {
            // This branch calls SetActive on every frame it runs, unlike the checked calls above.
            UpFeedback.SetActive(false);
            DownFeedback.SetActive(false);
            LeftFeedback.SetActive(false);
            RightFeedback.SetActive(false);
            AttackFeedback.SetActive(false);
        }
    }

    /// <summary>
    /// Alternative visibility rule. During an open window, with the guide on and no cabinet view,
    /// it shows only the buttons listed in displayMoves, AnyFeedback included. Otherwise it hides
    /// all six.
    /// </summary>
    public void TableFeedback()
    {
        if (currentActionActive && GameManager.ShowingMoveGuide == true && GameManager.ShowingArcadeCabient == false)
        {
            if (UpFeedback.activeInHierarchy == false && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.UP))
                UpFeedback.SetActive(true);
            if (DownFeedback.activeInHierarchy == false && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.DOWN))
                DownFeedback.SetActive(true);
            if (LeftFeedback.activeInHierarchy == false && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.LEFT))
                LeftFeedback.SetActive(true);
            if (RightFeedback.activeInHierarchy == false && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.RIGHT))
                RightFeedback.SetActive(true);
            if (AttackFeedback.activeInHierarchy == false && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.ATTACK))
                AttackFeedback.SetActive(true);
            if (AnyFeedback.activeInHierarchy == false && clipData.actions[currentActionIndex].displayMoves.Contains(Define.ActionKeyType.ANY))
                AnyFeedback.SetActive(true);
        }
        else
        {
            if (UpFeedback.activeInHierarchy == true)
                UpFeedback.SetActive(false);
            if (DownFeedback.activeInHierarchy == true)
                DownFeedback.SetActive(false);
            if (LeftFeedback.activeInHierarchy == true)
                LeftFeedback.SetActive(false);
            if (RightFeedback.activeInHierarchy == true)
                RightFeedback.SetActive(false);
            if (AttackFeedback.activeInHierarchy == true)
                AttackFeedback.SetActive(false);
            if (AnyFeedback.activeInHierarchy == true)
                AnyFeedback.SetActive(false);
        }
    }

    /// <summary>
    /// Moves currentActionIndex to the next action after the current one that is still ahead of the
    /// clock and allowed at the current difficulty. Running past the last action calls GoToNextClip
    /// and leaves the index unchanged. The index is written only at the end, once a match is found.
    /// </summary>
    public void SetupNextActionFrame()
    {
        if(beingDestroyed == true)
        {
            return;
        }
            
        int i = currentActionIndex + 1;
        bool found = false;
        

        if (i >= clipData.actions.Count)
        {
            GoToNextClip();
            return;
        }

        while (!found)
        {
            // An action whose endFrame is at or before timePassed can no longer be hit and is
            // skipped, whatever its difficulty. For example, at 5.0 s an action ending at 5.0 is
            // skipped.
            if (clipData.actions[i].endFrame <= timePassed) // already passed time, pass it
            {
                i++;

                if (i >= clipData.actions.Count)
                {
                    GoToNextClip();
                    return;
                }

                continue;
            }
            else if (clipData.actions[i].difficulty != Define.ActionDifficulty.ALL)
            {
                // While playing in reverse, difficulty-limited actions marked ignoreOnReverse are
                // skipped outright. ALL actions are never subject to this check.
                if (!VideoImporter.playingReverse || (VideoImporter.playingReverse && !clipData.actions[i].ignoreOnReverse))
                {
                    // Accepted tags per level: CADET takes CADET, NO_ACE and NO_CAPTAIN; CAPTAIN
                    // takes CAPTAIN, NO_CADET and NO_ACE; ACE takes ACE, NO_CADET and NO_CAPTAIN.
                    // This is the same mapping Start uses.
                    if (GameManager.CurrentDiffculty == GameManager.Diffculty.CADET)
                    {
                        if (clipData.actions[i].difficulty == Define.ActionDifficulty.CADET || 
                            clipData.actions[i].difficulty == Define.ActionDifficulty.NO_ACE || 
                            clipData.actions[i].difficulty == Define.ActionDifficulty.NO_CAPTAIN)
                        {
                            found = true;
                        }
                        else
                        {
                            i++;
                            if (i >= clipData.actions.Count)
                            {
                                GoToNextClip();
                                return;
                            }
                        }
                    }
                    else if (GameManager.CurrentDiffculty == GameManager.Diffculty.CAPTAIN)
                    {
                        if (clipData.actions[i].difficulty == Define.ActionDifficulty.CAPTAIN ||
                            clipData.actions[i].difficulty == Define.ActionDifficulty.NO_CADET ||
                            clipData.actions[i].difficulty == Define.ActionDifficulty.NO_ACE)
                        {
                            found = true;
                        }
                        else
                        {
                            i++;
                            if (i >= clipData.actions.Count)
                            {
                                GoToNextClip();
                                return;
                            }
                        }
                    }
                    else if (GameManager.CurrentDiffculty == GameManager.Diffculty.ACE)
                    {
                        if (clipData.actions[i].difficulty == Define.ActionDifficulty.ACE ||
                            clipData.actions[i].difficulty == Define.ActionDifficulty.NO_CADET ||
                            clipData.actions[i].difficulty == Define.ActionDifficulty.NO_CAPTAIN)
                        {
                            found = true;
                        }
                        else
                        {
                            i++;
                            if (i >= clipData.actions.Count)
                            {
                                GoToNextClip();
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Any other difficulty value skips every difficulty-limited action.
                        i++;
                        if (i >= clipData.actions.Count)
                        {
                            GoToNextClip();
                            return;
                        }
                    }
                }
                else
                {
                    i++;
                    if (i >= clipData.actions.Count)
                    {
                        GoToNextClip();
                        return;
                    }
                }
            }
            else
            {
                // ALL actions are accepted as soon as they are still ahead of the clock.
                found = true;
            }
        }
        currentActionIndex = i;
    }

    /// <summary>
    /// Called when no action remains. It hides the feedback, then does one of two things. Normally
    /// it marks all actions done so Update waits for the clip to end. If the current action has the
    /// "skip" flag, it leaves at once through TriggerNextClip.
    /// </summary>
    public void GoToNextClip()
    {
        if (beingDestroyed == true)
        {
            return;
        }

        currentActionActive = false;
        UpdateFeedback();

        if (clipData.actions[currentActionIndex].flags.Contains("skip") == false)
        {
            CompletedAllActions = true;
        }
        else
        {
            TriggerNextClip();
        }
    }

    /// <summary>
    /// Credits the current action's score, chooses and creates the next scene, then destroys this
    /// clip. With the XML scene list, it follows GoToSceneOnComplete; otherwise each game type has
    /// its own rule below. In the XML test scene, nothing is scored or created and only destruction
    /// happens.
    /// </summary>
    public void TriggerNextClip()
    {
        // Finishing a scene taken from the redo list removes it from the front of the list, so
        // ReDoList is consumed in order.
        if(GameManager.DoingReDoList == true)
        {
            GameManager.ReDoList.RemoveAt(0);
            GameManager.DoingReDoList = false;
        }

        GameManager.OriginalSceneForAlt = null;
        GameManager.ForceReplayOfLastScene = false;

        if (VideoQuestXMLMaker.DoingXMLTestScene == false)
        {
		    if (clipData.actions.Count > currentActionIndex)
            {
                GameManager.IncreaseScore(clipData.actions[currentActionIndex].score);
            }

            // Falls back to NO_CLIP when the index is past the end, for example for a clip with no
            // actions.
            string goToSceneOnComplete = clipData.actions.Count > currentActionIndex ? clipData.actions[currentActionIndex].GoToSceneOnComplete : "NO_CLIP";

            if (Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_1 && GameManager.CurrentGameMode == GameManager.GameMode.PlayingTahoma)
            {
                GameManager.PassedLastScene = true;
            }

            if (VideoImporter.DoingXMLSceneList)
            {
                VideoImporter.CreateNextScene(goToSceneOnComplete);
            }
            else if (Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_1)
            {
                // DRAGONS_LAIR_1 uses GoToSceneOnComplete only to detect GAME_COMPLETE. The next
                // scene comes from GameManager.GetNextArcadeScene, and progress is saved.
                GameManager.CurrentSceneName = GameManager.GetNextArcadeScene();
                VideoImporter.CreateNextScene(goToSceneOnComplete != "GAME_COMPLETE" ? GameManager.CurrentSceneName : "GAME_COMPLETE");
                GameManager.SaveGame();
            }
            else if (Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_2)
            {
                // DRAGONS_LAIR_2 plays each scene root either plain or flipped, with a "1" prefix.
                // The choice is made once and stored in GameManager.FlippedScenes, so revisits
                // reuse it. Targets "8" and "GAME_COMPLETE" are never prefixed.
                bool flipped = false;
                string nextScene = goToSceneOnComplete;

                if (nextScene != "8" && nextScene != "GAME_COMPLETE")
                {
                    if (nextScene == "7")
                    {
                        // Before scene "7", any pickup in InGamePickups not yet picked up ends the
                        // run. The flag and counter are updated, this clip is destroyed and the
                        // exit screen opens, without creating a next scene.
                        bool missedTreasures = GameManager.InGamePickups.Where(x => x.PickedUp == false).Any();

                        if (missedTreasures)
                        {
                            Define.butterflyIntact = false;
                            Define.missedTreasuresCount += 1;

                            StartCoroutine(WaitingToBeDestroyed());
                            GameManager.OpenExitScreen(true);
                            return;
                        }
                    }

                    string sceneRoot = VideoImporter.GetSceneRoot(nextScene);

                    if (!GameManager.FlippedScenes.ContainsKey(sceneRoot))
                    {
                        if (nextScene != "7")
                        {
                            // Exactly half of the values 0 to 99999 are even, so the flipped and
                            // plain variants have equal odds.
                            if (UnityEngine.Random.Range(0, 100000) % 2 == 0)
                            {
                                nextScene = "1" + nextScene;
                                flipped = true;
                            }
                        }
                        else if (GameManager.CurrentGameMode == GameManager.GameMode.Arcade)
                        {
                            // Scene "7" is always stored as not flipped, but in Arcade mode it
                            // still gets the prefix.
                            nextScene = "1" + nextScene;
                        }

                        GameManager.FlippedScenes.Add(sceneRoot, flipped);
                    }
                    else
                    {
                        flipped = GameManager.FlippedScenes[sceneRoot];

                        // A target that already starts with "1" is kept as is; otherwise the
                        // stored choice decides the prefix.
                        if (!nextScene.StartsWith("1"))
                        {
                            if (flipped)
                            {
                                nextScene = "1" + nextScene;
                            }
                        }
                    }
                }
                VideoImporter.CreateNextScene(nextScene, false, flipped);
                GameManager.CurrentSceneName = nextScene;
                GameManager.SaveGame();
            }
            else if (Define.CurrentGame == Define.CurrentGameType.SPACE_ACE)
            {
                // SPACE_ACE derives the next scene number from the current one. A "_JUMP" suffix
                // is dropped before parsing, and numbers above 100 are integer-divided by 100; for
                // example, 1203 becomes 12.
                int curSceneNum = int.Parse(clipData.name.Replace("_JUMP", string.Empty));
                string nextScene = string.Empty;

                if (curSceneNum > 100)
                {
                    curSceneNum /= 100;
                }

                // For scenes 24, 22 and 23 the target is fixed here. The arithmetic below still
                // runs, but its result is not used for them.
                if (curSceneNum == 24)
                {
                    nextScene = "GAME_COMPLETE"; 
                }
                else if (curSceneNum == 22 || curSceneNum == 23)
                {
                    nextScene = "24";
                }

                // round number down to closest even number
                curSceneNum = (curSceneNum / 2) * 2;

                // Difficulty shortcuts skip scene pairs before the +2 step. CADET treats 8 as 14,
                // and CAPTAIN treats 8 as 10 and 12 as 14.
                if (GameManager.CurrentDiffculty == GameManager.Diffculty.CADET)
                {
                    if (curSceneNum == 8)
                    {
                        curSceneNum = 14;
                    }
                }
                else if (GameManager.CurrentDiffculty == GameManager.Diffculty.CAPTAIN)
                {
                    if (curSceneNum == 8)
                    {
                        curSceneNum = 10;
                    }
                    else if (curSceneNum == 12)
                    {
                        curSceneNum = 14;
                    }
                }

                // Next pair is two higher, with a random choice of its even or odd member. For
                // example, scene 9 rounds down to 8, then becomes 10 or 11 at ACE, 12 or 13 at
                // CAPTAIN, and 16 or 17 at CADET.
                curSceneNum = curSceneNum + 2 + UnityEngine.Random.Range(0, 100000) % 2;

                if (nextScene != "GAME_COMPLETE" && nextScene != "24")
                {
                    nextScene = curSceneNum.ToString();
                }

                // Below ACE, scenes 22 and 23 are entered in their "_JUMP" form.
                if (GameManager.CurrentDiffculty != GameManager.Diffculty.ACE)
                {
                    if (nextScene == "22" || nextScene == "23")
                    {
                        nextScene += "_JUMP";
                    }
                }

                // Reverse play is cleared before the next SPACE_ACE scene is created.
                VideoImporter.playingReverse = false;

                VideoImporter.CreateNextScene(nextScene);

                // A GAME_COMPLETE target is not saved as the current scene.
                if (nextScene != "GAME_COMPLETE")
                {
                    GameManager.CurrentSceneName = nextScene;
                    GameManager.SaveGame();
                }
            }
        }
        // Destruction starts on every path, including the XML test scene.
        StartCoroutine(WaitingToBeDestroyed()); 
    }

    /// <summary>
    /// Records a failed scene for later replay. It applies only to DRAGONS_LAIR_1 and never while
    /// already replaying from the redo list. PlayingTahoma mode only clears PassedLastScene. Arcade
    /// mode appends the scene, or the scene that led into an alternate scene, to ReDoList, except
    /// that the two named platform scenes set ForceReplayOfLastScene instead.
    /// </summary>
    public void AddSceneToRedoList()
    {
        if (GameManager.DoingReDoList)
            return;

        if (Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_1)
        {
            if (GameManager.CurrentGameMode == GameManager.GameMode.PlayingTahoma)
            {
                GameManager.PassedLastScene = false;
            }
            else if (GameManager.CurrentGameMode == GameManager.GameMode.Arcade)
            {
                if (clipData.name == "S20 - Falling Platform 9 levels" || clipData.name == "S38 - Falling Platform 9 Levels Reverse")
                {
                    GameManager.ForceReplayOfLastScene = true;
                    GUI_Debugger.PrintScreen("------------ Failed on Falling Platform 9 ------------");
                }
                else
                {
                    // OriginalSceneForAlt is consumed here, so a later death does not reuse it.
                    if (GameManager.OriginalSceneForAlt == null)
                    {
                        GameManager.ReDoList.Add(clipData.name);
                    }
                    else
                    {
                        GameManager.ReDoList.Add(GameManager.OriginalSceneForAlt);
                        GameManager.OriginalSceneForAlt = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the current action's deathClip, or else the scene's mainDeath, leading to the action's
    /// GoToSceneOnDeath. With neither set, it moves to the next scene instead. It does not destroy
    /// this object itself on the death paths.
    /// </summary>
    public void PlayDeathScene()
    {
        if (DoingDebug)
        {
            GUI_Debugger.PrintScreenNoExtraData("play death scene: " + gameObject.name);
        }

        if (clipData.actions[currentActionIndex].deathClip != "NO_CLIP")
        {
            AddSceneToRedoList();

            VideoImporter.PlayDeathScene(clipData.actions[currentActionIndex].deathClip, clipData.actions[currentActionIndex].GoToSceneOnDeath);
        }
        else if (clipData.mainDeath != "NO_CLIP")
        {
            AddSceneToRedoList();
            VideoImporter.PlayDeathScene(clipData.mainDeath, clipData.actions[currentActionIndex].GoToSceneOnDeath);
        }
        else
        {
            GUI_Debugger.PrintScreenNoExtraData("No deathclip has been set for the scene: " + clipData.name + ", will continue to next scene");
            TriggerNextClip();
        }
    }

    /// <summary>
    /// Sets beingDestroyed and calls Destroy before the first yield, so the guard is in effect as
    /// soon as StartCoroutine returns. Unity removes the object at the end of the frame, so the
    /// rest of the caller still runs.
    /// </summary>
    public IEnumerator WaitingToBeDestroyed()
    {
        beingDestroyed = true;

        Destroy(gameObject);

        yield return 0;
    }

    /// <summary>
    /// In the cabinet view, the whole overlay is moved and scaled to Define's cabinet placement;
    /// otherwise its transform is left as set.
    /// </summary>
    public void SetupBtnsForCabinet()
    {
        if (GameManager.ShowingArcadeCabient == true)
        {
            transform.localPosition = Define.DragonsLairCabientOverlayPos;
            transform.localScale = Define.DragonsLairCabientOverlayScale;
        }
    }

    /// <summary>
    /// Timing-list test scene: actions advance as their windows end, with no scene routing. In
    /// autoplay every action passes. Otherwise, a window that ends without a press passes only if
    /// NONE is a correct key or the action is optional. If not, the death video plays through the
    /// VideoQuestXMLMaker on the "UI Root" object and the clip is destroyed.
    /// </summary>
    public void UpdateBuildTimingListTestScene()
    {
        if (VideoQuestXMLMaker.DoingAutoPlay)
        {
            // if we passed current frame
            if (timePassed > clipData.actions[currentActionIndex].endFrame)
            {
                if (currentActionIndex + 1 >= clipData.actions.Count)
                {
                    // Setting CompletedAllActions moves Update to its clip-ending branch.
                    CompletedAllActions = true;
                }
                else
                {
                    SetupNextActionFrame();
                }
            }

            return;
        }

        if (timePassed > clipData.actions[currentActionIndex].endFrame)
        {
            if (passedCurrentFrame)
            {
                passedCurrentFrame = false;

                if (currentActionIndex + 1 >= clipData.actions.Count)
                {
                    CompletedAllActions = true;
                }
                else
                {
                    SetupNextActionFrame();
                }
            }
            else
            {
                if (clipData.actions[currentActionIndex].correctKeys.Contains(Define.ActionKeyType.NONE) || clipData.actions[currentActionIndex].flags.Contains("optional"))
                {
                    passedCurrentFrame = false;
                    if (currentActionIndex + 1 >= clipData.actions.Count)
                    {
                        CompletedAllActions = true;
                    }
                    else
                    {
                        SetupNextActionFrame();
                    }
                }
                else
                {
                    // The death video falls back from the action's deathClip to the scene's
                    // mainDeath.
                    string deathClipName = clipData.actions[currentActionIndex].deathClip != "NO_CLIP" ? clipData.actions[currentActionIndex].deathClip : clipData.mainDeath;

                    GameObject.Find("UI Root").GetComponent<VideoQuestXMLMaker>().PlayDeathVideo(deathClipName);
                    StartCoroutine(WaitingToBeDestroyed());
                }
            }
        }
    }

    /// <summary>
    /// Test-scene version of TriggerAction. Within the inclusive window, a correct key or an ANY
    /// action advances. Any other key plays its deathKeyVideos entry when it is listed in
    /// deathKeys, and otherwise the action's deathClip as given. Presses outside the window do
    /// nothing, not even a beep.
    /// </summary>
    public void TriggerActionDebugSettings(Define.ActionKeyType _action)
    {
        if (beingDestroyed == true)
        {
            return;
        }

        if (clipData.actions.Count > 0)
        {
            if (clipData.actions[currentActionIndex].correctKeys.Count == 0)
            {
                GUI_Debugger.PrintScreenNoExtraData("No correct keys have been setup for this action");
                return;
            }

            if (clipData.actions[currentActionIndex].startFrame <= timePassed && timePassed <= clipData.actions[currentActionIndex].endFrame)
            {
                if (clipData.actions[currentActionIndex].correctKeys.Contains(_action) || clipData.actions[currentActionIndex].correctKeys.Contains(Define.ActionKeyType.ANY))
                {
                    SetupNextActionFrame();
                }
                else
                {
                    // AIS436 - Show proper Death Animation, considering Action has Death animation for wrong keys
                    if (clipData.actions[currentActionIndex].deathKeys.Contains(_action))
                    {
                        GameObject.Find("UI Root").GetComponent<VideoQuestXMLMaker>().PlayDeathVideo(clipData.actions[currentActionIndex].deathKeyVideos[(int)_action]);
                        StartCoroutine(WaitingToBeDestroyed());
                    }
                    else
                    {

                        GameObject.Find("UI Root").GetComponent<VideoQuestXMLMaker>().PlayDeathVideo(clipData.actions[currentActionIndex].deathClip);
                        StartCoroutine(WaitingToBeDestroyed());
                    }
                }
            }
        }
    }
}
