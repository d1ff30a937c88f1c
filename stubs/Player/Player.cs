// The host: plays the Unity player's part for the game's scripts. It builds each scene the game
// loads from one small table, runs frames at real-time pace, and passes on the user's input, one
// command a line (see the README): call Type.Method args, wait S, show, hover Target, touch X Y,
// release, quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
    /// <summary>
    /// Scene name to its root objects: component type names or prefab paths. "field>Type" puts the
    /// object under the one an earlier root holds in that field, which starts switched off until the
    /// game shows it (the round's root); under "field>>Type" it wakes with the scene first.
    /// </summary>
    public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
    {
        { "Bootstrap", new[] { "Initialization" } },
        { "MainMenu", new[] { "MainMenuManager", "MainMenu_TopPositioning", "SettingsManager", "Purchaser", "Room/Prefabs/MusicManager" } },
        { "Tutorial_1", new[] { "Tutorial_1_Manager", "RoomManager", "rootMatch3>Match3_Manager", "rootMatch3>Match3_Field", "rootMatch3>Match3_BonusesManager",
            "rootMatch3>Match3_EffectsManager", "Room/Prefabs/MusicManager" } },
        { "Match3_Room", new[] { "GameManager", "RoomManager", "RoomObject", "Room/Prefabs/GiftManager", "rootMatch3>>Match3_Manager", "rootMatch3>>Match3_Field",
            "rootMatch3>>Match3_BonusesManager", "rootMatch3>>Match3_EffectsManager", "NeedsHUDManager", "LevelHUDManager", "TopPanelManager", "Room_TopLinePositioning", "PostingManager", "Room/Prefabs/MusicManager" } },
    };

    static readonly Assembly _game = typeof(Initialization).Assembly;
    static bool _booted;

    /// <summary>Starts the bootstrap scene; later scenes are built as the game loads them.</summary>
    public static void Boot()
    {
        if (!_booted) SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
        _booted = true;
        Build("Bootstrap");
    }

    public static List<GameObject> Build(string scene)
    {
        if (!Scenes.TryGetValue(scene, out string[] roots)) { Debug.LogError("No scene " + scene); return new List<GameObject>(); }
        List<GameObject> built = SceneBuilder.Create(roots.Select(r => r.Contains("/") ? (object)r : FindType(r.Substring(r.LastIndexOf('>') + 1))).Where(r => r != null));
        List<GameObject> switchedOff = new List<GameObject>();
        for (int i = 0; i < roots.Length; i++)
        {
            int arrow = roots[i].IndexOf('>');
            if (arrow < 0) continue;
            string field = roots[i].Substring(0, arrow);
            Transform parent = built.SelectMany(g => g.GetComponents<Component>())
                .Select(c => c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(c) as Component)
                .First(c => c != null).transform;
            if (roots[i].Contains(">>")) switchedOff.Add(parent.gameObject); else parent.gameObject.SetActive(false);
            built[i].transform.SetParent(parent, false);
            built[i].SetActive(true);
        }
        foreach (ManagerBase popup in built.SelectMany(g => g.GetComponentsInChildren<ManagerBase>(true))) Hide(popup);
        foreach (GameObject go in built) if (go.transform.parent == null) go.SetActive(true);
        foreach (GameObject go in switchedOff) go.SetActive(false);
        return built;
    }

    /// <summary>A popup rests hidden: its panel, on its own object, at alpha 0 and its collider off.</summary>
    static void Hide(ManagerBase popup)
    {
        UIPanel panel = popup.GetComponent<UIPanel>() ?? popup.gameObject.AddComponent<UIPanel>();
        BoxCollider collider = popup.GetComponent<BoxCollider>() ?? popup.gameObject.AddComponent<BoxCollider>();
        panel.alpha = 0;
        collider.enabled = false;
        foreach (string name in new[] { "_panel", "_collider" })
        {
            FieldInfo field = typeof(ManagerBase).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            Component filled = (Component)field.GetValue(popup);
            if (filled != null && filled.transform.parent == popup.transform) UnityEngine.Object.DestroyImmediate(filled.gameObject);
            field.SetValue(popup, name == "_panel" ? panel : (Component)collider);
        }
    }

    static Type FindType(string name)
    {
        return _game.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t))
            ?? typeof(GameObject).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
    }

    /// <summary>Runs one command line and gives what it prints.</summary>
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        try
        {
            PlayerLoop.RunStarts();
            switch (words[0])
            {
                case "call": return Call(words[1], words.Skip(2).ToArray());
                case "wait": PlayerLoop.RunFor(float.Parse(words[1], CultureInfo.InvariantCulture)); return "";
                case "show": return Show();
                case "quit": Application.Quit(); return "";
                case "hover": UICamera.hoveredObject = (Target(words[1] + ".") as Component)?.gameObject; return UICamera.hoveredObject == null ? "No live " + words[1] : "";
                case "touch": Touch(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)); return "";
                case "release": UICamera.RemoveTouch(0); return "";
                default: return "Unknown command " + words[0] + ": call Type.Method args, wait S, show, hover Type, touch X Y, release, quit";
            }
        }
        catch (Exception e)
        {
            if (e is TargetInvocationException) e = e.InnerException;
            Console.Error.WriteLine(e);
            return "Error: " + e.Message;
        }
    }

    /// <summary>
    /// Invokes the method on the live component of that type, as a button or message would.
    /// "Type[Member=value,…]" picks the one whose members have those values, and members between
    /// the type and the method lead on to another object: Match3_Cell[X=3,Y=3].Item.TrySwap Left.
    /// </summary>
    static string Call(string target, string[] args)
    {
        string[] path = target.Split('.');
        Type type = FindType(path[0].Split('[')[0]);
        string name = path[path.Length - 1];
        object owner = Target(target);
        if (owner == null && path.Length > 2) return "No live " + target;
        Type ownerType = path.Length > 2 ? owner.GetType() : type;
        MethodInfo method = ownerType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
        if (method == null) return "No method " + target + " with " + args.Length + " arguments";
        if (owner == null && !method.IsStatic) return "No live " + path[0];
        object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        object result = method.Invoke(method.IsStatic ? null : owner, values);
        if (result is IEnumerator routine && owner is MonoBehaviour mb) mb.StartCoroutine(routine);
        return result == null || result is IEnumerator ? "" : result.ToString();
    }

    /// <summary>The object a call's target names, before its method.</summary>
    static object Target(string target)
    {
        string[] path = target.Split('.');
        string[] selector = path[0].Split('[', ']');
        Type type = FindType(selector[0]);
        Func<Component, bool> match = c => type.IsInstanceOfType(c) && (selector.Length < 2 || selector[1].Split(',').All(f =>
            string.Equals(System.Convert.ToString(Member(c, f.Split('=')[0]), CultureInfo.InvariantCulture), f.Split('=')[1], StringComparison.OrdinalIgnoreCase)));
        object owner = PlayerLoop.FindAll<Component>().FirstOrDefault(c => match(c) && c.gameObject.activeInHierarchy)
            ?? PlayerLoop.FindAll<Component>().FirstOrDefault(match);
        foreach (string member in path.Skip(1).Take(path.Length - 2)) owner = owner == null ? null : Member(owner, member);
        return owner;
    }

    /// <summary>A finger down at that screen point, or moved there: the first frame of a touch has no delta time.</summary>
    static void Touch(float x, float y)
    {
        UICamera.MouseOrTouch touch = UICamera.GetTouch(0, false);
        if (touch == null) touch = UICamera.GetTouch(0, true);
        else touch.deltaTime = PlayerLoop.frameTime;
        touch.current = UICamera.hoveredObject;
        Input.mousePosition = new Vector3(x, y, 0);
    }

    static object Member(object owner, string name)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        Type t = owner.GetType();
        return t.GetProperty(name, all)?.GetValue(owner) ?? t.GetField(name, all)?.GetValue(owner);
    }

    static object Convert(string value, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, value, true);
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The text of every visible label, with its object path: what the screen shows.</summary>
    static string Show()
    {
        StringBuilder text = new StringBuilder();
        foreach (UILabel label in PlayerLoop.FindAll<UILabel>())
            if (label.finalAlpha > 0 && !string.IsNullOrEmpty(label.text))
                text.AppendLine(PathOf(label.transform) + ": " + label.text.Replace("\n", " "));
        return text.ToString().TrimEnd();
    }

    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    public static int Main(string[] args)
    {
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lock (_input) _input.Enqueue(line);
            lock (_input) _input.Enqueue("quit");
        }) { IsBackground = true };
        Boot();
        reader.Start();
        DateTime next = DateTime.UtcNow;
        while (!PlayerLoop.quitRequested)
        {
            string line = null;
            lock (_input) if (_input.Count > 0) line = _input.Dequeue();
            if (line != null)
            {
                string output = Execute(line);
                if (output.Length > 0) Console.WriteLine(output);
                // A scene the command loads is there for the next command.
                if (!PlayerLoop.quitRequested) PlayerLoop.Frame();
                next = DateTime.UtcNow;
                continue;
            }
            PlayerLoop.Frame();
            next = next.AddSeconds(PlayerLoop.frameTime);
            TimeSpan sleep = next - DateTime.UtcNow;
            if (sleep > TimeSpan.Zero) Thread.Sleep(sleep);
        }
        return 0;
    }

    static readonly Queue<string> _input = new Queue<string>();
}
