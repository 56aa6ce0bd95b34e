// Stand-in for the maker's hex-view control library TALDAREN.Forms (not in the first commit).
// The provider edits the caller's List<byte> in place, so edits reach the writer's data lists.
using System;
using System.Collections.Generic;

namespace TALDAREN.Forms
{
    /// <summary>Bits of one data cell; the three name sets are the ones the callers use.</summary>
    public enum BitNumPerData
    {
        Bit8 = 8, BIT_8 = 8, EightBits = 8,
        Bit14 = 14,
        Bit16 = 16, BIT_16 = 16, SixteenBits = 16
    }

    public class DynamicByteProvider : IDisposable
    {
        private List<byte> _bytes;
        private bool _hasChanges;

        public DynamicByteProvider(List<byte> data)
        {
            _bytes = data ?? new List<byte>();
        }

        public List<byte> Bytes { get { return _bytes; } }

        public long Length { get { return _bytes == null ? 0 : _bytes.Count; } }

        public bool HasChanges() { return _hasChanges; }

        internal byte ReadByte(long index) { return _bytes[(int)index]; }

        internal void WriteByte(long index, byte value)
        {
            if (_bytes[(int)index] == value) return;
            _bytes[(int)index] = value;
            _hasChanges = true;
        }

        /// <summary>Drops the reference to the list; the list itself belongs to the caller.</summary>
        public void Dispose() { _bytes = null; }
    }
}
