using System;
using Enums;
using Unity.Collections;
using Unity.Netcode;

namespace Models
{
    /// <summary>
    /// A player's lobby entry, held in the synchronised lobby list; the fields are written and read
    /// in the order below.
    /// </summary>
    public struct PlayerData : INetworkSerializable, IEquatable<PlayerData>
    {
        public FixedString64Bytes PlayerId;
        public PlayerRole PlayerRole;
        public ulong ClientId;
        public GameTeam Team;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref PlayerId);
            serializer.SerializeValue(ref PlayerRole);
            serializer.SerializeValue(ref ClientId);
            serializer.SerializeValue(ref Team);
        }

        public bool Equals(PlayerData other)
        {
            return PlayerId.Equals(other.PlayerId) && PlayerRole == other.PlayerRole && ClientId == other.ClientId
                   && Team == other.Team;
        }
    }
}
