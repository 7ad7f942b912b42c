using HarmonyLib;
using System;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(SemiFunc))]
    static class enemyPingOnMessage
    {
        //change the extraction message text so it no longer triggers the enemy ping
        [HarmonyPrefix]
        [HarmonyPatch(nameof(SemiFunc.UIBigMessage))]
        static private void RemoveEnemyPingOnText(ref string message, string emoji, float size, Color colorMain, Color colorFlash)
        {
            // Only this exact text is changed; any other message passes through untouched.
            if (message == "EXTRACTION POINT ACTIVATED")
            {
                // The new text reads "EXTRACTION POINT ENABLED".
                message = message.Replace("ACTIVATED", "ENABLED");
            }
        }
    }
}
