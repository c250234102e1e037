// The start here, playing the loader's and the game's part, which can't be had here: it sets up a
// game as the game has it (item data, the player, the item picker and a 1920x1080 overlay canvas
// holding the closed inventory window), loads the plug-in from its DLL as the loader does, then
// reads commands from standard input, one a line, and runs one frame after each. Pointer events go
// where the engine sends them: to the topmost raycast target under the pointer, then up its parents.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Stubs <path of the plug-in's DLL>");
            return 2;
        }
        Host.SetUpGame();
        Chainloader.LoadPlugins(Assembly.LoadFrom(Path.GetFullPath(args[0])));
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") Host.Run(line);
        Host.Window._OnFree();
        return 0;
    }
}

public static class Host
{
    private static RectTransform _canvas;
    private static GameObject _hovered;

    public static UIInventoryWindow Window { get; private set; }

    /// <summary>The game as it stands before the plug-in loads; a new one replaces the old.</summary>
    public static void SetUpGame()
    {
        if (_canvas != null) UnityEngine.Object.Destroy(_canvas.gameObject);
        LDB.items = new ItemProtoSet();
        string[] names = { "铁矿", "铜矿", "石料", "煤", "木材", "沙土" };
        for (int i = 0; i < names.Length; i++)
            LDB.items.protos[101 + i] = new ItemProto { ID = 101 + i, Name = names[i], iconSprite = new Sprite { name = "icon" + (101 + i) } };
        GameMain.mainPlayer = new Player();
        UIItemPicker.Close();

        var canvasObject = new GameObject("OverlayCanvas", typeof(RectTransform), typeof(Canvas));
        _canvas = (RectTransform)canvasObject.transform;
        _canvas.sizeDelta = new Vector2(1920f, 1080f);
        _canvas.position = new Vector3(960f, 540f, 0f);
        UIRoot.instance = new UIRoot { uiGame = new UIGame { itemPicker = new UIItemPicker() }, overlayCanvas = canvasObject.GetComponent<Canvas>() };

        var windowTrans = Child("InventoryWindow", _canvas, new Vector2(400f, -264f), new Vector2(560f, 552f));
        Window = windowTrans.gameObject.AddComponent<UIInventoryWindow>();
        Window.windowTrans = windowTrans;
        Window.player = GameMain.mainPlayer;
        Window.titleText = Child("WindowTitle", windowTrans, new Vector2(20f, -12f), new Vector2(200f, 30f), typeof(Text)).GetComponent<Text>();
        Window.titleText.text = "背包";
        Window.titleText.font = new Font { name = "title font" };
        Window.inventory = Child("Grid", windowTrans, new Vector2(20f, -60f), new Vector2(520f, 460f), typeof(Image)).gameObject.AddComponent<UIStorageGrid>();
        Window.inventory.rectTrans = (RectTransform)Window.inventory.transform;
        Window.inventory.bgImage = Window.inventory.GetComponent<Image>();
        Window.inventory.bgImage.sprite = new Sprite { name = "grid background" };
        windowTrans.gameObject.SetActive(false);
        _hovered = null;
    }

    private static RectTransform Child(string name, Transform parent, Vector2 topLeft, Vector2 size, params Type[] components)
    {
        var rt = (RectTransform)new GameObject(name, components.Append(typeof(RectTransform)).ToArray()).transform;
        rt.SetParent(parent, false);
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = topLeft;
        rt.sizeDelta = size;
        return rt;
    }

