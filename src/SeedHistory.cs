/*
 * Keeps a list of recent seeds, newest last, in SeedHistory.txt in the BepInEx config folder, one
 * seed per line. ReadSeeds loads the file, and addSeed moves or appends a seed, trims the oldest
 * and rewrites the file.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using BepInEx;
 
namespace RepoSeeded
{
    internal static class SeedHistory
    {
		private static string seedHistoryPath = Path.Combine(BepInEx.Paths.ConfigPath, "SeedHistory.txt");
        private static List<string> seeds = new List<string>();
        private const int MAX_SEEDS = 10;
        internal static void ReadSeeds()
        {
            if (File.Exists(seedHistoryPath))
			{
				seeds = File.ReadAllLines(seedHistoryPath).ToList();
			}
		}

        private static void saveSeeds()
        {
            File.WriteAllLines(seedHistoryPath, seeds);
        }

        internal static void addSeed(string seed)
        {
			// Removing the seed first moves a repeated seed to the end instead of listing it
			// twice.
			seeds.Remove(seed);
			seeds.Add(seed);
			if (seeds.Count > MAX_SEEDS)
			{
				// New seeds go at the end, so index 0 is the oldest.
				seeds.Remove(seeds[0]);
            }
			saveSeeds();		
        }

		internal static List<string> getSeeds()
		{
			return seeds;
		}
	}
}
