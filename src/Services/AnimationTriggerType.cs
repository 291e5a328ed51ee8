/*
 * Four animator parameter kinds; Trigger is 0 and so the default.
 */
namespace Valdaro.Services
{
    public enum AnimationTriggerType
    {
        Trigger, Bool, Float, Int
    }
}
