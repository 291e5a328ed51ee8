/*
 * Each frame, when Firebase Test Lab launched the app in a test scenario, logs the scenario
 * number. Scenario 1 logs a success result and notifies the harness; any other number throws.
 */
using Fox;
using Firebase.TestLab;


namespace Valdaro.Services
{
    public class TestLoopHandler : Singleton<TestLoopHandler>
    {
        private TestLabManager _testLabManager;
        private const int Gameplay = 1;

        [JetBrains.Annotations.UsedImplicitly] private void Start()
        {
            _testLabManager = TestLabManager.Instantiate();
        }

        private void Update()
        {
            if(!_testLabManager.IsTestingScenario)
                return;

            UnityEngine.Debug.Log("TESTING SCENARIO: " + _testLabManager.ScenarioNumber);
            switch (_testLabManager.ScenarioNumber)
            {
                case var _ when _testLabManager.ScenarioNumber == Gameplay:
                {
                    _testLabManager.LogToResults("Successfully ran the game play test");
                    _testLabManager.NotifyHarnessTestIsComplete();
                }
                    break;
                default:
                    // Any scenario number other than Gameplay lands here and throws before the
                    // harness is notified.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
