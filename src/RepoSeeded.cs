/*
 * Holds the mod's seed state and its seed menu. A seed string, typed or randomly drawn, becomes an
 * integer: it is parsed, or hashed with SHA-256 if it is not a number. Each shared System.Random
 * is built from that integer plus a fixed offset, giving each patched system its own stream.
 * saveRandoms reseeds six of them from their own next value and keeps those seeds in the int
 * fields. Awake loads the randomize flag and last seed from a settings file, reads seed history
 * and applies every patch; quitting writes both settings back, and Start adds the menu.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using MenuLib;
using MenuLib.MonoBehaviors;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace RepoSeeded
{
    [BepInPlugin("Dalnorex.RepoSeeded", "RepoSeeded", "2.6.6")]
    public class RepoSeeded : BaseUnityPlugin
    {
        public enum UseMultiplayerItems
        {
            ALWAYS,
            DECIDE,
            NEVER
        }

        internal static new ManualLogSource Logger => Instance._logger;
        private ManualLogSource _logger => base.Logger;
        internal Harmony? Harmony { get; set; }

        internal static RepoSeeded Instance { get; private set; } = null!;
        /// <summary>
        /// Read and cleared by the ChangeLevel prefix; while true, that call skips saveRandoms
        /// once.
        /// </summary>
        internal static bool JustHijackedTheSave = true;
        /// <summary>
        /// The ChangeLevel prefix records the current seed in history only while this is false,
        /// then sets it.
        /// </summary>
        internal static bool savedSeedToHistory = false;
        internal static bool previousSeedPostLoad = false;
        internal static string previousSavePath = "";
        internal static string lastCachedJSONData = "";

        public static bool randomizeSeed = true;

        /// <summary>
        /// All start at seed 1 and are replaced by setSeed, which Awake calls before any patch is
        /// applied.
        /// </summary>
        internal static System.Random ValuableTypeRandom = new System.Random(1);
        internal static System.Random ValuableCostRandom = new System.Random(1);
        internal static System.Random LevelRandom = new System.Random(1);
        internal static System.Random ShopRandom = new System.Random(1);
        internal static System.Random shopTemporaryRandom = new System.Random(1);
        internal static System.Random shopKeepTemporaryRandom = new System.Random(1);
        internal static System.Random EnemyTypeRandom = new System.Random(1);
        internal static System.Random EnemyOrbRandom = new System.Random(1);
        internal static System.Random TruckTextRandom = new System.Random(1);
        internal static System.Random SurplusUpgradeRandom = new System.Random(1);

        /// <summary>
        /// Filled per spawned enemy by the spawn patch, read when that enemy drops a valuable, and
        /// cleared on every enemy pick.
        /// </summary>
        internal static Dictionary<EnemyParent, System.Random> EnemyOrbRandoms = new Dictionary<EnemyParent, System.Random>();

        static string settingsPath = Path.Combine(Paths.ConfigPath, "SeededSettings.txt");

        /// <summary>
        /// Set by saveRandoms to the seed each generator was last rebuilt from.
        /// </summary>
        internal static int ValuableTypeSeed = 1;
        internal static int ValuableCostSeed = 1;
        internal static int LevelSeed = 1;
        internal static int ShopSeed = 1;
        internal static int EnemyTypeSeed = 1;
        internal static int EnemyOrbSeed = 1;
        internal static int TruckTextSeed = 1;
        internal static int SurplusUpgradeSeed = 1;

        internal static UseMultiplayerItems useMultiplayerItems = UseMultiplayerItems.DECIDE;

        public static bool isLibrary = false;
        public static bool shouldSave = false;
        public static string currentSeed = "1";

        public static void setSeed(string seed)
        {
            // With randomizing on, the passed seed is ignored and a random integer from Unity's
            // state is used instead. It becomes currentSeed, so it is shown in the menu and stored
            // in history.
            if (randomizeSeed)
            {
                seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue).ToString();
            }
            var sha = SHA256.Create();
            currentSeed = seed;
            // currentSeed keeps the spaces; only the parsing or hashing uses the stripped text, so
            // "12 34" gives the seed 1234.
            seed = seed.Replace(" ", "");
            int seedInt = 1;
            try
            {
                seedInt = Int32.Parse(seed);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                var sBytes = Encoding.UTF8.GetBytes(seed);
                var hash = sha.ComputeHash(sBytes);
                seedInt = BitConverter.ToInt32(hash);
            }
            // Fixed offsets separate the streams: seed 1000 gives 1000 for valuable types, 1001
            // for costs, and so on up to 1006 for truck text.
            ValuableTypeRandom = new System.Random(seedInt);
            ValuableCostRandom = new System.Random(seedInt + 1);
            LevelRandom = new System.Random(seedInt + 2);
            ShopRandom = new System.Random(seedInt + 3);
            EnemyTypeRandom = new System.Random(seedInt + 4);
            EnemyOrbRandom = new System.Random(seedInt + 5);
            TruckTextRandom = new System.Random(seedInt + 6);

            // Emptying the spawned-enemy list resets the repeat penalty used when picking enemies,
            // when a run manager exists.
            if (RunManager.instance)
            {
                RunManager.instance.enemiesSpawned = new List<EnemySetup>();
            }
        }

        public static void setUseMultiplayerItems(UseMultiplayerItems useMultiplayerItems)
        {
            RepoSeeded.useMultiplayerItems = useMultiplayerItems;
        }

        public static void saveRandoms()
        {
            // Each generator is replaced by a fresh one seeded from its own next draw. Keeping
            // that draw means the same stream can be rebuilt from the int alone.
            ValuableTypeSeed = ValuableTypeRandom.Next();
            ValuableTypeRandom = new System.Random(ValuableTypeSeed);

            ValuableCostSeed = ValuableCostRandom.Next();
            ValuableCostRandom = new System.Random(ValuableCostSeed);

            LevelSeed = LevelRandom.Next();
            LevelRandom = new System.Random(LevelSeed);

            ShopSeed = ShopRandom.Next();
            ShopRandom = new System.Random(ShopSeed);

            EnemyTypeSeed = EnemyTypeRandom.Next();
            EnemyTypeRandom = new System.Random(EnemyTypeSeed);

            EnemyOrbSeed = EnemyOrbRandom.Next();
            EnemyOrbRandom = new System.Random(EnemyOrbSeed);
        }

        void Start()
        {
            if (!isLibrary)
            {
                MenuAPI.AddElementToMainMenu(parent =>
                {
                    // The popup is built fresh on each click, so the recent seeds list shows the
                    // history as it stands at that moment.
                    var seedMenuButton = MenuAPI.CreateREPOButton("Seed menu", () =>
                    {
                        var popupPage = MenuAPI.CreateREPOPopupPage(
                            "Seed Menu"
                        );

                        REPOInputField? seedInput = null;

                        popupPage.AddElementToScrollView(
                            scrollView =>
                            {
                                seedInput = MenuAPI.CreateREPOInputField(
                                    "Seed", newSeed =>
                                    {
                                        // Every change in the field calls setSeed at once; with
                                        // randomize on, a random seed replaces the typed text.
                                        setSeed(newSeed);
                                    }, scrollView,
                                    defaultText: (randomizeSeed ? "Random" : currentSeed)
                               );
                                return seedInput.rectTransform;
                            }
                        );

                        popupPage.AddElementToScrollView(
                            scrollView =>
                            {
                                var randomizeToggle = MenuAPI.CreateREPOToggle("Randomize seed", randomize =>
                                {
                                    randomizeSeed = randomize;
                                    // Toggling only updates the field's text to "Random" or the
                                    // current seed; the seed itself changes when the field next
                                    // fires.
                                    seedInput.inputStringSystem.SetValue(randomizeSeed ? "Random" : currentSeed);
                                }, scrollView, Vector2.zero, trueString: "ON", falseString: "OFF", defaultValue: randomizeSeed);

                                return randomizeToggle.rectTransform;
                            }
                        );

                        REPOLabel? recentSeedsText = null;

                        popupPage.AddElementToScrollView(
                            scrollView =>
                            {
                                recentSeedsText = MenuAPI.CreateREPOLabel("Recent Seeds", scrollView, Vector2.zero);
                                return recentSeedsText.rectTransform;
                            }
                        );

                        // Set after AddElementToScrollView returns, which relies on the builder
                        // having already run and assigned the label.
                        recentSeedsText.repoScrollViewElement.topPadding = 20f;

                        REPOLabel? toolTip = null;

                        popupPage.AddElementToScrollView(
                            scrollView =>
                            {
                                toolTip = MenuAPI.CreateREPOLabel("Click to copy", scrollView, Vector2.zero);
                                toolTip.gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                                return toolTip.rectTransform;
                            }
                        );

                        toolTip.repoScrollViewElement.topPadding = -20f;

                        var seeds = SeedHistory.getSeeds();
                        // Walks from the end of the history list to the start, so the last
                        // recorded seed is shown at the top.
                        for (int i = seeds.Count - 1; i >= 0; i--)
                        {
                            // Declared inside the loop, so each button's click handler captures
                            // its own seed.
                            var seed = seeds[i];
                            REPOButton? seedButton = null;
                            popupPage.AddElementToScrollView(
                                scrollView =>
                                {
                                    seedButton = MenuAPI.CreateREPOButton(seed ?? "", () =>
                                    {
                                        GUIUtility.systemCopyBuffer = seed;
                                    }, scrollView);
                                    return seedButton.rectTransform;
                                }
                            );
                            seedButton.repoScrollViewElement.topPadding = -10f;
                        }

                        popupPage.OpenPage(false);
                    }, parent, new Vector2(50f, 103));

                    // Hides the tutorial button found under LeftTransform/Buttons; a
                    // NullReferenceException is thrown when no Buttons child is found.
                    Transform TutorialButton = parent.Find("LeftTransform");
                    TutorialButton = TutorialButton.Find("Buttons");
                    if (TutorialButton != null)
                    {
                        TutorialButton = TutorialButton.Find("Menu Button - Tutorial");
                    }
                    else
                    {
                        throw new NullReferenceException("Hey! I couldnt find the menu buttons anywhere");
                    }
                    TutorialButton.gameObject.SetActive(false);
                }
                );
            }
        }



        void Awake()
        {
            Instance = this;

            // Seeds every generator from the default currentSeed before the settings file is read.
            // Since randomizing defaults to on, this first call draws a random seed.
            setSeed(currentSeed);

            base.gameObject.transform.parent = null;
            // Detaching and hiding the plugin object keeps it out of the scene hierarchy and out
            // of saved scenes.
            base.gameObject.hideFlags = HideFlags.HideAndDontSave;

            List<string> data = new List<string>();

            if (File.Exists(settingsPath))
            {
                data = File.ReadAllLines(settingsPath).ToList();
                if (data.Count > 0)
                {
                    // Line one is the randomize flag. TryParse sets the field to false on failure,
                    // so it is put back to true here.
                    if (!Boolean.TryParse(data[0], out randomizeSeed))
                    {
                        randomizeSeed = true;
                    }
                }
                if (data.Count > 1)
                {
                    // Line two is the last seed; with randomizing on, setSeed still draws a new
                    // random seed instead.
                    setSeed(data[1]);
                }
            }

            SeedHistory.ReadSeeds();

            Patch();

            Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
        }

        internal void Patch()
        {
            Harmony ??= new Harmony(Info.Metadata.GUID);
            Harmony.PatchAll();
        }

        internal void Unpatch()
        {
            Harmony?.UnpatchAll(Harmony.Id);
        }

        internal void OnApplicationQuit()
        {
            // Writes the two lines in the order Awake reads them: flag first, then seed.
            List<string> data = new List<string> { randomizeSeed.ToString(), currentSeed };
            File.WriteAllLines(settingsPath, data);
        }

        void Update()
        {

        }
    }
}