    /// <summary>Runs one command, then one frame.</summary>
    public static void Run(string line)
    {
        // Advances the frame count by hand, whereas in Unity Time.frameCount is read-only and the
        // engine counts frames itself.
        Time.frameCount++;
        try
        {
            Do(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
        catch (CommandError e)
        {
            Console.WriteLine(e.Message);
        }
        MonoBehaviour.RunUpdates();
        Input.leftReleased = false;
    }

    private static void Do(string[] words)
    {
        var player = GameMain.mainPlayer;
        var left = new PointerEventData { button = PointerEventData.InputButton.Left };
        switch (words.Length > 0 ? words[0] : "")
        {
            case "":
                return;
            case "get":
                player.TryAddItemToPackage(Int(words, 1), Int(words, 2));
                PrintBag();
                return;
            case "open":
                Window._OnOpen();
                return;
            case "close":
                Window._OnClose();
                return;
            case "free":
                Window._OnFree();
                return;
            case "move":
                Rect r = Window.windowTrans.rect;
                Window.windowTrans.position = new Vector3(Num(words, 1) - r.x, Num(words, 2) - r.y - r.height, 0f);
                return;
            case "click":
                PointAt(Visible(words, 1));
                // Sends the click at once, whereas Unity's event system sends OnPointerClick only
                // after a press and a release over the same object.
                Handler<IPointerClickHandler>(_hovered)?.OnPointerClick(left);
                return;
            case "hover":
                PointAt(Visible(words, 1));
                return;
            case "scroll":
                PointAt(Visible(words, 1));
                Handler<IScrollHandler>(_hovered)?.OnScroll(new PointerEventData { scrollDelta = new Vector2(0f, Num(words, 2)) });
                return;
            case "pick":
                int picked = Int(words, 1);
                if (!UIItemPicker.isOpened) throw new CommandError("no item picker is open");
                UIItemPicker.Choose(LDB.items.Select(picked));
                return;
            case "hold":
                int id = Int(words, 1), count = Int(words, 2);
                if (player.inhandItemCount > 0) throw new CommandError("the hand already holds an item");
                int lifted = player.package.TakeItem(id, count, out int inc);
                if (lifted == 0) throw new CommandError($"no item {id} in the package");
                player.SetHandItemId_Unsafe(id);
                player.SetHandItemCount_Unsafe(lifted);
                player.SetHandItemInc_Unsafe(inc);
                PrintBag();
                return;
            case "drop":
                // The drag started on the grid, so the grid gets the release wherever it happens.
                PointAt(Visible(words, 1));
                Input.leftReleased = true;
                Window.inventory.OnContentMouseUp(left);
                return;
            case "bag":
                PrintBag();
                return;
            case "screen":
                foreach (var t in Tree(_canvas)) Console.WriteLine(Describe(t));
                return;
            default:
                throw new CommandError("unknown command: " + words[0]);
        }
    }

    /// <summary>The first active object of that name on the canvas.</summary>
    public static GameObject Find(string name) => Tree(_canvas).FirstOrDefault(t => t.gameObject.name == name)?.gameObject;

    private static GameObject Visible(string[] words, int i)
    {
        if (words.Length <= i) throw new CommandError(words[0] + ": the name of an object is wanted");
        return Find(words[i]) ?? throw new CommandError("no visible object named " + words[i]);
    }

    private static int Int(string[] words, int i)
    {
        if (words.Length <= i || !int.TryParse(words[i], out int n)) throw new CommandError(words[0] + ": a whole number is wanted");
        return n;
    }

    private static float Num(string[] words, int i)
    {
        if (words.Length <= i || !float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
            throw new CommandError(words[0] + ": a number is wanted");
        return f;
    }

    /// <summary>Active objects in drawing order: a parent, then its children, later ones over earlier ones.</summary>
    private static IEnumerable<Transform> Tree(Transform t)
    {
        if (!t.gameObject.activeInHierarchy) yield break;
        yield return t;
        foreach (var child in t.children.ToArray())
            foreach (var d in Tree(child)) yield return d;
    }

    /// <summary>Moves the pointer to the centre of the object; the target left gets exit, the new one enter.</summary>
    private static void PointAt(GameObject target)
    {
        var c = new Vector3[4];
        ((RectTransform)target.transform).GetWorldCorners(c);
        // Sets the pointer position directly, whereas in Unity Input.mousePosition is read-only
        // and comes from the real mouse.
        Input.mousePosition = new Vector3((c[0].x + c[2].x) / 2f, (c[0].y + c[2].y) / 2f, 0f);
        // The last enabled raycast target in drawing order that contains the point wins, whereas
        // Unity's GraphicRaycaster sorts hits by depth and also lets masks and canvas groups
        // filter them out.
        var hit = Tree(_canvas).Select(t => t.GetComponent<Graphic>())
            .LastOrDefault(g => g != null && g.enabled && g.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, Input.mousePosition, null));
        var over = hit == null ? null : hit.gameObject;
        if (over == _hovered) return;
        var pointer = new PointerEventData();
        Handler<IPointerExitHandler>(_hovered)?.OnPointerExit(pointer);
        _hovered = over;
        Handler<IPointerEnterHandler>(_hovered)?.OnPointerEnter(pointer);
    }

    private static T Handler<T>(GameObject target) where T : class =>
        target == null ? null : target.transform.GetComponentInParent<T>();

    private static void PrintBag()
    {
        var p = GameMain.mainPlayer;
        string items = string.Join(", ", p.package.counts.Select(kv => $"{kv.Key} x{kv.Value}"));
        string hand = p.inhandItemCount > 0 ? $"{p.inhandItemId} x{p.inhandItemCount}" : "empty";
        Console.WriteLine($"package: {(items == "" ? "empty" : items)}; hand: {hand}");
    }

    private static string Describe(Transform t)
    {
        int depth = 0;
        for (var p = t.parent; p is not null; p = p.parent) depth++;
        var c = new Vector3[4];
        ((RectTransform)t).GetWorldCorners(c);
        string line = string.Format(CultureInfo.InvariantCulture, "{0}{1} ({2:0},{3:0})-({4:0},{5:0})", new string(' ', 2 * depth), t.gameObject.name, c[0].x, c[0].y, c[2].x, c[2].y);
        if (t.GetComponent<Text>() is Text text) line += " \"" + text.text + "\"";
        if (t.GetComponent<Image>() is Image image && image.enabled)
            line += " " + image.color + (image.sprite != null ? " " + image.sprite.name : "");
        return line;
    }
}

internal sealed class CommandError : Exception
{
    public CommandError(string message) : base(message)
    {
    }
}
