using System.Linq;
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.Data;
using KingdomOfPromisesV2.Editor;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace KingdomOfPromises.Tests
{
    /// <summary>
    /// Plays the scene the "Create M1 Core Scene" menu item builds, in the stand-in's frame loop.
    /// </summary>
    public abstract class GameSceneTest : StandInTest
    {
        /// <summary>
        /// Builds the scene and runs its first frame, where the game boots.
        /// </summary>
        protected static void Play()
        {
            KopV2SceneMenu.CreateM1CoreScene();
            Engine.Step();
        }

        /// <summary>
        /// Closes the player and plays again, as a restart does.
        /// </summary>
        protected static void Restart()
        {
            PlayerPrefs.Save();
            Engine.Reset();
            Play();
        }

        protected static void Click(string name)
        {
            Assert.True(Engine.Click(name), name);
        }

        protected static string TextOf(string name)
        {
            GameObject found = Engine.Find(name);
            Assert.NotNull(found);
            return found.GetComponent<Text>().text;
        }

        /// <summary>
        /// The named text or button as the screen shows it, or null when it is not on screen.
        /// </summary>
        protected static string Line(string name)
        {
            return Engine.Screen().Split('\n').FirstOrDefault(line => line.StartsWith("[" + name + "] ") || line.StartsWith(name + ": "));
        }

        protected static GameState Saved()
        {
            Assert.True(KopV2SaveSystem.TryLoad(out GameState state));
            return state;
        }
    }
}
