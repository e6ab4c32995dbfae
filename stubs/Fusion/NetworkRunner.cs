// Stand-in for Photon Fusion's runner and network objects. One process is one machine. A Host opens its session
// on a loopback TCP port (GAME_PORT, default 27015) and is server and state authority of every object; a Client
// connects to that port and is given a player. Nothing else crosses: state is not replicated. As in Fusion, the
// runner is running before StartGame's task completes: the task completes once the start scene has loaded.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class NetworkObject : MonoBehaviour
    {
        [NonSerialized] public NetworkId Id;
        [NonSerialized] internal NetworkRunner runner;
        [NonSerialized] internal PlayerRef inputAuthority;
        public NetworkRunner Runner => runner;
        public PlayerRef InputAuthority => inputAuthority;
        public bool IsValid => Id.IsValid && runner != null && this;
        public bool HasStateAuthority => runner != null && runner.IsServer;
        public bool HasInputAuthority => runner != null && inputAuthority.IsRealPlayer && inputAuthority == runner.LocalPlayer;
        public void AssignInputAuthority(PlayerRef player) => inputAuthority = player;
    }

    public abstract class SimulationBehaviour : MonoBehaviour
    {
        [NonSerialized] internal NetworkRunner runner;
        public NetworkRunner Runner => runner;
        public virtual void FixedUpdateNetwork() { }
    }

    public abstract class NetworkBehaviour : SimulationBehaviour
    {
        [NonSerialized] internal NetworkObject networkObject;
        public NetworkObject Object => networkObject;
        public bool HasStateAuthority => networkObject != null && networkObject.HasStateAuthority;
        public bool HasInputAuthority => networkObject != null && networkObject.HasInputAuthority;
        public virtual void Spawned() { }
        public virtual void Despawned(NetworkRunner runner, bool hasState) { }

        /// <summary>Also shows the [Networked] flags that are set (fallen, cutting, cooked ...), as Fusion's inspector shows networked state.</summary>
        internal override string Describe()
        {
            var flags = GetType().GetProperties().Where(p => p.PropertyType == typeof(bool) && p.IsDefined(typeof(NetworkedAttribute), false) && (bool)p.GetValue(this)).Select(p => p.Name).ToList();
            return flags.Count == 0 ? base.Describe() : (base.Describe() ?? GetType().Name) + " " + string.Join(" ", flags);
        }

        /// <summary>
        /// Only the local player's own input, on the object it has input authority over, is found
        /// here; in Fusion the host also gets each client's input for that client's objects.
        /// </summary>
        public bool GetInput<T>(out T input) where T : struct, INetworkInput
        {
            input = default;
            return HasInputAuthority && runner.localInput != null && runner.localInput.TryGet(out input);
        }
    }

    public class NetworkTransform : NetworkBehaviour
    {
        public bool SyncParent = true;
        /// <summary>
        /// Only the transform is set here; Fusion's Teleport also keeps interpolation from blending
        /// in from the old position.
        /// </summary>
        public void Teleport(Vector3? position = null, Quaternion? rotation = null)
        {
            if (position.HasValue) transform.position = position.Value;
            if (rotation.HasValue) transform.rotation = rotation.Value;
        }
    }

    public class NetworkRunner : MonoBehaviour
    {
        public enum States { Starting, Running, Shutdown }

        public static int Port => int.TryParse(Environment.GetEnvironmentVariable("GAME_PORT"), out var p) ? p : 27015;

        public bool ProvideInput;
        [NonSerialized] public bool IsRunning;
        [NonSerialized] public bool IsServer;
        /// <summary>
        /// Always true here, as ticks are never resimulated; in Fusion a client re-running
        /// predicted ticks sees false.
        /// </summary>
        public bool IsForward => true;
        [NonSerialized] public States State;
        public PlayerRef LocalPlayer { get; private set; }
        public float DeltaTime => Engine.Step;
        public IEnumerable<PlayerRef> ActivePlayers => players.ToList();

        readonly List<PlayerRef> players = new List<PlayerRef>();
        readonly List<INetworkRunnerCallbacks> callbacks = new List<INetworkRunnerCallbacks>();
        readonly List<NetworkObject> objects = new List<NetworkObject>();
        readonly List<NetworkBehaviour> behaviours = new List<NetworkBehaviour>();
        readonly Dictionary<PlayerRef, NetworkObject> playerObjects = new Dictionary<PlayerRef, NetworkObject>();
        readonly ConcurrentQueue<(bool joined, PlayerRef player)> events = new ConcurrentQueue<(bool, PlayerRef)>();
        internal NetworkInput localInput;
        uint nextId = 1;
        int nextPlayer = 2;
        string session;
        TcpListener listener;
        TcpClient connection;
        TaskCompletionSource<StartGameResult> started;

        public Task<StartGameResult> StartGame(StartGameArgs args)
        {
            var fail = new StartGameResult { Ok = false, ShutdownReason = ShutdownReason.Error };
            try
            {
                if (args.GameMode == GameMode.Host)
                {
                    listener = new TcpListener(IPAddress.Loopback, Port);
                    listener.Start();
                    session = args.SessionName;
                    IsServer = true;
                    LocalPlayer = new PlayerRef(1);
                    new Thread(AcceptLoop) { IsBackground = true }.Start();
                }
                else
                {
                    connection = new TcpClient();
                    if (!connection.ConnectAsync(IPAddress.Loopback, Port).Wait(3000))
                        return Task.FromResult(new StartGameResult { ShutdownReason = ShutdownReason.ConnectionTimeout });
                    var stream = connection.GetStream();
                    var writer = new StreamWriter(stream) { AutoFlush = true };
                    writer.WriteLine("JOIN " + args.SessionName);
                    string reply = new StreamReader(stream).ReadLine() ?? "";
                    if (!reply.StartsWith("OK "))
                    {
                        connection.Close();
                        return Task.FromResult(new StartGameResult { ShutdownReason = ShutdownReason.GameNotFound });
                    }
                    IsServer = false;
                    LocalPlayer = new PlayerRef(int.Parse(reply.Substring(3)));
                }
            }
            catch (Exception e) when (e is SocketException || e.InnerException is SocketException || e is IOException)
            {
                fail.ShutdownReason = args.GameMode == GameMode.Host ? ShutdownReason.Error : ShutdownReason.ConnectionRefused;
                listener?.Stop();
                return Task.FromResult(fail);
            }
            players.Add(LocalPlayer);
            IsRunning = true;
            State = States.Running;
            DontDestroyOnLoad(gameObject);
            Engine.NetworkStep += Tick;
            SceneManager.sceneLoaded += OnSceneLoaded;
            started = new TaskCompletionSource<StartGameResult>();
            SceneManager.LoadScene(args.Scene.AsIndex);
            return started.Task;
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One joining machine: answers with its player, then reports it gone when the connection closes.</summary>
        void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                var writer = new StreamWriter(stream) { AutoFlush = true };
                if (reader.ReadLine() != "JOIN " + session) { writer.WriteLine("NOSESSION"); client.Close(); return; }
                var player = new PlayerRef(Interlocked.Increment(ref nextPlayer) - 1);
                writer.WriteLine("OK " + player.PlayerId);
                events.Enqueue((true, player));
                while (reader.ReadLine() != null) { }
                events.Enqueue((false, player));
            }
            catch (IOException) { }
        }

        /// <summary>
        /// This Shutdown takes no arguments and leaves the runner's GameObject in place, unlike
        /// Fusion's, which destroys it by default; callbacks always receive ShutdownReason.Ok.
        /// </summary>
        public Task Shutdown()
        {
            if (!IsRunning) return Task.CompletedTask;
            IsRunning = false;
            State = States.Shutdown;
            listener?.Stop();
            connection?.Close();
            Engine.NetworkStep -= Tick;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            foreach (var cb in Callbacks()) cb.OnShutdown(this, ShutdownReason.Ok);
            return Task.CompletedTask;
        }

        void OnDestroy() => Shutdown();

        public void AddCallbacks(params INetworkRunnerCallbacks[] cbs) { foreach (var cb in cbs) if (!callbacks.Contains(cb)) callbacks.Add(cb); }
        public void RemoveCallbacks(params INetworkRunnerCallbacks[] cbs) { foreach (var cb in cbs) callbacks.Remove(cb); }
        List<INetworkRunnerCallbacks> Callbacks() => callbacks.Where(cb => !(cb is UnityEngine.Object o) || o).ToList();

        void Tick()
        {
            while (events.TryDequeue(out var e))
            {
                if (e.joined) players.Add(e.player); else players.Remove(e.player);
                foreach (var cb in Callbacks())
                    if (e.joined) cb.OnPlayerJoined(this, e.player); else cb.OnPlayerLeft(this, e.player);
            }
            objects.RemoveAll(o => !o);
            behaviours.RemoveAll(b => !b);
            localInput = null;
            if (ProvideInput)
            {
                localInput = new NetworkInput();
                foreach (var cb in Callbacks()) cb.OnInput(this, localInput);
            }
            foreach (var b in behaviours.ToList())
                if (b && b.isActiveAndEnabled && b.networkObject.IsValid) b.FixedUpdateNetwork();
        }

        /// <summary>After every scene load the scene's own network objects are spawned, then OnSceneLoadDone.</summary>
        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var sceneObjects = FindObjectsOfType<NetworkObject>().Where(o => !o.Id.IsValid).ToList();
            Attach(sceneObjects, PlayerRef.None);
            foreach (var cb in Callbacks()) cb.OnSceneLoadDone(this);
            started.TrySetResult(new StartGameResult { Ok = true, ShutdownReason = ShutdownReason.Ok });
        }

        void Attach(List<NetworkObject> spawnedObjects, PlayerRef inputAuthority)
        {
            var spawnedBehaviours = new List<NetworkBehaviour>();
            foreach (var no in spawnedObjects)
            {
                no.Id = new NetworkId { Raw = nextId++ };
                no.runner = this;
                no.inputAuthority = inputAuthority;
                objects.Add(no);
                foreach (var nb in no.GetComponentsInChildren<NetworkBehaviour>(true))
                    if (nb.GetComponentInParent<NetworkObject>() == no) { nb.networkObject = no; nb.runner = this; spawnedBehaviours.Add(nb); }
            }
            behaviours.AddRange(spawnedBehaviours);
            foreach (var nb in spawnedBehaviours) if (nb) nb.Spawned();
        }

        public NetworkObject Spawn(GameObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null)
        {
            if (prefab == null) return null;
            GameObject go = Instantiate(prefab, position ?? prefab.transform.position, rotation ?? prefab.transform.rotation);
            var spawned = go.GetComponentsInChildren<NetworkObject>(true).ToList();
            Attach(spawned, inputAuthority ?? PlayerRef.None);
            return go.GetComponent<NetworkObject>();
        }

        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null) =>
            Spawn(prefab.gameObject, position, rotation, inputAuthority);

        public void Despawn(NetworkObject no)
        {
            if (!no || !objects.Contains(no)) return;
            foreach (var nested in no.GetComponentsInChildren<NetworkObject>(true))
            {
                objects.Remove(nested);
                foreach (var nb in behaviours.Where(b => b.networkObject == nested).ToList())
                {
                    behaviours.Remove(nb);
                    nb.Despawned(this, false);
                }
                nested.Id = default;
            }
            Destroy(no.gameObject);
        }

        public NetworkObject FindObject(NetworkId id) => id.IsValid ? objects.FirstOrDefault(o => o && o.Id == id) : null;

        public NetworkObject GetPlayerObject(PlayerRef player) =>
            playerObjects.TryGetValue(player, out var o) && o && o.IsValid ? o : null;

        public void SetPlayerObject(PlayerRef player, NetworkObject obj) => playerObjects[player] = obj;
    }
}
