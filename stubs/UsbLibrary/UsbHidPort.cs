// Stand-in for the USB HID library "UsbLibrary" (UsbHidPort, SpecifiedDevice, DataRecievedEventArgs,
// DataRecievedEventHandler) that 001's CUSBInterface calls; no package serves it. Only the members
// CUSBInterface calls are here. It finds the HID device by vendor and product id through Linux hidraw
// (/sys/class/hidraw, /dev/hidrawN); where none is attached (this machine has no USB gateway) it reports
// no device, as the library does when the gateway is unplugged.
using System;
using System.IO;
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
        private readonly FileStream hid;

        internal SpecifiedDevice(FileStream hid, string serialNumber)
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
            return hid.Read(buffer, 0, buffer.Length);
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
            if (!Directory.Exists(sysHidraw))
                return;
            string wantedId = string.Format(":{0:X8}:{1:X8}", VendorId, ProductId);
            foreach (string dir in Directory.GetDirectories(sysHidraw))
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
                FileStream hid = new FileStream("/dev/" + Path.GetFileName(dir), FileMode.Open, FileAccess.ReadWrite);
                SpecifiedDevice = new SpecifiedDevice(hid, serial.Length > 0 ? serial : Path.GetFileName(dir));
                readThread = new Thread(ReadReports) { IsBackground = true };
                readThread.Start();
                sn = SpecifiedDevice.sSerialNumber;
                return;
            }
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
