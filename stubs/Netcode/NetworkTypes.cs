// Stand-in for Netcode's lists, prefab lists and RPC declarations (Unity.Netcode). An RPC is a
// plain method here: a call runs at once in this process, whatever its target.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkList<T> : IEnumerable<T> where T : IEquatable<T>
    {
        private readonly List<T> _items = new();

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        public void Add(T item) => _items.Add(item);

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NetworkPrefab
    {
        public GameObject Prefab;
    }

    public class NetworkPrefabsList : ScriptableObject
    {
        private readonly List<NetworkPrefab> _prefabList = new();

        public IReadOnlyList<NetworkPrefab> PrefabList => _prefabList;

        public void Add(NetworkPrefab networkPrefab) => _prefabList.Add(networkPrefab);
    }

    public enum SendTo
    {
        Server
    }

    public enum RpcInvokePermission
    {
        Server,
        Owner,
        Everyone
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target)
        {
        }

        public RpcInvokePermission InvokePermission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    public struct RpcParams
    {
        public RpcReceiveParams Receive;
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct ClientRpcParams
    {
        public ClientRpcSendParams Send;
    }

    public struct ClientRpcSendParams
    {
        public IReadOnlyList<ulong> TargetClientIds;
    }
}
