using System.IO;
using System.Linq;
using Xunit;

namespace DSPAutoRecycle.Tests;

public class PluginTests
{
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
        Assert.Equal(7, Game.Count(101));
    }
}
