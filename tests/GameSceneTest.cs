using System;
using System.Collections.Generic;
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
        /// The named text or button as the screen shows it, all its lines, or null when it is not
        /// on screen.
        /// </summary>
        protected static string Line(string name)
        {
            string[] lines = Engine.Screen().Split('\n');
            int index = Array.FindIndex(lines, line => line.StartsWith("[" + name + "] ") || line.StartsWith(name + ": "));
            if (index < 0) return null;
            var shown = new List<string> { lines[index] };
            while (++index < lines.Length && lines[index].StartsWith("  ")) shown.Add(lines[index].Substring(2));
            return string.Join("\n", shown);
        }

        /// <summary>
        /// A new run, on the map with the advisor's welcome dismissed.
        /// </summary>
        protected static void NewGame()
        {
            Play();
            Click("StartButton");
            Click("IntroContinueButton");
            Click("ZeustOkButton");
        }

        /// <summary>
        /// Continues the given run from its save.
        /// </summary>
        protected static void ContinueRun(GameState state)
        {
            KopV2SaveSystem.Save(state);
            Restart();
            Click("ContinueButton");
        }

        /// <summary>
        /// Presses space, a frame at a time, until the named object shows or the dialogue ends.
        /// </summary>
        protected static void TalkUntil(string name)
        {
            for (int i = 0; i < 600 && Engine.Find(name) == null; i++) Engine.Key("space");
            Assert.NotNull(Engine.Find(name));
        }

        /// <summary>
        /// From the map: robs the village in its dialogue and answers the decree with the named
        /// button, which starts the battle.
        /// </summary>
        protected static void RaidVillage(string answer)
        {
            Click("point_village_Button");
            Click("EnterButton");
            TalkUntil("Choice - Ограбить деревню");
            Click("Choice - Ограбить деревню");
            TalkUntil(answer);
            Click(answer);
        }

        protected static ArmyUnitInstance Unit(string unitId, int slot, int hp)
        {
            return new ArmyUnitInstance { InstanceId = "u_test_" + unitId + "_" + slot, UnitId = unitId, Level = 1, CurrentHp = hp, FormationSlot = slot };
        }

        protected static GameState Saved()
        {
            Assert.True(KopV2SaveSystem.TryLoad(out GameState state));
            return state;
        }
    }
}
