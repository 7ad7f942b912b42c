/*
 * Replaces two ShopManager methods with Harmony prefixes that rebuild the shop's candidate item
 * lists and item volume lists in a fixed order. Each prefix first seeds Unity's random state from
 * its own RepoSeeded generator. It then returns false, so the game's own method body is skipped.
 * Only the master client fills the lists; other clients still draw the seed and return. Items are
 * ordered by name and volumes by position before any shuffle, so the shuffles do not start from
 * dictionary or scene enumeration order. Both prefixes write into the same ShopManager reference
 * held in a static field.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RepoSeeded
{
    [HarmonyPatch(typeof(ShopManager))]
    internal static class ShopRNGPatch
    {
        const string placeholderName = "REPOSEEDED PLACEHOLDER";

        /// <summary>
        /// Read once when the class's static fields are initialised; both prefixes work on this
        /// captured reference.
        /// </summary>
        private static ShopManager sm = ShopManager.instance;

        [HarmonyPatch(nameof(ShopManager.GetAllItemsFromStatsManager))]
        [HarmonyPrefix]
        static bool GetAllItemsPrefix()
        {
            // The draw comes before the master-client check, so every client advances ShopRandom
            // once per call whether or not it builds the lists.
            int seed = RepoSeeded.ShopRandom.Next();
            UnityEngine.Random.InitState(seed);

            if (SemiFunc.IsNotMasterClient())
            {
                return false;
            }
            // Clears all five collections so that repeated calls rebuild them instead of appending
            // to them.
            sm.potentialItems.Clear();
            sm.potentialItemConsumables.Clear();
            sm.potentialItemUpgrades.Clear();
            sm.potentialItemHealthPacks.Clear();
            sm.potentialSecretItems.Clear();
            // Integer Range excludes its upper bound, so this is 4 or 5; it is the first Unity
            // roll after the reseed.
            sm.itemConsumablesAmount = UnityEngine.Random.Range(4, 6);
            // Iterate over items in alphabetical order to not be subject to in-game item randomness
            foreach (Item item in sortItemsOnName(StatsManager.instance.itemDictionary.Values))
            {
                Item item2 = item;
                int purchased = SemiFunc.StatGetItemsPurchased(item2.name);
                float value = (item2.value.valueMax / 1000f) * sm.itemValueMultiplier;
                if (item2.itemType == SemiFunc.itemType.item_upgrade)
                {
                    value = sm.UpgradeValueGet(value, item2);
                }
                else if (item2.itemType == SemiFunc.itemType.health_pack)
                {
                    value = sm.HealthPackValueGet(value);
                }
                else if (item2.itemType == SemiFunc.itemType.item_consumable)
                {
                    value = sm.CrystalValueGet(value);
                }
                float price = Mathf.Clamp(value, 1f, value);
                bool isConsumable = item2.itemType == SemiFunc.itemType.item_consumable;
                bool isUpgrade = item2.itemType == SemiFunc.itemType.item_upgrade;
                bool isHealthPack = item2.itemType == SemiFunc.itemType.health_pack;
                int maxAmountInShop = item2.maxAmountInShop;
                // An item that is sold out, past its purchase cap, or needs more players than are
                // present becomes null. It still adds maxAmountInShop entries below, so the list
                // lengths before shuffling do not depend on purchases or player count.
                if (purchased >= maxAmountInShop || item2.maxPurchase && StatsManager.instance.GetItemsUpgradesPurchasedTotal(item2.name) >= item2.maxPurchaseAmount || ((item2.minPlayerCount > 1) && GameDirector.instance.PlayerList.Count < item2.minPlayerCount))
                {
                    item2 = null;
                }
                for (int i = 0; i < maxAmountInShop; i++)
                {
                    // One slot per purchase, from the end, becomes null; for example, maxAmountInShop
                    // 3 with 1 already bought gives two items and one null.
                    if (item2 != null && i >= maxAmountInShop - purchased)
                    {
                        item2 = null;
                    }
                    if (isUpgrade)
                    {
                        sm.potentialItemUpgrades.Add(item2);
                    }
                    else if (isHealthPack)
                    {
                        sm.potentialItemHealthPacks.Add(item2);
                    }
                    else if (isConsumable)
                    {
                        sm.potentialItemConsumables.Add(item2);
                    }
                    else if (item.itemSecretShopType == SemiFunc.itemSecretShopType.None)
                    {
                        sm.potentialItems.Add(item2);
                    }
                    else
                    {
                        // The list for a secret shop type is created on the first item of that
                        // type.
                        if (!sm.potentialSecretItems.ContainsKey(item.itemSecretShopType))
                        {
                            sm.potentialSecretItems.Add(item.itemSecretShopType, new List<Item>());
                        }
                        sm.potentialSecretItems[item.itemSecretShopType].Add(item2);
                    }
                }
            }
            // Shuffles with the null entries still present, then removes them walking backwards so
            // RemoveAt never shifts an unvisited element; the same pattern repeats for each list
            // below.
            sm.potentialItems.Shuffle();
            for (int j = sm.potentialItems.Count - 1; j >= 0; j--)
            {
                if (sm.potentialItems[j] == null)
                {
                    sm.potentialItems.RemoveAt(j);
                }
            }
            sm.potentialItemConsumables.Shuffle();
            for (int k = sm.potentialItemConsumables.Count - 1; k >= 0; k--)
            {
                if (sm.potentialItemConsumables[k] == null)
                {
                    sm.potentialItemConsumables.RemoveAt(k);
                }
            }
            sm.potentialItemUpgrades.Shuffle();
            for (int l = sm.potentialItemUpgrades.Count - 1; l >= 0; l--)
            {
                if (sm.potentialItemUpgrades[l] == null)
                {
                    sm.potentialItemUpgrades.RemoveAt(l);
                }
            }
            sm.potentialItemHealthPacks.Shuffle();
            for (int m = sm.potentialItemHealthPacks.Count - 1; m >= 0; m--)
            {
                if (sm.potentialItemHealthPacks[m] == null)
                {
                    sm.potentialItemHealthPacks.RemoveAt(m);
                }
            }
            foreach (List<Item> list in sm.potentialSecretItems.Values)
            {
                list.Shuffle();
                for (int n = list.Count - 1; n >= 0; n--)
                {
                    if (list[n] == null)
                    {
                        list.RemoveAt(n);
                    }
                }
            }
            return false;
        }

        [HarmonyPatch(nameof(ShopManager.GetAllItemVolumesInScene))]
        [HarmonyPrefix]
        static bool GetAllVolumesPrefix()
        {
            // Uses a separate generator from the item-list prefix, so the volume shuffles draw
            // their own sequence; as above, the draw comes before the master-client check.
            int seed = RepoSeeded.shopTemporaryRandom.Next();
            UnityEngine.Random.InitState(seed);
            if (SemiFunc.IsNotMasterClient())
            {
                return false;
            }
            sm.itemVolumes.Clear();
            sm.secretItemVolumes.Clear();
            // Sort item volumes by proximity to (0,0,0)
            ItemVolume[] volumes = GameObject.FindObjectsByType<ItemVolume>(FindObjectsSortMode.None);
            // FindObjectsSortMode.None gives no guaranteed order, so the array is sorted by
            // position before volumes are grouped and shuffled.
            sortVolumesOnLocation(volumes);
            foreach (ItemVolume volume in volumes)
            {
                // Volumes without a secret shop type form the normal list; the rest are grouped
                // per type, with each group created on first use.
                if (volume.itemSecretShopType == SemiFunc.itemSecretShopType.None)
                {
                    sm.itemVolumes.Add(volume);
                }
                else
                {
                    if (!sm.secretItemVolumes.ContainsKey(volume.itemSecretShopType))
                    {
                        sm.secretItemVolumes.Add(volume.itemSecretShopType, new List<ItemVolume>());
                    }
                    sm.secretItemVolumes[volume.itemSecretShopType].Add(volume);
                }
            }
            // Each secret group is shuffled, in dictionary enumeration order, before the normal
            // list.
            foreach (List<ItemVolume> list in sm.secretItemVolumes.Values)
            {
                list.Shuffle();
            }
            sm.itemVolumes.Shuffle();
            return false;
        }

        public static void sortVolumesOnLocation(ItemVolume[] volumes)
        {
            // Compares squared distance from the origin, then x, y and z, so volumes at equal
            // distance still get a fixed order.
            Array.Sort(volumes, (a, b) => ((new Vector3(0, 0, 0) - a.transform.position).sqrMagnitude, a.transform.position.x, a.transform.position.y, a.transform.position.z).CompareTo(((new Vector3(0, 0, 0) - b.transform.position).sqrMagnitude, b.transform.position.x, b.transform.position.y, b.transform.position.z)));
        }

        /// <summary>
        /// Copies the sequence into a new array and orders it by itemName with string.CompareTo, so
        /// the result does not follow the item dictionary's enumeration order.
        /// </summary>
        public static Item[] sortItemsOnName(IEnumerable<Item> items)
        {
            Item[] sorted = items.ToArray();
            Array.Sort(sorted, (a, b) => a.itemName.CompareTo(b.itemName));
            return sorted;
        }
    }
}
