/*
 * Checks startup config loading, the removal of listed items entering the package, and that every
 * list change reaches the config file. Saved reads the file directly, so assertions see stored
 * values, not memory.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DSPAutoRecycle.Tests;

public class PluginTests
{
    [Fact]
    public void StartBindsTheConfigAndLoadsTheList()
    {
        // Checked before Fresh, so these reflect what startup read from config.
        Assert.Equal(new[] { 12, 7 }, Game.LoadedItems);
        Assert.False(Game.LoadedEnabled);

        // The description falls back to the bare id where there is no item data.
        Game.Fresh(open: false);
        Assert.Equal("铁矿(ID 101)", AutoRecyclePlugin.DescribeItem(101));
        Assert.Equal("ID 12", AutoRecyclePlugin.DescribeItem(12));
        // With the whole item table null, even a known id falls back to the bare id.
        LDB.items = null;
        Assert.Equal("ID 101", AutoRecyclePlugin.DescribeItem(101));
    }

    [Fact]
    public void ListedItemEnteringThePackageIsTakenOutAgain()
    {
        Game.Fresh(open: false);
        Game.Run("get 101 4");
        AutoRecyclePlugin.Add(101);
        Game.Run("get 101 3", "get 102 2");
        // Only the count just added goes: the stack held before stays.
        Assert.Equal(4, Game.Count(101));
        Assert.Equal(2, Game.Count(102));

        AutoRecyclePlugin.Enabled.Value = false;
        Game.Run("get 101 3");
        // Disabled, the 3 are kept, so 4 plus 3 gives 7.
        Assert.Equal(7, Game.Count(101));
    }

    [Fact]
    public void EachChangeOfTheListIsSaved()
    {
        Game.Fresh(open: false, 12, 7, 30);
        // Ids are stored comma-separated in insertion order.
        Assert.Equal("12,7,30", Saved("TrashItems"));
        // Non-positive and repeated ids are refused.
        Assert.False(AutoRecyclePlugin.Add(0));
        Assert.False(AutoRecyclePlugin.Add(7));
        AutoRecyclePlugin.Remove(7);
        Assert.Equal("12,30", Saved("TrashItems"));
        AutoRecyclePlugin.Clear();
        Assert.Equal("", Saved("TrashItems"));
    }

    /// <summary>
    /// Takes the single line starting with "key =" and drops key plus two characters before
    /// trimming: "Enabled = False" becomes "False". Single throws if the key is missing or
    /// repeated.
    /// </summary>
    internal static string Saved(string key) =>
        File.ReadAllLines(Game.ConfigFile).Single(l => l.StartsWith(key + " =")).Substring(key.Length + 2).Trim();
}
