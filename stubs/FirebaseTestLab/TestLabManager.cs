// Stand-in for Firebase Test Lab's game-loop manager (Firebase.TestLab): the scenario number comes
// from the launch setting VALDARO_TESTLAB_SCENARIO (or SetScenario from a test; 0 = no test). The
// results are kept in Results; completing the test ends the scenario and closes the app, as the
// harness does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.TestLab
{
    public class TestLabManager
    {
        private static int? _scenario;

        public static bool IsComplete { get; private set; }

        public static readonly List<string> Results = new List<string>();

        public static void SetScenario(int scenarioNumber)
        {
            _scenario = scenarioNumber;
            IsComplete = false;
            Results.Clear();
        }

        public static TestLabManager Instantiate()
        {
            return new TestLabManager();
        }

        public int ScenarioNumber
        {
            get
            {
                if (_scenario == null)
                {
                    int.TryParse(Environment.GetEnvironmentVariable("VALDARO_TESTLAB_SCENARIO"), out int fromLaunch);
                    _scenario = fromLaunch;
                }

                return _scenario.Value;
            }
        }

        public bool IsTestingScenario => ScenarioNumber > 0 && !IsComplete;

        public void LogToResults(string text)
        {
            Results.Add(text);
        }

        public void NotifyHarnessTestIsComplete()
        {
            IsComplete = true;
            Application.Quit();
        }
    }
}
