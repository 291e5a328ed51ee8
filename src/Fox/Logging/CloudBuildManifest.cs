using System;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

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
                UnityVersion = Application.unityVersion,
                CloudBuildTargetName = "local"
            };
        }
    }

    /// <summary>
    /// The cloud build manifest from Resources when the build has one, else a local one.
    /// </summary>
    public static class RuntimeBuildInfo
    {
        private static CloudBuildManifest _manifest;
        private static bool _hasRealInfo;

        public static bool HasRealInfo => Manifest != null && _hasRealInfo;

        public static CloudBuildManifest Manifest
        {
            get
            {
                if (_manifest == null)
                {
                    var asset = Resources.Load<TextAsset>("UnityCloudBuildManifest.json");
                    _hasRealInfo = asset != null;
                    _manifest = _hasRealInfo
                        ? JsonConvert.DeserializeObject<CloudBuildManifest>(asset.text)
                        : CloudBuildManifest.CreateFakeManifest();
                }
                return _manifest;
            }
        }
    }
}
