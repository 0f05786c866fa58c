// The program's start: the host does Unity's player part for the game's scripts. It registers the scenes,
// loads the first, runs the frames in real time and carries out the commands typed on standard input.
// Args: --php URL, --scene NAME, --data DIR, --server (AutoConnect itself reads -port N).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string php = "http://127.0.0.1:5080/upf/", scene = null, data = Path.Combine(Environment.CurrentDirectory, "upf-data");
        bool server = false;
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--php": php = args[++i]; break;
                case "--scene": scene = args[++i]; break;
                case "--data": data = args[++i]; break;
                case "--server": server = true; break;
            }

        DBmanager.phpRoot = php;
        Engine.DataPath = data;
        Scenes.Register(server);
        Engine.Invoke(() =>
        {
            if (scene == null) SceneManager.LoadScene(0);
            else SceneManager.LoadScene(scene);
        });

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add(null);
        }) { IsBackground = true }.Start();

        while (!Engine.QuitRequested)
        {
            if (!lines.TryTake(out var command)) Host.Frame();
            else if (command == null) Application.Quit();
            else
            {
                Console.WriteLine("> " + command);
                Host.Execute(command);
            }
        }
        return 0;
    }
}
