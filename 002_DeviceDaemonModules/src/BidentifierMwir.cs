using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace DeviceDaemon.Modules
{
    public class BidentifierMwir : IDevice
    {
        public string Type => "BidentifierMwir";

        public Dictionary<string, CommandDefinition> SupportedCommands { get; } = new()
        {
            {
                "GET_SENSOR_ID", new CommandDefinition(
                    _ => {
                        // Returns whatever the native call yields under the "response" key.
                        var response = NativeMethods.Get_sensor_ID();
                        return new Dictionary<string, object> { { "response", response } };
                    })
            },
            {
                "ONE_POINT_NUC", new CommandDefinition(
                    parameters => {
                        // Expects a boxed int, as produced by the "int" parameter type.
                        var level = (int)parameters[0];
                        NativeMethods.One_point_NUC(level);
                        return new Dictionary<string, object>();
                    },
                    typeof(int))
            },
            {
                "ONE_POINT_NUC_DEFOCUS", new CommandDefinition(
                    parameters => {
                        var level = (int)parameters[0];
                        // Casting to List<object> fails for the List<int> built by "list<int>", so
                        // this cast throws InvalidCastException for parameters from that type.
                        var defocusList = ((List<object>)parameters[1]).Cast<int>().ToList();
                        NativeMethods.One_point_NUC_defocus(level, defocusList);
                        return new Dictionary<string, object>();
                    },
                    typeof(int),
                    typeof(List<int>))
            },
            {
                "SET_NUC", new CommandDefinition(
                    parameters => {
                        var setStatus = (int)parameters[0];
                        NativeMethods.Set_NUC(setStatus);
                        return new Dictionary<string, object>();
                    },
                    typeof(int))
            },
            {
                "SAVE_NUC", new CommandDefinition(
                    _ => {
                        NativeMethods.Save_NUC();
                        return new Dictionary<string, object>();
                    })
            },
            {
                "RESTORE_NUC", new CommandDefinition(
                    _ => {
                        NativeMethods.Restore_NUC();
                        return new Dictionary<string, object>();
                    })
            },
            {
                "TWO_POINT_NUC_LOW", new CommandDefinition(
                    _ => {
                        NativeMethods.Two_point_NUC_low();
                        return new Dictionary<string, object>();
                    })
            },
            {
                "TWO_POINT_NUC_HIGH", new CommandDefinition(
                    _ => {
                        NativeMethods.Two_point_NUC_high();
                        return new Dictionary<string, object>();
                    })
            },
            {
                "TWO_POINT_NUC_CALC", new CommandDefinition(
                    _ => {
                        NativeMethods.Two_point_NUC_calc();
                        return new Dictionary<string, object>();
                    })
            },
            {
                "DOWNLOAD_NUC_RAW", new CommandDefinition(
                    parameters => {
                        // Parameter 0 is the table as int, parameter 1 the file name as string.
                        var table = (int)parameters[0];
                        var fileName = (string)parameters[1];
                        NativeMethods.Download_NUC_raw(table, fileName);
                        return new Dictionary<string, object>();
                    },
                    typeof(int),
                    typeof(string))
            }
        };

        // Individual implementation methods
        public Dictionary<string, object> GetSensorId(List<object> param) { return SupportedCommands["GET_SENSOR_ID"].Handler(param); }
        /// <summary>
        /// These wrappers call the handler directly and skip ValidateParameters, so a short list
        /// gives ArgumentOutOfRangeException.
        /// </summary>
        public Dictionary<string, object> OnePointNUC(List<object> param) { return SupportedCommands["ONE_POINT_NUC"].Handler(param); }
        public Dictionary<string, object> OnePointNUCDefocus(List<object> param) { return SupportedCommands["ONE_POINT_NUC_DEFOCUS"].Handler(param); }
        public Dictionary<string, object> SetNUC(List<object> param) { return SupportedCommands["SET_NUC"].Handler(param); }
        public Dictionary<string, object> SaveNUC(List<object> param) { return SupportedCommands["SAVE_NUC"].Handler(param); }
        public Dictionary<string, object> RestoreNUC(List<object> param) { return SupportedCommands["RESTORE_NUC"].Handler(param); }
        public Dictionary<string, object> TwoPointNUCLow(List<object> param) { return SupportedCommands["TWO_POINT_NUC_LOW"].Handler(param); }
        public Dictionary<string, object> TwoPointNUCHigh(List<object> param) { return SupportedCommands["TWO_POINT_NUC_HIGH"].Handler(param); }
        public Dictionary<string, object> TwoPointNUCCalc(List<object> param) { return SupportedCommands["TWO_POINT_NUC_CALC"].Handler(param); }
        public Dictionary<string, object> DownloadNUCRaw(List<object> param) { return SupportedCommands["DOWNLOAD_NUC_RAW"].Handler(param); }

        public void Dispose()
        {
        }
    }
}
