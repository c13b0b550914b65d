// Stand-in for Unity Netcode for GameObjects (Unity.Netcode, Unity.Netcode.Transports.UTP): one process that is the host.
// StartHost spawns the scene's NetworkObjects, then the player prefab for client 0; calling a ClientRpc or ServerRpc runs
// its body here; ServerRpcParams' sender is client 0. StartClient connects to nothing (no other process hosts).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public struct ClientRpcSendParams
    {
        public ulong[] TargetClientIds;
    }

    public struct ClientRpcParams
    {
        public ClientRpcSendParams Send;
    }

    public interface IReaderWriter
    {
    }

    // In one process nothing crosses a wire: values are handed over as they are.
    public struct BufferSerializer<T> where T : IReaderWriter
    {
        public void SerializeValue<TValue>(ref TValue[] value) where TValue : unmanaged
        {
        }
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsListening { get; private set; }
        /// <summary>
        /// Always the server's id in this stub, even after StartClient; in Netcode a client is
        /// given its id by the server.
        /// </summary>
        public ulong LocalClientId { get { return ServerClientId; } }
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new Dictionary<ulong, NetworkClient>();

        private void Awake()
        {
            Singleton = this;
        }

        private void OnDestroy()
        {
            if (Singleton == (object)this)
            {
                Singleton = null;
            }
        }

        public bool StartHost()
        {
            IsServer = IsClient = IsHost = IsListening = true;
            ConnectedClients[ServerClientId] = new NetworkClient { ClientId = ServerClientId };
            foreach (NetworkObject sceneObject in SceneObjects())
            {
                if (!sceneObject.IsSpawned)
                {
                    sceneObject.Spawn();
                }
            }
            if (NetworkConfig.PlayerPrefab != null)
            {
                GameObject player = Instantiate(NetworkConfig.PlayerPrefab);
                player.GetComponent<NetworkObject>().SpawnAsPlayerObject(ServerClientId);
            }
            return true;
        }

        public bool StartClient()
        {
            IsClient = true;
            return true;
        }

        public void Shutdown()
        {
            // Objects spawned here stay spawned; Netcode despawns them when the host shuts down.
            IsServer = IsClient = IsHost = IsListening = false;
            ConnectedClients.Clear();
        }

        private static List<NetworkObject> SceneObjects()
        {
            List<NetworkObject> found = new List<NetworkObject>();
            foreach (GameObject root in Engine.roots.ToArray())
            {
                found.AddRange(root.GetComponentsInChildren<NetworkObject>(true));
            }
            return found;
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        private static ulong nextId = 1;

        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsPlayerObject { get; private set; }

        public bool IsLocalPlayer
        {
            get { return IsPlayerObject && NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId; }
        }

        public void Spawn(bool destroyWithScene = false)
        {
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
            {
                throw new InvalidOperationException("Only the server can spawn NetworkObjects");
            }
            NetworkObjectId = nextId++;
            IsSpawned = true;
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>())
            {
                try
                {
                    behaviour.OnNetworkSpawn();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            OwnerClientId = clientId;
            IsPlayerObject = true;
            NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject = this;
            Spawn(destroyWithScene);
        }

        public void Despawn(bool destroy = true)
        {
            // This stub neither checks for the server nor calls OnNetworkDespawn, unlike Netcode,
            // whose Despawn throws off the server and notifies each NetworkBehaviour.
            IsSpawned = false;
            if (destroy)
            {
                Destroy(gameObject);
            }
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager { get { return NetworkManager.Singleton; } }

        public NetworkObject NetworkObject { get { return GetComponentInParent<NetworkObject>(); } }

        public bool IsServer { get { return NetworkManager != null && NetworkManager.IsServer; } }

        public bool IsClient { get { return NetworkManager != null && NetworkManager.IsClient; } }

        public bool IsHost { get { return NetworkManager != null && NetworkManager.IsHost; } }

        public bool IsLocalPlayer { get { return NetworkObject != null && NetworkObject.IsLocalPlayer; } }

        public virtual void OnNetworkSpawn()
        {
        }
    }

    public struct NetworkObjectReference : IEquatable<NetworkObjectReference>
    {
        private NetworkObject networkObject;

        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null || !networkObject.IsSpawned)
            {
                throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            }
            this.networkObject = networkObject;
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject)
        {
            return new NetworkObjectReference(networkObject);
        }

        public static implicit operator NetworkObjectReference(GameObject gameObject)
        {
            return new NetworkObjectReference(gameObject == null ? null : gameObject.GetComponent<NetworkObject>());
        }

        public static implicit operator NetworkObject(NetworkObjectReference reference)
        {
            return reference.networkObject;
        }

        public static implicit operator GameObject(NetworkObjectReference reference)
        {
            return reference.networkObject == null ? null : reference.networkObject.gameObject;
        }

        public bool Equals(NetworkObjectReference other)
        {
            return networkObject == other.networkObject;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkObjectReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            return networkObject == null ? 0 : networkObject.NetworkObjectId.GetHashCode();
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        internal Unity.Networking.Transport.Relay.RelayServerData relayServerData;

        public void SetRelayServerData(Unity.Networking.Transport.Relay.RelayServerData serverData)
        {
            relayServerData = serverData;
        }
    }
}
