/*
 * Builds the request that asks whether the remote user's programming device is attached, and reads
 * the answer. The request is five bytes: VID low and high, PID low and high, then a rolling
 * counter.
 */
using TALDAREN.Socket.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 检测设备是否已连接
    /// </summary>
    public class CommandCheckDeviceConnect : CommandBase
    {
        public CommandCheckDeviceConnect()
        { }

        public override byte[] GetOutputData()
        {
            byte[] output = new byte[5];
            output[0] = (byte)(Global.VID & 0xFF);
            output[1] = (byte)((Global.VID & 0xFF00) >> 8);
            output[2] = (byte)(Global.PID & 0xFF);
            output[3] = (byte)((Global.PID & 0xFF00) >> 8);
            // The counter is post-incremented, so each request carries the next value. Being a
            // byte, it wraps from 255 to 0.
            output[4] = Global.testCheckNum++;
            return output;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, System.Text.StringBuilder log)
        {
            byte[] datas = null;
            if (null != p)
            {
                datas = p.GetBodyDatas(input);
            }
            else
            {
                datas = input;
            }
            // Only a zero in byte 1 of the reply counts as "not connected" and is logged. A null
            // or empty body is treated as connected.
            if (null != datas && datas.Length > 0 && 0 == datas[1])
            {//设备未连接
                log.Append("指定用户的烧写设备未连接!");
                return false;
            }
            return true;
        }
    }
}
