using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Valdaro.Core;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.User
{
    /// <summary>
    /// Settings of the player.
    /// </summary>
    [Serializable]
    public class UserSettings: IUserSettings
    {
        private PropertyInfo[] _properties;

        /// <summary>
        /// Audio and vibration default to on; left-handed mode defaults to off.
        /// </summary>
        public UserSettings()
        {
            UseMusic = true;
            UseSfx = true;
            UseVibro = true;
            // Starts empty rather than null, because ShouldIgnoreStage calls Contains without a
            // null check.
            IgnoredStages = new List<string>();
        }

        public bool UseLeftHandedMode { get; set; }

        public bool UseMusic { get; set; }

        public bool UseSfx { get; set; }

        public bool UseVibro { get; set; }

        /// <summary>
        /// Ids of stages to ignore in the main campaign.
        /// </summary>
        public List<string> IgnoredStages { get; set; }

        [JsonIgnore]
        public bool HasIgnoredStages
        {
            get
            {
                return IgnoredStages != null && IgnoredStages.Count > 0;
            }
        }
        
        [JsonIgnore]
        public PropertyInfo[] Properties
        {
            // Reflection result cached per instance; HasChanges walks every public property in it.
            get { return _properties ?? (_properties = GetType().GetProperties()); }
        }

        /// <summary>
        /// Copy all settings from other source.
        /// </summary>
        /// <param name="source">Other settings.</param>
        public void Read(IUserSettings source)
        {
            UseLeftHandedMode = source.UseLeftHandedMode;
            UseMusic = source.UseMusic;
            UseSfx = source.UseSfx;
            UseVibro = source.UseVibro;

            // Copies the list so later edits to one settings object do not affect the other.
            IgnoredStages = new List<string>(source.IgnoredStages);
        }

        /// <summary>
        /// Should campaign ignore this stage. For testing purposes.
        /// </summary>
        /// <param name="stage">Stage of the campaign.</param>
        /// <returns>True if -- should ignore. False otherwise.</returns>
        public bool ShouldIgnoreStage(Stage stage)
        {
            return IgnoredStages.Contains(stage.Id);
        }

        /// <summary>
        /// Indicates whether current settings are different from the given source using value comparison.
        /// </summary>
        public bool HasChanges(IUserSettings other)
        {
            // Properties come from this instance's type, and every one is compared, including
            // HasIgnoredStages and Properties itself.
            foreach (PropertyInfo property in Properties)
            {
                object current = property.GetValue(this);
                object changed = property.GetValue(other);

                // Lists are compared element by element in order, since ToString on a list does
                // not reflect its contents.
                if (typeof (IList<string>).IsAssignableFrom(property.PropertyType))
                {
                    var currentList = (IList<string>)current;
                    var changedList = (IList<string>)changed;

                    if (!currentList.SequenceEqual(changedList)) return true;
                }

                // Lists fall through to this check too, where ToString returns the type name;
                // other values compare by their string form, so true and True are equal text.
                if (current.ToString() != changed.ToString())
                    return true;
            }
            return false;
        }
    }
}
