/*
 * Per-point run flags keyed by PointId, split into Act1 and Act2 outcomes; GameState reads them to
 * decide completion and a region's state.
 */
using System;

namespace KingdomOfPromisesV2.Data
{
    [Serializable]
    public class MapPointProgress
    {
        public string PointId;

        public bool CompletedAct1;
        public bool CompletedAct2;

        public bool PromiseTakenAct1;
        public bool PromiseFulfilledAfterAct1;
        public bool RaidedAct1;
        public bool BrokenPromiseAct1;

        public bool RecruitedAct2;
        public bool GuardDrivenOutAct2;
        public bool GuardDefeatedAct2;
        public bool BanditLairClearedAct2;
    }
}
