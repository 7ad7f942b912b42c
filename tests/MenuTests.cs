using System.IO;
using System.Linq;
using MenuLib;
using MenuLib.MonoBehaviors;
using UnityEngine;
using Xunit;

namespace RepoSeeded.Tests
{
    public class MenuTests
    {
        static string Settings => Path.Combine(Game.ConfigPath, "SeededSettings.txt");
        static string History => Path.Combine(Game.ConfigPath, "SeedHistory.txt");

        [Fact]
        public void AwakeReadsTheSettings()
        {
            // These are the values read from the file Game wrote before loading: "False", then
            // "from settings".
            Assert.Equal(("from settings", false), (Game.LoadedSeed, Game.LoadedRandomize));
            File.WriteAllLines(Settings, new[] { "not a bool", "ignored" });
            new GameObject("Second load").AddComponent<RepoSeeded>().Unpatch();
            Game.Plugin.Patch();
            // A first line that does not parse as a bool turns randomising on, and then the stored
            // seed on line two is not taken.
            Assert.True(RepoSeeded.randomizeSeed);
            Assert.NotEqual("ignored", RepoSeeded.currentSeed);
        }

        [Fact]
        public void QuitWritesTheSettingsInTheOrderAwakeReadsThem()
        {
            Game.Scene("quit seed");
            // SendMessage reaches the plugin's OnApplicationQuit the way the host would call it.
            Game.Plugin.gameObject.SendMessage("OnApplicationQuit");
            Assert.Equal(new[] { "False", "quit seed" }, File.ReadAllLines(Settings));
        }

        [Fact]
        public void SeedMenuSetsAndShowsTheSeed()
        {
            Game.Scene("menu seed");
            // Runs the builders the plugin registered through AddElementToMainMenu, which is what
            // creates the Seed menu button.
            MenuAPI.MainMenuOpened(World.MainMenu);
            var button = World.Find<REPOButton>("Seed menu");
            Assert.Equal((World.MainMenu, 50f, 103f), (button.transform.parent, button.transform.position.x, button.transform.position.y));
            // Building the menu also hides the game's Tutorial button.
            Assert.False(World.MainMenu.Find("LeftTransform").Find("Buttons").Find("Menu Button - Tutorial").gameObject.activeSelf);

            button.Click();
            var page = Object.FindObjectsByType<REPOPopupPage>(FindObjectsSortMode.None).Last();
            var elements = Enumerable.Range(0, page.scrollView.childCount).Select(i => page.scrollView.GetChild(i).GetComponent<REPOElement>()).ToArray();
            Assert.True(page.isOpen);
            Assert.Equal("Seed Menu", page.headerText);
            // Order is input field, toggle, label, copy hint, then one button per history line
            // with the newest first.
            Assert.Equal(new[] { "Seed", "Randomize seed", "Recent Seeds", "Click to copy" }.Concat(File.ReadAllLines(History).Reverse()), elements.Select(e => e.text));
            // The label gets 20 above it, the hint -20 to sit close, and each history button -10.
            Assert.Equal(new[] { 0f, 0f, 20f, -20f }.Concat(elements.Skip(4).Select(e => -10f)), elements.Select(e => e.repoScrollViewElement.topPadding));
            Assert.Equal(0.6f, elements[3].transform.localScale.x);

            var field = (REPOInputField)elements[0];
            var toggle = (REPOToggle)elements[1];
            // The field shows the seed set by Scene, and the toggle reads OFF because Scene turned
            // randomising off.
            Assert.Equal(("menu seed", "OFF"), (field.inputStringSystem.currentValue, toggle.stateText));
            toggle.SetState(true);
            // Turning randomising on replaces the field's text with "Random".
            Assert.Equal((true, "Random", "ON"), (RepoSeeded.randomizeSeed, field.inputStringSystem.currentValue, toggle.stateText));
            toggle.SetState(false);
            // Turning it off again puts the stored seed back into the field.
            Assert.Equal("menu seed", field.inputStringSystem.currentValue);
            field.Type("typed seed");
            Assert.Equal("typed seed", RepoSeeded.currentSeed);
            ((REPOButton)elements[4]).Click();
            // Clicking the first history button, the newest entry and so the file's last line,
            // copies that seed to the clipboard.
            Assert.Equal(File.ReadAllLines(History).Last(), GUIUtility.systemCopyBuffer);
        }

        [Fact]
        public void SeedHistoryKeepsTheLastTenOnceEach()
        {
            // Twelve seeds, then seeds[5] once more, thirteen runs in all, each saved at its first
            // level change.
            var seeds = Enumerable.Range(0, 12).Select(i => "history " + i).ToList();
            foreach (var seed in seeds.Append(seeds[5]))
            {
                Game.Scene(seed);
                Game.NewGame();
                Game.ChangeLevel();
            }
            // A seed typed after the run's first level change is not recorded at the next change.
            RepoSeeded.setSeed("typed after the first change");
            Game.ChangeLevel();
            // Worked through: a repeated seed moves to the end, and only ten are kept, so seeds 0
            // and 1 drop out, leaving 2 to 11 without 5, then 5 last.
            Assert.Equal(seeds.Skip(2).Where(s => s != seeds[5]).Append(seeds[5]), File.ReadAllLines(History));
        }

