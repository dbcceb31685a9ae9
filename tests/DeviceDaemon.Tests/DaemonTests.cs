/*
 * Tests the daemon's request handling on devices that need no camera. It opens and closes each of
 * the three device types, reads the MotorRail's info, moves it under both command namings and
 * checks the exact error replies. Every test starts its own DaemonSession. Its Call already
 * asserts that each reply, error replies included, carries the id of its request.
 */
using System.Text.Json;
using Xunit;
using static DeviceDaemon.Tests.DaemonSession;

namespace DeviceDaemon.Tests
{
    public class DaemonTests
    {
        [Theory]
        [InlineData("BlackBody")]
        [InlineData("ClimateChamber")]
        [InlineData("MotorRail")]
        public void OpensAndClosesEachDevice(string deviceType)
        {
            using var daemon = new DaemonSession();
            // An empty creation dict is enough for these three types, unlike BidentifierMwir,
            // which needs an ip.
            string referenceId = daemon.Open(deviceType, new { });

            JsonElement closed = daemon.Call("close", P("string", referenceId));
            Assert.Equal("closed", closed.GetProperty("data").GetProperty("status").GetString());
            // After close the reference is gone, so a command sent on it gets the same reply as an
            // unknown reference.
            Assert.Equal("Invalid device reference", Error(daemon.Execute(referenceId, "get_info")));
        }

        [Fact]
        public void MotorRailReportsItsInfo()
        {
            using var daemon = new DaemonSession();
            JsonElement info = daemon.Ok(daemon.Open("MotorRail", new { }), "get_info");

            Assert.Equal("RP2-SIM-0001", info.GetProperty("serial-number").GetString());
            // The unit is reported as the name of the Unit enum member, spelt as declared.
            Assert.Equal("milimeter", info.GetProperty("calibration-unit").GetString());
            Assert.Equal(1000, info.GetProperty("max-position").GetSingle());

            // A frame that reaches the daemon in pieces, its length prefix split too.
            daemon.PieceSize = 3;
            // With 3-byte pieces, the first piece holds only 3 of the 4 length bytes, so the
            // daemon must build a frame from several reads. The second open finds the same rail,
            // because RetrieveDevice keeps the rail it has already found.
            Assert.Equal("RP2-SIM-0001", daemon.Ok(daemon.Open("MotorRail", new { }), "get_info").GetProperty("serial-number").GetString());
        }

        /// <summary>
        /// Each row holds one naming's move, read and home commands, first the lower-case set and
        /// then the upper-case set, and both must behave alike.
        /// </summary>
        [Theory]
        [InlineData("set_position", "get_position", "reset_poisition")]
        [InlineData("MOVE_ABSOLUTE", "READ_POSITION", "SET_HOME")]
        public void MotorRailMovesAndGoesHome(string move, string read, string home)
        {
            using var daemon = new DaemonSession();
            string rail = daemon.Open("MotorRail", new { });

            daemon.Ok(rail, move, P("float", 120.5));
            // 120.5 is exact as a float, so it must read back equal. Going home then brings the
            // rail to 0.
            Assert.Equal(120.5f, daemon.Ok(rail, read).GetProperty("position").GetSingle());
            daemon.Ok(rail, home);
            Assert.Equal(0f, daemon.Ok(rail, read).GetProperty("position").GetSingle());
        }

        [Fact]
        public void AnswersErrorsWithTheRequestId()
        {
            using var daemon = new DaemonSession();
            string rail = daemon.Open("MotorRail", new { });

            // The expected text includes its trailing space exactly.
            Assert.Equal("Unknown command: launch ", Error(daemon.Call("launch")));
            Assert.Equal("Unsupported device type: Oven", Error(daemon.Call("open", P("string", "Oven"), P("dict", new { }))));
            Assert.Contains("'ip'", Error(daemon.Call("open", P("string", "BidentifierMwir"), P("dict", new { username = "camera", password = "camera" }))));
            Assert.Equal("Invalid device reference", Error(daemon.Call("close", P("string", "no-such-reference"))));
            Assert.Equal("Invalid device reference", Error(daemon.Execute("no-such-reference", "get_info")));
            Assert.Equal("Unsupported command: fly", Error(daemon.Execute(rail, "fly")));
            // The parameter count is checked before the types, and an int is not widened to the
            // Single that set_position takes.
            Assert.Equal("Expected 1 parameters, got 0", Error(daemon.Execute(rail, "set_position")));
            Assert.Equal("Parameter 0 expected Single, got Int32", Error(daemon.Execute(rail, "set_position", P("int", 5))));
            // An unknown type tag in a parameter is rejected by name.
            Assert.Equal("Unsupported parameter type: complex", Error(daemon.Execute(rail, "set_position", P("complex", 1))));
        }
    }
}
