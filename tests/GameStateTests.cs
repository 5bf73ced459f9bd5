/*
 * Checks GameState rules on a fresh run seeded with every point id of the default content, and the
 * save system over PlayerPrefs. The tests cover law acceptance and when a law's buff applies, and
 * how a point's runtime state follows the act and its progress flags. They also cover recording
 * advisor messages, a save that survives an engine reset, failed loads, and a delete that spares
 * achievements.
 */
using System.Linq;
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace KingdomOfPromises.Tests
{
    public class GameStateTests : StandInTest
    {
        private static GameState NewRun()
        {
            return GameState.CreateNew(KopV2ContentDatabase.CreateDefault().Points.Select(p => p.PointId).ToList());
        }

        [Fact]
        public void LawBuffIsActiveOnlyInTheSecondActWhileAcceptedAndNotCanceled()
        {
            GameState state = NewRun();
            // Accepting the same law twice records it once, and order_none is not recorded as a
            // law at all.
            state.AcceptLaw("law_boots_for_armor", "Указ о сапогах");
            state.AcceptLaw("law_boots_for_armor", "Указ о сапогах");
            state.AcceptLaw("order_none", "Нет закона");

            Assert.Equal(new[] { "law_boots_for_armor" }, state.AcceptedLawIds);
            Assert.Equal(new[] { "Указ о сапогах" }, state.LawsCreated);
            // The buff stays off in the first act, even for an accepted law.
            Assert.False(state.IsLawBuffActive("law_boots_for_armor"));

            state.Phase = RunPhase.Act2;
            Assert.True(state.IsLawBuffActive("law_boots_for_armor"));

            // Canceling turns the buff off, but the law still counts as accepted.
            state.CancelLaw("law_boots_for_armor");
            Assert.False(state.IsLawBuffActive("law_boots_for_armor"));
            Assert.True(state.IsLawAccepted("law_boots_for_armor"));
        }

        [Fact]
        public void PointStateFollowsTheActAndARaidOutranksPromises()
        {
            GameState state = NewRun();
            MapPointProgress village = state.GetProgress("point_village");
            // In act 1 these flags leave the village in its base state while it counts as
            // completed; from act 2 the raid flag wins over the promise flags and the act 1
            // completion no longer counts.
            village.RaidedAct1 = village.PromiseFulfilledAfterAct1 = village.CompletedAct1 = true;
            state.GetProgress("point_mine").BrokenPromiseAct1 = true;

            Assert.Equal(PointRuntimeState.BaseState, state.GetPointRuntimeState("point_village"));
            Assert.Equal(PointRuntimeState.CapitalDefault, state.GetPointRuntimeState("point_capital"));
            Assert.True(state.IsPointCompleted("point_village"));

            state.Phase = RunPhase.Act2;
            Assert.Equal(PointRuntimeState.RaidedState, state.GetPointRuntimeState("point_village"));
            Assert.Equal(PointRuntimeState.PromiseBrokenState, state.GetPointRuntimeState("point_mine"));
            Assert.Equal(PointRuntimeState.BaseState, state.GetPointRuntimeState("point_forest"));
            // The capital switches from its default state to its regime state once act 2 begins.
            Assert.Equal(PointRuntimeState.CapitalRegime, state.GetPointRuntimeState("point_capital"));
            Assert.False(state.IsPointCompleted("point_village"));
        }

        [Fact]
        public void AdvisorMessagesAreRecordedOnceAndBlankIdsIgnored()
        {
            GameState state = NewRun();
            // A null list is allowed: marking a message leaves a list holding it, a repeat adds
            // nothing and an empty id is skipped.
            state.ShownZeustMessageIds = null;
            state.MarkZeustMessageShown("zeust_game_start");
            state.MarkZeustMessageShown("zeust_game_start");
            state.MarkZeustMessageShown("");

            Assert.Equal(new[] { "zeust_game_start" }, state.ShownZeustMessageIds);
            Assert.True(state.WasZeustMessageShown("zeust_game_start"));
            Assert.False(state.WasZeustMessageShown(null));
        }

        [Fact]
        public void SaveRoundTripsTheRunAndOutlivesTheProcess()
        {
            GameState state = NewRun();
            state.Phase = RunPhase.Coronation;
            state.ArmyXp = 250;
            state.PromisesTaken.Add("promise_village_land");
            state.GetProgress("point_village").PromiseTakenAct1 = true;
            state.ArmyRoster[0].FormationSlot = 6;

            KopV2SaveSystem.Save(state);
            // Resetting the engine between save and load shows that the run is read back from
            // stored prefs rather than from memory.
            Engine.Reset();

            Assert.True(KopV2SaveSystem.TryLoad(out GameState loaded));
            Assert.Equal(RunPhase.Coronation, loaded.Phase);
            Assert.Equal(250, loaded.ArmyXp);
            Assert.Equal(new[] { "promise_village_land" }, loaded.PromisesTaken);
            Assert.True(loaded.GetProgress("point_village").PromiseTakenAct1);
            Assert.Equal(6, loaded.ArmyRoster[0].FormationSlot);
            // The pending order, never set before saving, comes back as order_none.
            Assert.Equal("order_none", loaded.PendingOrderId);
        }

        [Fact]
        public void UnreadableSaveFailsAndDeletingKeepsAchievements()
        {
            // With nothing stored, loading fails and sets the output to null; a stored value that
            // is not valid JSON fails the same way.
            Assert.False(KopV2SaveSystem.TryLoad(out GameState none));
            Assert.Null(none);

            PlayerPrefs.SetString("KOP_V2_SAVE_GAMESTATE", "{ not json");
            Assert.False(KopV2SaveSystem.TryLoad(out GameState broken));
            Assert.Null(broken);

            KopV2SaveSystem.UnlockAchievement("achievement_true_king");
            // Delete removes the run but keeps achievements, and only the one unlocked reads as
            // unlocked.
            KopV2SaveSystem.Delete();
            Assert.False(KopV2SaveSystem.HasSave());
            Assert.True(KopV2SaveSystem.IsAchievementUnlocked("achievement_true_king"));
            Assert.False(KopV2SaveSystem.IsAchievementUnlocked("achievement_dont_trust_close"));
        }
    }
}
