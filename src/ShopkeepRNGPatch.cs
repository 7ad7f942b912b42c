/*
 * Reseeds Unity's global random state from the shopkeeper's own generator before the verdict and
 * discount methods run, so their random draws follow the seed's sequence.
 */
using HarmonyLib;
 
namespace RepoSeeded
{
    [HarmonyPatch(typeof(ShopKeeper))]
    internal class ShopkeepRNGPatch
    {

        [HarmonyPatch("ItemVerdictPositiveGet")]
        [HarmonyPrefix]
        public static void makeDiscountSuccessFailureSeeded()
        {
            UnityEngine.Random.InitState(RepoSeeded.shopKeepTemporaryRandom.Next());
        }

        [HarmonyPatch("ItemDiscountApply")]
        [HarmonyPrefix]
        public static void makeDiscountSeeded()
        {
            UnityEngine.Random.InitState(RepoSeeded.shopKeepTemporaryRandom.Next());
        }
    }
}
