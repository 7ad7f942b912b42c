using HarmonyLib;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements.Collections;
 
namespace RepoSeeded
{
    /// <summary>
    /// Each step of an upgrade stand reseeds Unity's generator from the seeded shop sequence, so
    /// rerolls do not depend on what drew from the generator earlier.
    /// </summary>
    [HarmonyPatch(typeof(UpgradeStand))]
    internal class RerollRNGPatch
    {

        [HarmonyPatch("StateRerollOpenHatch")]
        [HarmonyPrefix]
        private static void fixRerollRNG()
        {
            UnityEngine.Random.InitState(RepoSeeded.shopTemporaryRandom.Next());
        }


        /// <summary>
        /// One generator per upgrade name, filled in Start, so each upgrade's rerolls follow a
        /// sequence of their own.
        /// </summary>
        private static Dictionary<string, System.Random> upgradeRandoms = new Dictionary<string, System.Random>();

        [HarmonyPatch("SpawnNewUpgrades")]
        [HarmonyPrefix]
        // we actually need to re-write the whole function,
        // since the dictionaries are ordered using an unstable sort (meaning that ties means chance)
        private static bool fixCacheDictRNG(UpgradeStand __instance)
        {
            // we want to make sure that the cachedUpgrades is in a stable order, otherwise we cant seeed
            __instance.cachedUpgrades.Sort((UpgradeStand.CachedUpgrade a, UpgradeStand.CachedUpgrade b) =>
            {
                // stable order: names, then type, then value
                int compare = string.Compare(a.itemData.name, b.itemData.name);
                if (compare == 0) compare = a.itemData.itemType.CompareTo(b.itemData.itemType);
                if (compare == 0) compare = a.itemData.value.valueMax.CompareTo(b.itemData.value.valueMax);
                return compare;
            });
            UnityEngine.Random.InitState(RepoSeeded.shopTemporaryRandom.Next());
            // we want to make a copy of the cached IDs and names in stable order
            List<int> cachedInstanceIDs = new List<int>();
            List<Item> trueCachedItemData = new List<Item>();
            foreach (UpgradeStand.CachedUpgrade cachedUp in __instance.cachedUpgrades)
            {
                cachedInstanceIDs.Add(cachedUp.instanceID);
                trueCachedItemData.Add(cachedUp.itemData);
            }

            Dictionary<string, int> currentlyDisplayedUpgradeCounts = __instance.GetCurrentlyDisplayedUpgradeCounts(cachedInstanceIDs);
            Dictionary<string, int> selectedDuringReroll = new Dictionary<string, int>();
            // Repeats until every cached slot has either spawned or been dropped; each pass
            // rerolls the slots still waiting.
            while (__instance.cachedUpgrades.Count > 0)
            {
                for (int k = 0; k < trueCachedItemData.Count; k++)
                {
                    Item currentItem = trueCachedItemData[k];
                    // A marker left by an earlier pass is removed before the reroll, so the lookup
                    // uses the real name.
                    currentItem.name = currentItem.name.Replace(" SeededReroll", ""); // make sure that removal does not happen again
                    Item item = __instance.GetWeightedUpgradeExcluding(currentItem, currentlyDisplayedUpgradeCounts, selectedDuringReroll, false);
                    if (item != null)
                    {                        
                        trueCachedItemData[k] = item;
                    }                    
                }
                
                for (int l = 0; l < trueCachedItemData.Count; l++)
                {
                    Item item = trueCachedItemData[l];
                    string name = item.name;
                    selectedDuringReroll.TryAdd(name, 0);
                    selectedDuringReroll[name]++;
                    int itemsPurchased = SemiFunc.StatGetItemsPurchased(name);                    
                    int currentCountFromShop = currentlyDisplayedUpgradeCounts.ContainsKey(name) ? currentlyDisplayedUpgradeCounts[name] : 0;
                    int currentSelectedDuringReroll = selectedDuringReroll.Get(name, 0) - 1; // subtract one since we add at the start, but if it is one it means it shows
                    // Purchases, displayed and selected copies all count toward the shop limit.
                    int totalCount = itemsPurchased + currentCountFromShop + currentSelectedDuringReroll;
                    // When the pick goes over a shop limit, a purchase limit or the player-count
                    // rule, other upgrades are searched for one still allowed.
                    if ((item.maxAmountInShop > 0 && totalCount >= item.maxAmountInShop) || (item.maxPurchase && StatsManager.instance.GetItemsUpgradesPurchasedTotal(name) >= item.maxPurchaseAmount) || !correctPlayerAmountCheck(item))
                    {
                        bool anotherAllowed = false;
                        bool itselfAllowed = false; // for cases where the item is consistently blocked, which can happen in some cases
                        foreach (Item item2 in StatsManager.instance.itemDictionary.Values.Where((Item i) => i.itemType == SemiFunc.itemType.upgrade))
                        {
                            string name2 = item2.name;
                            int itemsPurchased2 = SemiFunc.StatGetItemsPurchased(item2.name);
                            int currentCountFromShop2 = currentlyDisplayedUpgradeCounts.ContainsKey(name2) ? currentlyDisplayedUpgradeCounts[name2] : 0;
                            int currentSelectedDuringReroll2 = selectedDuringReroll.Get(item2.name, 0);
                            int totalCount2 = itemsPurchased2 + currentCountFromShop2 + currentSelectedDuringReroll2;
                            if ((item2.maxAmountInShop <= 0 || totalCount2 < item2.maxAmountInShop) && (!item2.maxPurchase || StatsManager.instance.GetItemsUpgradesPurchasedTotal(name2) < item2.maxPurchaseAmount) && correctPlayerAmountCheck(item2))
                            {
                                if (item2 != item)
                                {
                                    anotherAllowed = true;
                                    break;
                                }
                                else
                                {
                                    itselfAllowed = true;
                                }
                            }
                        }
                        // With no upgrade allowed at all, the slot is dropped from both lists in
                        // step, and l goes back one so that the next entry is not skipped.
                        if (!anotherAllowed && !itselfAllowed)
                        {                            
                            trueCachedItemData.RemoveAt(l);
                            __instance.cachedUpgrades.RemoveAt(l);
                            selectedDuringReroll[name]--;
                            l--;
                        } else
                        {
                            // Another upgrade is still allowed: the slot gets a copy marked "
                            // SeededReroll" and is rerolled on the next pass.
                            if (anotherAllowed)
                            {
                                selectedDuringReroll[name]--;
                                Item markedCopy = UnityEngine.Object.Instantiate<Item>(trueCachedItemData[l]);
                                markedCopy.name = trueCachedItemData[l].name + " SeededReroll";
                                trueCachedItemData[l] = markedCopy;
                            } else if (itselfAllowed)
                            {
                                selectedDuringReroll[name]--;
                                trueCachedItemData[l] = UnityEngine.Object.Instantiate<Item>(trueCachedItemData[l]);
                                trueCachedItemData[l].name = "BLOCKED!"; // important marker that we cant show this item, so look again
                            }
                        }
                    }
                }
                // finally check if any "empty" items are still here, that is, we failed to remove them earlier, and it is time to do so now
                for (int l = 0; l < trueCachedItemData.Count; l++)
                {
                    // Marked and blocked slots are left for the next pass of the while loop.
                    if (trueCachedItemData[l] == null || trueCachedItemData[l].name == "BLOCKED!" || trueCachedItemData[l].name.EndsWith(" SeededReroll")) continue;
                    UpgradeStand.CachedUpgrade cachedUpgrade = __instance.cachedUpgrades[l];
                    Item itemData = trueCachedItemData[l];
                    if (ShopManager.instance != null && ShopManager.instance.itemRotateHelper != null)
                    {
                        ShopManager.instance.itemRotateHelper.transform.parent = __instance.transform;
                        ShopManager.instance.itemRotateHelper.transform.position = cachedUpgrade.position;
                        ShopManager.instance.itemRotateHelper.transform.localRotation = itemData.spawnRotationOffset;
                        Quaternion rotation = ShopManager.instance.itemRotateHelper.transform.rotation;
                        ShopManager.instance.itemRotateHelper.transform.parent = ShopManager.instance.transform; // not sure why we need this here
                        if (SemiFunc.IsMultiplayer())
                        {
                            PhotonNetwork.InstantiateRoomObject(itemData.prefab.ResourcePath, cachedUpgrade.position, rotation, 0, null);
                        }
                        else
                        {
                            UnityEngine.Object.Instantiate<GameObject>(itemData.prefab.Prefab, cachedUpgrade.position, rotation);
                        }
                    }
                    else if (SemiFunc.IsMultiplayer())
                    {
                        PhotonNetwork.InstantiateRoomObject(itemData.prefab.ResourcePath, cachedUpgrade.position, cachedUpgrade.rotation, 0, null);
                    }
                    else
                    {
                        UnityEngine.Object.Instantiate<GameObject>(itemData.prefab.Prefab, cachedUpgrade.position, cachedUpgrade.rotation);
                    }
                    // Both lists shrink together so their indices stay lined up, and l goes back
                    // one so that the next entry is not skipped.
                    trueCachedItemData.RemoveAt(l);
                    __instance.cachedUpgrades.RemoveAt(l); // we NEED THIS to remove it from memory, we dont want it to come up twice
                    // also we need to move the index backwards
                    l--;
                }
            }
            return false;
        }


