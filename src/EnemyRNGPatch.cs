/*
 * Makes enemy selection and the director's start-up randomness reproducible from the run seed.
 * PickEnemies is replaced: Unity's random state is reseeded from EnemyTypeRandom and the candidate
 * list is shuffled. Each eligible candidate then rolls a value in [0, weight), where the weight
 * drops with how often that enemy was already spawned this run or picked this level. The highest
 * roll wins and is appended to both director lists. EnemyDirector.Start is only reseeded from
 * LevelRandom and then runs normally.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(EnemyDirector))]
    static class EnemyRNGPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(EnemyDirector.PickEnemies))]
        static bool EnemyTypeRNGSeeder(List<EnemySetup> _enemiesList)
        {
            // One reseed per PickEnemies call, so the rolls below come from a sequence fixed by
            // how many picks EnemyTypeRandom has served.
            UnityEngine.Random.InitState(RepoSeeded.EnemyTypeRandom.Next());

            int enemyRandomizerMode = DataDirector.instance.SettingValueFetch(DataDirector.Setting.EnemyRandomizer);

            //shuffle the _enemiesList
            _enemiesList.Shuffle();

            List<EnemySetup> enemiesList = new List<EnemySetup>();
            if (GameManager.instance && GameManager.instance.IsWIPActive(DebugCommandHandler.WIPTypes.Enemies))
            {
                //Filter out work in progress enemies and enemies whose level condition is not met
                enemiesList = _enemiesList.Where(x=>x.status != EnemySetup.Status.WorkInProgress && LevelConditionMet(x)).ToList();
            }
            // When the work-in-progress filter is inactive, or removes every candidate, the
            // unfiltered list is used.
            if (enemiesList.Count == 0)
                enemiesList = _enemiesList;
            EnemySetup enemySetup = null;
            float enemyWeight = -1;
            //for each possible choice define it's chance and roll a weight, then take the highest
            foreach (EnemySetup enemy in enemiesList)
            {
                if (LevelConditionMet(enemy))
                {
                    int enemyBonusCount = 0;
                    foreach (EnemySetup enemySpawned in RunManager.instance.enemiesSpawned)
                    {
                        if (enemySpawned == enemy)
                        {
                            enemyBonusCount++;
                        }
                    }

                    int enemyBonusList = 0;
                    foreach (var e in EnemyDirector.instance.enemyList)
                    {
                        if (e == enemy)
                            enemyBonusList++;
                    }

                    float enemyChance = 100;
                    if (enemy.rarityPreset)
                    {
                        enemyChance = enemy.rarityPreset.chance;
                    }
                    // Example: a rarity chance of 100, with one earlier spawn this run and one
                    // pick already in this level, gives 100 - 30 - 10 = 60. The floor of 1 keeps
                    // heavily repeated enemies rollable.
                    float enemyTotalWeight = Mathf.Max(1f, enemyChance - (30f * enemyBonusCount) - (10f * enemyBonusList));
                    float enemyCurrentWeight = UnityEngine.Random.Range(0, enemyTotalWeight);

                    // Strict greater-than means a tie keeps the earlier candidate in the shuffled
                    // order. The starting value of -1 lets the first eligible candidate win
                    // provisionally.
                    if (enemyCurrentWeight > enemyWeight)
                    {
                        enemySetup = enemy;
                        enemyWeight = enemyCurrentWeight;
                    }
                }
            }
            EnemyDirector.instance.enemyListCurrent.Add(enemySetup);
            EnemyDirector.instance.enemyList.Add(enemySetup);

            // Drops every per-enemy orb generator registered by the spawn prefix.
            RepoSeeded.EnemyOrbRandoms.Clear();
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(EnemyDirector.Start))]
        static bool EnemyIdleRNGSeeder()
        {
            UnityEngine.Random.InitState(RepoSeeded.LevelRandom.Next());
            // Returning true lets the original Start run, drawing from the state just reseeded.
            return true;
        }

        static internal bool LevelConditionMet(EnemySetup _enemy)
        {
            if (_enemy.levelsCompletedCondition)
            {
                if (RunManager.instance.levelsCompleted < _enemy.levelsCompletedMin)
                {
                    return false;
                }
                // A max of 0 means no upper bound, while the min is always checked. Example: min 3
                // and max 0 admit any run with 3 or more levels completed.
                if (_enemy.levelsCompletedMax != 0 && RunManager.instance.levelsCompleted > _enemy.levelsCompletedMax)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