        [Fact]
        public void SeedTextSetsEveryStream()
        {
            // Seeds that differ only in spaces give the same streams, for numbers and text alike;
            // the first value played is left out of these comparisons.
            Game.Scene("12 34");
            var number = World.Play().Skip(1).ToList();
            Game.Scene("1234");
            Assert.Equal(number, World.Play().Skip(1));
            Game.Scene("some text");
            var text = World.Play().Skip(1).ToList();
            Game.Scene("sometext");
            Assert.Equal(text, World.Play().Skip(1));
            Assert.NotEqual(number, text);

            World.Create();
            // Randomising clears the enemies already spawned this run and replaces the typed seed
            // with a number.
            RunManager.instance.enemiesSpawned.Add(EnemyDirector.instance.enemiesDifficulty1[0]);
            RepoSeeded.randomizeSeed = true;
            RepoSeeded.setSeed("ignored");
            Assert.Empty(RunManager.instance.enemiesSpawned);
            Assert.True(int.TryParse(RepoSeeded.currentSeed, out _));
            var random = World.Play();
            // Typing that random number back reproduces the whole play, first value included.
            Game.Scene(RepoSeeded.currentSeed);
            Assert.Equal(random, World.Play());
        }

        [Theory]
        [InlineData(typeof(MenuPageSaves), "OnNewGame")]
        [InlineData(typeof(MenuPageLobby), "ButtonStart")]
        [InlineData(typeof(RunManager), "ResetProgress")]
        [InlineData(typeof(RunManager), "LeaveToMainMenu")]
        public void NewRunsStartFromTheSeed(System.Type type, string method)
        {
            // Two level changes advance the streams before the entry point runs, so the check
            // proves the entry point resets them.
            Game.Scene("100");
            Game.NewGame();
            Game.ChangeLevel();
            Game.ChangeLevel();
            var target = type == typeof(RunManager) ? RunManager.instance : new GameObject(method, type).GetComponent(type);
            type.GetMethod(method).Invoke(target, null);
            // Each entry point marks the save as taken over and clears the flag that the seed was
            // saved to history.
            Assert.Equal((true, false), (RepoSeeded.JustHijackedTheSave, RepoSeeded.savedSeedToHistory));
            // The level stream restarts from the number plus 2: seed 100 gives System.Random(102).
            Assert.Equal(new System.Random(102).Next(), RepoSeeded.LevelRandom.Next());
        }

        [Fact]
        public void UseByAnotherPlugin()
        {
            Game.Scene("library");
            // The save file goes under persistentDataPath/saves, in a folder named after the save.
            string save = Path.Combine(Application.persistentDataPath, "saves", "library", "library.es3");
            RepoSeeded.isLibrary = true;
            try
            {
                // Start runs with isLibrary set and still adds the Seed menu button exactly once.
                Game.Plugin.gameObject.SendMessage("Start");
                MenuAPI.MainMenuOpened(World.MainMenu);
                Assert.Single(Object.FindObjectsByType<REPOButton>(FindObjectsSortMode.None), b => b.text == "Seed menu");
                // As a library the plugin does not write saves until shouldSave is set.
                StatsManager.instance.SaveGame("library");
                Assert.False(File.Exists(save));
                RepoSeeded.shouldSave = true;
                StatsManager.instance.SaveGame("library");
                Assert.True(File.Exists(save));
            }
            finally
            {
                // Reset in finally so a failed assertion cannot leave library mode on for other
                // tests.
                RepoSeeded.isLibrary = RepoSeeded.shouldSave = false;
            }
            // Stamina now needs two players and Range is gone, so each rule's pick shows which
            // items it allows: NEVER and DECIDE give Health, ALWAYS gives Stamina.
            StatsManager.instance.itemDictionary["Upgrade Stamina"].minPlayerCount = 2;
            StatsManager.instance.itemDictionary.Remove("Upgrade Range");
            foreach (var (rule, shown) in new[] { (RepoSeeded.UseMultiplayerItems.NEVER, "Upgrade Health"), (RepoSeeded.UseMultiplayerItems.ALWAYS, "Upgrade Stamina"), (RepoSeeded.UseMultiplayerItems.DECIDE, "Upgrade Health") })
            {
                RepoSeeded.setUseMultiplayerItems(rule);
                Assert.Equal(new[] { shown }, ShopTests.Reroll("Upgrade Health"));
            }
        }
    }
}
