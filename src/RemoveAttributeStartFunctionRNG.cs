using HarmonyLib;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(ItemAttributes))]
    class RemoveAttributeStartFunctionRNG
    {
        //make items spawn in the shop not influence the rest of the shop by making their Start function use the Shop RNG instead of a UnityEngine one
        [HarmonyPrefix]
        [HarmonyPatch(nameof(ItemAttributes.Start))]
        static private bool seedAttributeStart()
        {
            // Outside the shop items keep the game's normal randomness.
            if (SemiFunc.RunIsShop())
            {
                UnityEngine.Random.InitState(RepoSeeded.shopTemporaryRandom.Next());
            }
            return true;
        }
    }
}
