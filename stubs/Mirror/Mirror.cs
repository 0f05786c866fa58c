// Stand-in for Mirror networking and its kcp2k transport (not available here). No transport: one process
// following Mirror's host-mode rules. Commands and RPCs are plain calls; SyncVar hooks fire when a hooked
// field's value changes, as on a client receiving the sync. StartClient can reach no server from here, so it
// runs as host and spawns the local player. JoinClient is the host-facing call for a second client joining.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        static readonly List<NetworkBehaviour> all = new List<NetworkBehaviour>();
        readonly List<(FieldInfo field, MethodInfo hook, object last)> hooked = new List<(FieldInfo, MethodInfo, object)>();

        static NetworkBehaviour() { Engine.LateFrame += SyncHooks; }

        public NetworkBehaviour()
        {
            all.Add(this);
            foreach (var f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetCustomAttribute<SyncVarAttribute>()?.hook is string hook)
                    hooked.Add((f, GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), f.GetValue(this)));
        }

        public bool isServer { get { return NetworkServer.active; } }
        public bool isLocalPlayer { get { return NetworkManager.localPlayer != null && NetworkManager.localPlayer == gameObject; } }

        static void SyncHooks()
        {
            all.RemoveAll(b => b.destroyed);
            foreach (var b in all.ToList())
            {
                if (b.gameObject.isPrefab) continue;
                for (int i = 0; i < b.hooked.Count; i++)
                {
                    var (field, hook, last) = b.hooked[i];
                    var now = field.GetValue(b);
                    if (Equals(now, last)) continue;
                    b.hooked[i] = (field, hook, now);
                    try { hook.Invoke(b, new[] { last, now }); }
                    catch (TargetInvocationException e) { Engine.LogException(e); }
                }
            }
        }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        internal static readonly List<GameObject> spawned = new List<GameObject>();

        /// <summary>
        /// Unlike Mirror, whose NetworkServer.Spawn needs a NetworkIdentity and sends the object to
        /// connected clients, this stub only adds the object to the spawned list, which StopClient
        /// later destroys.
        /// </summary>
        public static void Spawn(GameObject obj) { spawned.Add(obj); }
    }

    public static class NetworkTime
    {
        /// <summary>
        /// This is Unity's local Time.time, a float widened to double, and not a clock kept in sync
        /// with a server as in Mirror.
        /// </summary>
        public static double time { get { return Time.time; } }
        /// <summary>
        /// Always 0 in this stub, whereas Mirror reports the measured round-trip time to the
        /// server.
        /// </summary>
        public static double rtt { get { return 0; } }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static List<Transform> startPositions = new List<Transform>();
        internal static GameObject localPlayer;

        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        int nextStart;

        void Awake() { singleton = this; }

        void OnDestroy()
        {
            if (singleton != this) return;
            NetworkServer.active = false;
            localPlayer = null;
            NetworkServer.spawned.Clear();
            singleton = null;
        }

        ushort Port { get { return GetComponent<kcp2k.KcpTransport>()?.Port ?? 7777; } }

        public void StartServer()
        {
            NetworkServer.active = true;
            Debug.Log("Server started on port " + Port + " (Mirror stand-in: no transport, clients join in this process)");
        }

        public void StartClient()
        {
            Debug.Log("Client connecting to " + networkAddress + ":" + Port
                + " (Mirror stand-in: no server can be reached from here, running as host)");
            NetworkServer.active = true;
            localPlayer = SpawnPlayer();
        }

        /// <summary>Host-facing: a second client joins; the server spawns its player (not local).</summary>
        public GameObject JoinClient() { return SpawnPlayer(); }

        GameObject SpawnPlayer()
        {
            var start = startPositions.Count > 0 ? startPositions[nextStart++ % startPositions.Count] : transform;
            var player = Instantiate(playerPrefab, start.position, start.rotation);
            NetworkServer.Spawn(player);
            return player;
        }

        public void StopClient()
        {
            foreach (var go in NetworkServer.spawned) if (go != null) Destroy(go);
            NetworkServer.spawned.Clear();
            NetworkServer.active = false;
            localPlayer = null;
            Debug.Log("Client stopped");
        }
    }
}

namespace kcp2k
{
    public class KcpTransport : MonoBehaviour
    {
        public ushort Port = 7777;
    }
}
