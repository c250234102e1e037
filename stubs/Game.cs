// Stand-ins for the game's own classes, which can't be had here: the player with its package and
// hand, the item data, the tip, the item picker and the inventory window with its grid. Only what
// the plug-in calls; the four methods it patches are never inlined, so the patches take effect.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameMain
{
    public static Player mainPlayer;
}

public sealed class Player
{
    public StorageComponent package { get; } = new StorageComponent();
    public int inhandItemId { get; private set; }
    public int inhandItemCount { get; private set; }
    private int _inhandItemInc;

    public void SetHandItemId_Unsafe(int itemId) => inhandItemId = itemId;
    public void SetHandItemCount_Unsafe(int count) => inhandItemCount = count;
    public void SetHandItemInc_Unsafe(int inc) => _inhandItemInc = inc;

    /// <summary>Puts the items into the package; returns how many went in.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int TryAddItemToPackage(int itemId, int count) => package.AddItem(itemId, count);
}

/// <summary>Counts of items by id, with no limit on room.</summary>
public sealed class StorageComponent
{
    internal readonly SortedDictionary<int, int> counts = new();

    internal int AddItem(int itemId, int count)
    {
        if (itemId <= 0 || count <= 0) return 0;
        counts[itemId] = GetItemCount(itemId) + count;
        return count;
    }

    public int GetItemCount(int itemId) => counts.TryGetValue(itemId, out int n) ? n : 0;

    /// <summary>Takes up to count of the item; returns how many it took. Nothing here carries an inc.</summary>
    public int TakeItem(int itemId, int count, out int inc)
    {
        inc = 0;
        int taken = Math.Min(Math.Max(count, 0), GetItemCount(itemId));
        if (taken == 0) return 0;
        counts[itemId] -= taken;
        if (counts[itemId] == 0) counts.Remove(itemId);
        return taken;
    }
}

public sealed class ItemProto
{
    public int ID;
    public string Name;
    public Sprite iconSprite;
}

public sealed class ItemProtoSet
{
    internal readonly Dictionary<int, ItemProto> protos = new();

    public ItemProto Select(int id) => protos.TryGetValue(id, out var proto) ? proto : null;
}

public static class LDB
{
    /// <summary>Null until the game data is loaded.</summary>
    public static ItemProtoSet items;
}

public static class Localization
{
    /// <summary>The names here are already in the player's language.</summary>
    public static string Translate(string text) => text;
}

public static class UIRealtimeTip
{
    public static void Popup(string tip) => Console.WriteLine("tip: " + tip);
}

public sealed class UIRoot
{
    public static UIRoot instance;
    public UIGame uiGame;
    public Canvas overlayCanvas;
}

public sealed class UIGame
{
    public UIItemPicker itemPicker;
}

public sealed class UIItemPicker
{
    private static Action<ItemProto> _onReturn;

    public static bool isOpened { get; private set; }
    public static bool showAll { get; set; }

    /// <summary>Opens the picker, which hands the player's choice to onReturn.</summary>
    public static void Popup(Vector2 pos, Action<ItemProto> onReturn)
    {
        isOpened = true;
        _onReturn = onReturn;
    }

    public static void Close()
    {
        isOpened = false;
        _onReturn = null;
    }

    /// <summary>The player's choice: the picker closes and hands the item on.</summary>
    internal static void Choose(ItemProto item)
    {
        var onReturn = _onReturn;
        Close();
        onReturn?.Invoke(item);
    }
}

public sealed class UIInventoryWindow : MonoBehaviour
{
    public RectTransform windowTrans;
    public Text titleText;
    public UIStorageGrid inventory;
    public Player player;
    public bool active;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnOpen() => Show(true);

    internal void _OnClose() => Show(false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnFree() => Show(false);

    private void Show(bool open)
    {
        active = open;
        gameObject.SetActive(open);
    }
}

public sealed class UIStorageGrid : MonoBehaviour
{
    public RectTransform rectTrans;
    public Image bgImage;

    /// <summary>The mouse released over the grid: the held stack goes back into the package.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnContentMouseUp(BaseEventData eventData)
    {
        var player = GameMain.mainPlayer;
        if (player == null || player.inhandItemCount <= 0) return;
        player.package.AddItem(player.inhandItemId, player.inhandItemCount);
        player.SetHandItemId_Unsafe(0);
        player.SetHandItemCount_Unsafe(0);
        player.SetHandItemInc_Unsafe(0);
    }
}
