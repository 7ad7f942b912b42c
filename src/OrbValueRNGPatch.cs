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
            // Drawn before the client check, so every despawn advances the orb stream on every
            // client.
            UnityEngine.Random.InitState(RepoSeeded.EnemyOrbRandom.Next());


            EnemyParent instance = __instance;

            // Only the host in multiplayer runs the despawn logic below.
            if (GameManager.Multiplayer() && !PhotonNetwork.IsMasterClient)
            {
                return false;
            }
            instance.Enemy.CurrentState = EnemyState.Despawned;
            // The timer uses the seeded Unity state, with a 1 second floor after.
            instance.DespawnedTimer = UnityEngine.Random.Range(instance.DespawnedTimeMin, instance.DespawnedTimeMax) * EnemyDirector.instance.despawnedDecreaseMultiplier * EnemyDirector.instance.despawnedTimeMultiplier;
            instance.DespawnedTimer = Mathf.Max(instance.DespawnedTimer, 1f);
            if (instance.Enemy.HasRigidbody)
            {
                instance.Enemy.Rigidbody.grabbed = false;
                instance.Enemy.Rigidbody.grabStrengthTimer = 0f;
                instance.Enemy.Rigidbody.GrabRelease(forceRelease: true);
            }
            if (instance.Enemy.HasHealth && instance.Enemy.Health.healthCurrent <= 0 && instance.valuableSpawnTimer <= 0f)
            {
                instance.PlayerCloseCheck();
            }
            if (GameManager.Multiplayer())
            {
                instance.photonView.RPC("DespawnRPC", RpcTarget.All);
            }
            else
            {
                instance.DespawnRPC();
            }
            // An enemy without health, or still alive, drops no orb.
            if (!instance.Enemy.HasHealth || (instance.Enemy.HasHealth && instance.Enemy.Health.healthCurrent > 0))
            {
                return false;
            }
            if (instance.Enemy.Health.spawnValuable && instance.valuableSpawnTimer > 0f && instance.Enemy.Health.spawnValuableCurrent < instance.Enemy.Health.spawnValuableMax)
            {
                GameObject gameObject = AssetManager.instance.enemyValuableSmall;
                if (instance.difficulty == EnemyParent.Difficulty.Medium)
                {
                    gameObject = AssetManager.instance.enemyValuableMedium;
                }
                else if (instance.difficulty == EnemyParent.Difficulty.Big)
                {
                    gameObject = AssetManager.instance.enemyValuableBig;
                }
                Transform transform = instance.Enemy.CustomValuableSpawnTransform;
                if (!transform)
                {
                    transform = instance.Enemy.CenterTransform;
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
                instance.Enemy.Health.spawnValuableCurrent++;
                ValuableObject component = valuableObject.GetComponent<ValuableObject>();

                // Each enemy has its own stream, so an orb's value does not depend on the order
                // enemies die. The enemy must have been registered at spawn or this lookup throws.
                UnityEngine.Random.InitState(RepoSeeded.EnemyOrbRandoms[instance].Next());
                component.DollarValueSetLogic();
            }
            // Killed enemies with health wait three times as long before respawning.
            instance.DespawnedTimer *= 3f;
            return false;
        }
    }
}
