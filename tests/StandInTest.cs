/*
 * Gives each test a unique temporary PlayerPrefs file through UNITY_PLAYERPREFS and a freshly
 * reset static Engine, then deletes the file when the test is disposed. Parallel runs are turned
 * off because the variable and Engine are shared across the process.
 */
using System;
using System.IO;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KingdomOfPromises.Tests
{
    /// <summary>
    /// Each test gets an empty scene and its own PlayerPrefs file.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        private readonly string prefsPath = Path.Combine(Path.GetTempPath(), "kop-tests-" + Guid.NewGuid().ToString("N") + ".json");

        protected StandInTest()
        {
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", prefsPath);
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
            if (File.Exists(prefsPath)) File.Delete(prefsPath);
        }
    }
}
