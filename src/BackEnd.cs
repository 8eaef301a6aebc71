/*
 * Keeps one BackEnd object, made on the first read of Instance, holding lists of HID and serial
 * devices and details of a connected device. GetListofDevices refills ListOfDevices of that object
 * with local HID devices whose vendor ID is 0x2150 and whose product ID appears in
 * SerialComms.PID.
 */
using CommonModule;
using HidSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Windows;
using System.Threading;
using System.Security.Permissions;
using System.Runtime.InteropServices.ComTypes;

namespace BackEnd {
    public class BackEnd {
        private static BackEnd instance;
        public Thread USBListenThread;
        public List<HidDevice> ListOfDevices { get; set; } = new List<HidDevice>();

        public List<ComPort> ListOfSerialDevices { get; set; } = new List<ComPort>();

        public List<SerialPort> ListOfSerialPorts { get; set; } = new List<SerialPort>();

        /// <summary>
        /// The private constructor leaves Instance as the only way to get an object from outside
        /// the class.
        /// </summary>
        private BackEnd() { }

        public bool CTConnected { get; set; }
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public string VendorID { get; set; }

        // Currently connected device
        public HidDevice ConnectedDevice { get; set; }

        public ComPort ConnectedSerialDevice { get; set; }

        public void GetListofDevices() {
            // Parsing "2150" as hex gives 8528, the vendor ID given to the HID search.
            int vID = int.Parse("2150", System.Globalization.NumberStyles.HexNumber);

            var allDevices = DeviceList.Local.GetHidDevices(vendorID: vID);
            // Each call lists the devices attached now, in place of those an earlier call found.
            Instance.ListOfDevices.Clear();
            foreach(HidDevice i in allDevices) {
                // X4 writes four upper-case hex digits, so product ID 26 becomes "001A" and must
                // appear in that form in SerialComms.PID.
                if (SerialComms.PID.ToList().Contains(i.ProductID.ToString("X4"))) {
                    Instance.ListOfDevices.Add(i);
                }
            }
        }
        public static BackEnd Instance {
            get {
                if (instance == null) {
                    instance = new BackEnd();
                }
                return instance;
            }
        }
    }
}
