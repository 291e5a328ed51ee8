/*
 * Holds a passenger's colour profile and type; RequirementItem builds that pair from an objective
 * item by looking its ids up in the loaded content, and adds the required count.
 */
using System.Linq;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class PassengerData : IPassengerData
    {
        /// <summary>
        /// Lets subclasses such as RequirementItem set Profile and Type themselves.
        /// </summary>
        protected PassengerData()
        {
        }

        public PassengerData(IPassengerProfile profile, IPassengerType type)
        {
            Profile = profile;
            Type = type;
        }

        public IPassengerProfile Profile { get; protected set; }

        public IPassengerType Type { get; protected set; }
    }

    public class RequirementItem : PassengerData, IRequirementItem
    {
        public RequirementItem(ObjectiveItem item)
        {
            Profile = ContentManager.Passengers.PassengerColors.First(c => c.Id == item.PassengerColorId);
            // A null or empty type id falls back to the "Normal" type; First throws when no
            // content entry matches.
            Type = ContentManager.Passengers.PassengerTypes.First(c =>
                c.Id == (string.IsNullOrEmpty(item.PassengerTypeId) ? "Normal" : item.PassengerTypeId));
            Count = item.Count;
        }

        public int Count { get; private set; }
    }
}
