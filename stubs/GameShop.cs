// Stand-in for the game's shop and stats classes (global namespace): plain fields and bodies, not the game.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public Value value;
    public SemiFunc.itemType itemType;
    public SemiFunc.itemSecretShopType itemSecretShopType;
    public int maxAmountInShop = 1, maxPurchaseAmount, minPlayerCount = 1;
    public bool maxPurchase;
    public Quaternion spawnRotationOffset = Quaternion.identity;
    public PrefabRef prefab;
}

public class ItemVolume : MonoBehaviour
{
    public SemiFunc.itemSecretShopType itemSecretShopType;
}

public class ItemAttributes : MonoBehaviour
{
    public Item item;
    public int value;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => value = Mathf.RoundToInt(Random.Range(item.value.valueMin, item.value.valueMax));
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    public List<Item> potentialItems = new List<Item>(), potentialItemConsumables = new List<Item>(), potentialItemUpgrades = new List<Item>(), potentialItemHealthPacks = new List<Item>();
    public Dictionary<SemiFunc.itemSecretShopType, List<Item>> potentialSecretItems = new Dictionary<SemiFunc.itemSecretShopType, List<Item>>();
    public List<ItemVolume> itemVolumes = new List<ItemVolume>();
    public Dictionary<SemiFunc.itemSecretShopType, List<ItemVolume>> secretItemVolumes = new Dictionary<SemiFunc.itemSecretShopType, List<ItemVolume>>();
    public int itemConsumablesAmount;
    public float itemValueMultiplier = 1f;
    public Transform itemRotateHelper;
    void Awake() => instance = this;

    public float UpgradeValueGet(float _value, Item _item) => _value;
    public float HealthPackValueGet(float _value) => _value;
    public float CrystalValueGet(float _value) => _value;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItemsFromStatsManager() => potentialItems = StatsManager.instance.itemDictionary.Values.ToList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItemVolumesInScene() => itemVolumes = FindObjectsByType<ItemVolume>(FindObjectsSortMode.None).ToList();
}

public class UpgradeStand : MonoBehaviour
{
    public class CachedUpgrade
    {
        public int instanceID;
        public Item itemData;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public List<CachedUpgrade> cachedUpgrades = new List<CachedUpgrade>();
    /// <summary>The upgrades shown on the stand, by name.</summary>
    public Dictionary<string, int> displayedUpgradeCounts = new Dictionary<string, int>();
    public int rerollPrice;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => rerollPrice = Random.Range(1000, 5000);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StateRerollOpenHatch() => SpawnNewUpgrades();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StatePressSucceed() => rerollPrice += Random.Range(100, 500);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnNewUpgrades() => cachedUpgrades.Clear();

    public Dictionary<string, int> GetCurrentlyDisplayedUpgradeCounts(List<int> _excludedInstanceIDs) => new Dictionary<string, int>(displayedUpgradeCounts);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Item GetWeightedUpgradeExcluding(Item excludeItem, Dictionary<string, int> displayedCounts, Dictionary<string, int> selectedDuringReroll, bool secondAttempt = false) => excludeItem;
}

public class ShopKeeper : MonoBehaviour
{
    public float discount;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ItemVerdictPositiveGet() => Random.Range(0, 2) == 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ItemDiscountApply() => discount = Random.Range(0.1f, 0.5f);
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public string teamName = "R.E.P.O.", dateAndTime, saveFileCurrent, totallyNormalString = "";
    public bool teamNameChanged, saveFileReady;
    public float timePlayed;
    public int backupIndex, saveVersion = 1, latestSaveVersion = 1;
    public Dictionary<string, string> playerNames = new Dictionary<string, string>();
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    public Dictionary<string, Dictionary<string, int>> dictionaryOfDictionaries = new Dictionary<string, Dictionary<string, int>>();
    public List<string> doNotSaveTheseDictionaries = new List<string>();
    public Dictionary<string, int> stripTheseDictionaries = new Dictionary<string, int>();
    public Dictionary<string, int> runStats, itemsPurchased, itemsUpgradesPurchased, itemStatBattery, item;

    void Awake()
    {
        instance = this;
        ResetDictionaries();
    }

    public void ResetDictionaries()
    {
        dictionaryOfDictionaries.Clear();
        dictionaryOfDictionaries["runStats"] = runStats = new Dictionary<string, int> { ["level"] = 0, ["lives"] = 3, ["save level"] = 0 };
        dictionaryOfDictionaries["itemsPurchased"] = itemsPurchased = new Dictionary<string, int>();
        dictionaryOfDictionaries["itemsUpgradesPurchased"] = itemsUpgradesPurchased = new Dictionary<string, int>();
        dictionaryOfDictionaries["itemStatBattery"] = itemStatBattery = new Dictionary<string, int>();
        dictionaryOfDictionaries["item"] = item = new Dictionary<string, int>();
    }

    public int GetItemsUpgradesPurchasedTotal(string _itemName) => itemsUpgradesPurchased.TryGetValue(_itemName, out int n) ? n : 0;
    public int GetRunStatLevel() => runStats["level"];
    public int GetRunStatLives() => runStats["lives"];
    public int GetRunStatSaveLevel() => runStats["save level"];
    public void PlayersAddAll() { }

    /// <summary>The save's backups in its folder under the given one, newest first, without their ending.</summary>
    public List<string> SaveFileGetBackups(string _fileName, string _folder)
    {
        string folder = Path.Combine(_folder, _fileName);
        if (!Directory.Exists(folder)) return new List<string>();
        return Directory.GetFiles(folder, _fileName + "_BACKUP*.es3").Select(Path.GetFileNameWithoutExtension)
            .OrderByDescending(n => int.TryParse(n.Substring(n.LastIndexOf("_BACKUP") + 7), out int i) ? i : 0).ToList();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGame(string fileName) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadGame(string fileName, List<string> backupList = null) { }
}
