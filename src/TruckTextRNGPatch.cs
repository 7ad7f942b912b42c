using HarmonyLib;
using System;
using UnityEngine;

namespace RepoSeeded
{
    /// <summary>
    /// Only seeds the generator; the game's own method still runs after this.
    /// </summary>
    [HarmonyPatch(typeof(TruckScreenText))]
    internal static class TruckTextRNGPatch
    {
        // The random state is re-initialised each time the truck screen text advances.
        [HarmonyPrefix]
        [HarmonyPatch(nameof(TruckScreenText.NextLine))]
        static bool RemoveTruckTextRNG(TruckScreenText __instance, ref int _currentLineIndex)
        {
            // Draws one value per line advance, so the text shown depends on how many lines have
            // already been shown in the run.
            int seed = RepoSeeded.TruckTextRandom.Next();
            UnityEngine.Random.InitState(seed);
            // True lets the game's NextLine run after the reseed.
            return true;
        }

    }
}
