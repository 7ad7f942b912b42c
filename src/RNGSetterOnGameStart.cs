/*
 * Before the saves menu starts a new game, reseeds from the current seed and marks the seed as not
 * yet saved to history.
 */
using HarmonyLib;
 
namespace RepoSeeded
{
	[HarmonyPatch(typeof(MenuPageSaves))]
	internal static class RNGSetterOnGameStart
	{
		[HarmonyPrefix]
		[HarmonyPatch("OnNewGame")]
		private static void setSeedOnNewGame()
		{
			RepoSeeded.setSeed(RepoSeeded.currentSeed);
			RepoSeeded.JustHijackedTheSave = true;
			RepoSeeded.savedSeedToHistory = false;	
        }
    }
}
