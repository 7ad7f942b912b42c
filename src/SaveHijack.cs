/*
 * Replaces the game's save routine and extends its load routine so a run also stores and restores
 * its seed text and the seed of each named generator. SaveGame is skipped and rewritten. It backs
 * up the old file, writes a fixed team name, puts the seed in the date field and adds seed and
 * run-state keys. After the game's LoadGame, the postfix rereads the same file. If the file looks
 * seeded, it rebuilds each System.Random from its stored seed and restores the previous level,
 * bad-luck count and enemy history. Both patches share the StatsManager held in sm and the flags
 * in RepoSeeded.
 */
using HarmonyLib;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
 
namespace RepoSeeded
{
	[HarmonyPatch(typeof(StatsManager))]
	internal static class SaveHijack
	{		
		/// <summary>
		/// When non-null, its narrative name is saved under PreviousLevel, and the load finds the
		/// level again by that name.
		/// </summary>
		public static Level previousLevel = null;
		/// <summary>
		/// Written as the team name on every save; a loaded file with this team name is treated as
		/// holding seed data.
		/// </summary>
		private const string saveName = "R.E.P.O. SEEDED";
		/// <summary>
		/// Read once when the class's static fields initialise, not on each call, so both patches
		/// use the instance that existed at that moment.
		/// </summary>
		private static StatsManager sm = StatsManager.instance;

		[HarmonyPrefix]
		[HarmonyPatch("SaveGame")]
		private static bool InjectOwnRNGSaveData(ref string fileName)
		{
			// In library mode, saving happens only while shouldSave is set; returning false also
			// skips the game's own SaveGame, so nothing is written.
			if (RepoSeeded.isLibrary && !RepoSeeded.shouldSave)
			{
				return false;
			}
			// An empty file name, or a client that is neither master nor singleplayer, writes
			// nothing.
			if (string.IsNullOrEmpty(fileName) || !SemiFunc.IsMasterClientOrSingleplayer())
			{
				return false;
			}
			// Updates only the in-memory date; the dateAndTime key written below holds the seed
			// text instead.
			sm.dateAndTime = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			string savesFolder = Application.persistentDataPath + "/saves";
			if (!Directory.Exists(savesFolder))
			{
				Directory.CreateDirectory(savesFolder);
			}
			string saveFolder = savesFolder + "/" + fileName;
			if (!Directory.Exists(saveFolder))
			{
				Directory.CreateDirectory(saveFolder);
			}
			// The path is saves/<name>/<name>.es3, the same path the load builds.
			string savePath = saveFolder + "/" + fileName + ".es3";
			// An existing save is moved aside before writing: with backupIndex 2 it becomes
			// <name>_BACKUP3.es3, and any file already at that name is deleted first.
			if (File.Exists(savePath))
			{
				sm.backupIndex++;
				string backupPath = saveFolder + "/" + fileName + "_BACKUP" + sm.backupIndex + ".es3";
				if (File.Exists(backupPath))
				{
					File.Delete(backupPath);
				}
				File.Move(savePath, backupPath);
			}
			// Keys are gathered in the ES3 cache and written to disk, AES-encrypted with the
			// StatsManager's password string, only when StoreCachedFile runs at the end.
			ES3Settings settings = new ES3Settings(new Enum[]
			{
				ES3.Location.Cache
			}) {
				encryptionType = ES3.EncryptionType.AES,
				encryptionPassword = sm.totallyNormalString,
				path = savePath
			};
			ES3.Save<string>("teamName", saveName, settings);
			ES3.Save<bool>("teamNameChanged", sm.teamNameChanged, settings);
			// The seed text rides in the date field behind a "Seed: " prefix; the load strips the
			// first six characters, so "Seed: abc" gives back "abc".
			ES3.Save<string>("dateAndTime", "Seed: " + RepoSeeded.currentSeed, settings);
			ES3.Save<float>("timePlayed", sm.timePlayed, settings);
			ES3.Save<Dictionary<string, string>>("playerNames", sm.playerNames, settings);
			// Each generator's starting seed is stored so the load can rebuild it; ShopRandom is
			// also the key the load tests to detect a seeded file.
			ES3.Save<int>("ValuableTypeRandom", RepoSeeded.ValuableTypeSeed, settings);
			ES3.Save<int>("ValuableCostRandom", RepoSeeded.ValuableCostSeed, settings);
			ES3.Save<int>("LevelRandom", RepoSeeded.LevelSeed, settings);
			ES3.Save<int>("ShopRandom", RepoSeeded.ShopSeed, settings);
			ES3.Save<int>("EnemyTypeRandom", RepoSeeded.EnemyTypeSeed, settings);
			ES3.Save<int>("EnemyOrbRandom", RepoSeeded.EnemyOrbSeed, settings);
			ES3.Save<int>("TruckTextRandom", RepoSeeded.TruckTextSeed, settings);
			ES3.Save<int>("SurplusUpgradeRandom", RepoSeeded.SurplusUpgradeSeed, settings);
			if (previousLevel != null)
			{
				ES3.Save<string>("PreviousLevel", previousLevel.NarrativeName, settings);
			}
			// Enemies are saved by name and matched back to their setups by name on load.
			ES3.Save<int>("BadLuckCount", RunManager.instance.cosmeticWorldObjectBadLuckCount, settings);
			ES3.Save<List<string>>("EnemiesSpawned", (from e in RunManager.instance.enemiesSpawned
													  select e.name).ToList<string>(), settings);
			// Uses the same filtering as the game's save: listed dictionaries are skipped, and
			// strip-listed ones leave out entries equal to their strip value, so strip value 0
			// with {a:0, b:2} saves {b:2}.
			Dictionary<string, Dictionary<string, int>> savedDictionaries = new Dictionary<string, Dictionary<string, int>>();
			foreach (KeyValuePair<string, Dictionary<string, int>> keyValuePair in sm.dictionaryOfDictionaries)
			{
				if (!sm.doNotSaveTheseDictionaries.Contains(keyValuePair.Key))
				{
					if (sm.stripTheseDictionaries.TryGetValue(keyValuePair.Key, out int stripValue))
					{
						Dictionary<string, int> strippedDictionary = new Dictionary<string, int>();
						foreach (KeyValuePair<string, int> keyValuePair2 in keyValuePair.Value)
						{
							if (stripValue != keyValuePair2.Value)
							{
								strippedDictionary[keyValuePair2.Key] = keyValuePair2.Value;
							}
							else
							{
								strippedDictionary.Remove(keyValuePair2.Key);
							}
						}
						savedDictionaries[keyValuePair.Key] = strippedDictionary;
					}
					else
					{
						savedDictionaries[keyValuePair.Key] = keyValuePair.Value;
					}
				}
			}
			ES3.Save<Dictionary<string, Dictionary<string, int>>>("dictionaryOfDictionaries", savedDictionaries, settings);
			ES3.Save<int>("saveVersion", sm.saveVersion, settings);
			// Nothing reaches disk until this call flushes the cache to savePath.
			ES3.StoreCachedFile(settings);
			// Returning false stops the original SaveGame from running after this method.
			return false;
		}

