/*
 * Pairs an opened device with a random GUID string that clients use to address it.
 */
using System;

namespace DeviceDaemon.Modules
{
    public class DeviceReference
    {
        public string Id { get; } = Guid.NewGuid().ToString();
        public IDevice Device { get; }

        public DeviceReference(IDevice device){
            Device = device;
        }
    }
}
