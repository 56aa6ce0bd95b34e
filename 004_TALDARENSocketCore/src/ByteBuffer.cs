using System;

namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// 接收缓存: 写入位置之后追加数据, 读取位置之前的数据可丢弃 (丢弃后未读数据移到开头)
    /// </summary>
    public class ByteBuffer
    {
        private int _readerIndex, _writerIndex, _markWriter;

        public byte[] Buf { get; private set; }

        public ByteBuffer(int capacity)
        {
            Buf = new byte[capacity];
        }

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(capacity);
        }

        public void Clear()
        {
            _readerIndex = _writerIndex = _markWriter = 0;
        }

        public void WriteBytes(byte[] src, int offset, int len)
        {
            if (_writerIndex + len > Buf.Length)
            {
                byte[] buf = new byte[Math.Max(Buf.Length * 2, _writerIndex + len)];
                Array.Copy(Buf, buf, _writerIndex);
                Buf = buf;
            }
            Array.Copy(src, offset, Buf, _writerIndex, len);
            _writerIndex += len;
        }

        public void MarkWriterIndex() { _markWriter = _writerIndex; }

        public int GetMarkWriterIndex() { return _markWriter; }

        public void MarkReaderIndex() { }

        public byte[] ReadBytes(int len)
        {
            byte[] bytes = new byte[len];
            Array.Copy(Buf, _readerIndex, bytes, 0, len);
            _readerIndex += len;
            return bytes;
        }

        public void DiscardReadBytes()
        {
            Array.Copy(Buf, _readerIndex, Buf, 0, _writerIndex - _readerIndex);
            _writerIndex -= _readerIndex;
            _markWriter = Math.Max(0, _markWriter - _readerIndex);
            _readerIndex = 0;
        }
    }
}
