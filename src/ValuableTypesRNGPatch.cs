/*
 * Takes over ValuableDirector's host setup coroutine and its spawn method, so the rolls for
 * valuable placement and prices start from states seeded by RepoSeeded's generators. The SetupHost
 * prefix returns newSetupHost. That coroutine sets per-size caps from difficulty curves, merges
 * the level's valuable presets, sorts the scene's valuable volumes by position and shuffles them
 * per size after a reseed. Its spawn loop reseeds from ValuableTypeRandom before each pick and
 * calls SpawnValuable. That method's prefix reseeds from ValuableCostRandom before pricing and may
 * lower totalMaxAmount to end the loop. Cosmetic world objects, RPCs of the target counts and
 * readiness waits follow before setup is marked complete.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(ValuableDirector))]
    internal static class ValuableTypesRNGPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(ValuableDirector.SetupHost))]
        static bool ValuablesRNGSeeder(ref System.Collections.IEnumerator __result)
        {
            // Assigning __result replaces the coroutine the caller receives; returning false makes
            // Harmony skip the original SetupHost body.
            __result = newSetupHost();
            return false;
        }


        // Replacement for SetupHost that seeds the random state before the random choices
        private static System.Collections.IEnumerator newSetupHost()
        {
            ValuableDirector vd = ValuableDirector.instance;

            // Difficulty multiplier 2 above zero outside the arena selects the curve-2 set.
            // Otherwise the curve-1 set is read at multiplier 1, or at a fixed 0.75 in the arena.
            if (SemiFunc.RunGetDifficultyMultiplier2() > 0f && !SemiFunc.RunIsArena())
            {
                float multiplier = SemiFunc.RunGetDifficultyMultiplier2();
                // Mathf.RoundToInt rounds halves to the even integer, so a curve value of 2.5
                // gives 2 and 3.5 gives 4.
                vd.totalMaxValue = Mathf.RoundToInt(vd.totalMaxValueCurve2.Evaluate(multiplier));
                vd.tinyMaxAmount = Mathf.RoundToInt(vd.tinyMaxAmountCurve2.Evaluate(multiplier));
                vd.smallMaxAmount = Mathf.RoundToInt(vd.smallMaxAmountCurve2.Evaluate(multiplier));
                vd.mediumMaxAmount = Mathf.RoundToInt(vd.mediumMaxAmountCurve2.Evaluate(multiplier));
                vd.bigMaxAmount = Mathf.RoundToInt(vd.bigMaxAmountCurve2.Evaluate(multiplier));
                vd.wideMaxAmount = Mathf.RoundToInt(vd.wideMaxAmountCurve2.Evaluate(multiplier));
                vd.tallMaxAmount = Mathf.RoundToInt(vd.tallMaxAmountCurve2.Evaluate(multiplier));
                vd.veryTallMaxAmount = Mathf.RoundToInt(vd.veryTallMaxAmountCurve2.Evaluate(multiplier));
            }
            else
            {
                float multiplier2 = SemiFunc.RunGetDifficultyMultiplier1();
                if (SemiFunc.RunIsArena())
                {
                    multiplier2 = 0.75f;
                }
                vd.totalMaxValue = Mathf.RoundToInt(vd.totalMaxValueCurve1.Evaluate(multiplier2));
                vd.tinyMaxAmount = Mathf.RoundToInt(vd.tinyMaxAmountCurve1.Evaluate(multiplier2));
                vd.smallMaxAmount = Mathf.RoundToInt(vd.smallMaxAmountCurve1.Evaluate(multiplier2));
                vd.mediumMaxAmount = Mathf.RoundToInt(vd.mediumMaxAmountCurve1.Evaluate(multiplier2));
                vd.bigMaxAmount = Mathf.RoundToInt(vd.bigMaxAmountCurve1.Evaluate(multiplier2));
                vd.wideMaxAmount = Mathf.RoundToInt(vd.wideMaxAmountCurve1.Evaluate(multiplier2));
                vd.tallMaxAmount = Mathf.RoundToInt(vd.tallMaxAmountCurve1.Evaluate(multiplier2));
                vd.veryTallMaxAmount = Mathf.RoundToInt(vd.veryTallMaxAmountCurve1.Evaluate(multiplier2));
            }
            if (SemiFunc.RunIsArena())
            {
                // Integer division truncates: a tinyMaxAmount of 10 becomes 3 and a wideMaxAmount
                // of 5 becomes 2.
                vd.totalMaxAmount /= 2;
                vd.tinyMaxAmount /= 3;
                vd.smallMaxAmount /= 3;
                vd.mediumMaxAmount /= 3;
                vd.bigMaxAmount /= 3;
                vd.wideMaxAmount /= 2;
                vd.tallMaxAmount /= 2;
                vd.veryTallMaxAmount /= 2;
            }
            // Lists from every preset are appended together, so a prefab listed in two presets
            // appears twice and is twice as likely in the uniform pick in the spawn loop.
            foreach (LevelValuables levelValuables in LevelGenerator.Instance.Level.ValuablePresets)
            {
                vd.tinyValuables.AddRange(levelValuables.tiny);
                vd.smallValuables.AddRange(levelValuables.small);
                vd.mediumValuables.AddRange(levelValuables.medium);
                vd.bigValuables.AddRange(levelValuables.big);
                vd.wideValuables.AddRange(levelValuables.wide);
                vd.tallValuables.AddRange(levelValuables.tall);
                vd.veryTallValuables.AddRange(levelValuables.veryTall);
            }
            // Prefab lists are filtered through GetPossibleValuables only while the
            // ValuableManager WIP flag is active.
            if (GameManager.instance && GameManager.instance.IsWIPActive(DebugCommandHandler.WIPTypes.ValuableManager))
            {
                vd.tinyValuables = vd.GetPossibleValuables(vd.tinyValuables);
                vd.smallValuables = vd.GetPossibleValuables(vd.smallValuables);
                vd.mediumValuables = vd.GetPossibleValuables(vd.mediumValuables);
                vd.bigValuables = vd.GetPossibleValuables(vd.bigValuables);
                vd.wideValuables = vd.GetPossibleValuables(vd.wideValuables);
                vd.tallValuables = vd.GetPossibleValuables(vd.tallValuables);
                vd.veryTallValuables = vd.GetPossibleValuables(vd.veryTallValuables);
            }

            List<ValuableVolume> list = GameObject.FindObjectsByType<ValuableVolume>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).ToList();
            // Additionally sort ValuableVolumes by proximity to (0,0,0)
            sortVolumesOnLocation(list);
            // Reseeding comes after the sort and before the first shuffle. FindAll keeps the
            // sorted order within each size, so each shuffle starts from a position-ordered list.
            UnityEngine.Random.InitState(RepoSeeded.ValuableTypeRandom.Next());
            vd.tinyVolumes = list.FindAll((ValuableVolume x) => x.VolumeType == ValuableVolume.Type.Tiny);
            vd.tinyVolumes.Shuffle<ValuableVolume>();
            vd.smallVolumes = list.FindAll((ValuableVolume x) => x.VolumeType == ValuableVolume.Type.Small);
            vd.smallVolumes.Shuffle<ValuableVolume>();
            vd.mediumVolumes = list.FindAll((ValuableVolume x) => x.VolumeType == ValuableVolume.Type.Medium);
            vd.mediumVolumes.Shuffle<ValuableVolume>();
            vd.bigVolumes = list.FindAll((ValuableVolume x) => x.VolumeType == ValuableVolume.Type.Big);
            vd.bigVolumes.Shuffle<ValuableVolume>();
            vd.wideVolumes = list.FindAll((ValuableVolume x) => x.VolumeType == ValuableVolume.Type.Wide);
            vd.wideVolumes.Shuffle<ValuableVolume>();
            vd.tallVolumes = list.FindAll((ValuableVolume x) => x.VolumeType == ValuableVolume.Type.Tall);
            vd.tallVolumes.Shuffle<ValuableVolume>();
            vd.veryTallVolumes = list.FindAll((ValuableVolume x) => x.VolumeType == ValuableVolume.Type.VeryTall);
            vd.veryTallVolumes.Shuffle<ValuableVolume>();
            // The MaxAmount debug mode lifts every count cap to the number of volumes available
            // and the value cap to 99999, so volume counts become the limits.
            if (vd.valuableDebug == ValuableDirector.ValuableDebug.MaxAmount)
            {
                vd.totalMaxAmount = list.Count;
                vd.totalMaxValue = 99999f;
                vd.tinyMaxAmount = vd.tinyVolumes.Count;
                vd.smallMaxAmount = vd.smallVolumes.Count;
                vd.mediumMaxAmount = vd.mediumVolumes.Count;
                vd.bigMaxAmount = vd.bigVolumes.Count;
                vd.wideMaxAmount = vd.wideVolumes.Count;
                vd.tallMaxAmount = vd.tallVolumes.Count;
                vd.veryTallMaxAmount = vd.veryTallVolumes.Count;
            }
            // Zero caps make the spawn loop below run no iterations; a level with no presets also
            // has empty valuable lists.
            if (vd.valuableDebug == ValuableDirector.ValuableDebug.NoValuables || LevelGenerator.Instance.Level.ValuablePresets.Count <= 0)
            {
                vd.totalMaxAmount = 0;
                vd.tinyMaxAmount = 0;
                vd.smallMaxAmount = 0;
                vd.mediumMaxAmount = 0;
                vd.bigMaxAmount = 0;
                vd.wideMaxAmount = 0;
                vd.tallMaxAmount = 0;
                vd.veryTallMaxAmount = 0;
            }
            // Counts spawned valuables; the SpawnValuable prefix increments it and may copy it
            // into totalMaxAmount.
            vd.valuableTargetAmount = 0;
            // These arrays are parallel: index 0 is tiny and index 6 is very tall, and every loop
            // below relies on that shared order.
            string[] _names = new string[]
            {
    "Tiny",
    "Small",
    "Medium",
    "Big",
    "Wide",
    "Tall",
    "Very Tall"
            };
            int[] _maxAmount = new int[]
            {
    vd.tinyMaxAmount,
    vd.smallMaxAmount,
    vd.mediumMaxAmount,
    vd.bigMaxAmount,
    vd.wideMaxAmount,
    vd.tallMaxAmount,
    vd.veryTallMaxAmount
            };
            List<ValuableVolume>[] _volumes = new List<ValuableVolume>[]
            {
    vd.tinyVolumes,
    vd.smallVolumes,
    vd.mediumVolumes,
    vd.bigVolumes,
    vd.wideVolumes,
    vd.tallVolumes,
    vd.veryTallVolumes
            };
            string[] _path = new string[]
            {
    vd.tinyPath,
    vd.smallPath,
    vd.mediumPath,
    vd.bigPath,
    vd.widePath,
    vd.tallPath,
    vd.veryTallPath
            };
            int[] _chance = new int[]
            {
    vd.tinyChance,
    vd.smallChance,
    vd.mediumChance,
    vd.bigChance,
    vd.wideChance,
    vd.tallChance,
    vd.veryTallChance
            };
            List<PrefabRef>[] _valuables = new List<PrefabRef>[]
            {
    vd.tinyValuables,
    vd.smallValuables,
    vd.mediumValuables,
    vd.bigValuables,
    vd.wideValuables,
    vd.tallValuables,
    vd.veryTallValuables
            };
            // Holds, per size, how many volumes have been used; it is also the index of the next
            // unused volume in that size's shuffled list.
            int[] _volumeIndex = new int[_names.Length];
            // totalMaxAmount is re-read each pass and SpawnValuable may lower it. For example,
            // with totalMaxValue 10 and the seventh valuable lifting totalCurrentValue to 10.4, it
            // becomes 7 and the loop ends after that pass.
            for (int i = 0; i < vd.totalMaxAmount; i++)
            {
                // Reseeded every pass because SpawnValuable's prefix reseeds from
                // ValuableCostRandom; without this the next pass's rolls would follow from that
                // cost seed.
                UnityEngine.Random.InitState(RepoSeeded.ValuableTypeRandom.Next());
                float bestRoll = -1f;
                int bestSize = -1;
                for (int j = 0; j < _names.Length; j++)
                {
                    // A size qualifies only while it is under its cap, has an unused volume left
                    // and has at least one prefab to choose from.
                    if (_volumeIndex[j] < _maxAmount[j] && _volumeIndex[j] < _volumes[j].Count && _valuables[j].Count != 0)
                    {
                        // Each qualifying size rolls from 0 to its chance minus 1 and the highest
                        // roll wins. The strict comparison keeps the earlier size on a tie, so
                        // tiny rolling 2 beats small rolling 2.
                        int sizeRoll = UnityEngine.Random.Range(0, _chance[j]);
                        if (sizeRoll > bestRoll)
                        {
                            bestRoll = sizeRoll;
                            bestSize = j;
                        }
                    }
                }
                // No size qualifies, so spawning stops even if fewer than totalMaxAmount valuables
                // exist.
                if (bestSize == -1)
                {
                    break;
                }
                // Takes the next unused volume of the winning size and a uniformly chosen prefab
                // from that size's list.
                ValuableVolume volume = _volumes[bestSize][_volumeIndex[bestSize]];
                PrefabRef _valuable = _valuables[bestSize][UnityEngine.Random.Range(0, _valuables[bestSize].Count)];
                vd.SpawnValuable(_valuable, volume);
                _volumeIndex[bestSize]++;
                // Yields after each spawn, so one valuable is placed per frame.
                yield return null;
            }
            // Shortfalls are reported when a debug computer exists, unless level debug is on with
            // an active module override and debug is not disabled.
            if (vd.valuableTargetAmount < vd.totalMaxAmount && DebugComputerCheck.instance)
            {
                bool debugActivated = DebugComputerCheck.instance.ModuleOverrideActive && DebugComputerCheck.instance.ModuleOverride != null;
                if (DebugComputerCheck.instance.DebugDisable || (!DebugComputerCheck.instance.LevelDebug || !debugActivated))
                {
                    for (int k = 0; k < _names.Length; k++)
                    {
                        // Any size below its cap is reported, including sizes limited by too few
                        // volumes or an empty prefab list.
                        if (_volumeIndex[k] < _maxAmount[k])
                        {
                            Debug.LogError("Could not spawn enough ''" + _names[k] + "'' valuables!");
                        }
                    }
                }
            }
            if (SemiFunc.IsMultiplayer())
            {
                // Sends the final valuableTargetAmount to every client, this one included.
                vd.PhotonView.RPC("ValuablesTargetSetRPC", Photon.Pun.RpcTarget.All, new object[]
                {
        vd.valuableTargetAmount
                });
            }
            // Marks this host ready, then yields each frame until SetupPlayersReady reports true
            // for the valuable-spawn ready list.
            vd.valuableSpawnPlayerReady++;
            while (!vd.SetupPlayersReady(vd.valuableSpawnPlayerReadyList))
            {
                yield return null;
            }
            vd.cosmeticWorldObjectTargetAmount = 0;
            // Normal cosmetic spawning runs only with the Nothing debug setting on a run level.
            if (vd.cosmeticWorldObjectDebug == ValuableDirector.CosmeticWorldObjectDebug.Nothing && SemiFunc.RunIsLevel())
            {
                // Yielding the enumerator waits for the prefab preparation to finish before any
                // cosmetic roll.
                yield return LevelGenerator.Instance.PrefabsPrepare((from _setup in vd.cosmeticWorldObjectSetups select _setup.prefab).AsEnumerable<PrefabRef>(), null, null);
                int _levelLoops = vd.CosmeticWorldObjectLevelLoopsGet();
                int _cosmeticWorldObjectLevelLoopsClamped = vd.CosmeticWorldObjectLevelLoopsClampedGet();
                // The bound is inclusive, so a clamped count of 2 gives three spawn attempts.
                for (int i = 0; i <= _cosmeticWorldObjectLevelLoopsClamped; i++)
                {
                    float _levelLoopInfluence;
                    // Passes from _levelLoops onward use the fractional position in the loop
                    // cycle: with a cycle of 5 and 12 levels completed, influence is 2/5 = 0.4.
                    // Earlier passes use 1.
                    if (i >= _levelLoops)
                    {
                        _levelLoopInfluence = (float)(RunManager.instance.levelsCompleted % vd.cosmeticWorldObjectsLevelLoop) / (float)vd.cosmeticWorldObjectsLevelLoop;
                    }
                    else
                    {
                        _levelLoopInfluence = 1f;
                    }
                    // Curve value times 100, plus 25 per bad-luck count: 0.3 with a count of 2
                    // gives 30 + 50 = 80, and Range(0, 100) below 80 succeeds in 80 of 100
                    // outcomes.
                    int spawnChance = Mathf.RoundToInt(vd.cosmeticWorldObjectsSpawnCurve.Evaluate(_levelLoopInfluence) * 100f);
                    if (RunManager.instance.cosmeticWorldObjectBadLuckCount > 0)
                    {
                        spawnChance += Mathf.RoundToInt(RunManager.instance.cosmeticWorldObjectBadLuckCount * 25f);
                    }
                    // No reseed happens in this section, so these rolls continue from whatever
                    // Unity state earlier calls left, including any made during the yields.
                    if (UnityEngine.Random.Range(0, 100) < spawnChance)
                    {
                        ValuableDirector.CosmeticWorldObjectSetup cosmeticWorldObjectSetup = null;
                        float bestSetupRoll = -1f;
                        // Uses the same highest-roll selection as the size pick, with ties keeping
                        // the earlier setup.
                        foreach (ValuableDirector.CosmeticWorldObjectSetup cosmeticWorldObjectSetup2 in vd.cosmeticWorldObjectSetups)
                        {
                            int setupChance = Mathf.RoundToInt(cosmeticWorldObjectSetup2.chanceCurve.Evaluate(_levelLoopInfluence) * 100f);
                            int setupRoll = UnityEngine.Random.Range(0, setupChance);
                            if (setupRoll > bestSetupRoll)
                            {
                                bestSetupRoll = setupRoll;
                                cosmeticWorldObjectSetup = cosmeticWorldObjectSetup2;
                            }
                        }
                        if (cosmeticWorldObjectSetup != null)
                        {
                            // Passes the size counters and volume lists left by the valuable loop.
                            vd.SpawnCosmeticWorldObject(cosmeticWorldObjectSetup.rarity, _volumeIndex, _volumes);
                            yield return null;
                        }
                    }
                }
            }
            else if (vd.cosmeticWorldObjectDebug == ValuableDirector.CosmeticWorldObjectDebug.CommonOnly)
            {
                // This debug setting spawns one cosmetic object for each of four rarities, one
                // frame apart.
                vd.SpawnCosmeticWorldObject(SemiFunc.Rarity.Common, _volumeIndex, _volumes);
                yield return null;
                vd.SpawnCosmeticWorldObject(SemiFunc.Rarity.Rare, _volumeIndex, _volumes);
                yield return null;
                vd.SpawnCosmeticWorldObject(SemiFunc.Rarity.SuperRare, _volumeIndex, _volumes);
                yield return null;
                vd.SpawnCosmeticWorldObject(SemiFunc.Rarity.UltraRare, _volumeIndex, _volumes);
                yield return null;
            }
            if (SemiFunc.IsMultiplayer())
            {
                vd.PhotonView.RPC("CosmeticWorldObjectTargetSetRPC", Photon.Pun.RpcTarget.All, new object[]
                {
        vd.cosmeticWorldObjectTargetAmount
                });
            }
            yield return null;
            // Same ready handshake as for valuables, on the cosmetic ready list.
            vd.cosmeticWorldObjectSpawnPlayerReady++;
            while (!vd.SetupPlayersReady(vd.cosmeticWorldObjectSpawnPlayerReadyList))
            {
                yield return null;
            }
            vd.VolumesAndSwitchSetup();
            while (!vd.VolumesAndSwitchReady())
            {
                yield return null;
            }
            // setupComplete is set only after the volume-and-switch setup reports ready.
            vd.setupComplete = true;
        }

        [HarmonyPatch(nameof(ValuableDirector.SpawnValuable))]
        [HarmonyPrefix]
        static bool RemoveStartRandomizing(ref ValuableObject __result, ref PrefabRef _valuable, ref ValuableVolume _volume)
        {
            ValuableDirector vd = ValuableDirector.instance;
            GameObject gameObject;
            // Game mode 0 instantiates locally; other modes create a Photon room object from the
            // prefab's resource path, placed at the volume's position and rotation.
            if (GameManager.instance.gameMode == 0)
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(_valuable.Prefab, _volume.transform.position, _volume.transform.rotation);
            }
            else
            {
                gameObject = Photon.Pun.PhotonNetwork.InstantiateRoomObject(_valuable.ResourcePath, _volume.transform.position, _volume.transform.rotation, 0, null);
            }
            // On failure, logs with the volume as context and returns null, and the original
            // SpawnValuable is still skipped.
            if (!gameObject)
            {
                Debug.LogError(string.Concat(new string[]
                {
        "couldn't spawn valuable ",
        _valuable.ResourcePath,
        " in module ",
        SemiFunc.ModuleNameGet(_volume.transform),
        "... check its prefab ref in the valuable list... it needs a prefab inside a Resources folder or a loaded asset bundle... skipping it so the level can finish loading"
                }), _volume);
                __result = null;
                return false;
            }
            ValuableObject component = gameObject.GetComponent<ValuableObject>();
            // Reseeding just before DollarValueSetLogic ties each price to the next
            // ValuableCostRandom value instead of to rolls made by the spawn loop.
            UnityEngine.Random.InitState(RepoSeeded.ValuableCostRandom.Next());
            component.DollarValueSetLogic();
            vd.valuableTargetAmount++;
            // Value is tracked in thousands: a dollarValueCurrent of 2500 adds 2.5.
            vd.totalCurrentValue += component.dollarValueCurrent * 0.001f;
            // Once over the value cap, totalMaxAmount drops to the count spawned so far, which
            // ends the host loop after this pass.
            if (vd.totalCurrentValue > vd.totalMaxValue)
            {
                vd.totalMaxAmount = vd.valuableTargetAmount;
            }
            __result = component;
            return false;
        }

        public static void sortVolumesOnLocation(List<ValuableVolume> volumes)
        {
            // List overload of the shop comparison: squared distance from the origin, then x, y
            // and z.
            volumes.Sort((a, b) => ((new Vector3(0, 0, 0) - a.transform.position).sqrMagnitude, a.transform.position.x, a.transform.position.y, a.transform.position.z).CompareTo(((new Vector3(0, 0, 0) - b.transform.position).sqrMagnitude, b.transform.position.x, b.transform.position.y, b.transform.position.z)));
        }
    }
}
