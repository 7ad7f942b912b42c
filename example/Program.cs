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
            Find<REPOButton>("Seed menu").Click();
            Console.WriteLine("Recent seeds: " + string.Join(", ", UnityEngine.Object.FindObjectsByType<REPOButton>(FindObjectsSortMode.None)
                .Where(b => b.transform.parent?.name == "Scroll View").Select(b => b.text)));
            var randomize = Find<REPOToggle>("Randomize seed");
            if (randomize.state) randomize.SetState(false);
            Find<REPOInputField>("Seed").Type(args[0]);
        }

        foreach (var line in World.Play()) Console.WriteLine(line);
        loader.SendMessage("OnApplicationQuit");
    }

    private static T Find<T>(string text) where T : REPOElement =>
        UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Last(e => e.text == text);
}
