/*
 * Drives the full dialogue demo scene through key presses, clicks and frame steps, and reads the
 * typed body line from the screen dump. The constructor builds the scene and runs one frame, after
 * which the demo has already begun typing its first line. The tests check typewriter pacing and
 * markup colour, skipping, choice selection by keys and mouse, and the flags and resources a
 * choice writes. They also check that the view hides when play ends, that a menu button replays an
 * entry, how the runner handles dialogues that end at once, and how the scene presenter plays a
 * preset.
 */
using System.Collections.Generic;
using ReusableDialogueSystem;
using ReusableDialogueSystem.Editor;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace KingdomOfPromises.Tests
{
    /// <summary>
    /// Plays the scene the "Create Full Demo" menu item builds.
    /// </summary>
    public class DialogueDemoTests : StandInTest
    {
        public DialogueDemoTests()
        {
            DialogueDemoSceneMenu.CreateFullDemo();
            Engine.Step();
        }

        private static string Body()
        {
            // The screen dump holds one line per object, so the text after "\nBodyText: " up to
            // the next newline is the body as currently visible; null means no body text is on
            // screen.
            string[] screen = Engine.Screen().Split("\nBodyText: ");
            return screen.Length > 1 ? screen[1].Split('\n')[0] : null;
        }

        private static T Controller<T>()
        {
            return Engine.Find("DemoController").GetComponent<T>();
        }

        private static void PressUntil(string key, string shown)
        {
            // Presses the key one frame at a time, at most 600 times, until the body contains the
            // wanted text or a choice button with that label exists.
            for (int i = 0; i < 600 && (Body() == null || !Body().Contains(shown)) && Engine.Find("Choice - " + shown) == null; i++) Engine.Key(key);
        }

        [Fact]
        public void DemoStartsByItselfAndTypesWithItsMarkup()
        {
            // After the first frame only one character of the opening line is visible.
            Assert.Equal("П", Body());
            float dotAt = 0f;
            while (!Body().Contains("Я"))
            {
                // Records when the earlier sentence finishes typing; the next sentence must not
                // start showing until at least 0.35 seconds later.
                if (dotAt == 0f && Body().EndsWith("милость.")) dotAt = Time.unscaledTime;
                Engine.Step();
            }

            Assert.True(Time.unscaledTime - dotAt >= 0.35f);
            PressUntil("space", "Пообещайте");
            // The TextMesh Pro text keeps the colour tag that the line's markup produced.
            Assert.Contains("<color=#8ED9FF>и мы пойдём за вами.", Engine.Find("BodyText").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void APressSkipsTheLineBeingTypedAndTheNextContinues()
        {
            Engine.Wait(0.2f);
            // Enter pressed while a line is typing shows the whole line at once instead of
            // advancing.
            Engine.Key("enter");
            Engine.Step();
            Assert.Equal("Приветствую, ваша милость. Я Марта, староста деревни.", Body());

            // Clicking the body then moves to the next line, which is typed gradually again, so
            // after 0.2 s only its start is shown.
            Engine.Click("BodyText");
            Engine.Wait(0.2f);
            Assert.StartsWith("Наше", Body());
            Assert.DoesNotContain("гнилую", Body());
        }

        [Fact]
        public void ChoiceIsPickedWithTheKeysAndLeadsToItsBranch()
        {
            PressUntil("space", "Ограбить деревню");
            // S and w cancel out, and down moves the selection onto the robbery choice, which
            // enter confirms.
            Engine.Key("s");
            Engine.Key("w");
            Engine.Key("down");
            Engine.Key("enter");
            Engine.Wait(1f);

            Assert.Equal("Что вы делаете?!", Body());
            // Once a choice is taken, the other choice buttons are gone from the scene.
            Assert.Null(Engine.Find("Choice - Взять обещание"));
        }

        [Fact]
        public void ClickedChoiceSetsItsFlagAndResourceInTheDemoState()
        {
            PressUntil("space", "Взять обещание");
            Engine.Click("Choice - Взять обещание");

            // The demo controller's default game state holds the dialogue memory the chosen option
            // wrote to.
            DialogueMemory memory = Controller<DefaultDialogueGameState>().memory;
            Assert.True(memory.GetFlag("village_promised"));
            Assert.False(memory.GetFlag("village_robbed"));
            Assert.Equal(1, memory.GetResource("promises"));
        }

        [Fact]
        public void ViewHidesAtTheEndAndTheMenuButtonPlaysItsEntryAgain()
        {
            PressUntil("space", "Взять обещание");
            Engine.Key("enter");
            PressUntil("space", "Деревня запомнит этот день.");
            // Two more presses end the dialogue; afterwards no body text is on screen and the
            // runner is no longer playing.
            Engine.Key("space");
            Engine.Key("space");

            Assert.Null(Body());
            Assert.False(Controller<DialogueRunner>().IsPlaying);

            // The menu button restarts its demo entry from the first character.
            Engine.Click("Demo Button - Марта: обещание");
            Assert.Equal("П", Body());
        }

        [Fact]
        public void ADialogueThatEndsAtOnceIsNotLeftPlayingAndReportsItsEnd()
        {
            DialogueRunner runner = Controller<DialogueRunner>();
            var completed = new List<string>();
            runner.DialogueCompleted += completed.Add;
            // A graph with only an id ends as soon as it is played, and an unknown id ends the
            // same way; both raise DialogueCompleted with their id, in call order.
            runner.database.dialogues.Add(new DialogueGraph { id = "demo_empty" });

            runner.Play("demo_empty");
            Assert.False(runner.IsPlaying);

            runner.Play("demo_missing");
            Assert.False(runner.IsPlaying);
            Assert.Equal(new[] { "demo_empty", "demo_missing" }, completed);
        }

        [Fact]
        public void ScenePresenterAppliesAPresetAndPlaysItsDialogue()
        {
            DialogueRunner runner = Controller<DialogueRunner>();
            Engine.Wait(0.5f);
            var presenter = new GameObject("Presenter").AddComponent<DialogueScenePresenter>();
            presenter.runner = runner;
            presenter.database = runner.database;
            presenter.characterNameText = new GameObject("PresetCharacterText").AddComponent<TextMeshProUGUI>();
            presenter.actText = new GameObject("PresetActText").AddComponent<TextMeshProUGUI>();
            var preset = ScriptableObject.CreateInstance<DialogueScenePreset>();
            preset.dialogueId = "demo_promise_scene";
            preset.characterId = "marta";
            preset.actLabel = "Акт I";

            // The preset is played while the demo is already running, and the runner switches to
            // the preset's dialogue from its first character.
            presenter.PlayPreset(preset);

            // The presenter fills the name text from the character id, marta becoming Марта, and
            // copies the act label as given.
            Assert.Equal("Марта", presenter.characterNameText.text);
            Assert.Equal("Акт I", presenter.actText.text);
            Assert.Equal("П", Body());
            Assert.True(runner.IsPlaying);
        }
    }
}
