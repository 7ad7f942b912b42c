/*
 * Before the lobby start button runs, reseeds from the current seed and marks the seed as not yet
 * saved to history.
 */
using HarmonyLib;
 
namespace RepoSeeded
{
	[HarmonyPatch(typeof(MenuPageLobby))]
	internal static class RNGSetterOnGameHost
	{
		[HarmonyPrefix]
		[HarmonyPatch("ButtonStart")]
		private static void OnHostGame()
		{
			RepoSeeded.setSeed(RepoSeeded.currentSeed);
			RepoSeeded.JustHijackedTheSave = true;
			RepoSeeded.savedSeedToHistory = false;	
        }
    }
}
