/*
 * Maps each command name to a handler and the parameter types given to CommandDefinition. Each
 * handler unpacks its positional parameters, calls the matching NativeMethods function and returns
 * a result dictionary. Handlers index and cast the parameters directly, so they assume the list
 * already matches those declared types; a mismatch surfaces as InvalidCastException. Only
 * GET_SENSOR_ID returns data; the rest return an empty dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace DeviceDaemon.Modules
{
    public partial class BidentifierMwir : IDevice
    {
        /// <summary>
        /// Commands of the camera's native SDK; SupportedCommands starts from these.
        /// </summary>
        private Dictionary<string, CommandDefinition> NativeCommands { get; } = new()
        {
            {
                "GET_SENSOR_ID", new CommandDefinition(
                    _ => {
                        var response = NativeMethods.Get_sensor_ID();
                        // The native return value is handed back under the single key "response".
                        return new Dictionary<string, object> { { "response", response } };
                    })
            },
            {
                "ONE_POINT_NUC", new CommandDefinition(
                    parameters => {
                        // This is a direct unbox, so a boxed long or double here throws rather
                        // than converting.
                        var level = (int)parameters[0];
                        NativeMethods.One_point_NUC(level);
                        // An empty dictionary, not null, signals success with nothing to report.
                        return new Dictionary<string, object>();
                    },
                    typeof(int))
            },
            {
                "ONE_POINT_NUC_DEFOCUS", new CommandDefinition(
                    parameters => {
                        var level = (int)parameters[0];
                        // Cast<int> unboxes each element, so every item must be a boxed int;
                        // ToList forces that check before the native call. For example, a list
                        // holding boxed 2 and 7 becomes [2, 7].
                        var defocusList = ((List<object>)parameters[1]).Cast<int>().ToList();
                        NativeMethods.One_point_NUC_defocus(level, defocusList);
                        return new Dictionary<string, object>();
                    },
                    typeof(int),
                    typeof(List<object>))
            },
            {
                "SET_NUC", new CommandDefinition(
                    parameters => {
                        // The same int unboxing rule as in ONE_POINT_NUC applies here.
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
                        // Positions follow the declared types: the table as an int first, then the
                        // file name.
                        var table = (int)parameters[0];
                        // A null entry passes the string cast and reaches the native call as null.
                        var fileName = (string)parameters[1];
                        NativeMethods.Download_NUC_raw(table, fileName);
                        return new Dictionary<string, object>();
                    },
                    typeof(int),
                    typeof(string))
            }
        };
    }
}
