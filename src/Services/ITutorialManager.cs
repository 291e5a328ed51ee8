/*
 * Tutorial hooks: Init receives the IGameManager, and five events, one of them taking a bool,
 * signal tutorial steps.
 */
using System;

namespace Valdaro.Services
{
    public interface ITutorialManager
    {
        event Action TutorialStarted;
        event Action ReadyForInput;
        event Action PassengerReadyForDropoff;
        event Action<bool> ShowButtonFx;
        event Action DisableIntroCam;

        bool IsControllingScene { get; }

        void Init(IGameManager manager);
    }
}