        private static void printListOfItems(List<Item> list)
        {
            foreach(Item item in list)
            {
                if (item == null) Debug.Log("NULL");
                else Debug.Log(item.name);
            }
        }

        // because the cache affects the RNG undesireably, i want to MAKE CERTAIN that its the same to get both out
        [HarmonyPatch("StatePressSucceed")]
        [HarmonyPrefix]
        private static void fixButtonBreakRNG()
        {
            UnityEngine.Random.InitState(RepoSeeded.shopTemporaryRandom.Next());
        }

        [HarmonyPatch("GetWeightedUpgradeExcluding")]
        [HarmonyPrefix]
        // we actually need to re-write the whole function, since the dictionaries are ordered using an unstable sort (meaning that ties means chance)
        private static bool fixDictRNG(Item excludeItem, Dictionary<string, int> displayedCounts, Dictionary<string, int> selectedDuringReroll, ref Item __result, bool secondAttempt = false)
        {
            List<Item> list = new List<Item>();
            // Sorting puts the excluded item last and orders the rest by fixed fields, so the
            // random index always lands on the same item.
            IEnumerable<Item> stableItems = from i in StatsManager.instance.itemDictionary.Values
                                            orderby i == excludeItem, i.itemName, i.itemType, i.value.valueMax
                                            select i; // stable, since "i.itemName" will always be the same
            foreach (Item possible in stableItems)
            {
                if (possible.itemType == SemiFunc.itemType.upgrade)
                {
                    if (secondAttempt || possible.name != excludeItem.name) // on the second attempt we allow the original to appear again
                    {
                        list.Add(possible);
                    }
                }
            }
            if (!secondAttempt)
            {
                // Upgrades are keyed by excludeItem.name; a name missing from upgradeRandoms
                // leaves the generator null.
                upgradeRandoms.TryGetValue(excludeItem.name, out System.Random upgradeRandom);
                UnityEngine.Random.InitState(upgradeRandom.Next());
            }
            // When no other upgrade is possible, a second pass allows the excluded one; if that
            // also finds nothing, the result is null.
            if (list.Count == 0)
            {
                // for second attempt, dont try again
                if (!secondAttempt)
                {
                    fixDictRNG(excludeItem, displayedCounts, selectedDuringReroll, ref __result, true);
                    return false;
                } else
                {
                    __result = null;
                    return false;
                }
            }
            // The excluded item is removed when something else remains, so it is only returned
            // when it is the sole choice.
            if (secondAttempt && list.Count > 1 && list.Contains(excludeItem))
            {
                list.Remove(excludeItem);
            }
            __result = list[UnityEngine.Random.Range(0, list.Count)];
            return false;
        }

