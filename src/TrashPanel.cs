using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DSPAutoRecycle;

/// <summary>
/// The auto-recycle editor: a free-floating, screen-space panel that sits next to
/// the inventory window.  It does NOT live inside a UIInventoryWindow; it is parented
/// to the window's parent.  It's 4 columns of square icon slots, with a row count
/// derived from the inventory window height (3..6):
///   • empty slot  → click to open the game's item picker, the chosen item is appended;
///   • filled slot → click to remove;
///   • drop a held item onto the panel to add it directly.
/// </summary>
internal sealed class TrashPanel : MonoBehaviour
{
    private const int Cols = 4;
    private const float SlotSize = 48f;
    private const float SlotGap = 2f;
    private const float Pad = 7f;
    private const float Width = 212f;   // 7 + 4*48 + 3*2 + 7
    private const float GapToGrid = 27f; // panel's left edge sits this far right of the inventory window edge
    private const float AlignOffsetY = 32f; // bias vertically to keep the panel visually aligned with the window's title / inventory

    private static readonly Color BoxFill = new(0.055f, 0.075f, 0.105f, 0.97f);
    private static readonly Color BoxBorder = new(0.300f, 0.500f, 0.600f, 0.55f);
    private static readonly Color SlotFill = new(0.075f, 0.105f, 0.135f, 0.95f);
    private static readonly Color SlotFillFilled = new(0.100f, 0.170f, 0.230f, 0.98f);
    private static readonly Color SlotBorder = new(0.300f, 0.500f, 0.600f, 0.35f);
    private static readonly Color SlotBorderFilled = new(0.450f, 0.750f, 0.900f, 0.55f);
    private static readonly Color SlotBorderHover = new(0.550f, 0.850f, 1.0f, 0.95f);
    private static readonly Color TextMain = new(0.920f, 0.960f, 1.000f, 0.95f);
    private static readonly Color TextSub = new(0.620f, 0.740f, 0.800f, 0.78f);
    private static readonly Color ButtonFill = new(0.1f, 0.16f, 0.21f, 0.95f);
    private static readonly Color ButtonBorder = new(0.320f, 0.520f, 0.620f, 0.5f);

    private static TrashPanel _instance;
    internal static TrashPanel Instance => _instance;

