// The host's part of Unity's player: runs frames, carries out typed commands and prints the screen.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Runs the game's frames and turns typed command lines into actions on the live object tree. Frame
/// either paces itself to the target frame rate and measures real elapsed time, or, with RealTime
/// off, waits for the engine's web requests to finish and steps a fixed 1/60 s. Execute handles
/// wait, screen and quit at once and queues every other command through Engine.Invoke. Those
/// commands locate their object through Find's name paths. Screen, Print and Describe render the
/// shown objects as indented text, folding long runs of bare same-named siblings into one line.
/// </summary>
public static class Host
{
    /// <summary>Frames follow the clock; tests turn it off: 1/60 s frames, each once the web requests are in.</summary>
    public static bool RealTime = true;
    /// <summary>
    /// Measures real time from class start; lastFrame holds the clock reading, in seconds, when the
    /// previous real-time frame was stepped.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double lastFrame;

    public static void Frame()
    {
        // Fixed step used only when RealTime is off.
        float dt = 1 / 60f;
        if (RealTime)
        {
            // A targetFrameRate of zero or less counts as 60 here, so the frame period is 1/60 s;
            // a target of 30 gives 1/30 s, about 0.033 s.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            // Time left until the next frame is due: with lastFrame at 1.000, 60 fps and the clock
            // at 1.010, wait is about 0.0067 s; a negative value means the frame is late and runs
            // at once.
            double wait = lastFrame + 1.0 / fps - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            // Caps the step at 0.1 s, so a long pause, such as a slow command, cannot produce one
            // huge step; 0.35 s elapsed still yields dt 0.1.
            dt = (float)Math.Min(0.1, now - lastFrame);
            lastFrame = now;
        }
        else
        {
            // Gives up after 5000 ms even if requests are still in flight, and the frame is
            // stepped anyway.
            SpinWait.SpinUntil(() => Engine.RequestsInFlight == 0, 5000);
            Thread.Sleep(1);
        }
        Engine.Step(dt);
    }

