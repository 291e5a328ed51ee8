/*
 * Stage result data: gift, time taken, delivered count, score and four separate bonus values.
 */
using Valdaro.Core;
using System;

namespace Valdaro.Gameplay
{
    public interface IStageCompletedData
    {
        GiftItem Gift { get; }
        IStageSession StageSession { get; }
        bool HasGiftToClaim { get; }
        /// <summary>
        /// Time taken is a TimeSpan here, while session elapsed times elsewhere are plain floats.
        /// </summary>
        TimeSpan TimeToComplete { get; }
        int PassengersDelivered { get; }
        int Score { get; }
        int FloorBonus { get; }
        int TimeBonus { get; }
        int DeliveredPassengersBonus { get; }
        int DeadPassengersBonus { get; }
    }
}
