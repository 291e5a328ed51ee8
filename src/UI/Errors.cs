/*
 * Integer error codes for the UI, each const kept distinct: 1 and 2.
 */
namespace Valdaro.UI
{
    public static class Errors
    {
        public const int FailedToLoadHighscore = 1;
        public const int FacebookConnectFailed = 2;
    }
}
