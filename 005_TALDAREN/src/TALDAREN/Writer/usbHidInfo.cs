/*
 * Holds a USB HID device's vendor ID, product ID and hardware byte.
 */
using System;

namespace TALDAREN.Writer
{
    public class UsbHidInfo
    {
        public UInt16 VID { get; set; }
        public UInt16 PID { get; set; }
        public byte Hardware { get; set; }
    }
}
