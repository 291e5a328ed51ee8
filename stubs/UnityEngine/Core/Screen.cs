// Stand-in for the Unity engine: Screen and SystemInfo of a phone-shaped device (settable by the host/tests).

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;

        public static int height { get; set; } = 1920;

        public static float dpi { get; set; } = 420f;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = "5f0c2b7e9a4d4c1e8b3a6d2f7e9c0a11";

        public static string deviceModel { get; set; } = "Stand-in Phone";

        public static string operatingSystem { get; set; } = "Android OS 13 / API-33";
    }
}
