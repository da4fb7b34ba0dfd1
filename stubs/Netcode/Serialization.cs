// Stand-in for Netcode's serialization (Unity.Netcode): INetworkSerializable values written to and
// read back from a byte buffer, field by field in NetworkSerialize's order.
using System;
using System.IO;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
    }

    public struct BufferSerializerReader : IReaderWriter
    {
    }

    public struct BufferSerializerWriter : IReaderWriter
    {
    }

    public sealed class BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private readonly BinaryReader _reader;
        private readonly BinaryWriter _writer;

        internal BufferSerializer(BinaryReader reader, BinaryWriter writer)
        {
            _reader = reader;
            _writer = writer;
        }

        public bool IsReader => _reader != null;
        public bool IsWriter => _writer != null;

        public void SerializeValue(ref ulong value)
        {
            if (IsReader) value = _reader.ReadUInt64();
            else _writer.Write(value);
        }

        public void SerializeValue(ref float value)
        {
            if (IsReader) value = _reader.ReadSingle();
            else _writer.Write(value);
        }

        public void SerializeValue(ref string value)
        {
            if (IsReader) value = _reader.ReadBoolean() ? _reader.ReadString() : null;
            else
            {
                _writer.Write(value != null);
                if (value != null) _writer.Write(value);
            }
        }

        public void SerializeValue(ref FixedString64Bytes value)
        {
            var text = value.ToString();
            SerializeValue(ref text);
            value = text;
        }

        public void SerializeValue<TEnum>(ref TEnum value) where TEnum : unmanaged, Enum
        {
            if (IsReader) value = (TEnum)Enum.ToObject(typeof(TEnum), _reader.ReadInt64());
            else _writer.Write(Convert.ToInt64(value));
        }

        public void SerializeValue(ref Vector3 value)
        {
            SerializeValue(ref value.x);
            SerializeValue(ref value.y);
            SerializeValue(ref value.z);
        }

        public void SerializeValue(ref Quaternion value)
        {
            SerializeValue(ref value.x);
            SerializeValue(ref value.y);
            SerializeValue(ref value.z);
            SerializeValue(ref value.w);
        }
    }

    internal static class NetworkSerialization
    {
        /// <summary>What the receiving side reads from the bytes that the sending side wrote.</summary>
        internal static object Transmit(INetworkSerializable value)
        {
            using var stream = new MemoryStream();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(null, new BinaryWriter(stream)));
            stream.Position = 0;
            var received = (INetworkSerializable)Activator.CreateInstance(value.GetType());
            received.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BinaryReader(stream), null));
            return received;
        }
    }
}
