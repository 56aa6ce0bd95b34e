/*
 * Finds a USB HID device by vendor and product ID through the SetupAPI and HID calls in Winapi,
 * then exchanges fixed-size reports with it. CheckDeviceConnect must run first: FindTheHid
 * enumerates present HID interfaces and sets devPathName and devHandle for the match. StartUsb
 * then reads the report sizes into capabilities; until it runs those sizes are zero, so
 * WriteReport does nothing and ReadReport returns null. UsbSetProtocol and UsbCheckProtocol add
 * and verify a checksum and an XOR mask on 64-byte payloads.
 */
using System;
using System.Runtime.InteropServices;
namespace belmeto
{
    public class Usb
    {
        /// <summary>
        /// With Pack = 2, Marshal.SizeOf gives 6: the 4-byte size field plus the first 2-byte
        /// character of the path. This value is passed as cbSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        internal struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            internal Int32 cbSize;
            internal Int16 devicePath;
        }

        const UInt32 GENERIC_READ = 0x80000000;
        const UInt32 GENERIC_WRITE = 0x40000000;
        const UInt32 FILE_SHARE_READ = 0x00000001;
        const UInt32 FILE_SHARE_WRITE = 0x00000002;
        const int OPEN_EXISTING = 3;

        private int VENDOR_ID;
        private int PRODUCT_ID;

        private SP_DEVINFO_DATA devInfoData;
        private SP_DEVICE_INTERFACE_DATA devInterfaceData;
        private SP_DEVICE_INTERFACE_DETAIL_DATA devInterfaceDetailData;
        private IntPtr devInfoSet;
        private HIDD_ATTRIBUTES devAttributes;
        private HIDP_CAPS capabilities;
        private int preparsedData;
        private int devHandle = -1;
        private string devPathName;

        private bool myDeviceDetected = false;

