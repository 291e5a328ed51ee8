/*
 * Binds the generic external library type to lift profiles and lift constants, with no members of
 * its own.
 */
using Fox.Helpers;

namespace Valdaro.Core {
    [System.Serializable]
    public class ExternalLiftLibrary : ExternalLibrary<LiftProfile, LiftConstants> {
    }
}
