// Stand-in for the MWIR camera's native SDK, with only the calls BidentifierMwir makes. It drives
// no camera: Get_sensor_ID returns a fixed id, Download_NUC_raw writes the table it is asked for
// to the file, and the other calls do nothing.
using System.Collections.Generic;
using System.IO;

namespace DeviceDaemon.Modules
{
    public static class NativeMethods
    {
        public static string Get_sensor_ID() => "MWIR-SIM-0001";

        public static void One_point_NUC(int level) { }

        public static void One_point_NUC_defocus(int level, List<int> defocus) { }

        public static void Set_NUC(int status) { }

        public static void Save_NUC() { }

        public static void Restore_NUC() { }

        public static void Two_point_NUC_low() { }

        public static void Two_point_NUC_high() { }

        public static void Two_point_NUC_calc() { }

        public static void Download_NUC_raw(int table, string fileName)
        {
            File.WriteAllText(fileName, $"NUC raw table {table}\n");
        }
    }
}