    public static void Execute(string line)
    {
        // Runs of spaces collapse, so "type" below rejoins its text with single spaces.
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // A missing argument reads as "", which Float rejects with a FormatException and Find
        // fails to match.
        string Arg(int i) { return i < words.Length ? words[i] : ""; }
        switch (words[0])
        {
            case "wait":
                float end;
                try { end = Float(Arg(1)); }
                catch (FormatException)
                {
                    Console.WriteLine("wait needs a number of seconds, not \"" + Arg(1) + "\"");
                    return;
                }
                // Steps frames until the summed frame times reach the requested seconds; with
                // fixed 1/60 s steps, "wait 0.5" runs about 30 frames, and zero or a negative
                // number runs none.
                for (float t = 0; t < end; t += Time.deltaTime) Frame();
                return;
            case "screen":
                Console.Write(Screen());
                return;
            case "quit":
                Application.Quit();
                return;
        }
        // Every other command is queued on the engine with the split words captured, rather than
        // run on the reading thread.
        Engine.Invoke(() =>
        {
            switch (words[0])
            {
                case "click": Click(Find(Arg(1))); break;
                case "type": Type(Find(Arg(1)), string.Join(" ", words.Skip(2))); break;
                // Only the exact word "on" turns the toggle on; anything else, including no word,
                // turns it off.
                case "toggle": Find(Arg(1)).GetComponent<Toggle>().isOn = Arg(2) == "on"; break;
                case "call": Call(Find(Arg(1)), Arg(2), words.Skip(3).ToArray()); break;
                // Key names parse case-insensitively, so "space" and "Space" both give
                // KeyCode.Space; an unknown name throws ArgumentException.
                case "key": UnityEngine.Input.PressKey(Enum.Parse<KeyCode>(Arg(1), true)); break;
                case "mouse":
                    UnityEngine.Input.mousePosition = new Vector3(Float(Arg(1)), Float(Arg(2)));
                    // With a third word, "down" presses and any other word releases the button
                    // numbered by the fourth word, default 0; "mouse 100 200 down" presses button
                    // 0 at (100, 200).
                    if (Arg(3) != "") UnityEngine.Input.SetMouseButton(Arg(4) == "" ? 0 : int.Parse(Arg(4)), Arg(3) == "down");
                    break;
                case "join":
                    var player = NetworkManager.singleton.JoinClient();
                    player.GetComponent<SpaceshipController>().pname = Arg(1) == "" ? "Guest" : Arg(1);
                    break;
                default: Console.WriteLine("Unknown command: " + words[0]); break;
            }
        });
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same under any locale.
    /// </summary>
    static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>An active object by path: names from any object down ("Login/loginBtn" or "loginBtn");
    /// "name#2" is the second of the siblings so named.</summary>
    public static GameObject Find(string path)
    {
        // Tries the scene roots as one sibling group first, then the children of each active
        // object in depth-first order, and returns the first group where the whole path resolves,
        // so "loginBtn" matches at any depth while "Login/loginBtn" needs that parent.
        var names = path.Split('/');
        var roots = Engine.Roots().Select(g => g.transform).ToArray();
        // GetComponentsInChildren without includeInactive returns only active objects, root
        // included, so inactive subtrees are never searched as parents.
        var siblingGroups = roots.SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(Children).Prepend(roots);
        foreach (var siblings in siblingGroups)
        {
            var t = Step(siblings, names[0]);
            foreach (var n in names.Skip(1)) t = t == null ? null : Step(Children(t), n);
            if (t != null) return t.gameObject;
        }
        throw new ArgumentException("No active object at " + path);
    }

    /// <summary>
    /// Children in their index order, which is the order "#n" counts in.
    /// </summary>
    static Transform[] Children(Transform t) { return Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray(); }

    static Transform Step(Transform[] siblings, string name)
    {
        // "#n" counts from 1 among active same-named siblings: "Stat#2" skips one match. A count
        // past the matches gives null, and text after "#" that is not a number throws.
        var parts = name.Split('#');
        return siblings.Where(c => c.name == parts[0] && c.gameObject.activeInHierarchy)
            .Skip(parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0).FirstOrDefault();
    }

    static void Click(GameObject go)
    {
        var button = go.GetComponent<Button>();
        // A missing or non-interactable button prints a note instead of throwing, so the command
        // loop carries on.
        if (button == null || !button.IsInteractable())
        {
            Console.WriteLine(go.name + " is not an interactable button");
            return;
        }
        // Selects the button first, as a real click would; the null-conditional skips this when
        // there is no current EventSystem.
        EventSystem.current?.SetSelectedGameObject(go);
        button.onClick.Invoke();
    }

    static void Type(GameObject go, string text)
    {
        // The extra null check goes through Unity's overloaded equality, which the "is" pattern
        // bypasses. Without a TMP field the legacy InputField is used, and an object with neither
        // throws.
        if (go.GetComponent<TMP_InputField>() is TMP_InputField tmp && tmp != null) tmp.text = text;
        else go.GetComponent<InputField>().text = text;
    }

    // For what a scene wires to pointer and drag events: "x,y" becomes a PointerEventData.
    static void Call(GameObject go, string target, string[] args)
    {
        var parts = target.Split('.');
        // Target is "TypeName.Method": the first component whose simple type name matches, then
        // the first instance method, public or not, with that name and as many parameters as
        // arguments; no match throws InvalidOperationException.
        var component = go.GetComponents<Component>().First(c => c.GetType().Name == parts[0]);
        var method = component.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic).First(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
        // An event-data parameter gets a PointerEventData at the "x,y" argument, so "120,40" gives
        // position (120, 40). Other parameters convert invariantly, so "3" becomes int 3 for an
        // int parameter.
        var values = method.GetParameters().Select((p, i) => typeof(BaseEventData).IsAssignableFrom(p.ParameterType)
            ? new PointerEventData { position = new Vector2(Float(args[i].Split(',')[0]), Float(args[i].Split(',')[1])) }
            : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        method.Invoke(component, values);
    }

    /// <summary>The active objects as an indented tree with their texts and states.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        foreach (var root in Engine.Roots()) Print(root.transform, 0, sb);
        return sb.ToString();
    }

    static void Print(Transform t, int depth, StringBuilder sb)
    {
        var go = t.gameObject;
        // Stops at an inactive object or one under a CanvasGroup whose alpha is 0 or less, hiding
        // its whole subtree.
        if (!go.activeSelf || go.GetComponent<CanvasGroup>() is CanvasGroup g && g != null && g.alpha <= 0) return;
        sb.Append(' ', depth * 2).Append(go.name).Append(Describe(go)).Append('\n');
        // Only active children take part in the run counting below.
        var shown = Children(t).Where(c => c.gameObject.activeSelf).ToArray();
        for (int i = 0; i < shown.Length; i++)
        {
            var child = shown[i];
            int same = 1;
            while (i + same < shown.Length && shown[i + same].name == child.name && Bare(child) && Bare(shown[i + same])) same++;
            // Runs of three or more print once as "name xN" and the loop skips past them; with
            // five bare "Star" children the line reads "Star x5". A run of two prints each object
            // normally.
            if (same > 2) { sb.Append(' ', depth * 2 + 2).Append(child.name).Append(" x").Append(same).Append('\n'); i += same - 1; }
            else Print(child, depth + 1, sb);
        }
    }

    /// <summary>
    /// Bare means no children and nothing for Describe to show, so such siblings look alike on
    /// screen.
    /// </summary>
    static bool Bare(Transform t) { return t.childCount == 0 && Describe(t.gameObject) == ""; }

    static string Describe(GameObject go)
    {
        var s = new StringBuilder();
        // Each component adds its part in component order, so an object with text and a button
        // shows both.
        foreach (var c in go.GetComponents<Component>())
            switch (c)
            {
                case Text x: s.Append(" \"").Append(x.text).Append('"'); break;
                case TMP_Text x: s.Append(" \"").Append(x.text).Append('"'); break;
                case TMP_InputField x: s.Append(" [input \"").Append(x.text).Append("\"]"); break;
                case InputField x: s.Append(" [input \"").Append(x.text).Append("\"]"); break;
                case Toggle x: s.Append(x.isOn ? " [on]" : " [off]"); break;
                // "0.##" drops trailing zeros: 0.5 shows as 0.5, 1 as 1 and 0.333 as 0.33.
                case Slider x: s.Append(" [slider ").Append(x.value.ToString("0.##", CultureInfo.InvariantCulture)).Append(']'); break;
                case Button x: s.Append(x.IsInteractable() ? " [button]" : " [button, disabled]"); break;
                // Images show their sprite name only while enabled and holding a sprite.
                case Image x when x.enabled && x.sprite != null: s.Append(" <").Append(x.sprite.name).Append('>'); break;
                case SpriteRenderer x when x.sprite != null: s.Append(" <").Append(x.sprite.name).Append('>'); break;
                case BoxCollider x when Camera.main != null:
                    var p = Camera.main.WorldToScreenPoint(x.bounds.center);
                    // Screen position of a 3D collider's centre, truncated to pixels, shown only
                    // when the centre lies in front of the main camera (z > 0); this is the
                    // position a "mouse" command can aim at.
                    if (p.z > 0) s.Append(" @").Append((int)p.x).Append(',').Append((int)p.y);
                    break;
                // 2D colliders show their world position in Vector3's default text form.
                case Collider2D x: s.Append(" at ").Append(x.transform.position.ToString()); break;
            }
        return s.ToString();
    }
}
