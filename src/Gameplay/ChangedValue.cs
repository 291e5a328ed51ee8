/*
 * Pairs a before value with an after value. Change is recomputed on each read, so assigning
 * NewValue later changes it.
 */
namespace Valdaro.Gameplay
{
	public class ChangedValue
    {
        public ChangedValue(float oldValue, float diff)
        {
            OldValue = oldValue;
            NewValue = OldValue + diff;
        }

        public float NewValue { get; set; }
        public float OldValue { get; private set; }
        public float Change { get { return NewValue - OldValue; } }
    }
}
