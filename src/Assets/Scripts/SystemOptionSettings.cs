public class SystemOptionSettings
{
    // the move guide shows only the first move of an action
    public static bool OnlyDisplayFirstActionInput = false;
}
