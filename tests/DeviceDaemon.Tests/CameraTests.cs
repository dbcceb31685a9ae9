using System;
using System.IO;
using System.Text.Json;
using Xunit;
using static DeviceDaemon.Tests.DaemonSession;

namespace DeviceDaemon.Tests
{
    /// <summary>
    /// Needs the camera stand-in of stubs/camera running on 127.0.0.1 (see the README).
    /// </summary>
    public class CameraTests : IDisposable
    {
        private readonly DaemonSession daemon = new DaemonSession();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes its downloads into a
        /// fresh folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("camera-").FullName;
        private readonly string camera;

        public CameraTests()
        {
            // Because the camera is opened in the constructor, a refused login fails every test
            // here before its body runs.
            camera = daemon.Open("BidentifierMwir", new { ip = "127.0.0.1", username = "camera", password = "camera" });
        }

        public void Dispose()
        {
            daemon.Dispose();
            // The daemon is disposed first, so its loop has ended before the folder and every file
            // written into it are deleted recursively.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReportsItsInfo()
        {
            Assert.Equal("MWIR-0417", daemon.Ok(camera, "get_sensor_id").GetProperty("sensor-id").GetString());
            Assert.Equal("2.4.1", daemon.Ok(camera, "get_package_version").GetProperty("package-version").GetString());
            JsonElement temperatures = daemon.Ok(camera, "get_temperatures");
            Assert.Equal(41, temperatures.GetProperty("carrier").GetInt32());
            Assert.Equal(80, temperatures.GetProperty("sensor-internal").GetInt32());
        }

        [Fact]
        public void RunsTheNucCommands()
        {
            daemon.Ok(camera, "one_point_nuc");
            // Slot 2 saved here is the slot that restore_nuc and set_nuc use below, and
            // current-nuc then reads back as 2.
            daemon.Ok(camera, "save_nuc", P("int", 2));
            daemon.Ok(camera, "one_point_nuc_defocus");
            daemon.Ok(camera, "restore_nuc", P("int", 2));
            daemon.Ok(camera, "set_nuc", P("int", 2));
            Assert.Equal(2, daemon.Ok(camera, "get_image_processing_status").GetProperty("current-nuc").GetInt32());
            daemon.Ok(camera, "two_point_nuc_low");
            daemon.Ok(camera, "two_point_nuc_high");
            daemon.Ok(camera, "two_point_nuc_calc");
            string low = Path.Combine(folder, "low"), high = Path.Combine(folder, "high"), nbc = Path.Combine(folder, "nbc");
            // download_nuc_raw takes two paths, the low frame first and then the high one, to
            // match the two captures taken above.
            daemon.Ok(camera, "download_nuc_raw", P("string", low), P("string", high));
            Assert.StartsWith("low frame", File.ReadAllText(low));
            Assert.StartsWith("high frame", File.ReadAllText(high));
            daemon.Ok(camera, "download_nbc", P("string", nbc));
            Assert.StartsWith("two-point NUC", File.ReadAllText(nbc));
            // The copy from slot 2 to slot 6 is checked by downloading both slots and comparing
            // their bytes, not by any data in the reply.
            daemon.Ok(camera, "copy_nuc", P("int", 2), P("int", 6));

            string slot2 = Path.Combine(folder, "slot2"), slot6 = Path.Combine(folder, "slot6");
            daemon.Ok(camera, "download_nuc", P("string", slot2), P("int", 2));
            daemon.Ok(camera, "download_nuc", P("string", slot6), P("int", 6));
            Assert.Equal(File.ReadAllBytes(slot2), File.ReadAllBytes(slot6));
        }

        [Fact]
        public void MovesFiles()
        {
            byte[] table = new byte[5000];
            // Seed 7 gives the same 5000 bytes on every run. Comparing them with the bytes
            // downloaded from slot 3 shows that upload_nuc and download_nuc carry the table
            // unchanged.
            new Random(7).NextBytes(table);
            string source = Path.Combine(folder, "table.nuc"), back = Path.Combine(folder, "back.nuc");
            File.WriteAllBytes(source, table);
            daemon.Ok(camera, "upload_nuc", P("string", source), P("int", 3));
            daemon.Ok(camera, "download_nuc", P("string", back), P("int", 3));
            Assert.Equal(table, File.ReadAllBytes(back));

            string raw = Path.Combine(folder, "raw");
            daemon.Ok(camera, "download_raw", P("string", raw));
            Assert.StartsWith("raw frame", File.ReadAllText(raw));
        }

        [Fact]
        public void MovesTheLens()
        {
            daemon.Ok(camera, "set_fov", P("int", 1));
            daemon.Ok(camera, "set_zoom_position", P("int", 300));
            daemon.Ok(camera, "set_focus_position", P("int", 120));

            // Zoom 300 and focus 120 must read back as set after the switch to FOV 1.
            JsonElement lens = daemon.Ok(camera, "get_lens_position");
            Assert.Equal(300, lens.GetProperty("zoom").GetInt32());
            Assert.Equal(120, lens.GetProperty("focus").GetInt32());
        }

        [Fact]
        public void SetsAndReadsVideo()
        {
            daemon.Ok(camera, "set_integration_time", P("int", 800));
            Assert.Equal(800, daemon.Ok(camera, "get_integration_time").GetProperty("integration-time").GetInt32());
            daemon.Ok(camera, "set_fps", P("int", 25));
            Assert.Equal(25, daemon.Ok(camera, "get_fps").GetProperty("fps").GetInt32());
            daemon.Ok(camera, "set_digital_zoom", P("float", 1.5));
            // 1.5 is exact as a double, so the read-back digital zoom can be compared with
            // Assert.Equal and no tolerance.
            Assert.Equal(1.5, daemon.Ok(camera, "get_image_processing_status").GetProperty("digital-zoom").GetDouble());
        }

        [Fact]
        public void RunsTheNativeCommands()
        {
            // Upper-case names reach NativeMethods. The sensor id here is therefore its fixed
            // MWIR-SIM-0001 under a response key, not the MWIR-0417 that get_sensor_id returns.
            Assert.Equal("MWIR-SIM-0001", daemon.Ok(camera, "GET_SENSOR_ID").GetProperty("response").GetString());
            daemon.Ok(camera, "ONE_POINT_NUC", P("int", 3));
            // Typed list elements supply the int level and the list of ints that
            // One_point_NUC_defocus takes.
            daemon.Ok(camera, "ONE_POINT_NUC_DEFOCUS", P("int", 3), P("list", new[] { P("int", 1), P("int", 2) }));
            daemon.Ok(camera, "SET_NUC", P("int", 1));
            foreach (string command in new[] { "SAVE_NUC", "RESTORE_NUC", "TWO_POINT_NUC_LOW", "TWO_POINT_NUC_HIGH", "TWO_POINT_NUC_CALC" })
            {
                daemon.Ok(camera, command);
            }
            string file = Path.Combine(folder, "native.nuc");
            daemon.Ok(camera, "DOWNLOAD_NUC_RAW", P("int", 2), P("string", file));
            // Only the file's existence is checked. Download_NUC_raw writes one line that names
            // the table.
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void AnswersCameraErrors()
        {
            // Both a wrong password and an unreachable address are checked only for the invocation
            // wording. These asserts therefore show that open failed, not why it failed.
            Assert.Contains("target of an invocation", Error(daemon.Call("open", P("string", "BidentifierMwir"), P("dict", new { ip = "127.0.0.1", username = "camera", password = "wrong" }))));
            Assert.Contains("target of an invocation", Error(daemon.Call("open", P("string", "BidentifierMwir"), P("dict", new { ip = "127.0.0.2", username = "camera", password = "camera" }))));
            Assert.Contains("unknown fov: 9", Error(daemon.Execute(camera, "set_fov", P("int", 9))));
            // \s* accepts any whitespace between the camera's message and the appended return
            // code.
            Assert.Matches(@"slot 999 is empty\s*, with rc=1", Error(daemon.Execute(camera, "download_nuc", P("string", Path.Combine(folder, "x")), P("int", 999))));
            // The daemon rejects a camera command it does not know with exactly this text.
            Assert.Equal("Unsupported command: get_voltage", Error(daemon.Execute(camera, "get_voltage")));
        }
    }
}
