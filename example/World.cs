/*
 * Builds a small playable scene, attaches the plugin component and drives one short run through
 * the game's own methods, returning the text lines that describe what came out. Create destroys
 * every visible root object and rebuilds managers, three run levels plus a shop level, enemies,
 * valuable and item prefabs, volumes and a menu hierarchy. Only the stats and shop managers
 * survive between calls and are reused. Create must come before LoadPlugin and Play, because
 * everything is reached through static instance fields that the new components' Awake sets.
 * Prefabs are parented under Resources, so any object found at the root counts as spawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's part, on the stand-ins: its managers with a small world of three levels and a shop, enemies, valuables and shop items.
/// </summary>
public static class World
{
    /// <summary>The main menu's transform, holding LeftTransform/Buttons/"Menu Button - Tutorial" as the game's does.</summary>
    public static Transform MainMenu;
    /// <summary>Prefabs hang under this object; what is spawned stands at the root.</summary>
    public static Transform Resources;

    public const string SaveName = "REPO_SAVE_SEEDED";

    /// <summary>Loads a new scene: every object but those kept across scenes goes, and the world is made anew.
    /// The stats and shop managers are made once and kept, as the plugin reads them once.</summary>
    public static void Create()
    {
        // The hideFlags filter spares the HideAndDontSave stats and shop managers. Destroy only
        // takes effect at the end of the frame, so the old objects linger for the rest of this
        // call, but the new components' Awake overwrites the static instance fields.
        foreach (var root in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null && t.gameObject.hideFlags == HideFlags.None))
            UnityEngine.Object.Destroy(root.gameObject);
        // A fresh prefab parent is made on each call. Everything parented here is not a root,
        // which keeps prefabs out of Spawned.
        Resources = new GameObject("Resources").transform;
        new GameObject("Game Manager", typeof(GameManager), typeof(DataDirector), typeof(DebugComputerCheck));
        new GameObject("Game Director", typeof(GameDirector)).GetComponent<GameDirector>().PlayerList.Add(new GameObject("Player"));
        // On a later call the surviving StatsManager is reused. Its itemDictionary still holds the
        // earlier items, but AddItem assigns by name, so the same names replace entries instead of
        // adding duplicates.
        var stats = StatsManager.instance ? StatsManager.instance : new GameObject("Stats Manager", typeof(StatsManager)) { hideFlags = HideFlags.HideAndDontSave }.GetComponent<StatsManager>();
        // The surviving ShopManager keeps its old potential lists until
        // GetAllItemsFromStatsManager assigns potentialItems again in Play.
        if (!ShopManager.instance) new GameObject("Shop Manager", typeof(ShopManager)) { hideFlags = HideFlags.HideAndDontSave };

        var run = new GameObject("Run Manager", typeof(RunManager)).GetComponent<RunManager>();
        // This order becomes the order of run.levels, so a random index of 0 in SetRunLevel picks
        // Gamma, 1 picks Alpha and 2 picks Beta.
        foreach (var name in new[] { "Gamma", "Alpha", "Beta" })
        {
            // Each level gets its own preset whose prefab paths carry the level name, e.g.
            // "Valuables/Gamma Ring" with the prefab named "Gamma Ring".
            var valuables = new LevelValuables { name = "Valuables - " + name };
            valuables.tiny.Add(Prefab("Valuables/" + name + " Ring", Valuable(500, 1500)));
            valuables.tiny.Add(Prefab("Valuables/" + name + " Watch", Valuable(1000, 2500)));
            valuables.small.Add(Prefab("Valuables/" + name + " Vase", Valuable(2000, 4000)));
            valuables.medium.Add(Prefab("Valuables/" + name + " Clock", Valuable(3000, 6000)));
            valuables.big.Add(Prefab("Valuables/" + name + " Piano", Valuable(8000, 12000)));
            // ValuablePresets is filled by a collection initializer, which adds to the list the
            // field initializer already made.
            run.levels.Add(new Level { name = "Level - " + name, NarrativeName = name.ToUpper(), ValuablePresets = { valuables } });
        }
        // The shop level is kept out of levels, so RunIsLevel is false and RunIsShop true once
        // ChangeLevel moves into the shop.
        run.levelShop = new Level { name = "Level - Shop", NarrativeName = "SHOP" };
        new GameObject("Level Generator", typeof(LevelGenerator));

        var enemies = new GameObject("Enemy Director", typeof(EnemyDirector)).GetComponent<EnemyDirector>();
        // The last argument goes into rarityPreset.chance. Difficulty 1 holds two setups (Duck
        // 100, Gnome 60), the other two lists one each.
        enemies.enemiesDifficulty1.Add(Enemy("Enemy - Duck", EnemyParent.Difficulty.Small, 100f));
        enemies.enemiesDifficulty1.Add(Enemy("Enemy - Gnome", EnemyParent.Difficulty.Small, 60f));
        enemies.enemiesDifficulty2.Add(Enemy("Enemy - Hunter", EnemyParent.Difficulty.Medium, 50f));
        enemies.enemiesDifficulty3.Add(Enemy("Enemy - Robe", EnemyParent.Difficulty.Big, 30f));
        var assets = new GameObject("Asset Manager", typeof(AssetManager)).GetComponent<AssetManager>();
        // These prefabs are registered under paths such as "Valuables/Enemy Valuable - Small",
        // with values from 1000 to 2000 for the small one.
        assets.enemyValuableSmall = Orb("Enemy Valuable - Small", 1000, 2000);
        assets.enemyValuableMedium = Orb("Enemy Valuable - Medium", 3000, 5000);
        assets.enemyValuableBig = Orb("Enemy Valuable - Big", 8000, 10000);

        var director = new GameObject("Valuable Director", typeof(ValuableDirector), typeof(Photon.Pun.PhotonView)).GetComponent<ValuableDirector>();
        // The PhotonView is added on the same object and linked by hand, since nothing else fills
        // the field.
        director.PhotonView = director.GetComponent<Photon.Pun.PhotonView>();
        director.totalMaxAmount = 8;
        // Curve gives a curve that is 20 at time 0 and 60 at time 1. Its keyframes have zero
        // tangents, so values in between ease between the two rather than follow a straight line.
        director.totalMaxValueCurve1 = Curve(20f, 60f);
        director.tinyMaxAmountCurve1 = Curve(3f, 6f);
        director.smallMaxAmountCurve1 = Curve(2f, 4f);
        director.mediumMaxAmountCurve1 = Curve(2f, 3f);
        // A chained assignment makes all four fields refer to one AnimationCurve object, so
        // editing the keys of one edits the others too.
        director.bigMaxAmountCurve1 = director.wideMaxAmountCurve1 = director.tallMaxAmountCurve1 = director.veryTallMaxAmountCurve1 = Curve(1f, 2f);
        director.totalMaxValueCurve2 = Curve(60f, 100f);
        director.tinyMaxAmountCurve2 = director.smallMaxAmountCurve2 = director.mediumMaxAmountCurve2 = director.bigMaxAmountCurve2 = Curve(4f, 8f);
        director.wideMaxAmountCurve2 = director.tallMaxAmountCurve2 = director.veryTallMaxAmountCurve2 = Curve(2f, 4f);
        director.cosmeticWorldObjectSetups.Add(new ValuableDirector.CosmeticWorldObjectSetup { prefab = new PrefabRef { ResourcePath = "Cosmetic/Poster" }, rarity = SemiFunc.Rarity.Common, chanceCurve = Curve(1f, 1f) });
        // The eight entries match totalMaxAmount 8: three tiny, two small, one medium and two big,
        // with no wide, tall or very tall volumes.
        var types = new[] { ValuableVolume.Type.Tiny, ValuableVolume.Type.Tiny, ValuableVolume.Type.Tiny, ValuableVolume.Type.Small, ValuableVolume.Type.Small, ValuableVolume.Type.Medium, ValuableVolume.Type.Big, ValuableVolume.Type.Big };
        for (int i = 0; i < types.Length; i++)
        {
            var volume = new GameObject("Valuable Volume " + i, typeof(ValuableVolume)).GetComponent<ValuableVolume>();
            volume.VolumeType = types[i];
            // Volumes spread along x in steps of 3 while z falls by 1, e.g. volume 7 stands at
            // (21, 0, 3).
            volume.transform.position = new Vector3(i * 3f, 0f, 10f - i);
        }

        // The arguments are name, type, most copies in the shop and top price. The price range
        // runs from half to the full value, e.g. 1000 gives 500 to 1000.
        AddItem(stats, "Item Health Pack Small", SemiFunc.itemType.health_pack, 2, 1000);
        AddItem(stats, "Item Grenade", SemiFunc.itemType.item_consumable, 3, 2000);
        AddItem(stats, "Item Mine", SemiFunc.itemType.item_consumable, 2, 3000);
        AddItem(stats, "Item Gun", SemiFunc.itemType.item, 1, 8000);
        AddItem(stats, "Item Drone", SemiFunc.itemType.item, 2, 6000);
        AddItem(stats, "Item Upgrade Strength", SemiFunc.itemType.item_upgrade, 2, 4000);
        AddItem(stats, "Item Upgrade Speed", SemiFunc.itemType.item_upgrade, 2, 4000);
        // Only the crown is a Secret1 item, matching the one Secret1 item volume made below.
        AddItem(stats, "Item Crown", SemiFunc.itemType.item, 1, 9000).itemSecretShopType = SemiFunc.itemSecretShopType.Secret1;
        AddItem(stats, "Upgrade Health", SemiFunc.itemType.upgrade, 1, 5000);
        AddItem(stats, "Upgrade Stamina", SemiFunc.itemType.upgrade, 1, 5000);
        AddItem(stats, "Upgrade Range", SemiFunc.itemType.upgrade, 1, 5000);
        // Six item volumes stand at x 0 to 5 with y 1. Only index 5 is marked Secret1, the rest
        // None.
        for (int i = 0; i < 6; i++)
        {
            var volume = new GameObject("Item Volume " + i, typeof(ItemVolume)).GetComponent<ItemVolume>();
            volume.transform.position = new Vector3(i, 1f, 0f);
            volume.itemSecretShopType = i == 5 ? SemiFunc.itemSecretShopType.Secret1 : SemiFunc.itemSecretShopType.None;
        }

        // NextLine draws one of these four lines at random.
        new GameObject("Truck Screen", typeof(TruckScreenText)).GetComponent<TruckScreenText>().lines.AddRange(new[] { "Welcome back!", "Taxman is watching.", "Mind the ducks.", "Keep it quiet." });
        MainMenu = new GameObject("Menu Page Main").transform;
        var left = new GameObject("LeftTransform").transform;
        left.parent = MainMenu;
        var buttons = new GameObject("Buttons").transform;
        buttons.parent = left;
        new GameObject("Menu Button - Tutorial").transform.parent = buttons;
    }

    /// <summary>Loads the plugin as the loader does: a new object, AddComponent (Awake), then Start.</summary>
    public static GameObject LoadPlugin()
    {
        // The object is a root, so the next Create destroys it along with the plugin component.
        var loader = new GameObject("BepInEx_Manager");
        // AddComponent runs the component's Awake at once, because the new object is active.
        loader.AddComponent<RepoSeeded.RepoSeeded>();
        // No frame loop runs here to call Start, so SendMessage calls it synchronously, after
        // Awake, as the engine would.
        loader.SendMessage("Start");
        return loader;
    }

    /// <summary>Plays a short run by the game's calls in the game's order, from a new game to the shop and a save; returns what the plugin decided.</summary>
    public static List<string> Play()
    {
        // The new game is started first, as from the saves menu, before any run level is chosen.
        new GameObject("Menu Page Saves", typeof(MenuPageSaves)).GetComponent<MenuPageSaves>().OnNewGame();
        RunManager.instance.SetRunLevel();
        // A normal change with nothing completed. In the shown RunManager this neither counts a
        // level nor moves levelCurrent.
        RunManager.instance.ChangeLevel(false, false);
        // The generator's level is set by hand to the level just chosen, before its generation
        // steps run.
        LevelGenerator.Instance.Level = RunManager.instance.levelCurrent;
        // Each generation coroutine is drained at once by Run. Each one draws three numbers and
        // yields three times.
        Run(LevelGenerator.Instance.TileGeneration());
        Run(LevelGenerator.Instance.ModuleGeneration());
        var director = EnemyDirector.instance;
        // The combined pool is Duck, Gnome, Hunter, Robe in that order, so a random index from 0
        // to 3 picks among all four.
        var enemies = director.enemiesDifficulty1.Concat(director.enemiesDifficulty2).Concat(director.enemiesDifficulty3).ToList();
        for (int i = 0; i < 3; i++) director.PickEnemies(enemies);
        // This reads enemyListCurrent entries 0 to 2, so that list must hold at least three setups
        // by now or the index throws. Each enemy spawns from its only prefab at x 0, 5 and 10.
        for (int i = 0; i < 3; i++) LevelGenerator.Instance.EnemySpawnObject(director.enemyListCurrent[i].spawnObjects[0], new Vector3(i * 5f, 0f, 0f), director.enemyListCurrent[i]);
        // The valuable setup coroutine also runs to its end synchronously, so its spawns exist
        // before the list below is built.
        Run(ValuableDirector.instance.SetupHost());

        var lines = new List<string>
        {
            "Seed: " + RepoSeeded.RepoSeeded.currentSeed,
            "Level: " + RunManager.instance.levelCurrent.name,
            "Enemies: " + string.Join(", ", director.enemyListCurrent.Select(e => e.name))
        };
        // Only root ValuableObjects count, which leaves out the prefabs under Resources.
        // FindObjectsSortMode.None gives no fixed order for these lines.
        lines.AddRange(Spawned<ValuableObject>().Select(v => "Valuable: " + v.name + " $" + v.dollarValueCurrent));

        // The run level is marked completed, so it becomes previousRunLevel and levelsCompleted
        // rises by one, then levelCurrent becomes the shop level.
        RunManager.instance.ChangeLevel(true, false, RunManager.ChangeLevelType.Shop);
        var shop = ShopManager.instance;
        // The shop's lists are refreshed from the stats manager and the scene before being read,
        // since a reused ShopManager may still hold old lists.
        shop.GetAllItemsFromStatsManager();
        shop.GetAllItemVolumesInScene();
        lines.Add("Shop: " + string.Join(", ", shop.potentialItems.Concat(shop.potentialItemConsumables).Concat(shop.potentialItemUpgrades).Concat(shop.potentialItemHealthPacks).Select(i => i.name)));
        StatsManager.instance.SaveGame(SaveName);
        // The reported path is persistentDataPath/saves/REPO_SAVE_SEEDED/REPO_SAVE_SEEDED.es3,
        // made relative to the working directory.
        lines.Add("Save: " + Path.GetRelativePath(Environment.CurrentDirectory, Path.Combine(Application.persistentDataPath, "saves", SaveName, SaveName + ".es3")));
        return lines;
    }

    /// <summary>The components of this kind on spawned objects, which stand at the root, unlike prefabs.</summary>
    public static T[] Spawned<T>() where T : Component => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Where(c => c.transform.parent == null).ToArray();

    /// <summary>The newest menu element with this text.</summary>
    public static T Find<T>(string text) where T : MenuLib.MonoBehaviors.REPOElement =>
        UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Last(e => e.text == text);

    /// <summary>Runs a coroutine to its end, nested enumerators included, as the engine does.</summary>
    public static void Run(IEnumerator routine)
    {
        // Nested coroutines run depth first. When the current value is itself an IEnumerator it is
        // pushed and run to its end before the outer one resumes. Any other yielded value, such as
        // null or a wait object, counts as one step with no waiting, and a coroutine that never
        // ends keeps this loop running forever.
        var stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            if (!stack.Peek().MoveNext()) stack.Pop();
            else if (stack.Peek().Current is IEnumerator inner) stack.Push(inner);
        }
    }

    private static AnimationCurve Curve(float start, float end) => new AnimationCurve(new Keyframe(0f, start), new Keyframe(1f, end));

    private static PrefabRef<GameObject> Prefab(string path, GameObject prefab)
    {
        // The object takes the last path segment as its name, e.g. "Items/Item Gun" becomes "Item
        // Gun".
        prefab.name = path.Substring(path.LastIndexOf('/') + 1);
        prefab.transform.parent = Resources;
        // Registration is by full path and replaces any earlier entry with that path, so a
        // repeated Create swaps in the new prefab.
        Photon.Pun.PhotonNetwork.Prefabs[path] = prefab;
        return new PrefabRef<GameObject> { ResourcePath = path, Prefab = prefab };
    }

    private static GameObject Valuable(float min, float max)
    {
        var valuable = new GameObject("Valuable", typeof(ValuableObject));
        // Each valuable gets its own Value object holding its min and max dollar range.
        valuable.GetComponent<ValuableObject>().valuePreset = new Value { valueMin = min, valueMax = max };
        return valuable;
    }

    private static GameObject Orb(string name, float min, float max) => Prefab("Valuables/" + name, Valuable(min, max)).Prefab;

    private static EnemySetup Enemy(string name, EnemyParent.Difficulty difficulty, float chance)
    {
        // Every component the enemy code reaches is added up front, and the references to them are
        // wired by hand below, since nothing else sets them.
        var prefab = new GameObject(name, typeof(EnemyParent), typeof(Enemy), typeof(EnemyHealth), typeof(EnemyRigidbody), typeof(Photon.Pun.PhotonView));
        var parent = prefab.GetComponent<EnemyParent>();
        parent.difficulty = difficulty;
        parent.Enemy = prefab.GetComponent<Enemy>();
        parent.photonView = prefab.GetComponent<Photon.Pun.PhotonView>();
        parent.Enemy.Health = prefab.GetComponent<EnemyHealth>();
        parent.Enemy.Rigidbody = prefab.GetComponent<EnemyRigidbody>();
        // The centre transform is the root itself, as the prefab has no child objects.
        parent.Enemy.CenterTransform = prefab.transform;
        var setup = new EnemySetup { name = name, rarityPreset = new RarityPreset { chance = chance } };
        setup.spawnObjects.Add(Prefab("Enemies/" + name, prefab));
        return setup;
    }

    private static Item AddItem(StatsManager stats, string name, SemiFunc.itemType type, int maxInShop, float value)
    {
        var prefab = new GameObject(name, typeof(ItemAttributes));
        // The price range runs from half the given value to the full value, e.g. 8000 for the gun
        // gives 4000 to 8000.
        var item = new Item { name = name, itemName = name, itemType = type, maxAmountInShop = maxInShop, value = new Value { valueMin = value / 2f, valueMax = value } };
        prefab.GetComponent<ItemAttributes>().item = item;
        item.prefab = Prefab("Items/" + name, prefab);
        // Items are keyed by name, so adding a name again replaces the earlier item.
        stats.itemDictionary[name] = item;
        return item;
    }
}
