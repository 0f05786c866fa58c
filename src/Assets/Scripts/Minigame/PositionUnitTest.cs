/*
 * Writes a per-physics-step log of a ship's network time, position and rotation to a file named
 * after the player. Logging waits until the controller has a non-empty pname, and the FixedUpdate
 * that creates the Logger writes nothing.
 */
using UnityEngine;
using Mirror;
using System.IO;

public class PositionUnitTest : NetworkBehaviour {
    Logger logger;

    SpaceshipController _controller;

    void Start () {
        _controller = GetComponent<SpaceshipController>();
    }

    void FixedUpdate () {
        if (logger == null) {
            // init logger
            if (_controller.pname.Length > 0) {
                logger = new Logger(_controller.pname);
            }

            return;
        }

        logger.Log(string.Format(
        "time: {0}, pos: {1}, rot: {2}", NetworkTime.time, transform.position, transform.rotation
        ));
    }
}

public class Logger {
    string name;
    public string Name {
        get => name;
    }

    public string FileLocation {
        get => Application.dataPath + "/" + ToFileName(name) + ".log";
    }

    /// <summary>
    /// Replaces slashes and characters the OS forbids in file names with underscores, so a/b
    /// becomes a_b.
    /// </summary>
    static string ToFileName (string value) {
        char[] chars = value.ToCharArray();
        char[] invalid = Path.GetInvalidFileNameChars();
        for (int i = 0; i < chars.Length; i++) {
            if (chars[i] == '/' || chars[i] == '\\' || System.Array.IndexOf(invalid, chars[i]) >= 0) {
                chars[i] = '_';
            }
        }
        return new string(chars);
    }

    public Logger (string _name) {
        name = _name;

        // check if file exists, if so delete
        if (File.Exists(FileLocation)) {
            File.Delete(FileLocation);
        }

        // create file
        File.WriteAllText(FileLocation, string.Format(
            "[{0}]Log Created\n", System.DateTime.Now
        ));
        Debug.Log("Logger initiated at " + FileLocation);

    }

    public void Log (string newData) {
        File.AppendAllText(FileLocation, newData + "\n");
    }
}
