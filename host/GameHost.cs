// The host example: does the Unity player's part and no more. It builds the scene's root objects that the game finds
// by name, sets the fields Unity's inspector would set, runs the frame loop and reads typed commands, one a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CloudServerStandIn;
using HedgehogTeam.EasyTouch;
using UnityEngine;

public class GameHost
{
    public TextWriter Out = Console.Out;
    bool m_quitSent;

    public static int Main(string[] args)
    {
        string data = "userdata", script = null, cloud = null;
        // Each flag takes the next argument as its value. A flag left last with no value is
        // ignored, and unknown arguments are skipped one by one.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") data = args[++i];
            else if (args[i] == "--script") script = args[++i];
            else if (args[i] == "--cloud") cloud = args[++i];
            else if (args[i] == "--seed") GlobalVars.Seed = new MyRandom(int.Parse(args[++i])); // a fixed board
        }
        var host = new GameHost();
        if (cloud == null)
        {
            // kept in cloud.json beside the data folder: data folders side by side (devices, reinstalls) share it
            cloud = CloudServer.Start(System.IO.Path.Combine(Directory.GetParent(data).FullName, "cloud.json"));
            host.Out.WriteLine("[host] cloud stand-in at " + cloud);
        }
        host.Start(data, cloud);
        TextReader input = script != null ? new StreamReader(script) : Console.In;
        string line;
        // Stops at the end of the input, or once the game has asked to quit, leaving the rest of a
        // script unread.
        while (!EngineLoop.QuitRequested && (line = input.ReadLine()) != null)
            host.Run(line);
        if (!host.m_quitSent) // also when the game itself asked to quit (Application.Quit): Unity then sends OnApplicationQuit
            host.Run("quit");
        CloudServer.Stop();
        return 0;
    }

    // The scene: root objects and inspector settings, then the launcher on GlobalObject starts the game.
    public void Start(string dataPath, string cloudUrl)
    {
        // Set before any object is made, so every component added below already sees the data
        // folder.
        Application.persistentDataPath = dataPath;
        Directory.CreateDirectory(Application.persistentDataPath);

        var env = new GameObject("GameEnviroment").AddComponent<GameEnviroment>();
        env.clientVersionNumber = 1;
        env.CurLanguage = Language.English;
        env.UseRewardCode = true;
        env.EnableGA = true;
        env.EnableTD = true;
        env.EnableRiddleStage = true;
        env.OpenTimeStage = true;

        var cloudObj = new GameObject("CloudInitializing");
        // Kept inactive while its fields are set. Unity calls Awake and OnEnable of a component on
        // an inactive object only once the object is activated, so CloudInitializing starts with
        // AppID, AppKey, Site and Url already in place.
        cloudObj.SetActive(false);
        var cloud = cloudObj.AddComponent<CloudInitializing>();
        cloud.AppID = "cooky";
        cloud.AppKey = "cooky";
        cloud.Site = "us";
        cloud.Url = cloudUrl;
        cloudObj.SetActive(true);

        var gameArea = new GameObject("NGUIRootGameArea");
        gameArea.AddComponent<UIRoot>();
        Child(gameArea, "Camera").AddComponent<Camera>();
        var ui = new GameObject("NGUIRootUI");
        ui.AddComponent<UIRoot>();
        Child(ui, "CameraUI").AddComponent<Camera>();
        foreach (var root in new[] { gameArea, ui })
            foreach (var anchor in new[] { "TopAnchor", "CenterAnchor", "BottomAnchor", "BottomLeftAnchor" })
                Child(root, anchor).AddComponent<UIAnchor>();
        foreach (var name in new[] { "MapNear", "MapFog" })
        {
            var layer = Child(ui, name);
            layer.AddComponent<UISprite>();
            layer.AddComponent<TweenAlpha>();
        }
        new GameObject("LoadingPanel");
        new GameObject("LoadingHead");
        new GameObject("LoadingBar").AddComponent<UISprite>();

        var global = new GameObject("GlobalObject");
        global.AddComponent<CookyNotification>();
        global.AddComponent<Match3AppLauncher>();
        Frame();
    }

    // One frame; then, as a real device's network would have answered by the time game time moved on, the host waits
    // for the cloud requests in flight (frames run far faster than wall time here).
    static void Frame()
    {
        EngineLoop.Frame();
        // Waits at most 30 seconds, so a request that never finishes cannot stall the host.
        var until = DateTime.UtcNow.AddSeconds(30);
        while (BestHTTP.HTTPManager.RequestsInFlight > 0 && DateTime.UtcNow < until)
            System.Threading.Thread.Sleep(1);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    // Runs one command line; returns false for an unknown command or a path that is not found.
    public bool Run(string line)
    {
        // At most three parts. The third keeps its inner spaces, so "type Root/Input hello world"
        // gives the text "hello world".
        var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing and count as success.
        if (parts.Length == 0 || parts[0].StartsWith("#"))
            return true;
        switch (parts[0])
        {
            case "wait":
                // Invariant culture, so "0.5" reads the same under any locale.
                Wait(float.Parse(parts[1], CultureInfo.InvariantCulture));
                return true;
            case "click":
                return With(parts, go => go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver));
            case "tap":
                return With(parts, Tap);
            case "drag":
                // The target is looked up before anything is pressed. If it is missing, the drag
                // is not started.
                var to = parts.Length > 2 ? Find(parts[2]) : null;
                return to != null && With(parts, from => Drag(from, to));
            case "type":
                return With(parts, go =>
                {
                    var input = go.GetComponent<UIInput>();
                    input.value = parts.Length > 2 ? parts[2] : "";
                    input.Submit();
                });
            case "back":
                // Press and release each get their own frame, so the game sees the key down in one
                // frame and up in the next.
                Input.SetKey(KeyCode.Escape, true);
                Frame();
                Input.SetKey(KeyCode.Escape, false);
                Frame();
                return true;
            case "pause":
            case "resume":
                EngineLoop.Pause(parts[0] == "pause");
                Frame();
                return true;
            case "screen":
                Screen();
                return true;
            case "quit":
                // Marks the quit as sent, so Main does not send a second one.
                m_quitSent = true;
                EngineLoop.Quit();
                return true;
        }
        Out.WriteLine("[host] unknown command: " + line);
        return false;
    }

    public void Wait(float seconds)
    {
        // Frames to run = seconds / FrameTime, rounded. With a FrameTime of 0.02, "wait 1" runs 50
        // frames. A zero or negative wait runs none, and the wait ends early once the game asks to
        // quit.
        for (int i = (int)Math.Round(seconds / EngineLoop.FrameTime); i > 0 && !EngineLoop.QuitRequested; i--)
            Frame();
    }

    bool With(string[] parts, Action<GameObject> act)
    {
        var go = parts.Length > 1 ? Find(parts[1]) : null;
        if (go == null)
        {
            Out.WriteLine("[host] no active object at " + (parts.Length > 1 ? parts[1] : "?"));
            return false;
        }
        act(go);
        Frame();
        return true;
    }

    // PATH#N is the N-th active object at PATH, counted as `screen` lists them: a list's items are copies with one path.
    static GameObject Find(string path)
    {
        int hash = path.LastIndexOf('#');
        // Without a number after the last #, the whole text goes to GameObject.Find, # included.
        if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out int n))
            return GameObject.Find(path);
        // N counts from 1. #0, or an N past the last match, gives null.
        path = path.Substring(0, hash);
        // Only active objects count, in the same order Screen walks them. A path matches the whole
        // path or its end after a /: "a/b" matches "/x/a/b" but not "/x/ya/b".
        return EngineLoop.Roots.SelectMany(r => r.GetComponentsInChildren<Transform>(false)).Select(t => (t, at: "/" + Path(t)))
            .Where(x => x.at == path || x.at.EndsWith("/" + path)).ElementAtOrDefault(n - 1).t?.gameObject;
    }

    // The screen position of an object, through the camera of its own root (the map's 3D camera, the game camera...).
    static Vector2 ScreenPos(GameObject go)
    {
        // Inactive cameras count too. With no camera in the root, Camera.main is used; with none
        // at all, the position is (0, 0).
        var cam = go.transform.root.GetComponentsInChildren<Camera>(true).FirstOrDefault() ?? Camera.main;
        return cam != null ? (Vector2)cam.WorldToScreenPoint(go.transform.position) : Vector2.zero;
    }

    void Tap(GameObject go)
    {
        // The tapped object becomes the physics hit for this frame. One with no collider gets a
        // BoxCollider, which stays on it.
        Physics.TouchTarget = go.TryGetComponent(out Collider c) ? c : go.AddComponent<BoxCollider>();
        EasyTouch.RaiseSimpleTap(new Gesture { position = ScreenPos(go), pickedObject = go });
        Frame();
        // Cleared after the frame, so later touches do not land on this object.
        Physics.TouchTarget = null;
    }

    // Press on one object, move to the other over a few frames, release: the touch a player makes to swap two blocks.
    void Drag(GameObject from, GameObject to)
    {
        Vector2 a = ScreenPos(from), b = ScreenPos(to);
        Input.SetMouse(a, true);
        EasyTouch.RaiseSwipeStart(new Gesture { position = a, pickedObject = from });
        Frame();
        // Five steps, each moving a fifth of the way. From (0, 0) to (100, 0) the positions are
        // 20, 40 ... 100, and each delta is (20, 0).
        for (int i = 1; i <= 5; i++)
        {
            var p = Vector2.Lerp(a, b, i / 5f);
            Input.SetMouse(p, true);
            EasyTouch.RaiseSwipe(new Gesture { position = p, deltaPosition = (b - a) / 5f, pickedObject = from });
            Frame();
        }
        // No frame here: With runs the frame that handles the release.
        Input.SetMouse(b, false);
        EasyTouch.RaiseSwipeEnd(new Gesture { position = b, pickedObject = from });
    }

    // Each active object that shows something: its path, label text, sprite name, input value and button state.
    public void Screen()
    {
        foreach (var root in EngineLoop.Roots)
            foreach (var t in root.GetComponentsInChildren<Transform>(false))
            {
                var go = t.gameObject;
                // TryGetComponent: GetComponent would add the widget to an open placeholder
                go.TryGetComponent(out UILabel label);
                go.TryGetComponent(out UISprite sprite);
                go.TryGetComponent(out UIInput input);
                go.TryGetComponent(out UIButton button);
                if (label == null && sprite == null && input == null && button == null)
                    continue;
                var s = Path(t);
                if (label != null) s += " label=\"" + label.text + "\"";
                if (sprite != null) s += " sprite=" + sprite.spriteName;
                if (input != null) s += " input=\"" + input.value + "\"";
                if (button != null) s += button.isEnabled ? " button" : " button(disabled)";
                Out.WriteLine(s);
            }
        Out.WriteLine("[screen end]");
    }

    /// <summary>
    /// The root's name comes first, with no leading /. Find adds one before matching.
    /// </summary>
    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
