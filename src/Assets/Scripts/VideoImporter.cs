/*
 * Loads the current game's scene list from XML in the data folder on Start, registers its energize
 * actions and pickups in GameManager, then builds the first scene. Each scene becomes a GameObject
 * with a VideoController, a GeneralPlayVideoClip set up with the scene's clip and a VideoPanel
 * child holding Renderer and MediaPlayerCtrl, plus one feedback sprite child per key type. Death
 * and pickup clips are separate objects from CreateClip that go on to a next scene through
 * SetupNextScene unless no lives are left.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

// the start: a component of the game's scene that reads the scene list and plays its scenes
public class VideoImporter : MonoBehaviour
{
    public class ActionData
    {
        public Define.ActionDifficulty difficulty = Define.ActionDifficulty.ALL;
        public List<string> flags = new List<string>();
        public float startFrame;
        public float endFrame;
        public List<Define.ActionKeyType> correctKeys = new List<Define.ActionKeyType>();
        public List<Define.ActionKeyType> altSceneKeys = new List<Define.ActionKeyType>();
        public List<Define.ActionKeyType> deathKeys = new List<Define.ActionKeyType>();
        public List<Define.ActionKeyType> pickupKeys = new List<Define.ActionKeyType>();
        public List<Define.ActionKeyType> displayMoves = new List<Define.ActionKeyType>();
        public List<string> deathKeyVideos = new List<string>();
        /// <summary>
        /// The NO_CLIP defaults stay wherever the XML leaves an element out, since XmlSerializer
        /// sets only the elements it finds.
        /// </summary>
        public string GoToSceneOnComplete = "NO_CLIP";
        public string GoToSceneOnMiss = "NO_CLIP";
        public string GoToSceneOnDeath = "NO_CLIP";
        public string GoToSceneOnPickup = "NO_CLIP";
        public string deathClip = "NO_CLIP";
        public string GameOverClip = "NO_CLIP";
        public string PickupClip = "NO_CLIP";
        public bool ignoreOnReverse = false;
        public int score = 0;
        public string checkpt;
        public string pickupType;
    }

    public class SceneData
    {
        public string name;
        public string clip;
        public float clipDuration;
        public string mainDeath = "NO_CLIP";
        public List<ActionData> actions = new List<ActionData>();
    }

    public static bool DoingXMLSceneList = false;
    public static bool playingReverse = false;
    public static List<SceneData> Scenes = new List<SceneData>();

    public static string DataFolder
    {
        // With both flags at their defaults this is Define.androidDataPath, which the host sets
        // from --data.
        get { return Define.DoingFromStreamedAssetsFolder ? Application.streamingAssetsPath : Define.androidDataPath; }
    }

    public void Start()
    {
        // The file is named after the game enum, for example DRAGONS_LAIR_1.xml; its root is a
        // serialized List<SceneData>.
        using (FileStream file = File.OpenRead(Path.Combine(DataFolder, Define.CurrentGame + ".xml")))
        {
            Scenes = (List<SceneData>)new XmlSerializer(typeof(List<SceneData>)).Deserialize(file);
        }

        foreach (SceneData scene in Scenes)
        {
            for (int i = 0; i < scene.actions.Count; i++)
            {
                if (scene.actions[i].flags.Contains("energize"))
                {
                    // One entry per scene: if several actions are flagged energize, the last one's
                    // index wins.
                    GameManager.EnergizeActions[scene.name] = i;
                }
                if (scene.actions[i].pickupKeys.Count > 0)
                {
                    // Each action with pickup keys adds its own entry, so a type used twice gives
                    // two entries.
                    GameManager.InGamePickups.Add(new GameManager.Pickup { type = scene.actions[i].pickupType });
                }
            }
        }

        // A name set before Start is kept; otherwise the list must hold at least one scene.
        GameManager.CurrentSceneName = GameManager.CurrentSceneName ?? Scenes[0].name;
        CreateNextScene(GameManager.CurrentSceneName);
    }

    // builds the scene's object as its prefab would
    public static void CreateNextScene(string scene, bool fadeIn = true, bool flipped = false)
    {
        if (scene == "GAME_COMPLETE")
        {
            // GAME_COMPLETE is the sentinel returned by GameManager.GetNextArcadeScene after the
            // last scene.
            Application.LoadLevel(GameManager.instance.GameOverScene);
            return;
        }

        SceneData data = Scenes.Find(s => s.name == scene);
        if (data == null)
        {
            // An unknown name builds nothing, so no video player is left for the host loop to
            // watch.
            GUI_Debugger.PrintScreen("Scene not in the scene list: " + scene);
            return;
        }

        GameObject obj = new GameObject(scene);
        VideoController controller = obj.AddComponent<VideoController>();
        controller.clipData = data;
        // SetupClip gets whatever GeneralPlayVideoClip the object has once VideoController is
        // added, so one must be there by then.
        SetupClip(obj.GetComponent<GeneralPlayVideoClip>(), data.clip, fadeIn, flipped);

        controller.UpFeedbackSprite = AddChild(obj, "UpFeedback").AddComponent<UISprite>();
        controller.DownFeedbackSprite = AddChild(obj, "DownFeedback").AddComponent<UISprite>();
        controller.LeftFeedbackSprite = AddChild(obj, "LeftFeedback").AddComponent<UISprite>();
        controller.RightFeedbackSprite = AddChild(obj, "RightFeedback").AddComponent<UISprite>();
        controller.AttackFeedbackSprite = AddChild(obj, "AttackFeedback").AddComponent<UISprite>();
        controller.AnyFeedbackSprite = AddChild(obj, "AnyFeedback").AddComponent<UISprite>();
        controller.UpFeedback = controller.UpFeedbackSprite.gameObject;
        controller.DownFeedback = controller.DownFeedbackSprite.gameObject;
        controller.LeftFeedback = controller.LeftFeedbackSprite.gameObject;
        controller.RightFeedback = controller.RightFeedbackSprite.gameObject;
        controller.AttackFeedback = controller.AttackFeedbackSprite.gameObject;
        controller.AnyFeedback = controller.AnyFeedbackSprite.gameObject;
    }

    // a clip of its own, without moves: a death or pickup clip
    public static GeneralPlayVideoClip CreateClip(string clip)
    {
        // Standalone clips never fade in and are never flipped.
        return SetupClip(new GameObject("CurrentVideoClip_" + clip).AddComponent<GeneralPlayVideoClip>(), clip, false, false);
    }

    static GeneralPlayVideoClip SetupClip(GeneralPlayVideoClip player, string clip, bool fadeIn, bool flipped)
    {
        player.MP4_Path = clip;
        player.playOnStart = true;
        player.DoFadeIn = fadeIn;
        player.flip = flipped;
        // The MediaPlayerCtrl on this child is what the host loop checks to decide whether a video
        // is still running.
        player.videoPanelMobile = AddChild(player.gameObject, "VideoPanel");
        player.videoPanelMobile.AddComponent<Renderer>();
        player.videoPanelMobile.AddComponent<MediaPlayerCtrl>();
        return player;
    }

    static GameObject AddChild(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // Parenting means destroying the scene object also takes its children.
        child.transform.parent = parent.transform;
        return child;
    }

    // a life is lost; with none left this is the death clip before the game-over level
    public static void PlayDeathScene(string clip, string nextScene)
    {
        // Lives drop before the check: with 1 life left, Lives becomes 0, so the clip is marked as
        // the death clip and DoingGameOver is set instead of a next scene.
        GameManager.instance.Lives--;
        GeneralPlayVideoClip player = CreateClip(clip);

        if (GameManager.instance.Lives > 0)
        {
            player.SetupNextScene(nextScene);
        }
        else
        {
            player.isDeathClip = true;
            GameManager.DoingGameOver = true;
        }
    }

    public static void PlayPickupScene(string clip, string nextScene)
    {
        CreateClip(clip).SetupNextScene(nextScene);
    }

    // the scene without the flip prefix "1" of a flipped Dragon's Lair II scene
    public static string GetSceneRoot(string scene)
    {
        // For example "1A" gives "A"; a name that is just "1" stays unchanged because of the
        // length check.
        return scene.Length > 1 && scene.StartsWith("1") ? scene.Substring(1) : scene;
    }
}
