/*
 * Wraps the rail at index 0 of the device retriever's results as a daemon device: construction
 * connects it and Dispose disconnects. The command table maps two names onto each of three
 * operations, so SET_HOME and reset_poisition both reset, MOVE_ABSOLUTE and set_position both
 * move, and READ_POSITION and get_position both read. Moves block the caller until the reported
 * position is near the target.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Text.Json;
using System.Numerics;
using System.Runtime.CompilerServices;
using Inframet.RP2NUC.API;

namespace DeviceDaemon.Modules
{
 public partial class MotorRail : IDevice
 {
   private readonly Logger logger;
   private readonly Inframet.RP2NUC.API.IDevice device;
   public string Type => "MotorRail";
   /// <summary>
   /// The getter builds a new dictionary on every access.
   /// </summary>
   public Dictionary<string, CommandDefinition> SupportedCommands => new Dictionary<string, CommandDefinition>
   {
     ["reset_poisition"] = new CommandDefinition(
       ResetPosition,
       new List<Type> {}
     ),
     ["set_position"] = new CommandDefinition(
       SetPosition,
       new List<Type> {typeof(float)}
     ), 
     ["get_position"] = new CommandDefinition(
       GetPosition,
       new List<Type> {}
     ),
     ["get_info"] = new CommandDefinition(
       GetInfo,
       new List<Type> {}
     ),
     ["MOVE_ABSOLUTE"] = new CommandDefinition(
       SetPosition,
       new List<Type> {typeof(float)}
     ),
     ["READ_POSITION"] = new CommandDefinition(
       GetPosition,
       new List<Type> {}
     ),
     ["SET_HOME"] = new CommandDefinition(
       ResetPosition,
       new List<Type> {}
     )
   };

   /// <summary>
   /// Band around a target that counts as arrived, in the same units as positions: target 100
   /// accepts 95 through 105.
   /// </summary>
   private readonly float positionThreshold = 5;
   public MotorRail(Logger lg)
   {
     this.logger = lg;
     DeviceRetriever dr = DeviceRetriever.Instance;
     dr.RetrieveDevice(true);
     this.device = dr[0];
     logger.Log($"SN: " + device.SerialNumber);
     logger.Log($"Calibration date: {device.Calibration.CalibrationTime}");
     logger.Log($"Min allowed position: {device.Calibration.MinPosition}");
     logger.Log($"Max allowed position: {device.Calibration.MaxPosition}");
     logger.Log($"Resolution: {device.Calibration.Resolution}");
     logger.Log("Connecting to motor rail..");
     // Connecting in the constructor means a failure here makes open fail and no reference is
     // registered.
     device.Connect();
     logger.Log("Connected to  motor rail.");
   }

   public void Dispose()
   {
     device.Disconnect();
   }

   public Dictionary<string, object> GetInfo(List<object> param)
   {
     return new Dictionary<string, object>
     {
       ["serial-number"] = device.SerialNumber,
       ["platform-speed"] = (int)device.PlatformSpeed,
       ["calibration-unit"] = device.Calibration.UnitCalibration == Unit.inch ? "inch" : "milimeter",
       ["min-position"] = device.Calibration.MinPosition,
       ["max-position"] = device.Calibration.MaxPosition,
       ["resolution"] = device.Calibration.Resolution
     };
   }

   public Dictionary<string, object> ResetPosition(List<object> param)
   {
     try
     {
       logger.Log($"Resetting motor rail position");
       device.Reset();
       return new Dictionary<string, object>();
     }
     catch (Exception ex)
     {
       string msg = $"Failed to reset motor rail: " + ex.Message;
       logger.Log(msg);
       // Rethrown with the device message appended; the daemon returns this text to the client as
       // the error.
       throw new ApplicationException(msg);
     }
   }

   public Dictionary<string, object> SetPosition(List<object> param)
   {
     // The argument is unboxed straight to float, so any other boxed type throws
     // InvalidCastException before the try.
     float position = (float)param[0];
     try
     {
       logger.Log($"Moving rail to position: {position} ...");
       device.SetPosition(position);
       float lowerBound = position - positionThreshold;
       float upperBound = position + positionThreshold;
       // Polls every millisecond and returns only once the reported position is inside the band:
       // target 50 keeps waiting at 44 and finishes at 46.
       while(device.Position < lowerBound || device.Position > upperBound){
         Thread.Sleep(1);
       }
       logger.Log("Motor rail motion complete");
       return new Dictionary<string, object>();
     }
     catch (Exception ex)
     {
       string msg = $"Failed to move motor rail at position {position}: " + ex.Message;
       logger.Log(msg);
       throw new ApplicationException(msg);
     }
   }

   public Dictionary<string, object> GetPosition(List<object> param)
   {
     // Reports the current position without waiting for motion to finish.
     return new Dictionary<string, object>
     {
       ["position"] = device.Position
     };
   }
 }
}
