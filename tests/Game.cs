/*
 * Hosts the plugin for the tests. A static constructor builds a private temporary game folder,
 * writes the settings and history files there, creates the world and loads the plugin once. It
 * keeps the load log and the seed and randomise flag the plugin read at load, so later tests can
 * still check them after other tests have changed the statics. Tests then call Scene to rebuild
 * the world with a typed seed, NewGame and ChangeLevel to drive a run, and Log to capture console
 * output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The tests share the plugin's streams, the engine's generator and Harmony's patches.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepoSeeded.Tests
{
    /// <summary>The host: a game folder of its own, the world, and the plugin loaded once as the loader loads it.</summary>
    public static class Game
    {
        public static readonly string ConfigPath, LoadLog, LoadedSeed;
        public static readonly bool LoadedRandomize;
        public static RepoSeeded Plugin { get; private set; }

        static Game()
        {
            string root = Directory.CreateTempSubdirectory("reposeeded").FullName;
            BepInEx.Paths.ConfigPath = ConfigPath = Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config")).FullName;
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "PersistentData")).FullName;
            // Line one is the randomise flag and line two the seed; MenuTests expects exactly
            // these back as ("from settings", false).
            File.WriteAllLines(Path.Combine(ConfigPath, "SeededSettings.txt"), new[] { "False", "from settings" });
            File.WriteAllLines(Path.Combine(ConfigPath, "SeedHistory.txt"), new[] { "old", "older" });
            World.Create();
            LoadLog = Log(() => Plugin = World.LoadPlugin().GetComponent<RepoSeeded>());
            (LoadedSeed, LoadedRandomize) = (RepoSeeded.currentSeed, RepoSeeded.randomizeSeed);
        }

        /// <summary>A new scene with this seed typed in, randomising off.</summary>
        public static void Scene(string seed)
        {
            World.Create();
            RepoSeeded.randomizeSeed = false;
            RepoSeeded.setSeed(seed);
        }

        public static void NewGame() => new GameObject("Menu Page Saves", typeof(MenuPageSaves)).GetComponent<MenuPageSaves>().OnNewGame();

        /// <summary>
        /// The first argument is true only for a shop change, so the default Normal change passes
        /// false.
        /// </summary>
        public static void ChangeLevel(RunManager.ChangeLevelType type = RunManager.ChangeLevelType.Normal) => RunManager.instance.ChangeLevel(type == RunManager.ChangeLevelType.Shop, false, type);

        /// <summary>What the action printed.</summary>
        public static string Log(Action action)
        {
            // The console is restored in finally, so a throwing action cannot leave later output
            // captured.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }

    public class LoadTests
    {
        [Fact]
        public void PluginLoadsAsTheLoaderLoadsIt()
        {
            Assert.Contains("Dalnorex.RepoSeeded v2.6.6 has loaded!", Game.LoadLog);
            // An enumerator's patch lands on its MoveNext, in a class named after the method.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.Name == "MoveNext" ? m.DeclaringType.DeclaringType.Name + "." + m.DeclaringType.Name.Split('<', '>')[1] : m.DeclaringType.Name + "." + m.Name).ToList();
            // Collects each patch attribute's declaring type and method name, so every declared
            // target must appear among the methods Harmony reports as patched.
            var targets = (from type in typeof(RepoSeeded).Assembly.GetTypes()
                           let target = type.GetCustomAttribute<HarmonyPatch>()?.info.declaringType
                           where target != null
                           from method in type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                           from patch in method.GetCustomAttributes<HarmonyPatch>()
                           where patch.info.methodName != null
                           select target.Name + "." + patch.info.methodName).ToList();
            // The count is pinned, so adding or removing a patch method means updating this
            // number.
            Assert.Equal(28, targets.Count);
            Assert.All(targets, target => Assert.Contains(target, patched));
        }
    }
}
