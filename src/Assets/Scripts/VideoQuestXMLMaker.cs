using UnityEngine;

// on the UI Root of the timing-list test scene (Build_TimingListScene)
public class VideoQuestXMLMaker : MonoBehaviour
{
    public static bool DoingXMLTestScene = false;
    public static bool DoingAutoPlay = false;

    public void Awake()
    {
        DoingXMLTestScene = true;
    }

    public void OnDestroy()
    {
        DoingXMLTestScene = false;
    }

    // plays the death video, then the scene under test again
    public void PlayDeathVideo(string clip)
    {
        GeneralPlayVideoClip player = VideoImporter.CreateClip(clip);
        player.isRespawnScene = true;
        player.SetupNextScene(GameManager.CurrentSceneName);
    }
}
