/*
 * Checks that a seeded save records the run's seed state and checkpoint data, and that loading
 * restores it so play goes on with the same draws. RunToCheckpoint builds a run to its second
 * level change with a known previous level, enemies and bad luck. Continue turns every draw the
 * following level makes into one comparable string. Write builds partial save files by hand to
 * exercise loading of unseeded, empty or keyed saves. The StatsManager and RunManager singletons
 * are shared by every test, so each test resets dictionaries it changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace RepoSeeded.Tests
{
    public class SaveTests
    {
        static StatsManager Stats => StatsManager.instance;
        static RunManager Run => RunManager.instance;
        /// <summary>
        /// Each save sits in a folder of its own name, so "save" maps to saves/save/save.es3 under
        /// persistentDataPath.
        /// </summary>
        static string SavePath(string name) => Path.Combine(Application.persistentDataPath, "saves", name, name + ".es3");
        /// <summary>
        /// Reads one key back with AES and the stats manager's string as password, giving
        /// default(T) when the key is absent.
        /// </summary>
        static T Saved<T>(string name, string key) => ES3.Load<T>(key, default(T), new ES3Settings(SavePath(name), ES3.EncryptionType.AES, Stats.totallyNormalString));

        /// <summary>A new game up to its second level change, the checkpoint, with a previous level, spawned enemies and bad luck.</summary>
        static void RunToCheckpoint(string seed)
        {
            Game.Scene(seed);
            Game.NewGame();
            Game.ChangeLevel();
            (Run.levelsCompleted, Run.previousRunLevel, Stats.runStats["level"], Run.cosmeticWorldObjectBadLuckCount) = (1, Run.levels[1], 1, 2);
            // Runs after levelsCompleted and the previous level are set, so the level it picks
            // depends on those values.
            Run.SetRunLevel();
            // These two setups are the ones whose names the tests later expect as "Enemy - Gnome"
            // and "Enemy - Robe".
            Run.enemiesSpawned = new List<EnemySetup> { EnemyDirector.instance.enemiesDifficulty1[1], EnemyDirector.instance.enemiesDifficulty3[0] };
            // This second level change is the checkpoint that the save captures.
            Game.ChangeLevel();
        }

        /// <summary>What the level after a level change draws: the shop streams and level seed, the layout, enemies, orbs and valuables.</summary>
        static string Continue()
        {
            // The next value of both shop streams and of UnityEngine.Random comes first, so a
            // stream resumed at a different position shows at once.
            var draws = new List<object> { RepoSeeded.shopTemporaryRandom.Next(), RepoSeeded.shopKeepTemporaryRandom.Next(), UnityEngine.Random.Range(0, int.MaxValue) };
            Run.SetRunLevel();
            LevelGenerator.Instance.Level = Run.levelCurrent;
            World.Run(LevelGenerator.Instance.TileGeneration());
            World.Run(LevelGenerator.Instance.ModuleGeneration());
            var director = EnemyDirector.instance;
            // Each of the three picks draws from the difficulty 1 and 2 lists, adding enemy draws
            // to the sequence.
            for (int i = 0; i < 3; i++) director.PickEnemies(director.enemiesDifficulty1.Concat(director.enemiesDifficulty2).ToList());
            // The first three picked enemies are spawned at x = 0, 1 and 2.
            for (int i = 0; i < 3; i++) LevelGenerator.Instance.EnemySpawnObject(director.enemyListCurrent[i].spawnObjects[0], new Vector3(i, 0f, 0f), director.enemyListCurrent[i]);
            foreach (var enemy in World.Spawned<EnemyParent>())
            {
                // Every spawned enemy gets zero health and is despawned before valuables are set
                // up, so both calls being compared run these steps in the same order.
                enemy.Enemy.Health.healthCurrent = 0;
                enemy.Despawn();
            }
            World.Run(ValuableDirector.instance.SetupHost());
            // Tiles, modules, the level name and picked enemy names follow the three stream
            // values.
            draws.AddRange(LevelGenerator.Instance.tiles.Concat(LevelGenerator.Instance.modules).Cast<object>().Append(Run.levelCurrent.name).Concat(director.enemyListCurrent.Select(e => e.name)));
            // Valuables add name plus dollar value, so any shift in draw order changes the joined
            // string.
            return string.Join(",", draws.Concat(World.Spawned<ValuableObject>().Select(v => v.name + v.dollarValueCurrent)));
        }

        /// <summary>
        /// Builds a save holding only the given keys, so loading can be checked against incomplete
        /// or older files.
        /// </summary>
        static void Write(string name, params (string key, object value)[] keys)
        {
            // Cache location keeps every key in memory until StoreCachedFile writes the file in
            // one step.
            var settings = new ES3Settings(new Enum[] { ES3.Location.Cache }) { path = SavePath(name) };
            Directory.CreateDirectory(Path.GetDirectoryName(settings.path));
            foreach (var (key, value) in keys) ES3.Save(key, value, settings);
            ES3.StoreCachedFile(settings);
        }

        [Fact]
        public void SaveWritesOneSeededFileAndKeepsABackup()
        {
            RunToCheckpoint("save");
            string folder = Path.GetDirectoryName(SavePath("save"));
            // Removing the folder first means the file list asserted below holds only what these
            // saves produced.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            (Stats.itemsPurchased["Item Gun"], Stats.item["stripped"], Stats.item["kept"], Stats.stripTheseDictionaries["item"]) = (2, 0, 1, 0);
            // This dictionary must then be left out of the saved dictionaryOfDictionaries.
            Stats.doNotSaveTheseDictionaries.Add("itemsUpgradesPurchased");
            try
            {
                Stats.backupIndex = 0;
                Stats.SaveGame("save");
                // The second save finds the first file and keeps it as a backup.
                Stats.SaveGame("save");
                // With the index back at 0, the third save reuses the first backup name, so
                // exactly one backup file exists.
                Stats.backupIndex = 0;
                Stats.SaveGame("save");
                Assert.Equal(new[] { "save.es3", "save_BACKUP1.es3" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));
                // The seed is stored in dateAndTime as "Seed: " plus the seed, and PreviousLevel
                // holds the narrative name of levels[1].
                Assert.Equal(("R.E.P.O. SEEDED", "Seed: save", "ALPHA"), (Saved<string>("save", "teamName"), Saved<string>("save", "dateAndTime"), Saved<string>("save", "PreviousLevel")));
                Assert.Equal((RepoSeeded.LevelSeed, RepoSeeded.EnemyOrbSeed, 2), (Saved<int>("save", "LevelRandom"), Saved<int>("save", "EnemyOrbRandom"), Saved<int>("save", "BadLuckCount")));
                Assert.Equal(new[] { "Enemy - Gnome", "Enemy - Robe" }, Saved<List<string>>("save", "EnemiesSpawned"));
                var saved = Saved<Dictionary<string, Dictionary<string, int>>>("save", "dictionaryOfDictionaries");
                Assert.False(saved.ContainsKey("itemsUpgradesPurchased"));
                // "item" is stripped at 0, so "stripped" with 0 is dropped and "kept" with 1
                // stays.
                Assert.Equal(new Dictionary<string, int> { ["kept"] = 1 }, saved["item"]);
                Assert.Equal(2, saved["itemsPurchased"]["Item Gun"]);

                (GameManager.instance.gameMode, PhotonNetwork.IsMasterClient) = (1, false);
                // A non-master client in a multiplayer game mode writes no save, which the folder
                // check below confirms.
                Stats.SaveGame("client save");
                PhotonNetwork.IsMasterClient = true;
                Stats.SaveGame("");
                Assert.False(Directory.Exists(Path.GetDirectoryName(SavePath("client save"))));
            }
            finally
            {
                // Restores the shared stats state so later tests start from defaults.
                Stats.ResetDictionaries();
                Stats.stripTheseDictionaries.Clear();
                Stats.doNotSaveTheseDictionaries.Clear();
            }
        }

        [Fact]
        public void LoadedRunGoesOnFromItsCheckpoint()
        {
            RunToCheckpoint("checkpoint");
            Stats.SaveGame("checkpoint");
            (string unbroken, int surplus) = (Continue(), RepoSeeded.SurplusUpgradeSeed);
            // A scene with another seed wipes the live run state, so every value asserted next
            // must come from the file.
            Game.Scene("a fresh start");
            Stats.LoadGame("checkpoint");
            Assert.Equal(("checkpoint", "ALPHA", 2, 1, surplus), (RepoSeeded.currentSeed, Run.previousRunLevel.NarrativeName, Run.cosmeticWorldObjectBadLuckCount, Run.levelsCompleted, RepoSeeded.SurplusUpgradeSeed));
            Assert.Equal(new[] { "Enemy - Gnome", "Enemy - Robe" }, Run.enemiesSpawned.Select(e => e.name));
            // The save was taken after the checkpoint's level change, so the loaded run needs one
            // more change to stand where the uninterrupted run stood.
            Game.ChangeLevel();
            // Equal strings mean every stream and the level, enemy and valuable draws resume
            // exactly where the uninterrupted run left them.
            Assert.Equal(unbroken, Continue());
            Stats.ResetDictionaries();
        }

        [Fact]
        public void LoadTellsSeededSavesAndMergesTheirRunData()
        {
            Game.Scene("first level");
            World.Play();
            Game.Scene("plain");
            // A save made while playing the "first level" seed brings that seed back from another
            // scene, with no previous level recorded.
            Stats.LoadGame(World.SaveName);
            Assert.Equal(("first level", null), (RepoSeeded.currentSeed, Run.previousRunLevel));

            // A missing file only logs, and the team name keeps its default.
            Assert.Contains("Save file not found", Game.Log(() => Stats.LoadGame("missing")));
            Assert.Equal("R.E.P.O.", Stats.teamName);

            // "modded" is not a dictionary the stats manager knows, and the plain "Gun" keys sit
            // beside "Gun/1" instance keys.
            var runData = new Dictionary<string, Dictionary<string, int>> { ["itemStatBattery"] = new() { ["Gun"] = 1, ["Gun/1"] = 2 }, ["item"] = new() { ["Gun"] = 1, ["Gun/1"] = 1, ["Stripped/1"] = 7 }, ["modded"] = new() { ["a"] = 1 } };
            // Item entries of 7 or less are stripped, while itemStatBattery is not.
            Stats.itemStatBattery["Stripped/1"] = Stats.item["Stripped/1"] = Stats.stripTheseDictionaries["item"] = 7;
            Write("plain", ("teamName", "Team"), ("dateAndTime", "2026-01-01"), ("dictionaryOfDictionaries", runData), ("saveVersion", 0));
            Write("plain_BACKUP3", ("teamName", "Team"));
            // The backup is written in its own folder and moved beside the "plain" save, giving it
            // BACKUP3.
            File.Move(SavePath("plain_BACKUP3"), Path.Combine(Path.GetDirectoryName(SavePath("plain")), "plain_BACKUP3.es3"));
            Assert.Contains("dictionaryOfDictionaries does not contain key 'modded'", Game.Log(() => Stats.LoadGame("plain")));
            // The first load of this save without a seed prefix keeps the current seed, takes the
            // highest backup number as the index and raises saveVersion from 0 to 1.
            Assert.Equal(("first level", 3, 1), (RepoSeeded.currentSeed, Stats.backupIndex, Stats.saveVersion));
            Assert.Equal(new[] { "Gun/1", "Stripped/1" }, Stats.itemStatBattery.Keys.Order());
            // Plain "Gun" keys do not survive the load, and "Stripped/1" with 7 is stripped from
            // item, while itemStatBattery keeps the entry set before loading.
            Assert.Equal(new[] { "Gun/1" }, Stats.item.Keys);
            // The unknown dictionary is still merged, despite the logged message.
            Assert.Equal(1, Stats.dictionaryOfDictionaries["modded"]["a"]);
            Stats.LoadGame("plain");
            // A second load of the same name takes the whole dateAndTime text as the seed.
            Assert.Equal("2026-01-01", RepoSeeded.currentSeed);

            Write("empty", ("teamName", "Team"), ("dateAndTime", "empty date"));
            Stats.LoadGame("empty");
            // With neither dictionaries nor a seed prefix, the load marks the team name and seed
            // as bad and leaves item empty.
            Assert.Equal(("BAD SEED LOAD", "No Seed Found", 0), (Stats.teamName, RepoSeeded.currentSeed, Stats.item.Count));
            Write("forced", ("dateAndTime", "Seed: forced"), ("dictionaryOfDictionaries", runData));
            Stats.LoadGame("forced");
            // A "Seed: " prefix is enough even without a team name.
            Assert.Equal("forced", RepoSeeded.currentSeed);
            Write("keyed", ("dateAndTime", "Seed: keyed"), ("ShopRandom", 5), ("dictionaryOfDictionaries", runData));
            Stats.LoadGame("keyed");
            // The keyed folder has no backups, so the index falls back to 0.
            Assert.Equal(("keyed", 0), (RepoSeeded.currentSeed, Stats.backupIndex));

            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "saves", "Delver", "2delve"));
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "saves", "Delver", "2delve", "2delve_BACKUP4.es3"), "{}");
            Write("2delve", ("dateAndTime", "Seed: delve"), ("dictionaryOfDictionaries", runData));
            Stats.LoadGame("2delve");
            // A BACKUP4 under saves/Delver/2delve, outside the save's own folder, still sets the
            // index to 4.
            Assert.Equal(4, Stats.backupIndex);
            Stats.ResetDictionaries();
            Stats.stripTheseDictionaries.Clear();
        }
    }
}
