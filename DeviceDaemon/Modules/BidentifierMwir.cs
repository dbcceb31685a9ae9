/*
 * Drives an infrared camera over SSH. Every operation opens a fresh connection with the stored
 * address and credentials, runs one shell command and closes it, so no connection state is held
 * between calls. SupportedCommands maps command names to handlers with the parameter types they
 * expect. Handlers either run bdrnuc or bdrtoolkit commands through SendSsh, or query camera
 * services through SendSoclientCmd, which parses the reply into value strings read by position.
 * File commands stage data in fixed /tmp paths on the camera and move it with SCP. Lens moves
 * block in WaitLensMotionDone until motion stops.
 */
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace DeviceDaemon.Modules
{
    public partial class BidentifierMwir : IDevice
    {
        /// <summary>
        /// Address and credentials reused to open a new SSH or SCP connection on every call.
        /// </summary>
        readonly string ip;
        readonly string username;
        readonly string password;

        readonly Logger logger;

        public string Type => "BidentifierMwir";

        /// <summary>
        /// Contacts the camera right away, so construction fails with SendSsh's exception if the
        /// versions command cannot run or exits non-zero. On success the output is logged.
        /// </summary>
        public BidentifierMwir(Logger lg, string ip, string username, string password)
        {
            this.logger = lg;
            this.ip = ip;
            this.username = username;
            this.password = password;

            SshCommand cmd = SendSsh("bdrtoolkit versions");
            logger.Log("Bidentifier Mwir camera versions:");
            logger.Log(cmd.Result);
        }

        /// <summary>
        /// Built anew on each access from the NativeCommands entries plus the camera commands
        /// below; a name already present in NativeCommands would make the initializer's Add throw.
        /// The type lists are what ValidateParameters checks, which lets handlers cast param
        /// entries directly.
        /// </summary>
        public Dictionary<string, CommandDefinition> SupportedCommands => new Dictionary<string, CommandDefinition>(NativeCommands)
        {
            { "get_sensor_id", new CommandDefinition(GetSensorId, new List<Type> { }) },
            { "one_point_nuc", new CommandDefinition(OnePointNUC, new List<Type> { }) },
            { "one_point_nuc_defocus", new CommandDefinition(OnePointNUCDefocus, new List<Type> { }) },
            { "set_nuc", new CommandDefinition(SetNUC, new List<Type> { typeof(int) })},
            { "save_nuc", new CommandDefinition(SaveNUC, new List<Type> { typeof(int) })},
            { "restore_nuc", new CommandDefinition(RestoreNUC, new List<Type> { typeof(int) })},
            { "two_point_nuc_low", new CommandDefinition(TwoPointNUCLow, new List<Type> { })},
            { "two_point_nuc_high", new CommandDefinition(TwoPointNUCHigh, new List<Type> { })},
            { "two_point_nuc_calc", new CommandDefinition(TwoPointNUCCalc, new List<Type> { })},
            { "download_nuc_raw", new CommandDefinition(DownloadNUCRaw, new List<Type> {typeof(string), typeof(string)  } )},
            { "download_nuc", new CommandDefinition(DownloadNUC, new List<Type> { typeof(string), typeof(int) } )},
            { "download_raw", new CommandDefinition(DownloadRaw, new List<Type> { typeof(string)} )},
            { "download_nbc", new CommandDefinition(DownloadNBC, new List<Type> { typeof(string) } )},
            { "upload_nuc", new CommandDefinition(UploadNUC, new List<Type> { typeof(string), typeof(int)} )},
            { "copy_nuc", new CommandDefinition(CopyNUC, new List<Type> { typeof(int), typeof(int)} )},
            { "set_fov", new CommandDefinition(SetFOV, new List<Type> {  typeof(int) } )},
            { "get_lens_position", new CommandDefinition(GetLensPosition, new List<Type>() )},
            { "set_zoom_position", new CommandDefinition(SetZoomPosition, new List<Type> { typeof(int) } )},
            { "set_focus_position", new CommandDefinition(SetFocusPosition, new List<Type> { typeof(int) } )},
            { "set_integration_time", new CommandDefinition(SetIntegrationTime, new List<Type>{typeof(int)} )},
            { "set_fps", new CommandDefinition(SetFps, new List<Type> { typeof(int) } )},
            { "get_integration_time", new CommandDefinition(GetIntegrationTime, new List<Type>() )},
            { "get_fps", new CommandDefinition(GetFps, new List<Type>() )},
            { "get_image_processing_status", new CommandDefinition(GetVPBStats, new List<Type>() )},
            { "set_digital_zoom", new CommandDefinition(SetDigitalZoom, new List<Type>{ typeof(float) } )},
            { "get_package_version", new CommandDefinition(GetPackageVersion, new List<Type>() )},
            { "get_temperatures", new CommandDefinition(GetDeviceTemperatures, new List<Type>() )}
         };

        /// <summary>
        /// Combines four reads. The carrier value is parsed as a double with invariant culture and
        /// truncated. The lens-driver value is the third field of the lens status reply, the same
        /// field GetLensPosition reports as temperature. The internal sensor value is divided by
        /// 100 with integer division, so "3150" gives 31.
        /// </summary>
        private Dictionary<string, object> GetDeviceTemperatures(List<object> param)
        {
            SshCommand carrierTemp = SendSsh("bdrtoolkit ts-temp");
            var lensStatus = SendSoclientCmd("soclient bdrlens status");
            var ambientTemp = SendSoclientCmd("soclient bdrvc vpb_get_reg s::iddca-ambient-temp-c");
            var internalTemp = SendSoclientCmd("soclient bdrvc vpb_get_reg s::iddca-temp-k");

            var result = new Dictionary<string, object>
            {
                { "carrier", (int) Convert.ToDouble(carrierTemp.Result, CultureInfo.InvariantCulture)},
                { "lens-driver",  Convert.ToInt32(lensStatus[2])},
                { "sensor-ambient", Convert.ToInt32(ambientTemp[0])},
                { "sensor-internal",  Convert.ToInt32(internalTemp[0]) / 100}
            };
            return result;
        }

        /// <summary>
        /// param[0] is a float after validation. The invariant two-decimal format keeps a '.'
        /// separator whatever the culture, so 1.5 is sent as f::1.50, and the remaining fields of
        /// the request are fixed.
        /// </summary>
        private Dictionary<string, object> SetDigitalZoom(List<object> param)
        {
            var digitalZoom = param[0];
            SendSoclientCmd(FormattableString.Invariant($"soclient bdrvc vpb_set_zoom f::{digitalZoom:0.00}::i::0::i::0::i::-1::i::-1"));

            return new Dictionary<string, object> { };
        }


        /// <summary>
        /// Reads values by position from the stats reply, so the key order here must match the
        /// order the service returns them in; index 8 is parsed as a culture-invariant double.
        /// </summary>
        private Dictionary<string, object> GetVPBStats(List<object> param)
        {
            var soclientResponse = SendSoclientCmd("soclient bdrvc vpb_get_stats");
            var result = new Dictionary<string, object> {
                { "tail-rejection-low",  Convert.ToUInt32(soclientResponse[0])},
                { "tail-rejection-high", Convert.ToUInt32(soclientResponse[1]) },
                { "agl-low",  Convert.ToUInt32(soclientResponse[2])},
                { "agl-high",  Convert.ToUInt32(soclientResponse[3])},
                { "histogram-low",  Convert.ToUInt32(soclientResponse[4])},
                { "histogram-high",  Convert.ToUInt32(soclientResponse[5])},
                { "average",  Convert.ToInt32(soclientResponse[6])},
                { "offset",  Convert.ToInt32(soclientResponse[7])},
                { "digital-zoom", Convert.ToDouble(soclientResponse[8], CultureInfo.InvariantCulture)},
                { "current-nuc", Convert.ToUInt32(soclientResponse[9])}};
            return result;
        }
        /// <summary>
        /// Reads the eight lens status fields by position, as GetVPBStats does; a negative or
        /// non-numeric field makes Convert.ToUInt32 throw.
        /// </summary>
        private Dictionary<string, object> GetLensPosition(List<object> param)
        {
            var soclientResponse = SendSoclientCmd("soclient bdrlens status");
            var result = new Dictionary<string, object> {
                { "zoom",  Convert.ToUInt32(soclientResponse[0])},
                { "focus", Convert.ToUInt32(soclientResponse[1]) },
                { "temperature",  Convert.ToUInt32(soclientResponse[2])},
                { "bit",  Convert.ToUInt32(soclientResponse[3])},
                { "work-hours",  Convert.ToUInt32(soclientResponse[4])},
                { "busy",  Convert.ToUInt32(soclientResponse[5])},
                { "zoom-absolute",  Convert.ToUInt32(soclientResponse[6])},
                { "focus-absolute",  Convert.ToUInt32(soclientResponse[7])},
            };
            return result;
        }
        /// <summary>
        /// Returns only after WaitLensMotionDone sees the lens stop, so the caller gets the empty
        /// result once the move has finished.
        /// </summary>
        private Dictionary<string, object> SetZoomPosition(List<object> param)
        {
            var value = (int)param[0];
            SendSoclientCmd($"soclient bdrlens goto_zoom i::{value}");
            WaitLensMotionDone();
            return new Dictionary<string, object> { };
        }

        private Dictionary<string, object> GetFps(List<object> param)
        {
            var soclientResponse = SendSoclientCmd("soclient bdrvc vpb_get_param s::fps");
            var result = new Dictionary<string, object> {
                { "fps", Convert.ToUInt32(soclientResponse[0])}
            };
            return result;
        }

        private Dictionary<string, object> GetIntegrationTime(List<object> param)
        {
            var soclientResponse = SendSoclientCmd($"soclient bdrvc vpb_get_param s::integration-time");
            var result = new Dictionary<string, object> {
                { "integration-time", Convert.ToUInt32(soclientResponse[0])}
            };
            return result;
        }

        /// <summary>
        /// Sends the validated int unchanged. The setters return an empty dictionary on success and
        /// rely on SendSoclientCmd throwing on an error reply.
        /// </summary>
        private Dictionary<string, object> SetFps(List<object> param)
        {
            var value = (int)param[0];
            SendSoclientCmd($"soclient bdrvc vpb_set_param s::fps::i::{value}");
            return new Dictionary<string, object> { };
        }
        private Dictionary<string, object> SetIntegrationTime(List<object> param)
        {
            var value = (int)param[0];
            SendSoclientCmd($"soclient bdrvc vpb_set_param s::integration-time::i::{value}");
            return new Dictionary<string, object> { };
        }
        private Dictionary<string, object> SetFocusPosition(List<object> param)
        {
            var value = (int)param[0];
            SendSoclientCmd($"soclient bdrlens goto_focus i::{value}");
            WaitLensMotionDone();
            return new Dictionary<string, object> { };
        }
        /// <summary>
        /// Like the zoom and focus setters, blocks until the lens reports no motion.
        /// </summary>
        private Dictionary<string, object> SetFOV(List<object> param)
        {
            var value = (int)param[0];
            SendSoclientCmd($"soclient bdrlens goto_fov i::{value}");
            WaitLensMotionDone();
            return new Dictionary<string, object> { };
        }

        /// <summary>
        /// Polls move_status about every millisecond, each poll on a new SSH connection, until its
        /// first two values both read 0. The loop ends only then or when a poll throws.
        /// </summary>
        void WaitLensMotionDone()
        {
            while (true)
            {
                var soclientResponse = SendSoclientCmd("soclient bdrlens move_status");
                if (Convert.ToUInt32(soclientResponse[0]) == 0 && Convert.ToUInt32(soclientResponse[1]) == 0)
                {
                    break;
                }
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Copies between slots entirely on the camera: the source slot is written to
        /// /tmp/file.nuc, then that file is loaded into the target slot, and nothing reaches the
        /// local machine. The two steps must run in this order.
        /// </summary>
        private Dictionary<string, object> CopyNUC(List<object> param)
        {
            int sourceSlot = (int)param[0];
            int targetSlot = (int)param[1];
            string remotePath = "/tmp/file.nuc";
            SendSsh($"bdrnuc download {remotePath} {sourceSlot}");
            SendSsh($"bdrnuc upload {remotePath} {targetSlot}");
            return new Dictionary<string, object> { };
        }

        /// <summary>
        /// The local file is copied to /tmp/file.nuc before bdrnuc loads it into slot index.
        /// CopyNUC and the download commands share the same staging path, and each overwrites it.
        /// </summary>
        private Dictionary<string, object> UploadNUC(List<object> param)
        {
            string remotePath = "/tmp/file.nuc";
            string source = (string)param[0];
            int index = (int)param[1];
            UploadFile(source, remotePath);
            SendSsh($"bdrnuc upload {remotePath} {index}");

            return new Dictionary<string, object> { };
        }

        /// <summary>
        /// The camera first writes the data to the staging path, then SCP fetches it to localpath,
        /// creating or overwriting that local file.
        /// </summary>
        private Dictionary<string, object> DownloadNBC(List<object> param)
        {
            var remotePath = "/tmp/file.nuc";
            string localpath = (string)param[0];
            SendSsh("bdrnuc download-nbc " + remotePath);
            DownloadFile(localpath, remotePath);
            return new Dictionary<string, object> { };
        }

        private Dictionary<string, object> DownloadRaw(List<object> param)
        {
            var remotePath = "/tmp/file.nuc";
            string localpath = (string)param[0];

            SendSsh("bdrnuc download-raw " + remotePath);
            DownloadFile(localpath, remotePath);
            return new Dictionary<string, object> { };
        }
        /// <summary>
        /// Same two-step pattern as DownloadNBC, with slot index exported first.
        /// </summary>
        private Dictionary<string, object> DownloadNUC(List<object> param)
        {
            string remotePath = "/tmp/file.nuc";
            string destination = (string)param[0];
            int index = (int)param[1];

            SendSsh($"bdrnuc download {remotePath} {index}");
            DownloadFile(destination, remotePath);

            return new Dictionary<string, object> { };
        }

        /// <summary>
        /// The sensor id is the fifth value in the version reply.
        /// </summary>
        public Dictionary<string, object> GetSensorId(List<object> param)
        {
            var soclientResponse = SendSoclientCmd("soclient bdrvc vpb_get_version");
            var result = new Dictionary<string, object> {
                { "sensor-id", soclientResponse[4]}
            };
            return result;
        }

        public Dictionary<string, object> OnePointNUC(List<object> param)
        {
            SendSsh("bdrnuc 1pnuc");
            return new Dictionary<string, object> { };
        }

        public Dictionary<string, object> OnePointNUCDefocus(List<object> param)
        {
            SendSsh("bdrnuc 1pnucd");
            return new Dictionary<string, object> { };
        }


        public Dictionary<string, object> SetNUC(List<object> param)
        {
            var slotNumber = (int)param[0];
            SendSsh($"bdrnuc set {slotNumber}");
            return new Dictionary<string, object> { };
        }
        public Dictionary<string, object> SaveNUC(List<object> param)
        {
            var slotNumber = (int)param[0];
            SendSsh($"bdrnuc save {slotNumber}");
            return new Dictionary<string, object> { };
        }
        public Dictionary<string, object> RestoreNUC(List<object> param)
        {
            var slotNumber = (int)param[0];
            SendSsh($"bdrnuc restore {slotNumber}");
            return new Dictionary<string, object> { };
        }

        /// <summary>
        /// Each two-point step is its own remote command; any sequencing is left to the caller.
        /// </summary>
        public Dictionary<string, object> TwoPointNUCLow(List<object> param)
        {
            SendSsh("bdrnuc 2pnuc-low");
            return new Dictionary<string, object> { };
        }
        public Dictionary<string, object> TwoPointNUCHigh(List<object> param)
        {

            SendSsh("bdrnuc 2pnuc-high");
            return new Dictionary<string, object> { };
        }
        public Dictionary<string, object> TwoPointNUCCalc(List<object> param)
        {
            SendSsh("bdrnuc 2pnuc-calc");
            return new Dictionary<string, object> { };
        }
        /// <summary>
        /// One remote command writes both the low and high files, then each is fetched in turn:
        /// param[0] receives the low file and param[1] the high one.
        /// </summary>
        public Dictionary<string, object> DownloadNUCRaw(List<object> param)
        {
            var remotePathLow = "/tmp/low.nuc";
            var remotePathHigh = "/tmp/high.nuc";

            SendSsh("bdrnuc download-nuc-raw " + remotePathLow + " " + remotePathHigh);
            var localpath_low = (string)param[0];
            var localpathHigh = (string)param[1];
            DownloadFile(localpath_low, remotePathLow);
            DownloadFile(localpathHigh, remotePathHigh);
            return new Dictionary<string, object> { };
        }

        /// <summary>
        /// The shell pipeline keeps only the text after '=' on the PACKAGE_VERSION line of the
        /// versions output. Trimming and removing double quotes then turns a line like
        /// PACKAGE_VERSION="x" into x.
        /// </summary>
        public Dictionary<string, object> GetPackageVersion(List<object> param)
        {
            SshCommand cmd = SendSsh("bdrtoolkit versions | grep PACKAGE_VERSION | cut -d '=' -f2");
            //remove double quotes
            string ver = cmd.Result.Trim().Replace("\"", "");
            var result = new Dictionary<string, object> {
                { "package-version", ver}
            };
            return result;
        }



        /// <summary>
        /// Nothing to release, because each call opens and disposes its own connection.
        /// </summary>
        public void Dispose()
        {
            return;
        }



        /// <summary>
        /// The using declaration disposes the client when the method returns or throws. A non-zero
        /// exit status becomes an ApplicationException carrying the command, its error output and
        /// the code, so callers can treat any returned result as a success.
        /// </summary>
        SshCommand SendSsh(string cmd)
        {
            using var client = new SshClient(ip, username, password);
            client.Connect();
            SshCommand result = client.RunCommand(cmd);
            client.Disconnect();
            if (result.ExitStatus != 0)
            {
                throw new ApplicationException($"Failed when executing \"{cmd}\", got: {result.Error}, with rc={result.ExitStatus}");
            }
            return result;
        }

        /// <summary>
        /// FileMode.Open means the local file must already exist, otherwise FileStream throws
        /// before the upload starts.
        /// </summary>
        void UploadFile(string localPath, string remotePath)
        {
            using var client = new ScpClient(ip, username, password);
            client.Connect();
            using (var stream = new FileStream(localPath, FileMode.Open))
            {
                client.Upload(stream, remotePath);
            }
            client.Disconnect();
        }
        /// <summary>
        /// FileMode.Create creates the local file, or truncates an existing one, before the remote
        /// data is written into it.
        /// </summary>
        void DownloadFile(string localPath, string remotePath)
        {
            using var client = new ScpClient(ip, username, password);
            client.Connect();
            using (var stream = new FileStream(localPath, FileMode.Create))
            {
                client.Download(remotePath, stream);
            }
            client.Disconnect();
        }

        /// <summary>
        /// Splits the reply on "::" and trims each token; a third token of "e" marks an error and
        /// throws. Otherwise the first four tokens are dropped and every second remaining token is
        /// kept, so a,b,c,d,i,5,i,7 becomes ["5","7"]. A reply with fewer than three tokens makes
        /// the index access throw.
        /// </summary>
        List<string> SendSoclientCmd(string cmd)
        {
            SshCommand result = SendSsh(cmd);
            var response = result.Result.Split("::").Select(r => r.Trim()).ToArray();
            if (response[2] == "e")
            {
                throw new ApplicationException("Soclient command:<" + cmd + "> failed. Response: <" + result.Result + ">");
            }
            return response.Skip(4).Where((_, i) => i % 2 == 1).ToList();
        }


    }

}
