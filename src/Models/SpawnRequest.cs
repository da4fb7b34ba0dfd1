/*
 * Describes a request to spawn a prefab by name, with position, rotation, visibility and the
 * requesting client. NetworkSerialize uses the same call order to read and to write, so sender and
 * receiver must agree on this field order.
 */
using Enums;
using Unity.Netcode;
using UnityEngine;

namespace Models
{
    public class SpawnRequest : INetworkSerializable
    {
        public string prefabName;
        public Vector3 position;
        public Quaternion rotation;
        public SpawnVisibility visibility;
        public ulong requesterId;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Any new field needs its own SerializeValue call placed here in order.
            serializer.SerializeValue(ref prefabName);
            serializer.SerializeValue(ref position);
            serializer.SerializeValue(ref rotation);
            serializer.SerializeValue(ref visibility);
            serializer.SerializeValue(ref requesterId);
        }
    }
}
