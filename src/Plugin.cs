/*
 * Keeps a saved list of item IDs that are taken back out of the player's package right after being
 * added, and hooks the game through Harmony patches. Awake binds two config entries, loads the ID
 * list into an ordered list plus a lookup set, then applies all patches in the assembly. Add,
 * Remove and Clear change both collections together and write the list back to config. Other
 * patches build and destroy the TrashPanel with the inventory window, and let it claim left-button
 * drops from storage grids.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine.EventSystems;

namespace DSPAutoRecycle
{
    [BepInPlugin(Guid, Name, Version)]
    public class AutoRecyclePlugin : BaseUnityPlugin
    {
        public const string Guid = "dsp.autorecycle";
        public const string Name = "DSP Auto Recycle";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log;
        internal static AutoRecyclePlugin Instance;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<string> TrashItemsEntry;

        /// <summary>
        /// Items keeps insertion order for saving and display, while ItemSet mirrors it for fast
        /// lookups and duplicate checks, so every change must update both.
        /// </summary>
        internal static readonly List<int> Items = new List<int>();
        private static readonly HashSet<int> ItemSet = new HashSet<int>();

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true, "是否启用自动删除");
            TrashItemsEntry = Config.Bind("General", "TrashItems", "",
                "自动删除的物品 ID（逗号分隔），由界面自动维护，一般不需要手动修改");

            // Config binding and loading come before patching, so patched code finds Enabled and
            // the set ready.
            Load();
            Log.LogInfo(string.Format("自动回收已加载，当前删除列表：{0}", DescribeItems()));

            try
            {
                // If patching throws, the exception is logged rather than stopping Awake.
                new Harmony(Guid).PatchAll(typeof(AutoRecyclePlugin).Assembly);
            }
            catch (System.Exception ex)
            {
                Log.LogError("Harmony 补丁失败：" + ex);
            }
        }

        internal static bool IsTrash(int itemId)
        {
            // While Enabled is off this is false for every ID, and the list itself is kept.
            return Enabled.Value && ItemSet.Contains(itemId);
        }

        internal static bool Add(int itemId)
        {
            // Zero, negative and already listed IDs return false, and nothing is saved.
            if (itemId <= 0 || ItemSet.Contains(itemId))
            {
                return false;
            }
            Items.Add(itemId);
            ItemSet.Add(itemId);
            Save();
            Log.LogInfo("加入自动删除列表：" + DescribeItem(itemId));
            return true;
        }

        internal static void Remove(int itemId)
        {
            // HashSet.Remove returns false for an ID that was not listed, so nothing is saved in
            // that case.
            if (!ItemSet.Remove(itemId))
            {
                return;
            }
            Items.Remove(itemId);
            Save();
            Log.LogInfo("移出自动删除列表：" + DescribeItem(itemId));
        }

        internal static void Clear()
        {
            // An empty list returns early, so no save is written.
            if (Items.Count == 0)
            {
                return;
            }
            Items.Clear();
            ItemSet.Clear();
            Save();
        }

        private static void Load()
        {
            string text = TrashItemsEntry.Value;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Commas, semicolons and spaces all separate IDs, so "1101; 1102,,abc,1101" yields
            // [1101, 1102]: empty pieces are dropped, "abc" fails to parse, and ItemSet.Add
            // rejects the second 1101.
            string[] parts = text.Split(new[] { ',', ';', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                int id;
                if (int.TryParse(part, out id) && id > 0 && ItemSet.Add(id))
                {
                    Items.Add(id);
                }
            }
        }

        private static void Save()
        {
            try
            {
                // IDs are written in Items order, so [1101, 1102] becomes "1101,1102"; Instance?.
                // skips the disk write while Instance is unset, and a failure only logs a warning,
                // leaving the in-memory list changed.
                TrashItemsEntry.Value = string.Join(",", Items.Select(i => i.ToString()).ToArray());
                Instance?.Config.Save();
            }
            catch (System.Exception ex)
            {
                Log.LogWarning("保存配置失败：" + ex.Message);
            }
        }

        internal static string DescribeItem(int itemId)
        {
            // Falls back to "ID n" when LDB.items is null or has no entry for the ID.
            ItemProto proto = LDB.items != null ? LDB.items.Select(itemId) : null;
            if (proto == null)
            {
                return "ID " + itemId;
            }
            return string.Format("{0}(ID {1})", Localization.Translate(proto.Name), itemId);
        }

        internal static string DescribeItems()
        {
            if (Items.Count == 0)
            {
                return "空";
            }
            // Items are joined with a full-width comma, and an empty list gives "空".
            return string.Join("，", Items.Select(DescribeItem).ToArray());
        }
    }

    /// <summary>物品进入背包后立刻拿掉</summary>
    [HarmonyPatch(typeof(Player), "TryAddItemToPackage")]
    internal static class PatchTryAddItemToPackage
    {
        static void Postfix(Player __instance, int __0, ref int __result)
        {
            // __0 is the item ID and __result the count the original call added; nothing is undone
            // when none was added or the item is not listed.
            if (__result <= 0 || __instance == null
                || !AutoRecyclePlugin.IsTrash(__0))
            {
                return;
            }
            try
            {
                int inc;
                // Takes back exactly the amount just added, and logs only when something was
                // actually taken.
                int taken = __instance.package.TakeItem(__0, __result, out inc);
                if (taken > 0)
                {
                    AutoRecyclePlugin.Log.LogDebug(
                        string.Format("自动删除 {0} x{1}", __0, taken));
                }
            }
            catch (System.Exception ex)
            {
                AutoRecyclePlugin.Log.LogWarning("自动删除物品失败：" + ex.Message);
            }
        }
    }

    /// <summary>背包打开后建垃圾桶面板</summary>
    [HarmonyPatch(typeof(UIInventoryWindow), "_OnOpen")]
    internal static class PatchInventoryOpen
    {
        static void Postfix(UIInventoryWindow __instance)
        {
            try
            {
                // Errors are logged so a panel failure does not break opening the window.
                TrashPanel.Ensure(__instance);
            }
            catch (System.Exception ex)
            {
                AutoRecyclePlugin.Log.LogError("创建自动删除面板失败：" + ex);
            }
        }
    }

    /// <summary>背包窗口释放时销毁面板</summary>
    [HarmonyPatch(typeof(UIInventoryWindow), "_OnFree")]
    internal static class PatchInventoryFree
    {
        static void Postfix()
        {
            TrashPanel.DestroyInstance();
        }
    }

    /// <summary>从仓库格子拖物品到垃圾桶时拦截释放</summary>
    [HarmonyPatch(typeof(UIStorageGrid), "OnContentMouseUp")]
    internal static class PatchStorageGridMouseUp
    {
        static bool Prefix(BaseEventData __0)
        {
            try
            {
                PointerEventData ped = __0 as PointerEventData;
                // Other mouse buttons run the original handler; if the event is not a
                // PointerEventData, the panel is still asked.
                if (ped != null && ped.button != PointerEventData.InputButton.Left)
                {
                    return true;
                }
                TrashPanel panel = TrashPanel.Instance;
                if (panel != null && panel.TryConsumeDrop())
                {
                    // Returning false skips OnContentMouseUp once the panel has used the drop; any
                    // exception falls through to the original.
                    return false;
                }
            }
            catch
            {
            }
            return true;
        }
    }
}
