// Stand-in for the Google Play expansion-file (OBB) downloader: this build needs no expansion
// file, so the storage is there and the main and patch files count as in place; FetchOBB has
// nothing to download and only counts its calls.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static int FetchCount { get; private set; }

    public static string GetExpansionFilePath()
    {
        return Path.Combine(Application.persistentDataPath, "obb", Application.identifier);
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return expansionFilePath == null ? null : Path.Combine(expansionFilePath, "main.obb");
    }

    public static string GetPatchOBBPath(string expansionFilePath)
    {
        return expansionFilePath == null ? null : Path.Combine(expansionFilePath, "patch.obb");
    }

    public static void FetchOBB()
    {
        FetchCount++;
    }
}
