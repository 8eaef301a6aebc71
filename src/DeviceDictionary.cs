using System.Collections.Concurrent;

namespace BackEnd
{
    /// <summary>
    /// The tools the front end has connected, by number; number 1 is the current tool.
    /// </summary>
    public static class DeviceDictionary
    {
        private static readonly ConcurrentDictionary<int, DeviceWrapper> devices = new ConcurrentDictionary<int, DeviceWrapper>();

        /// <summary>
        /// Registers a tool under its number, in place of any tool registered there before.
        /// </summary>
        public static void AddDevDict(int number, DeviceWrapper device)
        {
            devices[number] = device;
        }

        /// <summary>
        /// The tool registered under this number, or null where there is none.
        /// </summary>
        public static DeviceWrapper GetDevDict(int number)
        {
            return devices.TryGetValue(number, out DeviceWrapper device) ? device : null;
        }
    }
}
