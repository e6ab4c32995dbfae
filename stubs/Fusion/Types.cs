// Stand-in for Photon Fusion's small types: ids, players, inputs, attributes, networked collections and the
// callback interface. [Networked] properties are plain properties here and an [Rpc] method is a plain call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fusion
{
    public struct PlayerRef
    {
        public int PlayerId { get; }
        public PlayerRef(int id) { PlayerId = id; }
        public static PlayerRef None => default;
        public bool IsRealPlayer => PlayerId > 0;
        public override bool Equals(object o) => o is PlayerRef p && PlayerId == p.PlayerId;
        public override int GetHashCode() => PlayerId;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.PlayerId == b.PlayerId;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.PlayerId != b.PlayerId;
        public override string ToString() => PlayerId > 0 ? $"[Player:{PlayerId}]" : "[Player:None]";
    }

    public struct NetworkId
    {
        public uint Raw;
        public bool IsValid => Raw != 0;
        public override bool Equals(object o) => o is NetworkId n && Raw == n.Raw;
        public override int GetHashCode() => (int)Raw;
        public static bool operator ==(NetworkId a, NetworkId b) => a.Raw == b.Raw;
        public static bool operator !=(NetworkId a, NetworkId b) => a.Raw != b.Raw;
        public override string ToString() => $"[Id:{Raw}]";
    }

    public interface INetworkInput { }

    public sealed class NetworkInput
    {
        internal object data;
        public void Set<T>(T input) where T : struct, INetworkInput => data = input;
        /// <summary>
        /// Only input stored by Set as exactly type T is found; after a Set of another type, TryGet
        /// gives false and a default value.
        /// </summary>
        internal bool TryGet<T>(out T input) where T : struct, INetworkInput
        {
            if (data is T t) { input = t; return true; }
            input = default;
            return false;
        }
    }

    public enum RpcSources { StateAuthority = 1, InputAuthority = 2, All = 7 }
    public enum RpcTargets { StateAuthority = 1, All = 7 }
    public enum RpcChannel { Reliable }
    public struct RpcInfo { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        public RpcAttribute(RpcSources sources, RpcTargets targets) { }
        public RpcChannel Channel { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)] public sealed class NetworkedAttribute : Attribute { }
    /// <summary>
    /// The length is ignored here; in Fusion it sets how many elements a networked string or
    /// collection can hold.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)] public sealed class CapacityAttribute : Attribute { public CapacityAttribute(int length) { } }

    public struct _16 { }

    /// <summary>
    /// Any length of string is kept here, whereas Fusion's NetworkString holds at most as many
    /// characters as its size type names.
    /// </summary>
    public struct NetworkString<TSize> where TSize : struct
    {
        readonly string value;
        public NetworkString(string value) { this.value = value; }
        public static implicit operator NetworkString<TSize>(string s) => new NetworkString<TSize>(s);
        public override string ToString() => value ?? "";
    }

    /// <summary>Fusion's weaver backs this with the object's state; here it is a plain array of its own.</summary>
    public struct NetworkArray<T> : IEnumerable<T>
    {
        readonly T[] items;
        public NetworkArray(int length) { items = new T[length]; }
        public int Length => items?.Length ?? 0;
        public T Set(int index, T value) => items[index] = value;
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum GameMode { Host, Client }
    public enum ShutdownReason { Ok, Error, GameNotFound, ConnectionRefused, ConnectionTimeout }

    public struct SceneRef
    {
        public int AsIndex { get; private set; }
        public static SceneRef FromIndex(int index) => new SceneRef { AsIndex = index };
    }

    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public SceneRef Scene;
        public NetworkSceneManagerDefault SceneManager;
    }

    public class StartGameResult
    {
        public bool Ok { get; internal set; }
        public ShutdownReason ShutdownReason { get; internal set; }
    }

    /// <summary>Fusion's default scene manager; scene loading is done by the runner here.</summary>
    public class NetworkSceneManagerDefault : UnityEngine.MonoBehaviour { }

    public class SimulationMessagePtr { }
    public class SessionInfo { }
    public class HostMigrationToken { }
    public static class NetworkRunnerCallbackArgs { public class ConnectRequest { } }

    /// <summary>The callbacks the runner raises: input polling, players joining and leaving, scene loads, shutdown.</summary>
    public interface INetworkRunnerCallbacks
    {
        void OnInput(NetworkRunner runner, NetworkInput input);
        void OnPlayerJoined(NetworkRunner runner, PlayerRef player);
        void OnPlayerLeft(NetworkRunner runner, PlayerRef player);
        void OnSceneLoadDone(NetworkRunner runner);
        void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason);
    }
}

namespace Fusion.Sockets
{
    public struct NetAddress { }
    public enum NetConnectFailedReason { }
    public enum NetDisconnectReason { }
    public struct ReliableKey { }
}
