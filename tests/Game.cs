using System;
using System.IO;
using System.Linq;
using BepInEx;
using DSPAutoRecycle;
using UnityEngine;
using Xunit;

// The tests share the plug-in's static list and the one game, so they take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSPAutoRecycle.Tests;

/// <summary>
/// The game as the start in stubs/ sets it up, with the plug-in loaded once per test run as the
/// loader does (its Harmony patches add up when applied twice), from a config file holding a list.
/// </summary>
internal static class Game
{
    internal static readonly string ConfigFile;
    internal static readonly int[] LoadedItems;
    internal static readonly bool LoadedEnabled;

    static Game()
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "autorecycle-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Paths.ConfigPath);
        ConfigFile = Path.Combine(Paths.ConfigPath, AutoRecyclePlugin.Guid + ".cfg");
        File.WriteAllText(ConfigFile, "[General]\nEnabled = false\nTrashItems = 12, 7;12;x\n");
        Host.SetUpGame();
        Chainloader.LoadPlugins(typeof(AutoRecyclePlugin).Assembly);
        LoadedItems = AutoRecyclePlugin.Items.ToArray();
        LoadedEnabled = AutoRecyclePlugin.Enabled.Value;
    }

    internal static Player Player => GameMain.mainPlayer;

    /// <summary>A new game, an empty list with deleting on, and the inventory window opened when asked.</summary>
    internal static void Fresh(bool open = true, params int[] items)
    {
        Host.SetUpGame();
        AutoRecyclePlugin.Clear();
        AutoRecyclePlugin.Enabled.Value = true;
        foreach (int id in items) AutoRecyclePlugin.Add(id);
        if (open) Run("open");
    }

    /// <summary>Types the commands into the start, one frame each; returns what they printed.</summary>
    internal static string Run(params string[] lines)
    {
        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try
        {
            foreach (string line in lines) Host.Run(line);
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    internal static int Count(int itemId) => Player.package.GetItemCount(itemId);

    internal static string Label(string name) => Host.Find(name).GetComponentInChildren<UnityEngine.UI.Text>(true).text;

    /// <summary>The object's screen rect as left, bottom, right, top.</summary>
    internal static float[] Edges(string name)
    {
        var c = new Vector3[4];
        ((RectTransform)Host.Find(name).transform).GetWorldCorners(c);
        return new[] { c[0].x, c[0].y, c[2].x, c[2].y };
    }
}
