/*
 * Three input states; None is 0, so default(MoveInput) is None.
 */
namespace Valdaro.Core
{
    public enum MoveInput
    {
        None, Up, Down
    }
}
