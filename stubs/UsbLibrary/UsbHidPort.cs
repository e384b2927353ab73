// Stand-in for the USB HID library "UsbLibrary" (UsbHidPort, SpecifiedDevice, DataRecievedEventArgs,
// DataRecievedEventHandler) that 001's CUSBInterface calls; no package serves it. Only the members
// CUSBInterface calls are here. It finds the HID device by vendor and product id through Linux hidraw
// (/sys/class/hidraw, /dev/hidrawN); where none is attached (this machine has no USB gateway) it reports
// no device, as the library does when the gateway is unplugged, unless the environment variable
// USB_GATEWAY_STANDIN names host:port of a stand-in device (stubs/Gateway --kind usb): then it connects to it
// over TCP and uses it as the device as hidraw is used: output reports are written as they are (report id
// first), input reports are read as 32 data bytes each, without the report id.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace UsbLibrary
{
    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    /// <summary>The opened HID device: one input/output report at a time.</summary>
    public class SpecifiedDevice : IDisposable
    {
        public string sSerialNumber;
        private readonly Stream hid;

        internal SpecifiedDevice(Stream hid, string serialNumber)
        {
            this.hid = hid;
            sSerialNumber = serialNumber;
        }

        /// <summary>Writes one output report (byte 0 is the report id).</summary>
        public bool SendData(byte[] data)
        {
            try
            {
                hid.Write(data, 0, data.Length);
                hid.Flush();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        internal int Read(byte[] buffer)
        {
            if (hid is FileStream)
                return hid.Read(buffer, 0, buffer.Length);
            // the stand-in device: input reports of 32 bytes, back to back on the stream
            int n = 0, got;
            while (n < 32 && (got = hid.Read(buffer, n, 32 - n)) > 0)
                n += got;
            return n < 32 ? 0 : n;
        }

        public void Dispose()
        {
            hid.Dispose();
        }
    }

    public class UsbHidPort : IDisposable
    {
        private const int SERVICE_CONTROL_STOP = 1;
        private const int SERVICE_CONTROL_SHUTDOWN = 5;

        public int ProductId { get; set; }
        public int VendorId { get; set; }
        public SpecifiedDevice SpecifiedDevice { get; private set; }
        public event DataRecievedEventHandler OnDataRecieved;

        private Thread readThread;

        /// <summary>
        /// Looks for the device with VendorId/ProductId and opens it. sn receives its serial number, and
        /// stays empty when no such device is attached.
        /// </summary>
        public void CheckDevicePresent(bool deviceConnected, ref string sn)
        {
            if (SpecifiedDevice != null)
            {
                sn = SpecifiedDevice.sSerialNumber;
                return;
            }
            const string sysHidraw = "/sys/class/hidraw";
            string wantedId = string.Format(":{0:X8}:{1:X8}", VendorId, ProductId);
            foreach (string dir in Directory.Exists(sysHidraw) ? Directory.GetDirectories(sysHidraw) : new string[0])
            {
                string uevent = Path.Combine(dir, "device", "uevent");
                if (!File.Exists(uevent))
                    continue;
                string id = null, serial = string.Empty;
                foreach (string line in File.ReadAllLines(uevent))
                {
                    if (line.StartsWith("HID_ID="))
                        id = line.Substring(7).ToUpperInvariant();
                    else if (line.StartsWith("HID_UNIQ="))
                        serial = line.Substring(9);
                }
                if (id == null || !id.EndsWith(wantedId))
                    continue;
                Open(new FileStream("/dev/" + Path.GetFileName(dir), FileMode.Open, FileAccess.ReadWrite),
                    serial.Length > 0 ? serial : Path.GetFileName(dir));
                sn = SpecifiedDevice.sSerialNumber;
                return;
            }
            // no such hidraw device: the stand-in device, where one is named
            string standIn = Environment.GetEnvironmentVariable("USB_GATEWAY_STANDIN");
            if (string.IsNullOrEmpty(standIn))
                return;
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(standIn.Split(':')[0], int.Parse(standIn.Split(':')[1]));
            }
            catch (SocketException)
            {
                client.Close();
                return;
            }
            Open(client.GetStream(), standIn);
            sn = standIn;
        }

        private void Open(Stream hid, string serialNumber)
        {
            SpecifiedDevice = new SpecifiedDevice(hid, serialNumber);
            readThread = new Thread(ReadReports) { IsBackground = true };
            readThread.Start();
        }

        private void ReadReports()
        {
            SpecifiedDevice device = SpecifiedDevice;
            byte[] report = new byte[65];
            try
            {
                int n;
                while (device != null && (n = device.Read(report)) > 0)
                {
                    // hidraw gives the report without its id; keep byte 0 as the report id as the library does
                    byte[] data = new byte[n + 1];
                    Array.Copy(report, 0, data, 1, n);
                    DataRecievedEventHandler handler = OnDataRecieved;
                    if (handler != null)
                        handler(this, new DataRecievedEventArgs(data));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Handles a service control code handed on by the service: on stop or shutdown it closes the device
        /// and sets stopService.
        /// </summary>
        public void ParseMessagesServiceAPP(int control, int eventType, bool deviceConnected, ref string error, ref bool stopService)
        {
            if (control == SERVICE_CONTROL_STOP || control == SERVICE_CONTROL_SHUTDOWN)
            {
                UnregisterHandle();
                stopService = true;
            }
        }

        /// <summary>Closes the device; true when one was open.</summary>
        public bool UnregisterHandle()
        {
            SpecifiedDevice device = SpecifiedDevice;
            SpecifiedDevice = null;
            if (device == null)
                return false;
            device.Dispose();
            return true;
        }

        public void Dispose()
        {
            UnregisterHandle();
        }
    }
}
