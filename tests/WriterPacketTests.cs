using System.Text;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer;
using Xunit;

namespace TALDAREN.Tests
{
    /// <summary>
    /// The 64-byte packet rule of every writer job (001 CommandBase): length in byte 0, the sum of the plain
    /// bytes in byte 62, bytes 1..length-1 XORed with the key in byte 63.
    /// </summary>
    public class WriterPacketTests
    {
        [Fact]
        public void HandshakePacketIsEncodedAndOnlyAReplyWithItsChecksumIsAccepted()
        {
            var cmd = new CommandBootShakeHands();
            byte[] output = cmd.GetOutputData();
            Assert.Equal(64, output.Length);
            Assert.Equal(2, output[0]);
            Assert.Equal(0x08, output[1] ^ output[63]);
            Assert.Equal((2 + 0x08) & 0xFF, output[62]);

            byte[] reply = new UsbHidCommunicate(Global.VID, Global.PID).Communicate(output);
            Assert.True(cmd.ParseInputData(null, (byte[])reply.Clone(), new StringBuilder()));
            reply[62] ^= 0x5A;
            Assert.False(cmd.ParseInputData(null, reply, new StringBuilder()));
        }
    }
}
