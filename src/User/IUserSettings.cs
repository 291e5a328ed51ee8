/*
 * Contract for user settings, with read-only toggles for left-handed mode, music, sound effects
 * and vibration, and a list of ignored stages.
 */
using System.Collections.Generic;

namespace Valdaro.User
{
    public interface IUserSettings
    {
        bool UseLeftHandedMode { get; }
        bool UseMusic { get; }
        bool UseSfx { get; }
        bool UseVibro { get; }

        List<string> IgnoredStages { get; }
        bool HasIgnoredStages { get; }

        /// <summary>
        /// Compares this instance with another; which fields count as a change is left to
        /// implementations.
        /// </summary>
        bool HasChanges(IUserSettings other);
    }
}
