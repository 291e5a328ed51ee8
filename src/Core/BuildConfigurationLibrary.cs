/*
 * Content library of per-build settings: a list of BuildConfiguration records looked up by Id,
 * plus an editable build number. Each BuildConfiguration stores build identifiers such as the app
 * id, the product and executable names, the Android key name, and ids for Facebook, OneSignal and
 * a Google project. Id, app id, product name and key name have field defaults; the other ids start
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
    public class BuildConfigurationLibrary : ContentLibrary
    {
        [UsedImplicitly]
        [SerializeField] private List<BuildConfiguration> _configurations;
        
        [UsedImplicitly]
        [SerializeField] private int _buildNumber;
        
        public int BuildNumber
        {
            get { return _buildNumber; }
            set { _buildNumber = value; }
        }

        public List<BuildConfiguration> Configurations => _configurations;

        /// <summary>
        /// Matches Id with ordinal, case-sensitive string equality and returns the first match, so
        /// when ids repeat the earliest entry wins. Returns null when nothing matches or the list
        /// is empty.
        /// </summary>
        public BuildConfiguration GetConfigById(string id)
        {
            return Configurations.FirstOrDefault(i => i.Id == id);
        }
    }

    [System.Serializable]
    public class BuildConfiguration
    {
        [UsedImplicitly]
        [SerializeField] private string _id = "Release";

        [UsedImplicitly] 
        [SerializeField] private string _appId = "com.calteren.valdaro";

        [UsedImplicitly] 
        [SerializeField] private string _facebookId;
        
        [UsedImplicitly] 
        [SerializeField] private string _executableName;

        [UsedImplicitly] 
        [SerializeField] private string _productName = "Valdaro";

        [UsedImplicitly]
        [SerializeField] private string _androidKeyName = "valdaro";
        
        [UsedImplicitly]
        [SerializeField] private string _oneSignalId;
        
        [UsedImplicitly]
        [SerializeField] private string _googleProjectId;
        
        public string GoogleProjectId => _googleProjectId;
        public string OneSignalId => _oneSignalId;
        public string ExecutableName => _executableName;
        public string ProductName => _productName;
        public string Id => _id;
        public string AppId => _appId;
        public string FacebookId => _facebookId;
        public string AndroidKeyName => _androidKeyName;
    }
}
