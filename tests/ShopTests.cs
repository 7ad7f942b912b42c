/*
 * Checks that shop stock, item volume order, item values, upgrade stand rerolls and price steps,
 * and shopkeeper verdicts repeat for a seed and change with it. InShop starts a seeded game and
 * moves to the shop. Stock flattens every potential list and the consumables count into one
 * string, so two shops can be compared directly. Reroll builds an upgrade stand holding given
 * upgrades and reports what opening its hatch spawned. Tests that change shared StatsManager state
 * reset it in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RepoSeeded.Tests
{
    public class ShopTests
    {
        static ShopManager Shop => ShopManager.instance;
        static Dictionary<string, Item> Items => StatsManager.instance.itemDictionary;

        /// <summary>A new game with this seed, in the shop.</summary>
        static void InShop(string seed)
        {
            Game.Scene(seed);
            Game.NewGame();
            Game.ChangeLevel(RunManager.ChangeLevelType.Shop);
        }

        /// <summary>
        /// The consumables count is appended without a separator after the joined item names.
        /// </summary>
        static string Stock() => string.Join(",", Shop.potentialItems.Concat(Shop.potentialItemConsumables).Concat(Shop.potentialItemUpgrades).Concat(Shop.potentialItemHealthPacks)
            .Concat(Shop.potentialSecretItems.Values.SelectMany(l => l)).Select(i => i.name)) + Shop.itemConsumablesAmount;

        /// <summary>A new upgrade stand holding these upgrades opens its hatch; returns the upgrades it spawned.</summary>
        internal static string[] Reroll(params string[] slots)
        {
            // Takes a snapshot of the existing attributes so that only the stand's new spawns are
            // returned.
            var before = World.Spawned<ItemAttributes>();
            var stand = new GameObject("Upgrade Stand", typeof(UpgradeStand)).GetComponent<UpgradeStand>();
            // Start runs before the cached upgrades are filled.
            stand.Start();
            // Slots get instance IDs from 0 and sit at x = slot index, y = 2.
            stand.cachedUpgrades.AddRange(slots.Select((name, i) => new UpgradeStand.CachedUpgrade { instanceID = i, itemData = Items[name], position = new Vector3(i, 2f, 0f) }));
            stand.StateRerollOpenHatch();
            return World.Spawned<ItemAttributes>().Except(before).Select(a => a.item.name).ToArray();
        }

        [Fact]
        public void ShopStockFollowsTheSeed()
        {
            InShop("stock");
            Shop.GetAllItemsFromStatsManager();
            string stock = Stock();
            InShop("stock");
            // Rebuilding the dictionary in reverse order shows the stock does not depend on its
            // enumeration order.
            var reversed = Items.Reverse().ToList();
            Items.Clear();
            foreach (var pair in reversed) Items.Add(pair.Key, pair.Value);
            Shop.GetAllItemsFromStatsManager();
            Assert.Equal(stock, Stock());
            Assert.InRange(Shop.itemConsumablesAmount, 4, 5);
            Assert.Equal(new[] { "Item Crown" }, Shop.potentialSecretItems[SemiFunc.itemSecretShopType.Secret1].Select(i => i.name));
            InShop("other stock");
            Shop.GetAllItemsFromStatsManager();
            Assert.NotEqual(stock, Stock());
        }

        [Fact]
        public void ItemsSoldOutCappedOrForMorePlayersKeepOnlyTheirFreeSlots()
        {
            InShop("limits");
            StatsManager.instance.itemsPurchased["Item Grenade"] = 1;
            StatsManager.instance.itemsPurchased["Item Gun"] = 1;
            // A solo game is below this minimum of two, so the drone must not be offered.
            Items["Item Drone"].minPlayerCount = 2;
            Items["Item Upgrade Speed"].maxPurchase = true;
            // Already bought up to its maximum of 3, the speed upgrade must leave the shop.
            StatsManager.instance.itemsUpgradesPurchased["Item Upgrade Speed"] = Items["Item Upgrade Speed"].maxPurchaseAmount = 3;
            try
            {
                Shop.GetAllItemsFromStatsManager();
            }
            finally
            {
                // Runs before the assertions because the lists are already built; reset only
                // clears shared state.
                StatsManager.instance.ResetDictionaries();
            }
            // One purchased grenade still leaves it in the consumables twice.
            Assert.Equal(2, Shop.potentialItemConsumables.Count(i => i.name == "Item Grenade"));
            Assert.DoesNotContain(Shop.potentialItems.Concat(Shop.potentialItemUpgrades), i => i.name is "Item Gun" or "Item Drone" or "Item Upgrade Speed");
        }

        [Fact]
        public void OnlyTheMasterClientStocksTheShopButEveryClientDraws()
        {
            InShop("client");
            // Emptying both lists first means their staying empty proves the client added nothing.
            Shop.potentialItems.Clear();
            Shop.itemVolumes.Clear();
            GameManager.instance.gameMode = 1;
            Photon.Pun.PhotonNetwork.IsMasterClient = false;
            try
            {
                Shop.GetAllItemsFromStatsManager();
                Shop.GetAllItemVolumesInScene();
                Assert.Empty(Shop.potentialItems);
                Assert.Empty(Shop.itemVolumes);
            }
            finally
            {
                Photon.Pun.PhotonNetwork.IsMasterClient = true;
            }
            // After the client's call, one master call gives the stock a second call draws.
            Shop.GetAllItemsFromStatsManager();
            string second = Stock();
            InShop("client");
            Shop.GetAllItemsFromStatsManager();
            Shop.GetAllItemsFromStatsManager();
            // Matching a fresh shop's second call shows the client's call advanced the shop stream
            // like a stocking call.
            Assert.Equal(second, Stock());
        }

        [Fact]
        public void ItemVolumesAreShuffledFromTheShopStream()
        {
            ItemVolume[] Mirrored()
            {
                InShop("volumes");
                var inScene = Object.FindObjectsByType<ItemVolume>(FindObjectsSortMode.None);
                // Moving the first volume found changes positions, yet the order must still follow
                // the shop stream.
                inScene[0].transform.position = new Vector3(-1f, 1f, 0f);
                return inScene;
            }
            Mirrored();
            Shop.GetAllItemVolumesInScene();
            var volumes = Shop.itemVolumes.Select(v => v.name).ToList();
            Assert.Equal(5, volumes.Count);
            Assert.Equal(new[] { "Item Volume 5" }, Shop.secretItemVolumes[SemiFunc.itemSecretShopType.Secret1].Select(v => v.name));
            // Re-creating the volumes in reverse changes the order FindObjectsByType returns them
            // in.
            foreach (var volume in Mirrored().Reverse())
            {
                Object.Instantiate(volume.gameObject).name = volume.name;
                Object.Destroy(volume.gameObject);
            }
            Shop.GetAllItemVolumesInScene();
            Assert.Equal(volumes, Shop.itemVolumes.Select(v => v.name));
        }

        [Fact]
        public void ItemAttributesInTheShopFollowTheSeed()
        {
            int[] Values()
            {
                var attributes = Object.Instantiate(Items["Item Gun"].prefab.Prefab).GetComponent<ItemAttributes>();
                // UnityEngine.Random is fixed at 5, so differing values can only come from the
                // shop's own seeding.
                UnityEngine.Random.InitState(5);
                attributes.Start();
                int first = attributes.value;
                attributes.Start();
                return new[] { first, attributes.value };
            }
            InShop("attributes");
            var shop = Values();
            InShop("attributes");
            Assert.Equal(shop, Values());
            InShop("other attributes");
            Assert.NotEqual(shop, Values());
            // Outside the shop level, the first value equals a plain draw in 4000..8000 after
            // InitState(5), so the seeded stream is not used there.
            RunManager.instance.levelCurrent = RunManager.instance.levels[0];
            UnityEngine.Random.InitState(5);
            int unseeded = Mathf.RoundToInt(UnityEngine.Random.Range(4000f, 8000f));
            Assert.Equal(unseeded, Values()[0]);
        }

        [Fact]
        public void UpgradeStandRerollsFollowTheSeed()
        {
            string[] Rerolls(string seed)
            {
                InShop(seed);
                // Each new shop gets a rotate helper before the stand spawns upgrades.
                Shop.itemRotateHelper = new GameObject("Item Rotate Helper").transform;
                return Reroll("Upgrade Health", "Upgrade Stamina", "Upgrade Range");
            }
            var rerolls = Rerolls("stand");
            Assert.Equal(rerolls, Rerolls("stand"));
            Assert.Equal(3, rerolls.Distinct().Count());
            // Across eight seeds, the first slot's reroll is not always the same upgrade.
            Assert.NotEqual(1, Enumerable.Range(0, 8).Select(i => Rerolls("stand " + i)[0]).Distinct().Count());
        }

        [Fact]
        public void UpgradeStandLimitsCountPurchasesAndDropSlotsWithNothingLeft()
        {
            try
            {
                for (int i = 0; i < 6; i++)
                {
                    InShop("stand limits " + i);
                    // Stamina counts as purchased, so none of the six seeds may show it, yet both
                    // slots stay filled.
                    StatsManager.instance.itemsPurchased["Upgrade Stamina"] = 1;
                    var shown = Reroll("Upgrade Stamina", "Upgrade Health");
                    Assert.Equal(2, shown.Length);
                    Assert.DoesNotContain("Upgrade Stamina", shown);
                }
                StatsManager.instance.itemsPurchased["Upgrade Health"] = StatsManager.instance.itemsPurchased["Upgrade Range"] = 1;
                // With all three upgrades purchased, the only slot drops and nothing is spawned.
                Assert.Empty(Reroll("Upgrade Health"));
            }
            finally
            {
                StatsManager.instance.ResetDictionaries();
            }
            Items.Remove("Upgrade Stamina");
            Items.Remove("Upgrade Range");
            // With only Health left in the item list and nothing purchased, the slot keeps it.
            Assert.Equal(new[] { "Upgrade Health" }, Reroll("Upgrade Health"));
        }

        [Fact]
        public void UpgradeStandStepsReseedFromTheShopStream()
        {
            int Press(string seed)
            {
                InShop(seed);
                var stand = new GameObject("Upgrade Stand", typeof(UpgradeStand)).GetComponent<UpgradeStand>();
                // The change in reroll price after one successful press is the step drawn from the
                // shop stream.
                int start = stand.rerollPrice;
                stand.StatePressSucceed();
                return stand.rerollPrice - start;
            }
            Assert.Equal(Press("press"), Press("press"));
            Assert.NotEqual(Press("press"), Press("other press"));
        }

        [Fact]
        public void ShopkeeperVerdictsAndDiscountsFollowTheSeed()
        {
            string Deals(string seed)
            {
                InShop(seed);
                var keeper = new GameObject("Shop Keeper", typeof(ShopKeeper)).GetComponent<ShopKeeper>();
                // Eight verdict and discount pairs in a row show the whole sequence, not just its
                // first draw.
                return string.Join(",", Enumerable.Range(0, 8).Select(i =>
                {
                    bool verdict = keeper.ItemVerdictPositiveGet();
                    keeper.ItemDiscountApply();
                    return verdict + ":" + keeper.discount;
                }));
            }
            Assert.Equal(Deals("keeper"), Deals("keeper"));
            Assert.NotEqual(Deals("keeper"), Deals("other keeper"));
        }
    }
}
