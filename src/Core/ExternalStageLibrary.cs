/*
 * Binds the generic external library type to stages and stage constants, adding nothing.
 */
using Fox.Helpers;

namespace Valdaro.Core {
    [System.Serializable]
    public class ExternalStageLibrary : ExternalLibrary<Stage, StageConstants> { }
}
