// Stand-in for the AppLovin SDK: the game only starts it; the stand-in records that it did.
public static class AppLovin
{
    public static bool IsInitialized { get; private set; }

    public static void InitializeSdk()
    {
        IsInitialized = true;
    }
}
