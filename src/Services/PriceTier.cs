/*
 * Price tiers whose integer values match the number in each name, so (int)PriceTier.Tier25 is 25;
 * each member also carries a Description string that can be read through reflection.
 */
using System.ComponentModel;

namespace Valdaro.Services
{
    public enum PriceTier
    {
        [Description("")]
        Free = 0,
        [Description("4638304153722218283")]
        Tier1 = 1,
        [Description("4638365988391098269")]
        Tier3 = 3,
        [Description("4638258747803633264")]
        Tier7 = 7,
        [Description("4635047154081838042")]
        Tier25 = 25,
        [Description("4634740404063860446")]
        Tier54 = 54
    }
}