    /// <summary>
    /// Creates the panel for the given inventory window, or refreshes it if it
    /// already belongs to that window.
    /// </summary>
    internal static void Ensure(UIInventoryWindow window)
    {
        if (_instance != null)
        {
            if (_instance._window == window)
            {
                _instance.Refresh();
                return;
            }
            // Only one panel exists at a time; a panel built for a different window is destroyed
            // before a new one is made.
            Destroy(_instance.gameObject);
            _instance = null;
        }

        if (window == null || window.windowTrans == null) return;

        // Parent the panel to the window's parent (the overlay canvas), NOT to the window.
        var parent = window.windowTrans.parent != null ? window.windowTrans.parent : window.windowTrans;
        var go = new GameObject("AutoRecyclePanel", typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.AddComponent<TrashPanel>().Init(window);
    }

    internal static void DestroyInstance()
    {
        if (_instance != null) { Destroy(_instance.gameObject); _instance = null; }
    }

    // ---------- state ----------
    private UIInventoryWindow _window;
    private RectTransform _rt;
    private RectTransform _content;
    private Text _infoText;
    private Text _toggleText;

    // Shared style — collected once from the inventory window.
    private Font _font;
    private Sprite _uiSprite;

    // Grid rows and panel height, derived from the inventory window height.
    private int _rows = 6;
    private float _height = 416f;
    private readonly List<Image> _icons = new List<Image>();
    private readonly List<Image> _fills = new List<Image>();
    private readonly List<Image> _borders = new List<Image>();
    private int _page;

    private int PageSize => Cols * _rows;
    private int PageCount
    {
        get
        {
            int ps = PageSize;
            if (ps <= 0) return 1;
            // Ceiling division, e.g. 25 items with 24 per page gives 2 pages; an empty list gives
            // 0, raised to 1 so paging and Refresh's clamp always have a valid page.
            int full = (AutoRecyclePlugin.Items.Count + ps - 1) / ps;
            return Mathf.Max(1, full);
        }
    }

    // ---------- lifecycle ----------
    private void Init(UIInventoryWindow window)
    {
        _instance = this;
        _window = window;
        _rt = (RectTransform)transform;
        // The anchors only provide a reference point; FollowWindow places the panel by world
        // position, and the top-left pivot makes that position the top-left corner.
        _rt.anchorMin = new Vector2(0.5f, 0.5f);
        _rt.anchorMax = new Vector2(0.5f, 0.5f);
        _rt.pivot = new Vector2(0f, 1f);

        CollectStyle();
        ComputeSize();
        Build();
        Refresh();
        FollowWindow();
        // Being the first sibling draws the panel before the window, keeping it beneath the window
        // in z.
        _rt.SetAsFirstSibling(); // below the window in z

        AutoRecyclePlugin.Log.LogInfo($"自动删除框已创建：窗口 {_window.windowTrans.rect.width:0}x{_window.windowTrans.rect.height:0}，框体位置 {_rt.anchoredPosition}");
    }

    private void CollectStyle()
    {
        try
        {
            // Match the title text font and the inventory background sprite.
            if (_window.titleText != null) _font = _window.titleText.font;
            if (_window.inventory != null && _window.inventory.bgImage != null) _uiSprite = _window.inventory.bgImage.sprite;
        }
        catch { }
        // Built-in fallback for the font so we never silently miss text.
        if (_font == null)
        {
            // If loading the built-in font throws, the font stays null.
            try { _font = Resources.GetBuiltinResource<Font>("Arial.ttf"); } catch { _font = null; }
        }
    }

    private void ComputeSize()
    {
        // Row count follows the inventory window height, clamped to 3..6.
        float windowHeight = _window.windowTrans != null ? _window.windowTrans.rect.height : 552f;
        // Example: a 552-high window gives floor(376 / 50) = 7, clamped to 6 rows; a 400-high
        // window gives floor(224 / 50) = 4 rows.
        int fit = Mathf.FloorToInt((windowHeight - 176f) / 50f);
        _rows = Mathf.Clamp(fit, 3, 6);
        // Example: 6 rows give 6*50 + 116 = 416, the same as the field default; 3 rows give 266.
        _height = _rows * 50f + 116f; // header + rows*50 + footer
    }

    private bool _visible = true;
    private void Update()
    {
        // A destroyed window compares equal to null in Unity; the panel then removes itself and
        // clears the singleton.
        if (_window == null) { Destroy(gameObject); _instance = null; return; }
        bool open;
        // If reading _window.active throws, fall back to the GameObject's active state alone.
        try { open = _window.gameObject.activeInHierarchy && _window.active; }
        catch { open = _window.gameObject.activeInHierarchy; }
        if (open != _visible)
        {
            _visible = open;
            // Only the child content is hidden, never this GameObject; deactivating the GameObject
            // would stop Update, and the panel could not notice the window reopening.
            if (_content != null) _content.gameObject.SetActive(open);
            // Re-applied on reopen so the panel stays below the window.
            if (open) _rt.SetAsFirstSibling();
        }
        if (open) FollowWindow();
        // Drops are polled every frame; IsMouseOverPanel rejects them while the window is closed.
        PollDrop();
    }

    /// <summary>
    /// Keep the panel "attached" to the inventory window's right edge, match the
    /// inventory content's vertical position, and never let the panel slide off the
    /// right edge of the overlay canvas.
    ///   desired = (inventory_right + GapToGrid, inventory_content_top + AlignOffsetY)
    /// If the panel would overflow the right edge, the window and the panel are both
    /// shifted left by the overflow.
    /// </summary>
    private void FollowWindow()
    {
        try
        {
            var winTrans = _window.windowTrans;
            if (winTrans == null) return;
            // lossyScale converts local offsets to world units; a near-zero scale falls back to 1
            // so the offsets never collapse.
            float s = Mathf.Abs(_rt.lossyScale.x) < 0.0001f ? 1f : Mathf.Abs(_rt.lossyScale.x);

            Vector3[] wc = new Vector3[4];
            winTrans.GetWorldCorners(wc);
            // wc order: (0)=BL, (1)=TL, (2)=TR, (3)=BR (world space).
            float rightEdgeX = wc[2].x;
            // Fallback when the inventory content can't be read: 34 scaled units below the
            // window's top-right corner.
            float baselineY = wc[2].y - 34f * s;

            // If the inventory content is present, anchor the panel to its real top/right
            // instead of the window frame.
            try
            {
                if (_window.inventory != null && _window.inventory.rectTrans != null)
                {
                    var ir = _window.inventory.rectTrans;
                    Vector3[] ic = new Vector3[4];
                    ir.GetWorldCorners(ic);
                    rightEdgeX = ic[2].x;
                    baselineY = ic[2].y;
                }
            }
            catch { }

            // z is taken from the window corner so the panel sits in the window's depth plane.
            var desired = new Vector3(rightEdgeX + GapToGrid * s, baselineY + AlignOffsetY * s, wc[2].z);

            // Clamp against the overlay canvas's right edge so the panel stays visible.
            var ui = UIRoot.instance;
            if (ui != null && ui.overlayCanvas != null)
            {
                var overlay = ui.overlayCanvas.transform as RectTransform;
                if (overlay != null)
                {
                    Vector3[] oc = new Vector3[4];
                    overlay.GetWorldCorners(oc);
                    float overlayRight = oc[2].x - 4f * s;
                    // The pivot x is 0, so the position is the panel's left edge and adding the
                    // full scaled width gives its right edge.
                    float panelWidth = _rt.rect.width * s;
                    float panelRight = desired.x + panelWidth;
                    if (panelRight > overlayRight)
                    {
                        float shift = panelRight - overlayRight;
                        // The inventory window moves left by the same overflow, so the gap between
                        // window and panel stays at GapToGrid.
                        winTrans.position -= new Vector3(shift, 0f, 0f);
                        desired.x -= shift;
                    }
                }
            }

            _rt.position = desired;
        }
        catch { }
    }

    private void Build()
    {
        _rt.sizeDelta = new Vector2(Width, _height);

        _content = NewRect("Content", _rt, Vector2.zero, new Vector2(Width, _height));
        Stretch(_content);

        // ---- styled box: bordered frame ----
        var borderRt = NewRect("BoxBorder", _content, Vector2.zero, Vector2.zero);
        Stretch(borderRt);
        _boxBorder = borderRt.gameObject.AddComponent<Image>();
        _boxBorder.color = BoxBorder;
        // The frame and fill take raycasts so pointer events over the panel hit it rather than
        // whatever lies behind.
        _boxBorder.raycastTarget = true;

        var fillRt = NewRect("BoxFill", _content, Vector2.zero, Vector2.zero);
        Stretch(fillRt);
        fillRt.offsetMin = new Vector2(1f, 1f);
        fillRt.offsetMax = new Vector2(-1f, -1f);
        _boxFill = fillRt.gameObject.AddComponent<Image>();
        _boxFill.color = BoxFill;
        _boxFill.raycastTarget = true;

        // ---- minimise corner ----
        var collapseRt = NewButton("Collapse", _content, "-", new Vector2(3f, -3f), new Vector2(20f, 20f),
            () => OnCollapseClicked(), body: false).transform.parent as RectTransform;
        // The label is a child of the button root, found from the returned Button's parent.
        _collapseText = collapseRt.GetComponentInChildren<Text>(true);

        // ---- header ----
        var title = NewText("Title", _content, "自动删除", 15, TextAnchor.MiddleLeft);
        _titleRoot = title.gameObject;
        SetRect(title.rectTransform, new Vector2(Pad + 19f, -5f), new Vector2(120f, 24f));
        title.color = TextMain;

        var toggleButton = NewButton("Toggle", _content, "启用", new Vector2(149f, -6f), new Vector2(56f, 22f),
            () => OnToggleClicked(), body: false);
        // NewButton returns the Button on its Fill child; the parent is the button root, so hiding
        // it also hides the border and label.
        _toggleRoot = toggleButton.transform.parent.gameObject;
        _toggleText = _toggleRoot.GetComponentInChildren<Text>(true);

        // ---- grid slots -------------------------------------------------
        // 4 × _rows; the current page fills as many leading slots as it
        // has items, the remaining slots stay empty (click to add via picker).
        for (int r = 0; r < _rows; r++)
        {
            for (int c = 0; c < Cols; c++)
            {
                int idx = r * Cols + c;
                float x = Pad + c * (SlotSize + SlotGap);
                // Rows start 32 units below the top to leave room for the header; each row steps
                // down by 50 (slot plus gap).
                float y = -(32f + r * (SlotSize + SlotGap));
                var slotRt = NewRect("Slot" + idx, _content, new Vector2(x, y), new Vector2(SlotSize, SlotSize));
                _bodyObjects.Add(slotRt.gameObject);
                // border + fill
                var borderImg = AddImage(slotRt, SlotBorder);
                Stretch(borderImg.rectTransform);
                var slotFillRt = NewRect("Fill", slotRt, Vector2.zero, Vector2.zero);
                Stretch(slotFillRt);
                slotFillRt.offsetMin = new Vector2(1f, 1f);
                slotFillRt.offsetMax = new Vector2(-1f, -1f);
                var fillImg = slotFillRt.gameObject.AddComponent<Image>();
                fillImg.color = SlotFill;
                fillImg.raycastTarget = true;
                var iconRt = NewRect("Icon", slotRt, Vector2.zero, Vector2.zero);
                Stretch(iconRt);
                iconRt.offsetMin = new Vector2(6f, 6f);
                iconRt.offsetMax = new Vector2(-6f, -6f);
                var iconImg = iconRt.gameObject.AddComponent<Image>();
                iconImg.preserveAspect = true;
                // The icon must not take raycasts, so clicks and hovers fall through to the fill
                // carrying SlotInteraction.
                iconImg.raycastTarget = false;
                // Icons start hidden; Refresh enables the ones that have a sprite.
                iconImg.enabled = false;
                // The handler goes on the fill because the fill is the slot's raycast target.
                var inter = slotFillRt.gameObject.AddComponent<SlotInteraction>();
                inter.Panel = this;
                inter.Index = idx;
                _borders.Add(borderImg);
                _fills.Add(fillImg);
                _icons.Add(iconImg);
            }
        }
        // Example: with 6 rows the grid ends at -332; info sits at -334, the action row at -356
        // and the clean button ends at -412, inside the 416-high panel.
        float gridBottom = -(32f + _rows * (SlotSize + SlotGap));
        _infoText = NewText("Info", _content, "", 11, TextAnchor.MiddleLeft);
        _bodyObjects.Add(_infoText.gameObject);
        SetRect(_infoText.rectTransform, new Vector2(Pad, gridBottom - 2f), new Vector2(146f, 18f));
        _infoText.color = TextSub;
        NewButton("PrevPage", _content, "<", new Vector2(155f, gridBottom - 1f), new Vector2(22f, 18f), () => PrevPage());
        NewButton("NextPage", _content, ">", new Vector2(181f, gridBottom - 1f), new Vector2(22f, 18f), () => NextPage());

        // ---- actions ----
        float actY = gridBottom - 24f;
        NewButton("Add", _content, "＋ 添加", new Vector2(Pad, actY), new Vector2(112f, 26f), () => OnAddClicked());
        NewButton("Clear", _content, "清空", new Vector2(Pad + 118f, actY), new Vector2(80f, 26f), () => OnClearClicked());
        NewButton("CleanNow", _content, "清理背包现有物品", new Vector2(Pad, actY - 30f), new Vector2(Width - 14f, 26f), () => OnCleanClicked());

        // Scroll routing to this window's own hitbox.
        _boxFill.gameObject.AddComponent<ScrollPager>().Panel = this;
    }

    private Image _boxBorder, _boxFill;

    private void PollDrop()
    {
        try
        {
            // Acts only on the frame the left button is released.
            if (!Input.GetMouseButtonUp(0))
                return;
            TryConsumeDrop();
        }
        catch (System.Exception e)
        {
            AutoRecyclePlugin.Log.LogWarning("处理拖入物品失败：" + e.Message);
        }
    }

    // Frame of the last accepted drop, so a drop is handled only once per frame.
    private int _dropFrame = -1;

    /// <summary>
    /// Consume a held item when it's dropped on this panel. Polled from Update on
    /// mouse release; requires the held item AND the panel hit-test.
    /// </summary>
    internal bool TryConsumeDrop()
    {
        try
        {
            // Don't fire twice on the same frame.
            if (_dropFrame == Time.frameCount) return true;

            // Not in the game yet (main menu) or no hand item → nothing to do.
            var player = GameMain.mainPlayer;
            if (player == null || player.inhandItemCount <= 0 || player.inhandItemId <= 0) return false;
            if (!IsMouseOverPanel()) return false;

            // Stamp the frame before changing any state so a second call in the same frame returns
            // early instead of adding again.
            _dropFrame = Time.frameCount;
            // The hand is emptied after the add even when the item was already listed, so a
            // dropped stack is always discarded rather than returned.
            AcceptDroppedItem(player.inhandItemId);
            ConsumeHandItem(player);
            return true;
        }
        catch (System.Exception e)
        {
            AutoRecyclePlugin.Log.LogWarning("处理拖入物品失败：" + e.Message);
            return false;
        }
    }

    private bool IsMouseOverPanel()
    {
        if (_rt == null || !_rt.gameObject.activeInHierarchy) return false;
        // Drops are refused while the inventory window is inactive or the panel is collapsed.
        if (_window != null && !_window.active) return false;
        if (_collapsed) return false;
        var canvas = _rt.GetComponentInParent<Canvas>();
        // For a ScreenSpaceOverlay canvas the hit test needs a null camera; other modes use the
        // canvas's world camera.
        Camera cam = (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay) ? canvas.worldCamera : null;
        return RectTransformUtility.RectangleContainsScreenPoint(_rt, Input.mousePosition, cam);
    }

    // Empty the player's hand after the dropped item was taken.
    private void ConsumeHandItem(Player player)
    {
        // The held items are zeroed in place and never go back into the inventory.
        player.SetHandItemId_Unsafe(0);
        player.SetHandItemCount_Unsafe(0);
        player.SetHandItemInc_Unsafe(0);
    }

    private void AcceptDroppedItem(int itemId)
    {
        if (AutoRecyclePlugin.Add(itemId))
        {
            // Jump to the page holding the last item, e.g. 25 items with 24 per page gives (25 -
            // 1) / 24 = page index 1.
            _page = Mathf.Max(0, (AutoRecyclePlugin.Items.Count - 1) / PageSize);
            UIRealtimeTip.Popup("已加入自动删除：" + AutoRecyclePlugin.DescribeItem(itemId));
        }
        else
        {
            UIRealtimeTip.Popup("已在自动删除列表中：" + AutoRecyclePlugin.DescribeItem(itemId));
        }
        Refresh();
    }

    // ---------- actions ----------
    internal void OnSlotClicked(int slotIndex)
    {
        // List edits are ignored while an item is held, so the mouse release that drops an item
        // can't also remove a slot or open the picker.
        if (HasHandItem()) return;
        int listIdx = _page * PageSize + slotIndex;
        if (listIdx < AutoRecyclePlugin.Items.Count)
        {
            AutoRecyclePlugin.Remove(AutoRecyclePlugin.Items[listIdx]);
            Refresh();
        }
        else
        {
            OpenPicker();
        }
    }

    /// <summary>Hover highlight: recolours the slot's fill and border.</summary>
    internal void OnSlotHover(int slotIndex, bool enter)
    {
        if (slotIndex < 0 || slotIndex >= _fills.Count) return;
        bool filled = _page * PageSize + slotIndex < AutoRecyclePlugin.Items.Count;

        _fills[slotIndex].color = filled ? SlotFillFilled : SlotFill;
        _borders[slotIndex].color = enter ? SlotBorderHover : (filled ? SlotBorderFilled : SlotBorder);
    }

    internal void PrevPage()
    {
        if (HasHandItem()) return;
        if (_page > 0) { _page--; Refresh(); }
    }
    internal void NextPage()
    {
        if (HasHandItem()) return;
        if (_page < PageCount - 1) { _page++; Refresh(); }
    }

    /// <summary>Scroll over the panel: positive delta = next page, negative = previous.</summary>
    internal void ScrollPage(float delta)
    {
        if (HasHandItem()) return;
        if (delta > 0f) { NextPage(); return; }
        if (delta < 0f) { PrevPage(); return; }
    }
    private void OnAddClicked()
    {
        if (HasHandItem()) return;
        OpenPicker();
    }
    private void OnToggleClicked()
    {
        if (HasHandItem()) return;
        AutoRecyclePlugin.Enabled.Value = !AutoRecyclePlugin.Enabled.Value;
        // A failed save is ignored; the toggled value still applies for this session.
        try { AutoRecyclePlugin.Instance?.Config.Save(); } catch { }
        AutoRecyclePlugin.Log.LogInfo("自动删除：" + (AutoRecyclePlugin.Enabled.Value ? "已启用" : "已暂停"));
        Refresh();
    }
    private bool _collapsed;
    private GameObject _toggleRoot, _titleRoot;
    private Text _collapseText;
    private void OnCollapseClicked()
    {
        if (HasHandItem()) return;
        _collapsed = !_collapsed;
        ApplyCollapsed();
    }
    private void ApplyCollapsed()
    {
        foreach (var o in _bodyObjects) if (o != null) o.SetActive(!_collapsed);
        if (_toggleRoot != null) _toggleRoot.SetActive(!_collapsed);
        if (_titleRoot != null) _titleRoot.SetActive(!_collapsed);
        if (_collapseText != null) _collapseText.text = _collapsed ? "+" : "-";
        // The collapsed 26x26 size still contains the minimise button at (3,-3) sized 20x20, so it
        // stays clickable.
        _rt.sizeDelta = _collapsed ? new Vector2(26f, 26f) : new Vector2(Width, _height);
        if (!_collapsed) Refresh();
    }
    private void OnClearClicked()
    {
        if (HasHandItem()) return;
        AutoRecyclePlugin.Clear();
        Refresh();
    }
    private void OnCleanClicked()
    {
        if (HasHandItem()) return;
        CleanInventory();
    }

    /// <summary>True while the player is holding an item in hand — editing the list
    /// is ignored then.</summary>
    private static bool HasHandItem()
    {
        var p = GameMain.mainPlayer;
        // Only the count is checked here, while the drop path also requires a positive item id.
        return p != null && p.inhandItemCount > 0;
    }

    private void OpenPicker()
    {
        try
        {
            var ui = UIRoot.instance;
            if (ui == null || ui.uiGame == null || ui.uiGame.itemPicker == null) return;
            // Close an open picker first so this Popup call supplies the callback.
            if (UIItemPicker.isOpened) UIItemPicker.Close();
            UIItemPicker.showAll = true;
            UIItemPicker.Popup(_rt.anchoredPosition + new Vector2(224f, -40f), OnItemPicked);
        }
        catch (System.Exception e) { AutoRecyclePlugin.Log.LogError("打开物品选择器失败：" + e); }
    }

    private void OnItemPicked(ItemProto item)
    {
        if (item == null) return;
        AutoRecyclePlugin.Add(item.ID);
        // park on the page that now shows the new item
        _page = Mathf.Max(0, (AutoRecyclePlugin.Items.Count - 1) / PageSize);
        Refresh();
    }

    private void CleanInventory()
    {
        try
        {
            Player p = _window.player != null ? _window.player : GameMain.mainPlayer;
            if (p == null || p.package == null) return;
            int totalTaken = 0;
            // Iterates a copy, so changes to Items during the loop can't break the enumeration.
            foreach (int itemId in new List<int>(AutoRecyclePlugin.Items))
            {
                int avail = p.package.GetItemCount(itemId);
                if (avail > 0)
                {
                    int inc;
                    // Takes the whole available stack; the count actually taken is summed and the
                    // returned inc is discarded.
                    totalTaken += p.package.TakeItem(itemId, avail, out inc);
                }
            }
            // No tip is shown when nothing was taken.
            if (totalTaken > 0)
                UIRealtimeTip.Popup($"已清理 {totalTaken} 个物品");
        }
        catch (System.Exception e)
        {
            AutoRecyclePlugin.Log.LogWarning("清理背包失败：" + e.Message);
        }
    }

    // ---------- refresh / painting ----------
    internal void Refresh()
    {
        int ps = PageSize;
        int pc = PageCount;
        // Clamp after removals or Clear shrink the list, e.g. on page index 1 with 24 per page,
        // dropping to 24 items leaves 1 page and moves back to index 0.
        if (_page < 0) _page = 0;
        if (_page > pc - 1) _page = pc - 1;
        int start = _page * ps;

        // The loop runs over slots, not items; slots past the end of the list are painted empty.
        for (int i = 0; i < _icons.Count; i++)
        {
            int idx = start + i;
            if (idx < AutoRecyclePlugin.Items.Count)
            {
                int itemId = AutoRecyclePlugin.Items[idx];
                var proto = LDB.items != null ? LDB.items.Select(itemId) : null;
                var sp = proto != null ? proto.iconSprite : null;
                _icons[i].sprite = sp;
                // An id with no prototype or icon still paints as a filled slot, only without an
                // icon.
                _icons[i].enabled = sp != null;
                _fills[i].color = SlotFillFilled;
                _borders[i].color = SlotBorderFilled;
            }
            else
            {
                // Empty slot.
                _icons[i].sprite = null;
                _icons[i].enabled = false;
                _fills[i].color = SlotFill;
                _borders[i].color = SlotBorder;
            }
        }
        if (_infoText != null)
        {
            if (pc > 1) _infoText.text = $"第 {_page + 1}/{pc} 页 · 共 {AutoRecyclePlugin.Items.Count} 种";
            else _infoText.text = "已选 " + AutoRecyclePlugin.Items.Count + " 种 · 拖入物品可加入";
        }
        if (_toggleText != null) _toggleText.text = AutoRecyclePlugin.Enabled.Value ? "启用" : "暂停";
    }

    // ---------- UI building helpers ----------
    private static RectTransform NewRect(string name, RectTransform parent, Vector2 anchoredPos, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        SetRect(rt, anchoredPos, size);
        return rt;
    }

    private static void SetRect(RectTransform rt, Vector2 pos, Vector2 size)
    {
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
    }

    private static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    private static Image AddImage(RectTransform parent, Color color)
    {
        var go = new GameObject("Image", typeof(RectTransform), typeof(Image));
        go.GetComponent<RectTransform>().SetParent(parent, false);
        var img = go.GetComponent<Image>();
        img.color = color;
        img.raycastTarget = false;
        return img;
    }

    private Text NewText(string name, RectTransform parent, string content, int size, TextAnchor anchor)
    {
        var rt = NewRect(name, parent, Vector2.zero, new Vector2(100f, 20f));
        var t = rt.gameObject.AddComponent<Text>();
        t.font = _font;
        t.fontSize = size;
        t.text = content;
        t.color = TextMain;
        t.alignment = anchor;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        t.verticalOverflow = VerticalWrapMode.Overflow;
        t.raycastTarget = false;
        return t;
    }

    // Objects hidden when the panel is collapsed.
    private readonly List<GameObject> _bodyObjects = new List<GameObject>();

    private Button NewButton(string name, RectTransform parent, string label, Vector2 pos, Vector2 size, System.Action onClick, bool body = true)
    {
        var rt = NewRect(name, parent, pos, size);
        // Body buttons are hidden on collapse; Collapse and Toggle pass body: false, and Toggle
        // and the title are handled separately in ApplyCollapsed.
        if (body) _bodyObjects.Add(rt.gameObject);

        // border
        var borderRt = NewRect("Border", rt, Vector2.zero, Vector2.zero);
        Stretch(borderRt);
        var border = borderRt.gameObject.AddComponent<Image>();
        border.color = ButtonBorder;
        border.raycastTarget = false;

        // fill + hit area
        var fillRt = NewRect("Fill", rt, Vector2.zero, Vector2.zero);
        Stretch(fillRt);
        fillRt.offsetMin = new Vector2(1f, 1f);
        fillRt.offsetMax = new Vector2(-1f, -1f);
        var fill = fillRt.gameObject.AddComponent<Image>();
        fill.color = ButtonFill;
        fill.raycastTarget = true;
        var btn = fillRt.gameObject.AddComponent<Button>();
        btn.targetGraphic = fill;
        var cb = btn.colors;
        cb.normalColor = Color.white;
        // ColorBlock tints multiply the fill colour, so values above 1 brighten it on hover.
        cb.highlightedColor = new Color(1.45f, 1.45f, 1.45f, 1f);
        cb.pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
        btn.colors = cb;
        if (onClick != null) btn.onClick.AddListener(() => onClick());

        // label
        var lbl = NewText("Label", rt, label, 12, TextAnchor.MiddleCenter);
        Stretch(lbl.rectTransform);
        lbl.color = new Color(0.85f, 0.93f, 0.98f, 0.95f);
        return btn;
    }
}
