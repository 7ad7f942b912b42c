/*
 * Reseeds Unity's random state from LevelRandom before every step of the tile and module
 * generation coroutines, since the enumerator's MoveNext is patched. This makes each step's draws
 * follow the seed, and tile steps also replace the truck text generator.
 */
using HarmonyLib;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(LevelGenerator))]
    static class LevelLayoutRNGPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(LevelGenerator.TileGeneration), MethodType.Enumerator)]
        static private void LevelGenerationRNGSeederTiles()
        {
            UnityEngine.Random.InitState(RepoSeeded.LevelRandom.Next());
            RepoSeeded.TruckTextRandom = new System.Random(RepoSeeded.LevelRandom.Next());
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(LevelGenerator.ModuleGeneration), MethodType.Enumerator)]
        static private void LevelGenerationRNGSeederModules()
        {
            UnityEngine.Random.InitState(RepoSeeded.LevelRandom.Next());
        }
    }
}
