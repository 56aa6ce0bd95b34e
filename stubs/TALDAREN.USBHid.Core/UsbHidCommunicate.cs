// Stand-in for the maker's USB-HID library (not in the first commit) and the writer hardware:
// the two ways the parts reach the writer, both talking to the one SimulatedWriter.
namespace TALDAREN.USBHid.Core
{
    /// <summary>One HID device by VID/PID; each Communicate writes one 64-byte report and reads the answer.</summary>
    public class UsbHidCommunicate
    {
        private readonly ushort _vid, _pid;

        public UsbHidCommunicate(ushort vid, ushort pid) { _vid = vid; _pid = pid; }

        public static bool IsConnected(ushort vid, ushort pid) { return SimulatedWriter.IsAttached(vid, pid); }

        public bool ConnectDevice() { return IsConnected(_vid, _pid); }

        /// <summary>Returns the 64-byte answer, or null when the device is absent or the report is not 64 bytes.</summary>
        public byte[] Communicate(byte[] output)
        {
            if (output == null || output.Length != 64 || !ConnectDevice()) return null;
            return SimulatedWriter.Transfer(output, _vid, _pid);
        }
    }

    /// <summary>hidapi-style calls on one opened device.</summary>
    public static class NativeMethods
    {
        private static ushort _vid, _pid;
        private static byte[] _reply;
        private static bool _opened;

        /// <summary>0 = opened.</summary>
        public static int OpenHid(ushort vid, ushort pid)
        {
            _opened = SimulatedWriter.IsAttached(vid, pid);
            _vid = vid; _pid = pid; _reply = null;
            return _opened ? 0 : -1;
        }

        public static int WriteHid(byte[] buf, uint len)
        {
            _reply = null;
            if (!_opened || !SimulatedWriter.IsAttached(_vid, _pid) || buf == null || len != 64 || buf.Length < 64) return -1;
            _reply = SimulatedWriter.Transfer((byte[])buf.Clone(), _vid, _pid);
            return (int)len;
        }

        /// <summary>-1 = nothing to read; else the bytes copied.</summary>
        public static int ReadHid(byte[] buf, uint len)
        {
            if (_reply == null) return -1;
            int n = (int)System.Math.Min(len, (uint)_reply.Length);
            System.Array.Copy(_reply, buf, n);
            _reply = null;
            return n;
        }

        /// <summary>The simulated writer answers at once, so reads never wait either way.</summary>
        public static int SetNonblockingHid(int nonblock) { return 0; }
    }
}