        [HarmonyPostfix]
		[HarmonyPatch("LoadGame")]
		public static void GetInjectedSaveData(string fileName, ref List<string> backupList)
		{
			if (SemiFunc.IsMasterClientOrSingleplayer())
			{
				string path = Application.persistentDataPath + "/saves/" + fileName + "/" + fileName + ".es3";
				// The path loaded or played last counts as seeded even if its markers are missing.
				bool hijackedSave = path == RepoSeeded.previousSavePath;
                // The flag forces the seeded branch for exactly one load, then clears itself and
                // the cached JSON text.
                if (RepoSeeded.previousSeedPostLoad)
				{
					hijackedSave = true;					
                    RepoSeeded.previousSeedPostLoad = false;
                    RepoSeeded.lastCachedJSONData = "";
                }
                if (File.Exists(path))
				{
                    sm.saveFileCurrent = fileName;
					ES3Settings settings = new ES3Settings(path, ES3.EncryptionType.AES, sm.totallyNormalString, null);                    
					sm.teamName = ES3.Load<string>("teamName", null, "R.E.P.O.", settings);
					// When the key is missing, teamNameChanged defaults to whether the loaded team
					// name differs from "R.E.P.O.".
					sm.teamNameChanged = ES3.Load<bool>("teamNameChanged", null, sm.teamName != "R.E.P.O.", settings);
					sm.dateAndTime = ES3.Load<string>("dateAndTime", null, DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), settings);
					sm.timePlayed = ES3.Load<float>("timePlayed", null, 0f, settings);
					sm.playerNames = ES3.Load<Dictionary<string, string>>("playerNames", null, new Dictionary<string, string>(), settings);
					sm.saveVersion = ES3.Load<int>("saveVersion", null, 0, settings);
                    // Remembering this path makes a later reload of the same save count as seeded.
                    RepoSeeded.previousSavePath = path;
                    RepoSeeded.savedSeedToHistory = false;
					bool hasSeededSaveData = ES3.KeyExists("ShopRandom", settings);
					// Any one of three signs selects the seeded branch: the marker team name, a
					// forced or repeated path, or a ShopRandom key.
					if (sm.teamName == saveName || hijackedSave || hasSeededSaveData)
                    {
						// A date field without the "Seed: " prefix is used unchanged as the seed
						// text.
						RepoSeeded.currentSeed = sm.dateAndTime != null && sm.dateAndTime.StartsWith("Seed: ") ? sm.dateAndTime.Substring(6) : sm.dateAndTime;
                        // A missing key yields -1, so that generator is still built with a fixed
                        // seed, new System.Random(-1).
                        RepoSeeded.ValuableTypeSeed = ES3.Load<int>("ValuableTypeRandom", null, -1, settings);
						RepoSeeded.ValuableTypeRandom = new System.Random(RepoSeeded.ValuableTypeSeed);
						RepoSeeded.ValuableCostSeed = ES3.Load<int>("ValuableCostRandom", null, -1, settings);
						RepoSeeded.ValuableCostRandom = new System.Random(RepoSeeded.ValuableCostSeed);
						RepoSeeded.LevelSeed = ES3.Load<int>("LevelRandom", null, -1, settings);
						RepoSeeded.LevelRandom = new System.Random(RepoSeeded.LevelSeed);
						RepoSeeded.ShopSeed = ES3.Load<int>("ShopRandom", null, -1, settings);
						RepoSeeded.ShopRandom = new System.Random(RepoSeeded.ShopSeed);
						RepoSeeded.EnemyTypeSeed = ES3.Load<int>("EnemyTypeRandom", null, -1, settings);
						RepoSeeded.TruckTextSeed = ES3.Load<int>("TruckTextRandom", null, -1, settings);
						RepoSeeded.TruckTextRandom = new System.Random(RepoSeeded.TruckTextSeed);
						// Creation order does not matter here, since each generator depends only
						// on its own stored seed.
						RepoSeeded.EnemyTypeRandom = new System.Random(RepoSeeded.EnemyTypeSeed);
						RepoSeeded.EnemyOrbSeed = ES3.Load<int>("EnemyOrbRandom", null, -1, settings);
						RepoSeeded.EnemyOrbRandom = new System.Random(RepoSeeded.EnemyOrbSeed);
						RepoSeeded.SurplusUpgradeSeed = ES3.Load<int>("SurplusUpgradeRandom", null, -1, settings);
						RepoSeeded.SurplusUpgradeRandom = new System.Random(RepoSeeded.SurplusUpgradeSeed);
						// A save written without a previous level loads null, so no level matches.
						string prevLevelName = ES3.Load<string>("PreviousLevel", null, null, settings);
						// Find returns null when no level's narrative name matches.
						RunManager.instance.previousRunLevel = RunManager.instance.levels.Find((Level x) => x.NarrativeName == prevLevelName);
						RunManager.instance.cosmeticWorldObjectBadLuckCount = ES3.Load<int>("BadLuckCount", 0, settings);
						List<string> enemiesSpawnedNames = ES3.Load("EnemiesSpawned", new List<string>(), settings);
						RunManager.instance.enemiesSpawned = new List<EnemySetup>();
						// Each name is looked up in all three difficulty lists, so a name found in
						// two lists adds two entries, and a name found in none is skipped.
						foreach (string name in enemiesSpawnedNames)
						{
							EnemySetup setup = EnemyDirector.instance.enemiesDifficulty1.Find((EnemySetup x) => x.name == name);
							if (setup != null)
							{
								RunManager.instance.enemiesSpawned.Add(setup);
							}
							setup = EnemyDirector.instance.enemiesDifficulty2.Find((EnemySetup x) => x.name == name);
							if (setup != null)
							{
								RunManager.instance.enemiesSpawned.Add(setup);
							}
							setup = EnemyDirector.instance.enemiesDifficulty3.Find((EnemySetup x) => x.name == name);
							if (setup != null)
							{
								RunManager.instance.enemiesSpawned.Add(setup);
							}
						}
						RepoSeeded.JustHijackedTheSave = true;
					}
					// A missing or empty dictionary set marks the load as bad: the seed text and
					// dictionaries are reset, and the next load is forced into the seeded branch.
					Dictionary<string, Dictionary<string, int>> loadedSaveData = ES3.Load<Dictionary<string, Dictionary<string, int>>>("dictionaryOfDictionaries", null, new Dictionary<string, Dictionary<string, int>>(), settings);
					if (loadedSaveData == null || loadedSaveData.Count == 0)
					{
						RepoSeeded.previousSeedPostLoad = true;
						RepoSeeded.previousSavePath = "";
						RepoSeeded.currentSeed = "No Seed Found";
						sm.teamName = "BAD SEED LOAD";
						sm.ResetDictionaries();
					}
					else
					{
                        // Merges into the live dictionaries with the save's strip rule reversed: a
                        // value equal to the strip value deletes the key instead of storing it.
                        foreach (KeyValuePair<string, Dictionary<string, int>> keyValuePair in loadedSaveData)
                        {
                            if (!sm.doNotSaveTheseDictionaries.Contains(keyValuePair.Key))
                            {
                                if (sm.dictionaryOfDictionaries.TryGetValue(keyValuePair.Key, out Dictionary<string, int> dictionary))
                                {
                                    foreach (KeyValuePair<string, int> keyValuePair2 in keyValuePair.Value)
                                    {
                                        if (!sm.stripTheseDictionaries.ContainsKey(keyValuePair.Key) || sm.stripTheseDictionaries[keyValuePair.Key] != keyValuePair2.Value)
                                        {
                                            dictionary[keyValuePair2.Key] = keyValuePair2.Value;
                                        }
                                        else
                                        {
                                            dictionary.Remove(keyValuePair2.Key);
                                        }
                                    }
                                }
                                else
                                {
                                    Debug.LogWarning("dictionaryOfDictionaries does not contain key '" + keyValuePair.Key + "'.");
                                    // A dictionary the game does not know is kept as a copy rather
                                    // than dropped.
                                    sm.dictionaryOfDictionaries.Add(keyValuePair.Key, new Dictionary<string, int>(keyValuePair.Value));
                                }
                            }
                        }
                    }
					// Saves older than version 1 lose battery entries whose key has no "/", then
					// every item entry left without a battery entry; ToList snapshots the keys so
					// removing inside the loop is allowed.
					if (sm.saveVersion < 1)
					{
						// Purge all data about what a "dual" upgrade would do
						foreach (string key in (from key in sm.itemStatBattery.Keys
												where !key.Contains("/")
												select key).ToList<string>())
						{
							sm.itemStatBattery.Remove(key);
						}
                        foreach (string key in (from key in sm.item.Keys
                                                where !sm.itemStatBattery.ContainsKey(key)
                                                select key).ToList<string>())                        
                        {
                            sm.item.Remove(key);
                        }
                    }
				}
				else
				{

					// Without a file, only the team name is reset; the run stats below still come
					// from the dictionaries already in memory.
					sm.teamName = "R.E.P.O.";
					sm.teamNameChanged = false;
					Debug.LogWarning("Save file not found in " + path);
				}
				// Set after the migration step, so the next save records the latest version.
				sm.saveVersion = sm.latestSaveVersion;
				RunManager.instance.levelsCompleted = sm.GetRunStatLevel();
				RunManager.instance.runLives = sm.GetRunStatLives();
				RunManager.instance.loadLevel = sm.GetRunStatSaveLevel();
				sm.PlayersAddAll();
				// A null list means the caller gave none; backups are then looked up in the Delver
				// folder when the path has digits followed by "delve", otherwise in saves.
				if (backupList == null)
				{
					backupList = sm.SaveFileGetBackups(fileName, System.Text.RegularExpressions.Regex.IsMatch(path, "(\\d+)delve") ? Application.persistentDataPath + "/saves/Delver" : Application.persistentDataPath + "/saves");
				}				
				if (backupList.Count > 0)
				{
					// The first backup's trailing number sets backupIndex for the next save, so
					// "x_BACKUP4" gives 4 and a name without the suffix gives 0.
					Match match = Regex.Match(backupList[0], "_BACKUP(\\d+)$");
					sm.backupIndex = (match.Success ? int.Parse(match.Groups[1].Value) : 0);
				}
				else
				{
					sm.backupIndex = 0;
				}
				sm.saveFileReady = true;
			}
		}
	}
}
