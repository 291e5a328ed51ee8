/*
 * None is 1, so default(TutorialEventType), which is 0, matches no named member.
 */
namespace Valdaro.Services
{
    public enum TutorialEventType
    {
        None = 1, TutorialStarted, ReadyForInput, HighlightPlatform, ShowButtonFx, PlayHelloSound, DisableIntroCam, ShowTutorialPopup, ResetPlatformColor
    }
}
