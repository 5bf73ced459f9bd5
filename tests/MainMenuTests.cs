/*
 * Plays the main menu of the built core scene and checks what its five buttons show and do. The
 * tests cover starting a new run through the intro to the map, continuing a saved run after a
 * restart, the chronicle of endings, a volume setting that survives a restart, and quitting.
 * Screen lines are compared in the form Line reads them, where a button is its name in brackets,
 * then its label, then "(off)" when disabled.
 */
using System.Linq;
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace KingdomOfPromises.Tests
{
    public class MainMenuTests : GameSceneTest
    {
        [Fact]
        public void MenuOffersItsFiveButtonsAndNoContinueWithoutASave()
        {
            Play();

            Assert.Equal("[StartButton] НОВАЯ ИГРА", Line("StartButton"));
            Assert.Equal("[ChronicleButton] ХРОНИКА", Line("ChronicleButton"));
            Assert.Equal("[SettingsButton] НАСТРОЙКИ", Line("SettingsButton"));
            Assert.Equal("[QuitButton] ВЫХОД", Line("QuitButton"));
            // Continue is disabled without a save, and clicking it leaves the menu up, creates no
            // save and logs no errors.
            Assert.Equal("[ContinueButton] ПРОДОЛЖИТЬ (off)", Line("ContinueButton"));

            Click("ContinueButton");
            Assert.NotNull(Line("StartButton"));
            Assert.False(KopV2SaveSystem.HasSave());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void NewGameGoesThroughTheIntroToTheMapWithTheAdvisorsWelcomeOnce()
        {
            Play();
            Click("StartButton");
            Assert.NotNull(Line("IntroContinueButton"));

            Click("IntroContinueButton");
            Assert.Equal("PointTitleText: Деревня Марты", Line("PointTitleText"));
            Assert.StartsWith("ZeustSpeechText: Сир, корона сама себя не свергнет.", Line("ZeustSpeechText"));
            // The welcome is saved as shown as soon as it appears, so it does not come back after
            // OK or on the map tab.
            Assert.Contains("zeust_game_start", Saved().ShownZeustMessageIds);

            Click("ZeustOkButton");
            Assert.Null(Line("ZeustSpeechText"));

            Click("MapTabButton");
            Assert.Null(Line("ZeustSpeechText"));
        }

        [Fact]
        public void ContinueResumesTheSavedRunOnItsScreenAfterARestart()
        {
            Play();
            Click("StartButton");
            Click("IntroContinueButton");
            // A restart after the intro already finds a save, so Continue is enabled and resumes
            // on the map without the welcome.
            Restart();

            Assert.Equal("[ContinueButton] ПРОДОЛЖИТЬ", Line("ContinueButton"));
            Click("ContinueButton");
            Assert.Equal("[EnterButton] ВОЙТИ", Line("EnterButton"));
            Assert.Null(Line("ZeustSpeechText"));

            GameState atCoronation = Saved();
            // A save edited to the coronation phase resumes on the coronation screen.
            atCoronation.Phase = RunPhase.Coronation;
            KopV2SaveSystem.Save(atCoronation);
            Restart();
            Click("ContinueButton");
            Assert.StartsWith("CoronationText: Старый король свергнут.", Line("CoronationText"));
        }

        [Fact]
        public void ChronicleShowsBothEndingsLockedUntilTheirAchievement()
        {
            KopV2SaveSystem.UnlockAchievement(KopV2Ids.AchievementTrueKing);
            Play();
            Click("ChronicleButton");

            // Only the unlocked ending shows its label; the locked one shows dashes.
            Assert.Equal("ChronicleTrueKingLabel: ИСТИННЫЙ КОРОЛЬ", Line("ChronicleTrueKingLabel"));
            Assert.Equal("ChronicleZmeeustLabel: ---", Line("ChronicleZmeeustLabel"));

            Click("ChronicleConfirmButton");
            Assert.NotNull(Line("StartButton"));
        }

        [Fact]
        public void SettingsChangesTheMasterVolumeAndItIsKept()
        {
            Play();
            Click("SettingsButton");
            // Each click switches the master volume between 0 and 1: two clicks come back to 1,
            // the restart keeps that value, and a third click gives 0.
            Click("SettingsButton");
            Restart();

            Assert.Equal(1f, GameAudioService.MasterVolume);
            Click("SettingsButton");
            Assert.Equal(0f, GameAudioService.MasterVolume);
        }

        [Fact]
        public void QuitEndsThePlayer()
        {
            Play();
            Click("QuitButton");

            Assert.True(Engine.QuitRequested);
        }
    }
}
