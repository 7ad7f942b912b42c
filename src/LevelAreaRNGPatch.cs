/*
 * Decides which level each run stage uses, and reseeds shop and area randomness whenever the level
 * changes. SetRunLevel is replaced: levels are sorted by name so the picked index maps to the same
 * level in every session. A level other than the previous one is then drawn from Unity's random
 * state, reseeded from LevelRandom. The ChangeLevel prefix records the seed in history once and
 * snapshots the generators, except on the call that follows a save hijack. It then derives the two
 * temporary shop generators and reseeds for the next area.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(RunManager))]
    static class LevelAreaRNGPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(RunManager.SetRunLevel))]
        static private bool SetupBeforeLevelLoad(ref Level ___previousRunLevel, ref Level ___levelCurrent, int ___levelsCompleted)
        {
            //sort the levels
            RunManager.instance.levels.Sort((a, b) => string.Compare(a.name, b.name));

            // store previous run level for saving
            SaveHijack.previousLevel = ___previousRunLevel;

            //give info for new generation
            if (___levelsCompleted == 0)
            {
                // On the first level of a run nothing counts as previous, so every level is
                // eligible.
                ___previousRunLevel = null;
                ___levelCurrent = null;
                RunManager.instance.cosmeticWorldObjectBadLuckCount = 0;
            }

            RunManager rm = RunManager.instance; // alias
            // exit if there are no levels available
            if (rm.levels == null || rm.levels.Count == 0)
            {
                // With no levels, the previous level is reused; it is null when no earlier level
                // exists.
                rm.levelCurrent = rm.previousRunLevel;
                return false;
            }

            // The implicit Unity bool in FindAll drops null or destroyed entries.
            List<Level> availableLevels = rm.levels.FindAll(_level => _level);

            if (GameManager.instance && GameManager.instance.IsWIPActive(DebugCommandHandler.WIPTypes.Areas))
            {
                List<Level> validList = availableLevels.FindAll(_level => _level.status != Level.Status.WorkInProgress);
                if (validList.Count > 0)
                {
                    availableLevels = validList;
                }
            }

            // Exclude previous run level from availableLevels
            List<Level> nonRepeatedLevels = availableLevels.FindAll(_level => _level != rm.previousRunLevel);

            //select random available levels
            UnityEngine.Random.InitState(RepoSeeded.LevelRandom.Next());
            int r = UnityEngine.Random.Range(0, nonRepeatedLevels.Count);
            // If the previous level was the only one available, the list is empty, Range(0, 0)
            // gives 0 and the previous level repeats.
            rm.levelCurrent = nonRepeatedLevels.Count > 0 ? nonRepeatedLevels[r] : rm.previousRunLevel; // Choose random non-repeated level

            //skip the original SetRunLevel function
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(RunManager.ChangeLevel))]
        static private void ShopLevelRNGSeeder()
        {
            if (!RepoSeeded.savedSeedToHistory)
            {
                RepoSeeded.savedSeedToHistory = true;
                SeedHistory.addSeed(RepoSeeded.currentSeed);
            }

            // While the flag is set, this call skips saveRandoms once and clears the flag, so the
            // next level change snapshots again.
            if (!RepoSeeded.JustHijackedTheSave)
            {
                RepoSeeded.saveRandoms();
            }
            else
            {
                RepoSeeded.JustHijackedTheSave = false;
            }

            //assign the randoms
            int shopTemporarySeed = RepoSeeded.ShopRandom.Next();
            RepoSeeded.shopTemporaryRandom = new System.Random(shopTemporarySeed);
            // Shop and shopkeeper generators share one draw, offset by one, so both depend only on
            // ShopRandom.
            RepoSeeded.shopKeepTemporaryRandom = new System.Random(shopTemporarySeed + 1);

            //Seed area after shop :)
            UnityEngine.Random.InitState(RepoSeeded.LevelRandom.Next());
        }
    }
}
