/*
 * Prints every HID tool the back end lists and every serial tool the serial scan finds. Given a
 * tool type as the first argument, it also connects one tool and prints its firmware details. Main
 * lists the tools and hands the argument to Connect. Connect picks a device, registers a
 * DeviceWrapper as device 1, initialises it and subscribes to published messages. It then asks a
 * CT210 or DS100 for its firmware version, or asks a DS200 for build info and waits up to 2 s for
 * the reply. Exit codes: 0 for success or no argument, 1 when there is no device or connecting
 * fails here, 2 for an unknown type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using BackEnd;
using CommonModule;
using HidSharp;

namespace ListTools
{
    /// <summary>
    /// Lists the tools the back end finds. Given a tool type (CT210, DS100 or DS200) it connects
    /// the first such tool as device 1 and prints its firmware version.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Runs before ListOfDevices is read, both in the loop below and in Connect for CT210
            // and DS100.
            BackEnd.BackEnd.Instance.GetListofDevices();
            foreach (HidDevice device in BackEnd.BackEnd.Instance.ListOfDevices)
            {
                Console.WriteLine("HID tool    PID {0:X4} at {1}", device.ProductID, device.DevicePath);
            }
            // Connect looks for a DS200 in SerialComms.comList, not in the list returned here.
            foreach (ComPort port in SerialComms.GetAllSerialPorts())
            {
                Console.WriteLine("Serial tool VID {0} PID {1} on {2} {3}", port.vid, port.pid, port.name, port.dev_name);
            }
            // With no argument the program only lists tools and succeeds.
            if (args.Length == 0)
            {
                return 0;
            }

            try
            {
                return Connect(args[0]);
            }
            catch (FileNotFoundException e)
            {
                // Mono has no WPF: connecting reaches methods that name its types.
                Console.WriteLine("Cannot connect here: " + e.Message);
                return 1;
            }
        }

        private static int Connect(string typeOfTool)
        {
            // The comparison is case-sensitive, so "ds200" is refused with exit code 2.
            if (typeOfTool != "CT210" && typeOfTool != "DS100" && typeOfTool != "DS200")
            {
                Console.WriteLine("Give CT210, DS100 or DS200");
                return 2;
            }
            // The cast to object gives both branches one type. For "DS200" this is the first
            // comList port whose vid equals SerialComms.VID[0]. For CT210 or DS100 it is the first
            // HID device listed, with no filter on its product ID.
            object device = typeOfTool == "DS200"
                ? (object)SerialComms.comList.FirstOrDefault(p => p.vid == SerialComms.VID[0])
                : BackEnd.BackEnd.Instance.ListOfDevices.FirstOrDefault();
            if (device == null)
            {
                Console.WriteLine("No " + typeOfTool + " tool to connect");
                return 1;
            }

            var tool = new DeviceWrapper { TypeOfTool = typeOfTool };
            // The wrapper is registered as device 1 before InitializeModel. The build info tests
            // show DS200_BuildInfo.Deserialize stores its result on device 1's DS200, so a reply
            // reaches this tool.
            DeviceDictionary.AddDevDict(1, tool);
            tool.InitializeModel(device);
            // The handler is attached after InitializeModel, so messages published during
            // initialisation are not printed.
            PrintMessages();

            if (typeOfTool != "DS200")
            {
                Console.WriteLine("Firmware version reply: " + BitConverter.ToString(tool.GetFWVersion()));
                return 0;
            }

            tool.GetBuildInfo();
            Stopwatch wait = Stopwatch.StartNew();
            // buildInfo is set outside this loop once the reply is parsed. The loop polls every 10
            // ms and stops at 2000 ms.
            while (tool.ds200.buildInfo == null && wait.ElapsedMilliseconds < 2000)
            {
                Thread.Sleep(10);
            }
            DS200_BuildInfo info = tool.ds200.buildInfo;
            // A missing reply is reported but still exits with 0.
            Console.WriteLine(info == null
                ? "No build info within 2 s"
                : "Firmware " + info.Gittag + " (" + info.CommitHash + ", " + info.BuildName + ", built " + info.BuildDateTime + ")");
            return 0;
        }

        /// <summary>
        /// Kept apart from Connect: the handler names a WPF type, which Mono cannot load.
        /// </summary>
        private static void PrintMessages()
        {
            // Each call adds one more subscription; Connect calls this once per run.
            MessageClass.MessagePublished += PrintMessage;
        }

        /// <summary>
        /// The colour is ignored on the console.
        /// </summary>
        private static void PrintMessage(string message, Brush colour)
        {
            Console.WriteLine("Message: " + message);
        }
    }
}
