using UnityEngine;

public class Define
{
    public enum CurrentGameType
    {
        DRAGONS_LAIR_1,
        DRAGONS_LAIR_2,
        SPACE_ACE
    }

    // deathKeyVideos is indexed by this number: the data lists one video a key in this order
    public enum ActionKeyType
    {
        NONE,
        UP,
        DOWN,
        LEFT,
        RIGHT,
        ATTACK,
        ANY
    }

    public enum ActionDifficulty
    {
        ALL,
        CADET,
        CAPTAIN,
        ACE,
        NO_CADET,
        NO_CAPTAIN,
        NO_ACE
    }

    public static CurrentGameType CurrentGame = CurrentGameType.DRAGONS_LAIR_1;

    // the data folder: the scene lists and the clips
    public static bool DoingFromStreamedAssetsFolder = false;
    public static string androidDataPath = ".";

    public static Color InactiveColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    public static Vector3 DragonsLairCabientOverlayPos = new Vector3(0f, -60f, 0f);
    public static Vector3 DragonsLairCabientOverlayScale = new Vector3(0.8f, 0.8f, 1f);

    // achievements that hold until they are lost
    public static bool bumblingIntact = true;
    public static bool infantalizedIntact = true;
    public static bool goGoAceIntact = true;
    public static bool butterflyIntact = true;
    public static int missedTreasuresCount = 0;

    public static bool IsPlatformPC()
    {
        return !Application.isMobilePlatform;
    }
}
