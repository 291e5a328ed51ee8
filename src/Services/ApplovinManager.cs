/*
 * Singleton that initializes the AppLovin SDK in its Start.
 */
using UnityEngine;

namespace Valdaro.Services
{
    public class ApplovinManager : Fox.Singleton<ApplovinManager>, IApplovinManager
    {
        private void Start()
        {
            AppLovin.InitializeSdk();
        }
    }
}
