/*
 * Replaces the level generator's enemy spawn routine. It instantiates the enemy, as a networked
 * room object when the game mode is nonzero and as a local copy otherwise. It then registers the
 * enemy's EnemyParent with its own System.Random, seeded from the next draw of
 * RepoSeeded.EnemyOrbRandom. OrbValueRNGPatch reads that per-enemy generator when the enemy dies
 * and drops a valuable, so each orb's value depends on spawn order and not on the shared Unity
 * random state. The prefix returns false on every path, so the game's own version never runs.
 */
using HarmonyLib;
using Photon.Pun;
using System;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(LevelGenerator))]
    static class AddEnemiesToOrbRNG
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(LevelGenerator.EnemySpawnObject))]
        static private bool getAllEnemiesIntoList(ref PrefabRef _enemy, ref Vector3 _position, ref EnemySetup _setup)
        {
            PrefabRef<GameObject> enemyRef = (PrefabRef<GameObject>)_enemy;
            GameObject gameObject = ((GameManager.instance.gameMode != 0) ? PhotonNetwork.InstantiateRoomObject(enemyRef.ResourcePath, _position, Quaternion.identity) : UnityEngine.Object.Instantiate(enemyRef.Prefab, _position, Quaternion.identity));
            if (!gameObject)
            {
                string setupText = _setup ? " from enemy setup " + _setup.name : "";
                Debug.LogError("couldn't spawn enemy " + enemyRef.ResourcePath + setupText + " in module " + SemiFunc.ModuleNameGet(_position) + "... check its prefab ref in the enemy setup... it needs a prefab inside a Resources folder or a loaded asset bundle... skipping it so the level can finish loading", _setup);
                // A failed instantiation is skipped entirely: the enemy is neither registered nor
                // counted toward EnemiesSpawnTarget.
                return false;
            }
            EnemyParent component = gameObject.GetComponent<EnemyParent>();
            if (component)
            {
                // Each spawned enemy takes one draw from EnemyOrbRandom here, so the order of
                // spawns decides which seed each enemy gets.
                RepoSeeded.EnemyOrbRandoms.Add(component, new System.Random(RepoSeeded.EnemyOrbRandom.Next()));
                component.SetupDone = true;
                Enemy componentInChildren = gameObject.GetComponentInChildren<Enemy>();
                if (componentInChildren)
                {
                    componentInChildren.EnemyTeleported(_position);
                }
                else
                {
                    Debug.LogError("enemy " + gameObject.name + (_setup ? " from enemy setup " + _setup.name : "") + " has no Enemy component on a child... fix the prefab... it still counts as spawned so loading can finish", gameObject);
                }
                LevelGenerator.Instance.EnemiesSpawnTarget++;
                EnemyDirector.instance.FirstSpawnPointAdd(component);
            }
            return false;
        }
    }
}
