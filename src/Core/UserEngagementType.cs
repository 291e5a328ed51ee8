/*
 * Flag set where Engaged combines Paying and NonPaying, and Any combines all four single flags.
 */
using System;

namespace Valdaro.Core
{
    [Flags]
    public enum UserEngagementType
    {
        /// <summary>
        /// Any is 54 (2|4|16|32), so (Any &amp; Paying) != 0 holds for each single flag tested
        /// against it.
        /// </summary>
        Any = 2 + 4 + 16 + 32,
        Disengaged = 2,
        Inactive = 4,
        Paying = 16,
        NonPaying = 32,
        Engaged = 16 + 32, // Paying and Non-paying
    }
}
