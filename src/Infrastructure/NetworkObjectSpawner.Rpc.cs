using Enums;
using Models;
using Unity.Netcode;

namespace Infrastructure
{
    public partial class NetworkObjectSpawner
    {
        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
        private void RequestSpawnServerRpc(SpawnRequest request)
        {
            HandleSpawnRequest(request);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
        private void RequestSpawnPlayerServerRpc(ulong requesterId, PlayerRole playerRole, GameTeam team)
        {
            SpawnPlayer(requesterId, playerRole, team);
        }
    }
}
