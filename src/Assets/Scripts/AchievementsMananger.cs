using System.Collections.Generic;
using UnityEngine;

// records the achievements; the platform's achievement service is not here
public class AchievementsMananger
{
    public static HashSet<int> Completed = new HashSet<int>();

    public static void CompletedAchievement(int id)
    {
        if (Completed.Add(id))
        {
            Debug.Log("Achievement completed: " + id);
        }
    }
}