        public Usb(int vid, int pid)
        {
            devInfoData = new SP_DEVINFO_DATA();
            devInfoData.cbSize = Marshal.SizeOf(devInfoData);

            devInterfaceData = new SP_DEVICE_INTERFACE_DATA();
            devInterfaceData.cbSize = Marshal.SizeOf(devInterfaceData);

            devInterfaceDetailData = new SP_DEVICE_INTERFACE_DETAIL_DATA();
            devInterfaceDetailData.cbSize = Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DETAIL_DATA));

            devAttributes = new HIDD_ATTRIBUTES();
            devAttributes.Size = Marshal.SizeOf(devAttributes);
            VENDOR_ID = vid;
            PRODUCT_ID = pid;
        }

        /// <summary>
        /// Closes the device handle and frees the SetupAPI device list; any exception from
        /// CloseHandle is caught and ignored.
        /// </summary>
        public void Destroy()
        {
            try
            {
                Winapi.CloseHandle(devHandle);
            }
            catch (Exception ex)
            {
                string tem = ex.Message;
            }
            Winapi.SetupDiDestroyDeviceInfoList(devInfoSet);
        }

        private bool FindTheHid(int vendorID, int productID)// 在系统中查找指定的USB设备。
        {
            bool deviceFound = false;

            int result;
            int requiredSize = 0;

            Guid hidguid = new Guid();

            uint searchIndex = 0;
            Winapi.HidD_GetHidGuid(ref hidguid);

            // Lists only present devices that expose the HID interface class. Indexes are tried in
            // turn until SetupDiEnumDeviceInterfaces returns 0.
            devInfoSet = Winapi.SetupDiGetClassDevs(ref hidguid, 0, IntPtr.Zero, DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_DEVICEINTERFACE);
            while (true)
            {
                result = Winapi.SetupDiEnumDeviceInterfaces(devInfoSet, IntPtr.Zero, ref hidguid, searchIndex, ref devInterfaceData);
                if (result == 0)
                {
                    break;
                }

                // The first call passes no buffer and only learns requiredSize for this
                // interface's detail data.
                result = Winapi.SetupDiGetDeviceInterfaceDetail(devInfoSet, ref devInterfaceData,
                    IntPtr.Zero, 0, ref requiredSize,
                    devInfoData);

                //分配一个结构的非托管内存返回其地址。
                IntPtr nonManagedBuffer = Marshal.AllocHGlobal(requiredSize);  //从进程为非托管遥遥领先的分配一块内存。
                //将数据复制到从托管对象到非托管内存指针。
                Marshal.StructureToPtr(devInterfaceDetailData, nonManagedBuffer, false);

                result = Winapi.SetupDiGetDeviceInterfaceDetail(devInfoSet, ref devInterfaceData,
                    nonManagedBuffer,
                    requiredSize, ref requiredSize, devInfoData);
                // The path text starts right after the 4-byte cbSize field; ToInt32 treats the
                // pointer as 32-bit.
                IntPtr pDevicePathName = new IntPtr(nonManagedBuffer.ToInt32() + 4);
                devPathName = Marshal.PtrToStringAuto(pDevicePathName);
                Marshal.FreeHGlobal(nonManagedBuffer);

                //注意：最后一个参数句柄，一定要为0
                devHandle = Winapi.CreateFile(devPathName, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, 0, OPEN_EXISTING, 0, 0);
                // Interfaces that cannot be opened are skipped. An opened one is kept only if its
                // IDs match, so on success devHandle stays open on the found device.
                if (devHandle != -1)
                {
                    result = Winapi.HidD_GetAttributes(devHandle, ref devAttributes);
                    if (result > 0)
                    {
                        if ((devAttributes.VendorID == vendorID) && (devAttributes.ProductID == productID))
                        {
                            deviceFound = true;
                            break;
                        }
                        else
                        {
                            Winapi.CloseHandle(devHandle);
                        }
                    }
                }
                searchIndex += 1;
            }

            Winapi.SetupDiDestroyDeviceInfoList(devInfoSet);

            return deviceFound;
        }

        private void GetDeviceCapabilities()// 取得目标USB设备的兼容性信息。
        {
            Winapi.HidD_GetPreparsedData(devHandle, ref preparsedData);
            // Only capabilities is used later; its report byte lengths include the leading report
            // ID byte.
            Winapi.HidP_GetCaps(preparsedData, ref capabilities);
            byte[] inputButtonCaps = new byte[1024];

            Winapi.HidP_GetValueCaps(HIDP_REPORT_TYPE.HidP_Input, inputButtonCaps, ref capabilities.NumberInputValueCaps, preparsedData);
        }

        public void WriteReport(byte[] outputReportData)
        {
            if (capabilities.OutputReportByteLength == 0)
            {
                return;
            }
            int i = 0;
            uint byteswritten = 0;
            // Byte 0 is report ID 0, and the payload is shifted up by one. With a 65-byte report
            // and a MAX_OUTPUT_DATA_LEN of 64, data[0..63] fill bytes 1..64; a smaller limit
            // leaves the tail zero.
            byte[] outputReport = new byte[capabilities.OutputReportByteLength];
            outputReport[0] = 0;
            for (int j = 1; j < capabilities.OutputReportByteLength; j++)
            {
                i = j - 1;
                if (i >= Global.MAX_OUTPUT_DATA_LEN)
                {
                    break;
                }
                outputReport[j] = outputReportData[i];
            }
            Winapi.WriteFile((IntPtr)devHandle, outputReport, (uint)capabilities.OutputReportByteLength, ref byteswritten, IntPtr.Zero);
        }

        public byte[] ReadReport()// 取得报告。
        {
            bool gotBytes = false;
            byte[] inputReportData = new byte[capabilities.InputReportByteLength];

            if (capabilities.InputReportByteLength > 0)
            {
                uint bytesread = 0;
                //普通IRP
                gotBytes = Winapi.ReadFile((IntPtr)devHandle, inputReportData, (uint)capabilities.InputReportByteLength, ref bytesread, IntPtr.Zero);   //Readfile---调用
            }
            // A failed or skipped read returns null. Otherwise the report ID byte is dropped, so a
            // 65-byte report yields 64 bytes.
            if (gotBytes)
            {
                byte[] tempData = new byte[capabilities.InputReportByteLength - 1];
                Array.ConstrainedCopy(inputReportData, 1, tempData, 0, capabilities.InputReportByteLength - 1);
                return tempData;
            }
            return null;
        }

        public bool CheckDeviceConnect()
        {
            myDeviceDetected = false;
            // The assignment inside the condition stores the search result; after a match the
            // stored vendor and product IDs are zeroed.
            if (myDeviceDetected = FindTheHid(VENDOR_ID, PRODUCT_ID))
            {
                devAttributes.VendorID = 0;
                devAttributes.ProductID = 0;
            }

            return myDeviceDetected;
        }

        public void StartUsb()
        {
            if (myDeviceDetected)
            {
                GetDeviceCapabilities();
                devHandle = Winapi.CreateFile(devPathName, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, 0, OPEN_EXISTING, 0, 0);
            }
        }

        /// <summary>
        /// The buffer must hold at least 64 bytes, with data[0] as the count of leading bytes
        /// covered. The checksum is the wrapping byte sum of data[0..data[0]-1] before masking,
        /// stored at 62. Bytes from index 1 are XORed with a random key from 0 to 254 stored at 63,
        /// while data[0] stays plain. For data[0]=3, data[1]=0x10, data[2]=0x20 and key 0x05, the
        /// sum is 0x33 and the bytes become 0x15 and 0x25.
        /// </summary>
        public void UsbSetProtocol(ref byte[] data)
        {
            byte temp7 = data[0];

            Random r1 = new Random();
            data[63] = (byte)(r1.Next(255));

            for (byte i = 1; i < data[0]; i++)
            {
                temp7 += data[i];
                data[i] ^= data[63];
            }
            data[62] = temp7;
        }

        /// <summary>
        /// Removes the mask in place using the key at 63, then sums the unmasked bytes. For
        /// example, 0x15 and 0x25 with key 0x05 give back 0x10 and 0x20, a sum of 0x33 that matches
        /// data[62]. The buffer is left unmasked whether or not the check passes.
        /// </summary>
        public bool UsbCheckProtocol(ref byte[] data)
        {
            byte temp8 = data[0];
            for (byte i = 1; i < data[0]; i++)
            {
                data[i] ^= data[63];
                temp8 += data[i];
            }

            if (temp8 == data[62])
            {
                return true;
            }
            return false;
        }
    }
}
