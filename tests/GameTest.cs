// Test-only: each test starts the engine clean, with its own backend stand-in on a free port, and drives the
// game through the host's own scenes and commands, stepping frames of 1/60 s.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Backend;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    static readonly TextWriter console = Console.Out;
    static readonly HttpClient http = new HttpClient();
    /// <summary>
    /// Port 0 lets the backend take any free port.
    /// </summary>
    protected readonly BackendServer backend = new BackendServer(0);
    protected readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Each test gets its own data folder, removed in Dispose.
    /// </summary>
    protected readonly string data = Path.Combine(Path.GetTempPath(), "upf-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Engine.Reset();
        // Static fields of the game are reset between tests. Value types are reset to their
        // default, lists and UnityEvents get new empty instances, and everything else is set to
        // null. Constants and readonly fields are skipped. phpRoot is skipped because it is set
        // just below.
        foreach (var type in typeof(DBmanager).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsLiteral && !f.IsInitOnly && f.Name != "phpRoot")
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType)
                        : typeof(IList).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(UnityEngine.Events.UnityEvent)
                            ? Activator.CreateInstance(f.FieldType) : null);
        // A fixed seed keeps random choices the same from run to run.
        UnityEngine.Random.InitState(7);
        backend.Start();
        DBmanager.phpRoot = "http://127.0.0.1:" + backend.Port + "/upf/";
        Engine.DataPath = data;
        // With RealTime off, "wait" steps simulated frames instead of sleeping.
        Host.RealTime = false;
        Scenes.Register();
        // Console output goes to Log so tests can check game messages. Dispose restores it.
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Engine.Reset();
        backend.Dispose();
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    /// <summary>Carries out host commands, as a person types them.</summary>
    protected void Run(params string[] commands) { foreach (var c in commands) Host.Execute(c); }

    protected void Load(string scene)
    {
        Engine.Invoke(() => SceneManager.LoadScene(scene));
        Run("wait 0.2");
    }

    protected static GameObject Find(string path) { return Host.Find(path); }
    protected static string Text(string path) { return Find(path).GetComponent<TMP_Text>()?.text ?? Find(path).GetComponent<Text>().text; }
    /// <summary>
    /// Find throws ArgumentException for a missing path, which counts as not shown.
    /// </summary>
    protected static bool Shown(string path) { try { return Find(path) != null; } catch (ArgumentException) { return false; } }
    protected string Log { get { return log.ToString(); } }

    /// <summary>A page of the backend stand-in, as the middleware's own client would post it.</summary>
    protected static string Post(string page, string fields)
    {
        var content = new StringContent(fields, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
        return http.PostAsync(DBmanager.phpRoot + page, content).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>The buildings JSON of an account that owns every building the base scene places.</summary>
    protected const string Owned = "[{\"id\":\"Main Hall\"},{\"id\":\"Metal Mine\"},{\"id\":\"Rocket Repair\"}]";

    /// <summary>The account's fields as login.php answers them (index 1 coins ... 14 penta kills).</summary>
    protected static string[] Account(string name) { return Post("login.php", "name=" + name + "&password=secret1").Split('\t'); }

    /// <summary>The screen point of a world position, as "x,y".</summary>
    protected static string Point(Vector3 world)
    {
        var p = Camera.main.WorldToScreenPoint(world);
        // Pixel coordinates are truncated to whole numbers.
        return (int)p.x + "," + (int)p.y;
    }

    /// <summary>A tap on a 3D object, as the world input panel's pointer events send it.</summary>
    protected void Tap(string name)
    {
        var at = Point(Find(name).GetComponent<BoxCollider>().bounds.center);
        Run("call WorldInput WorldItemSelector.OnPointerDown " + at, "call WorldInput WorldItemSelector.OnPointerUp " + at, "wait 0.1");
    }

    /// <summary>An account on the backend, logged in through the Login scene with remember me.</summary>
    protected void LoginAs(string name, string fields = "")
    {
        Post("register.php", "name=" + name + "&password=secret1");
        foreach (var pair in fields.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var field = pair.Split('=')[0];
            // Two fields are posted to pages with other names. Every other field's page is
            // set_<field>.php.
            var page = field == "skins" ? "skins_purchased" : field == "expPass" ? "expPassCollected" : field;
            Post("set_" + page + ".php", "name=" + name + "&" + pair);
        }
        Load("Login");
        Run("type login_username " + name, "type login_password secret1", "toggle rememberMe on", "click loginBtn", "wait 1");
    }
}
