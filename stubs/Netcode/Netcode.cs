// Stand-in for Unity Netcode: this machine's network role, its connection data and the approval of a
// connecting client.
using UnityEngine;

namespace Unity.Netcode;

public class NetworkManager : MonoBehaviour
{
    public NetworkManager() => Singleton = this;

    public static NetworkManager Singleton { get; private set; }

    public NetworkConfig NetworkConfig { get; } = new();
    public ulong LocalClientId { get; set; }
    public bool IsServer { get; set; }

    public struct ConnectionApprovalRequest
    {
        public ulong ClientNetworkId;
        public byte[] Payload;
    }

    public class ConnectionApprovalResponse
    {
        public bool Approved;
        public string Reason;
    }
}

public class NetworkConfig
{
    public byte[] ConnectionData = [];
}

public class NetworkBehaviour : MonoBehaviour
{
    public bool IsServer => NetworkManager.Singleton.IsServer;
}
