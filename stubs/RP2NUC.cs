// Stand-in for the Inframet RP2NUC rail driver (Inframet.RP2NUC.API): a simulated rail with only
// the members MotorRail calls. SetPosition takes the rail to the target, Reset takes it home to 0.
using System;
using System.Collections.Generic;

namespace Inframet.RP2NUC.API
{
    public enum Unit
    {
        milimeter,
        inch
    }

    public class Calibration
    {
        public DateTime CalibrationTime { get; } = new DateTime(2026, 1, 1);
        public float MinPosition { get; } = 0;
        public float MaxPosition { get; } = 1000;
        public float Resolution { get; } = 0.01f;
        public Unit UnitCalibration { get; } = Unit.milimeter;
    }

    public interface IDevice
    {
        string SerialNumber { get; }
        Calibration Calibration { get; }
        int PlatformSpeed { get; }
        float Position { get; }
        void Connect();
        void Disconnect();
        void Reset();
        void SetPosition(float position);
    }

    public class DeviceRetriever
    {
        public static DeviceRetriever Instance { get; } = new DeviceRetriever();

        private readonly List<IDevice> devices = new List<IDevice>();

        public IDevice this[int index] => devices[index];

        /// <summary>
        /// Finds the one simulated rail; a repeated call keeps the rail already found.
        /// </summary>
        public void RetrieveDevice(bool connectedOnly)
        {
            if (devices.Count == 0)
            {
                devices.Add(new SimulatedRail());
            }
        }
    }

    class SimulatedRail : IDevice
    {
        public string SerialNumber => "RP2-SIM-0001";
        public Calibration Calibration { get; } = new Calibration();
        public int PlatformSpeed => 10;
        public float Position { get; private set; }

        public void Connect() { }

        public void Disconnect() { }

        public void Reset() => Position = 0;

        public void SetPosition(float position) => Position = position;
    }
}
