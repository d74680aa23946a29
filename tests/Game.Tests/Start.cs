using System;
using System.Collections.Generic;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Starts the program as player/ does, in a fresh data folder.
    /// </summary>
    public static class Start
    {
        /// <summary>
        /// Android by default: a mobile build has no desktop launcher whose arguments a test process can't pass.
        /// </summary>
        public static Host Init(RuntimePlatform platform = RuntimePlatform.Android)
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            return new Host(platform, Host.FindAssets(), data);
        }
    }

    // The engine stand-in is one process-wide loop: tests that run it take turns.
    [CollectionDefinition("engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    [Collection("engine")]
    public class StartTests
    {
        [Fact]
        public void StartReachesInitAndConfigLoad()
        {
            Host host = Start.Init();
            host.Frames(120);
            List<string> entered = host.TakeEntered();
            Assert.Contains("GestureState", entered);
            Assert.Contains("InitState", entered);
            Assert.Contains("ConfigLoadState", entered);
        }
    }
}