        // because the cache affects the RNG undesirably, i want to MAKE CERTAIN that it can be reseeded again
        [HarmonyPatch("Start")]
        [HarmonyPrefix]
        private static void createUpgradeRandoms()
        {
            // Rebuilt in name order so that each upgrade takes the same draw from the shop
            // sequence on every run.
            upgradeRandoms.Clear();
            IEnumerable<Item> sortedItems = from i in StatsManager.instance.itemDictionary.Values
                                            orderby i.name
                                            select i;
            foreach (Item item in sortedItems)
            {
                if (item.itemType == SemiFunc.itemType.upgrade)
                {
                    upgradeRandoms.TryAdd(item.name, new System.Random(RepoSeeded.shopTemporaryRandom.Next()));
                }
            }
        }

        /// <summary>
        /// Items for one player always pass; otherwise the setting decides, and DECIDE compares
        /// against the current player count.
        /// </summary>
        private static bool correctPlayerAmountCheck(Item item)
        {
            if (item.minPlayerCount <= 1) return true;
            if (RepoSeeded.useMultiplayerItems == RepoSeeded.UseMultiplayerItems.NEVER) return false;
            if (RepoSeeded.useMultiplayerItems == RepoSeeded.UseMultiplayerItems.ALWAYS) return true;
            if (GameDirector.instance.PlayerList.Count >= item.minPlayerCount) return true;
            else return false;
        }
    }
}
