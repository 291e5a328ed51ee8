using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Fox
{
    /// <summary>
    /// The build facts that a cloud build writes into the app (UnityCloudBuildManifest.json).
    /// </summary>
    public class CloudBuildManifest
    {
        public string BuildNumber { get; set; }

        public string ScmCommitId { get; set; }

        public string BuildStartTime { get; set; }

        public string UnityVersion { get; set; }

        public string CloudBuildTargetName { get; set; }

        [JsonIgnore]
        public DateTime BuildStartTimeParsed =>
            DateTime.TryParse(BuildStartTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var time) ? time : DateTime.MinValue;

        /// <summary>
        /// The manifest of a local build, which no cloud build made.
        /// </summary>
        public static CloudBuildManifest CreateFakeManifest()
        {
            return new CloudBuildManifest
            {
                BuildNumber = "0",
                ScmCommitId = "local",
                BuildStartTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                UnityVersion = "local",
                CloudBuildTargetName = "local"
            };
        }
    }

    /// <summary>
    /// What is known of this build: a local build has no cloud build manifest, so Manifest is the
    /// local one and HasRealInfo is false.
    /// </summary>
    public static class RuntimeBuildInfo
    {
        private static CloudBuildManifest _manifest;

        public static bool HasRealInfo => false;

        public static CloudBuildManifest Manifest => _manifest ?? (_manifest = CloudBuildManifest.CreateFakeManifest());
    }
}
