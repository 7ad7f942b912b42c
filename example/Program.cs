using System;
using System.IO;
using System.Linq;
using MenuLib;
using MenuLib.MonoBehaviors;
using UnityEngine;

/// <summary>
/// The start: does the loader's and the game's part with the stand-ins in stubs/, in the current folder as the game's folder.
/// Usage: dotnet run --project example -- [seed]
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        BepInEx.Paths.ConfigPath = Directory.CreateDirectory(Path.Combine("BepInEx", "config")).FullName;
        Application.persistentDataPath = Directory.CreateDirectory("PersistentData").FullName;
        World.Create();
        var loader = World.LoadPlugin();

        MenuAPI.MainMenuOpened(World.MainMenu);
        if (args.Length > 0)
        {
            World.Find<REPOButton>("Seed menu").Click();
            Console.WriteLine("Recent seeds: " + string.Join(", ", UnityEngine.Object.FindObjectsByType<REPOButton>(FindObjectsSortMode.None)
                .Where(b => b.transform.parent?.name == "Scroll View").Select(b => b.text)));
            var randomize = World.Find<REPOToggle>("Randomize seed");
            if (randomize.state) randomize.SetState(false);
            World.Find<REPOInputField>("Seed").Type(args[0]);
        }

        foreach (var line in World.Play()) Console.WriteLine(line);
        loader.SendMessage("OnApplicationQuit");
    }
}
