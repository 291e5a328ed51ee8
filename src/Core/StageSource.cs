/*
 * Three stage-source values; Default is 0, so an unset field reads as Default.
 */
namespace Valdaro.Core
{
    public enum StageSource
    {
        Default,
        DebugLibrary, 
        DebugStage
    }
}
