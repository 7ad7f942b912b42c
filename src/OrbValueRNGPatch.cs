/*
 * Replaces enemy despawn so that both the despawn timer and the value of the orb a killed enemy
 * drops come from seeded generators. Unity's random state is first reseeded from EnemyOrbRandom
 * for the timer. When a valuable spawns, the state is reseeded again from the dying enemy's own
 * generator, registered by the spawn patch, just before DollarValueSetLogic sets its price. On a
 * multiplayer client that isn't master, nothing happens beyond that first draw. The original
 * method never runs.
 */
using HarmonyLib;
using Photon.Pun;
using System;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(EnemyParent))]
    static class OrbValueRNGPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(EnemyParent.Despawn))]
        static private bool RemoveValueRNG(EnemyParent __instance)
        {
            // The draw happens before the master check, so non-master clients advance
            // EnemyOrbRandom too.
            UnityEngine.Random.InitState(RepoSeeded.EnemyOrbRandom.Next());

            if (GameManager.Multiplayer() && !PhotonNetwork.IsMasterClient)
            {
                return false;
            }
            __instance.Enemy.CurrentState = EnemyState.Despawned;
            // Example: min 10, max 20 and both multipliers 1 give a timer in [10, 20); the next
            // line floors it at 1.
            __instance.DespawnedTimer = UnityEngine.Random.Range(__instance.DespawnedTimeMin, __instance.DespawnedTimeMax) * EnemyDirector.instance.despawnedDecreaseMultiplier * EnemyDirector.instance.despawnedTimeMultiplier;
            __instance.DespawnedTimer = Mathf.Max(__instance.DespawnedTimer, 1f);
            if (__instance.Enemy.HasRigidbody)
            {
                __instance.Enemy.Rigidbody.grabbed = false;
                __instance.Enemy.Rigidbody.grabStrengthTimer = 0f;
                __instance.Enemy.Rigidbody.GrabRelease(forceRelease: true);
            }
            if (__instance.Enemy.HasHealth && __instance.Enemy.Health.healthCurrent <= 0 && __instance.valuableSpawnTimer <= 0f)
            {
                __instance.PlayerCloseCheck();
            }
            if (GameManager.Multiplayer())
            {
                __instance.photonView.RPC("DespawnRPC", RpcTarget.All);
            }
            else
            {
                __instance.DespawnRPC();
            }
            // Only enemies whose health is at or below zero go on to the valuable drop and the
            // tripled timer.
            if (!__instance.Enemy.HasHealth || (__instance.Enemy.HasHealth && __instance.Enemy.Health.healthCurrent > 0))
            {
                return false;
            }
            // A drop needs spawnValuable set, a running valuableSpawnTimer, and fewer drops so far
            // than spawnValuableMax.
            if (__instance.Enemy.Health.spawnValuable && __instance.valuableSpawnTimer > 0f && __instance.Enemy.Health.spawnValuableCurrent < __instance.Enemy.Health.spawnValuableMax)
            {
                GameObject gameObject = AssetManager.instance.enemyValuableSmall;
                if (__instance.difficulty == EnemyParent.Difficulty.Medium)
                {
                    gameObject = AssetManager.instance.enemyValuableMedium;
                }
                else if (__instance.difficulty == EnemyParent.Difficulty.Big)
                {
                    gameObject = AssetManager.instance.enemyValuableBig;
                }
                Transform transform = __instance.Enemy.CustomValuableSpawnTransform;
                if (!transform)
                {
                    transform = __instance.Enemy.CenterTransform;
                }
                GameObject valuableObject;
                if (!SemiFunc.IsMultiplayer())
                {
                    valuableObject = UnityEngine.Object.Instantiate(gameObject, transform.position, Quaternion.identity);
                }
                else
                {
                    valuableObject = PhotonNetwork.InstantiateRoomObject("Valuables/" + gameObject.name, transform.position, Quaternion.identity);
                }
                __instance.Enemy.Health.spawnValuableCurrent++;
                ValuableObject component = valuableObject.GetComponent<ValuableObject>();

                // Keyed by this enemy, so the value depends on that enemy's spawn-order seed and
                // on how many drops it has made, not on other enemies' deaths.
                UnityEngine.Random.InitState(RepoSeeded.EnemyOrbRandoms[__instance].Next());
                component.DollarValueSetLogic();
            }
            // Applied only to killed enemies, after the floor of 1.
            __instance.DespawnedTimer *= 3f;
            return false;
        }
    }
}
