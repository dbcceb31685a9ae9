namespace DeviceDaemon.Modules
{
    /// <summary>
    /// Both properties are get-only with no setter or constructor here, so they stay at their
    /// defaults.
    /// </summary>
    public class DeviceReference
    {
        public string Id { get; }
        public IDevice Device { get; }
    }
}
