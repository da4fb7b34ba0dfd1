/*
 * Carries an owner client id and a player id over the network, serializing both fields in the same
 * order for reading and writing.
 */
using Unity.Netcode;

namespace Models
{
    public class PlayerInfoArgs : INetworkSerializable
    {
       public ulong OwnerClientId;
       public string PlayerId;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref OwnerClientId);
            serializer.SerializeValue(ref PlayerId);
        }
    }
}
