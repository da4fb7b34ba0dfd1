// Stand-in for Unity.Collections: FixedString64Bytes, a string of at most 61 UTF-8 bytes.
using System;
using System.Text;

namespace Unity.Collections
{
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        private readonly string _value;

        public FixedString64Bytes(string source)
        {
            if (source != null && Encoding.UTF8.GetByteCount(source) > 61)
            {
                throw new ArgumentException($"'{source}' does not fit in 61 bytes");
            }
            _value = source ?? string.Empty;
        }

        public static implicit operator FixedString64Bytes(string source) => new(source);

        public bool Equals(FixedString64Bytes other) => ToString() == other.ToString();

        public override string ToString() => _value ?? string.Empty;
    }
}
