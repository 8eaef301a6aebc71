/*
 * Tests serial tool discovery by filling Mono's file-backed registry, kept in a temporary folder,
 * with USB device keys. The fixture takes the lowest and highest real port names from
 * SerialPort.GetPortNames and registers one vendor/product key per tool pointing at a port. xUnit
 * shares one fixture across all tests in the class, and each test clears SerialComms.comList so
 * that results come from a fresh scan. The tests cover sorting by port name, vendor and product
 * parsing, recovery after an empty registry, a current DS200 whose port is closed, and excluded
 * ports.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Registers tools in a Mono registry kept in a temporary folder: the variable is read at the
    /// first registry access, so it is set before any.
    /// </summary>
    public class MonoRegistryFixture : IDisposable
    {
        /// <summary>
        /// No listed port has this name, so a key pointing at it stands for an unplugged tool.
        /// </summary>
        public const string AbsentPort = "NO_SUCH_PORT";
        /// <summary>
        /// A fresh GUID folder keeps separate runs from sharing registry contents. Dispose deletes
        /// it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "BackEnd.Tests." + Guid.NewGuid().ToString("N"));
        public readonly string LowPort;
        public readonly string HighPort;

        public MonoRegistryFixture()
        {
            // Set before any Registry access, including the one in RegisterTools below.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder);
            // The ordinal sort makes LowPort sort no higher than HighPort. With a single port both
            // are the same name.
            string[] listed = SerialPort.GetPortNames().OrderBy(n => n, StringComparer.Ordinal).ToArray();
            Assert.True(listed.Length > 0, "the test needs a port that SerialPort.GetPortNames lists");
            LowPort = listed.First();
            HighPort = listed.Last();
            RegisterTools();
        }

        /// <summary>
        /// DS200 first in the scan, on the higher port name; then a Pico and an unplugged DS200B.
        /// </summary>
        public void RegisterTools()
        {
            // Each key is the VID/PID key, then an instance key, then Device Parameters holding a
            // PortName value. The scan is expected to read vid "2150" and pid "010B" from this
            // name.
            Register("VID_2150&PID_010B", HighPort);
            Register("VID_2E8A&PID_000A", LowPort);
            // Its port is not listed by SerialPort, so the scan is expected to leave it out. That
            // is why two tools are found, not three.
            Register("VID_2150&PID_010C", AbsentPort);
        }

        private static void Register(string vidPid, string portName)
        {
            // CreateSubKey opens a key that already exists, so RegisterTools can run again after
            // keys are deleted.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\" + vidPid + @"\5&1A2B3C&0&1\Device Parameters"))
            {
                key.SetValue("PortName", portName);
            }
        }

        public void Dispose()
        {
            // The recursive delete removes the registry files the tests created.
            Directory.Delete(Folder, true);
        }
    }

    public class SerialDiscoveryTests : IClassFixture<MonoRegistryFixture>
    {
        private readonly MonoRegistryFixture registry;

        public SerialDiscoveryTests(MonoRegistryFixture registry)
        {
            this.registry = registry;
            // comList is static, so entries from an earlier test would otherwise remain.
            SerialComms.comList.Clear();
        }

        [Fact]
        public void FindsPresentToolsSortedByPortName()
        {
            var found = SerialComms.GetAllSerialPorts();

            ComPort ds200 = Assert.Single(found, p => p.vid == "2150");
            Assert.Equal("010B", ds200.pid);
            Assert.Equal(registry.HighPort, ds200.name);
            // The DS200 is expected to have no dev_name, while the Pico is named "Keyboard
            // Interface".
            Assert.Null(ds200.dev_name);
            ComPort pico = Assert.Single(found, p => p.vid == "2E8A");
            Assert.Equal("000A", pico.pid);
            Assert.Equal("Keyboard Interface", pico.dev_name);
            // Results are ordered by port name, not by registration order. The DS200 was
            // registered first but sits on HighPort, so it comes last.
            Assert.Equal(new[] { registry.LowPort, registry.HighPort }, found.Select(p => p.name));
        }

        [Fact]
        public void AScanThatFindsNoDeviceKeysLetsTheNextScanRun()
        {
            // Removes every device key, so the scan finds none. The finally block restores the
            // keys for the second scan and for later tests.
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum");
            try
            {
                Assert.Empty(SerialComms.GetAllSerialPorts());
            }
            finally
            {
                registry.RegisterTools();
            }

            // Two, because the DS200B on AbsentPort is still left out.
            Assert.Equal(2, SerialComms.GetAllSerialPorts().Count);
        }

        [Fact]
        public void ProbesTheFoundPortWhenTheCurrentToolsPortIsClosed()
        {
            DS200 current = UnconnectedTool.Create<DS200>();
            // The port is constructed but never opened, so the current tool's port is closed.
            current.Port = new SerialPort(MonoRegistryFixture.AbsentPort);
            DeviceDictionary.AddDevDict(1, new DeviceWrapper { TypeOfTool = "DS200", ds200 = current });
            try
            {
                var found = SerialComms.GetAllSerialPorts();

                // Both registered tools are still found even though device 1 is a DS200.
                Assert.Equal(new[] { registry.LowPort, registry.HighPort }, found.Select(p => p.name));
            }
            finally
            {
                DeviceDictionary.AddDevDict(1, null);
            }
        }

        [Fact]
        public void LeavesOutExcludedPorts()
        {
            // ExcludedComPorts is static. The Clear in finally removes every entry, not only this
            // one.
            Exclusions.ExcludedComPorts.Add(registry.HighPort);
            try
            {
                var found = SerialComms.GetAllSerialPorts();

                Assert.DoesNotContain(found, p => p.name == registry.HighPort);
            }
            finally
            {
                Exclusions.ExcludedComPorts.Clear();
            }
        }
    }
}
