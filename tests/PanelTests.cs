/*
 * Drives the auto-recycle panel through Game.Run command strings and checks three things
 * afterwards: the scene objects that Host.Find returns, the plugin's item list, and the label
 * text. Each test starts with Game.Fresh, whose optional open flag and starting ids set up the
 * state. The commands after it act on that state in order, so a click or drop depends on what
 * earlier commands put in hand or package. The tests cover layout, picking, dropping, paging,
 * hover colouring and the lock while an item is held.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DSPAutoRecycle.Tests;

public class PanelTests
{
    /// <summary>
    /// Snapshot of the plugin's list as an array, so order and length can be compared after each
    /// command.
    /// </summary>
    private static int[] List => AutoRecyclePlugin.Items.ToArray();
    /// <summary>
    /// The label shows a page line once the list needs a second page, as the 25-item cases show,
    /// and a count line for 24 or fewer.
    /// </summary>
    private static string Info => Game.Label("Info");
    /// <summary>
    /// Ids 1 to count. Ids(24) exactly fills one page of 24 slots, and Ids(25) spills one item onto
    /// page 2.
    /// </summary>
    private static int[] Ids(int count) => Enumerable.Range(1, count).ToArray();

    [Fact]
    public void OpeningTheWindowMakesThePanelBesideItsGrid()
    {
        // With no arguments the window is already open, since the panel is found right away.
        Game.Fresh();
        var panel = Host.Find("AutoRecyclePanel");
        // A 552-high window gives 6 rows of 4.
        Assert.NotNull(Host.Find("Slot23"));
        Assert.Null(Host.Find("Slot24"));
        float[] grid = Game.Edges("Grid"), box = Game.Edges("AutoRecyclePanel");
        // Edges gives four values per object, and the panel is placed relative to the grid's edges
        // at indices 2 and 3, not at a fixed screen spot.
        Assert.Equal(grid[2] + 27f, box[0]);
        Assert.Equal(grid[3] + 32f, box[3]);

        Game.Run("open");
        // Reopening reuses the same panel object rather than building another.
        Assert.Same(panel, Host.Find("AutoRecyclePanel"));
        Game.Run("close");
        Assert.Null(Host.Find("Content"));
        Game.Run("open");
        Assert.NotNull(Host.Find("Content"));
        Game.Run("free");
        // Unity's overloaded == reports a destroyed object as null, so this proves free destroyed
        // the panel; Assert.Null would only see the live managed reference.
        Assert.True(panel == null);
    }

    [Fact]
    public void WindowNearTheRightEdgeIsShiftedLeft()
    {
        Game.Fresh();
        Game.Run("move 1500 900");
        float[] grid = Game.Edges("Grid"), box = Game.Edges("AutoRecyclePanel");
        // The panel's far edge is held at 1916 while its offset from the grid is unchanged, so the
        // whole layout is shifted left.
        Assert.Equal(1916f, box[2]);
        Assert.Equal(grid[2] + 27f, box[0]);
    }

    [Fact]
    public void PickedItemIsAppendedAndShownOnItsPage()
    {
        Game.Fresh(true, Ids(24));
        Game.Run("click Add");
        Assert.True(UIItemPicker.isOpened);
        // 101 goes after the 24 existing ids, making 25. The panel shows page 2, so the single
        // Icon found is the new item.
        Game.Run("pick 101");
        Assert.Equal(101, List.Last());
        Assert.Equal("第 2/2 页 · 共 25 种", Info);
        var icon = Host.Find("Icon").GetComponent<Image>();
        Assert.True(icon.enabled);
        Assert.Equal("icon101", icon.sprite.name);

        // An empty slot opens the picker too; a null choice adds nothing.
        Game.Run("click Slot1");
        // Page 2 holds only the new item, so Slot1 is empty.
        Assert.True(UIItemPicker.isOpened);
        Game.Run("pick 999");
        Assert.Equal(25, List.Length);
    }

    [Fact]
    public void ClickingAFilledSlotRemovesItsItem()
    {
        Game.Fresh(true, 101, 102);
        Game.Run("click Slot0");
        // Later entries shift down, so slot 0 now shows 102.
        Assert.Equal(new[] { 102 }, List);
        Assert.Equal("icon102", Host.Find("Icon").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void ItemDroppedOnThePanelIsListedAndTheHandEmptied()
    {
        Game.Fresh();
        // Run returns the printed output, which carries the tip messages.
        string printed = Game.Run("get 101 5", "hold 101 5", "drop AutoRecyclePanel");
        Assert.Contains("tip: 已加入自动删除：铁矿(ID 101)", printed);
        Assert.Equal(new[] { 101 }, List);
        Assert.Equal(0, Game.Player.inhandItemCount);
        // The stack is discarded, not put back into the package.
        Assert.Equal(0, Game.Count(101));

        // With deleting off, a repeat drop still empties the hand and discards the stack, and the
        // tip reports 101 as already listed.
        AutoRecyclePlugin.Enabled.Value = false;
        printed = Game.Run("get 101 2", "hold 101 2", "drop AutoRecyclePanel");
        Assert.Contains("tip: 已在自动删除列表中：铁矿(ID 101)", printed);
        Assert.Equal(0, Game.Player.inhandItemCount);
        Assert.Equal(0, Game.Count(101));
    }

    [Fact]
    public void ItemDroppedOnTheGridOrTheCollapsedPanelGoesBack()
    {
        Game.Fresh();
        Game.Run("get 103 2", "hold 103 2", "drop Grid");
        Assert.Equal(2, Game.Count(103));
        // While collapsed, a drop on the panel is not listed and the stack returns to the package.
        Game.Run("click Collapse", "hold 103 2", "drop AutoRecyclePanel");
        Assert.Equal(2, Game.Count(103));
        Assert.Empty(List);
        Assert.Equal(0, Game.Player.inhandItemCount);
    }

    [Fact]
    public void ClearEmptiesTheList()
    {
        Game.Fresh(true, 101, 102);
        Game.Run("click Clear");
        Assert.Empty(List);
        Assert.Equal("已选 0 种 · 拖入物品可加入", Info);
    }

    [Fact]
    public void CleanNowTakesListedItemsAlreadyInThePackage()
    {
        Game.Fresh();
        Game.Run("get 101 3", "get 102 4");
        AutoRecyclePlugin.Add(101);
        // Only the 3 of listed item 101 are counted; the 4 of 102 stay.
        Assert.Contains("tip: 已清理 3 个物品", Game.Run("click CleanNow"));
        Assert.Equal(0, Game.Count(101));
        Assert.Equal(4, Game.Count(102));
    }

    [Fact]
    public void ToggleSwitchesDeletingAndSavesIt()
    {
        Game.Fresh();
        Game.Run("click Toggle");
        Assert.False(AutoRecyclePlugin.Enabled.Value);
        Assert.Equal("暂停", Game.Label("Toggle"));
        // Saved reads the config file, so the toggle reaches disk at once.
        Assert.Equal("False", PluginTests.Saved("Enabled"));
        Game.Run("click Toggle");
        Assert.Equal("启用", Game.Label("Toggle"));
        Assert.Equal("True", PluginTests.Saved("Enabled"));
    }

    [Fact]
    public void CollapseHidesTheBody()
    {
        Game.Fresh();
        Game.Run("click Collapse");
        Assert.Null(Host.Find("Slot0"));
        Assert.Null(Host.Find("Toggle"));
        Assert.Equal("+", Game.Label("Collapse"));
        Game.Run("click Collapse");
        Assert.NotNull(Host.Find("Slot0"));
        Assert.Equal("-", Game.Label("Collapse"));
    }

    [Fact]
    public void ButtonsAndTheWheelTurnPages()
    {
        Game.Fresh(true, Ids(25));
        Game.Run("click NextPage");
        Assert.Equal("第 2/2 页 · 共 25 种", Info);
        Game.Run("click PrevPage");
        Assert.Equal("第 1/2 页 · 共 25 种", Info);
        // A negative wheel delta turns forward, a positive one back.
        Game.Run("scroll Info -1");
        Assert.Equal("第 2/2 页 · 共 25 种", Info);
        Game.Run("scroll Info 1");
        Assert.Equal("第 1/2 页 · 共 25 种", Info);

        // Removing the only item of the last page moves back a page.
        Game.Run("click NextPage", "click Slot0");
        // Page 2 held only id 25, so the 24 left fit one page and the count line returns.
        Assert.Equal("已选 24 种 · 拖入物品可加入", Info);
        Game.Run("click Slot0");
        // Back on page 1, Slot0 held id 1, so 2 is now first.
        Assert.Equal(2, List[0]);
    }

    [Fact]
    public void HoverRecoloursASlotsBorder()
    {
        Game.Fresh(true, 101);
        var border = Host.Find("Slot0").GetComponentInChildren<Image>(true);
        // Kept so the last check proves leaving the slot restores the filled colour.
        var filled = border.color;
        Game.Run("hover Slot0");
        Assert.Equal(new Color(0.550f, 0.850f, 1.0f, 0.95f), border.color);
        Game.Run("hover Title");
        Assert.Equal(filled, border.color);
    }

    [Fact]
    public void NothingChangesWhileAnItemIsHeld()
    {
        // The window starts closed, so 101 is added before the panel exists, making 25 entries.
        Game.Fresh(false, Ids(24));
        Game.Run("get 101 3");
        AutoRecyclePlugin.Add(101);
        Game.Run("open", "get 102 1", "hold 102 1");
        // Every control is tried while 102 is in hand, and each must be ignored.
        Game.Run("click Slot0", "click Add", "click Clear", "click CleanNow", "click Toggle", "click Collapse", "click NextPage", "scroll Info -1");
        Assert.Equal(25, List.Length);
        // CleanNow would have removed these 3 had it run.
        Assert.Equal(3, Game.Count(101));
        Assert.False(UIItemPicker.isOpened);
        Assert.True(AutoRecyclePlugin.Enabled.Value);
        Assert.NotNull(Host.Find("Slot0"));
        Assert.Equal("第 1/2 页 · 共 25 种", Info);
    }
}
