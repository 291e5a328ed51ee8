/*
 * Revive context: method, time, session and fail reason, plus a settable new lift and
 * LiftTransferData.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public interface IReviveData
    {
        ReviveMethod Method { get; }
        float RevivedAt { get; }
        LiftTransferData LiftTransferData { get; set; }
        ILift NewLift { get; set; }
        bool HasNewLift { get; }

        IStageSession Session { get; }
        FailReason FailReason { get; }
    }
}
