/*
 * Runs the bridge executable inside a child AppDomain and from time to time replaces its files
 * with a newer release. Start launches the child domain and then starts a timer. On each tick,
 * OnTimer fetches a JSON manifest and compares its version with the local executable's version.
 * When they differ, it downloads the named archive, checks its MD5 checksum, extracts it over the
 * base directory, then unloads and recreates the child domain. Shadow copying in the child domain
 * keeps the base-directory binaries free to overwrite. remoteManifestInfo carries the manifest
 * from the version check to the download and extract steps, and it is cleared with the temp
 * directory after each attempt.
 */
using Ionic.Zip;
using log4net;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Timers;

namespace BridgeServiceWrapper
{
    public class Wrapper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These static settings are filled by the constructor from appSettings.
        /// </summary>
        private static string DownloadArchiveSource = "";
        private static string ManifestUrl = "";
        private static int UpdateInterval;
        private static bool AllowAutomaticUpdates;
        /// <summary>
        /// The first tick to pass the locked check sets this flag, and later ticks return at once
        /// while it is set, so they skip instead of starting a second update.
        /// </summary>
        private bool updateInProgress;
        private readonly object updateLock = new object();
        private Timer timer;

        private readonly string updaterFilePath;
        /// <summary>
        /// Stays null until StartService creates a domain, and goes back to null after Stop unloads
        /// it.
        /// </summary>
        private AppDomain childDomain;

        /// <summary>
        /// IsServiceUpToDate sets this, AssemblyDownloaded and ServiceUpdated read it, and
        /// CleanupArtifacts resets it.
        /// </summary>
        private ManifestInformation remoteManifestInfo;

        public Wrapper()
        {
            DownloadArchiveSource = ConfigurationManager.AppSettings["DownloadArchiveSource"];
            // Convert.ToInt32 returns 0 for a missing setting. bool.Parse throws on a missing or
            // non-boolean value, which makes construction fail.
            UpdateInterval = Convert.ToInt32(ConfigurationManager.AppSettings["UpdateInterval"]);
            ManifestUrl = ConfigurationManager.AppSettings["ManifestUrl"];
            AllowAutomaticUpdates = bool.Parse(ConfigurationManager.AppSettings["AllowAutomaticUpdates"]);
            updaterFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "quatanor", "tmp"); // C:\ProgramData\quatanor\tmp on Windows
        }

        public void Start()
        {
            try
            {
                // ExecuteAssembly inside StartService runs the executable's entry point
                // synchronously, so the timer below is created only after that entry point
                // returns.
                StartService();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            // System.Timers.Timer takes milliseconds and repeats by default, so OnTimer fires
            // every UpdateInterval ms. The timer starts whether or not the child domain started.
            timer = new Timer
            {
                Interval = UpdateInterval
            };
            timer.Elapsed += OnTimer;
            timer.Start();
        }

        private void CleanupArtifacts()
        {
            Log.Info("Cleaning up downloaded files");

            // With the manifest cleared, the next tick has to fetch it again before it can
            // download anything.
            remoteManifestInfo = null;

            try
            {
                // The recursive delete removes both the archive and the extract folder. A missing
                // directory throws and is only logged.
                Directory.Delete(updaterFilePath, true);
            }
            catch (Exception exception)
            {
                Log.Error("Unable to delete directory" + exception);
            }
        }

        public void OnTimer(object sender, ElapsedEventArgs args)
        {
            // The check and the set happen together under the lock, so two Elapsed callbacks
            // running at once cannot both begin an update.
            lock (updateLock)
            {
                if (updateInProgress)
                {
                    return;
                }

                updateInProgress = true;
            }

            try
            {
                if (AllowAutomaticUpdates)
                {
                    if (IsServiceUpToDate())
                    {
                        // Returning here skips CleanupArtifacts, so the temp directory is left
                        // untouched on an up-to-date tick.
                        updateInProgress = false;
                        return;
                    }

                    // Because of short-circuiting, files are extracted and copied only after the
                    // downloaded archive's checksum matches.
                    if (AssemblyDownloaded() && ServiceUpdated())
                    {
                        // Stop also halts the timer and unloads the old domain, and the timer is
                        // restarted once StartService returns.
                        Stop();
                        StartService();
                        timer.Start();
                    }
                }
            }
            catch (Exception)
            {
                Log.Error("Update Failed");
            }

            // This is reached when updates are disabled and after any update attempt, whether it
            // failed or succeeded, and it deletes the temp directory each time.
            CleanupArtifacts();
            updateInProgress = false;
        }

        private bool ServiceUpdated()
        {
            Log.Info("Preparing to update the Bridge Service");

            var bSuccess = true;

            try
            {
                // AssemblyDownloaded has already checked the archive name, so the zip sits
                // directly in updaterFilePath.
                using (var zip = ZipFile.Read(Path.Combine(updaterFilePath, remoteManifestInfo.Archive)))
                {
                    Directory.CreateDirectory(Path.Combine(updaterFilePath, "extract"));
                    zip.ExtractAll(Path.Combine(updaterFilePath, "extract"), ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception exception)
            {
                bSuccess = false;
                Log.Error(exception);
            }

            if (!bSuccess)
            {
                return false;
            }

            try
            {
                // Directory.GetFiles is not recursive, so only top-level extracted files are
                // copied and subfolders stay in the extract folder. If a later copy fails, the
                // files copied before it stay replaced.
                foreach (var newFilePath in Directory.GetFiles(Path.Combine(updaterFilePath, "extract")))
                {
                    var fileName = Path.GetFileName(newFilePath);

                    if (fileName != null)
                    {
                        // Overwriting works while the child domain runs because that domain loads
                        // shadow copies rather than these files.
                        var destFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                        File.Copy(newFilePath, destFile, true);
                    }
                }
            }
            catch (Exception exception)
            {
                bSuccess = false;
                Log.Error("Error Copying File: " + exception);
            }

            return bSuccess;
        }

        private bool AssemblyDownloaded()
        {
            Log.Info("Downloading updated installer");
            var success = false;

            // Rejecting invalid characters, "." and ".." keeps both the saved archive and its
            // extraction inside updaterFilePath.
            if (!IsPlainFileName(remoteManifestInfo.Archive))
            {
                Log.Error("Invalid archive name in manifest: " + remoteManifestInfo.Archive);
                return false;
            }

            try
            {
                if (!Directory.Exists(updaterFilePath))
                {
                    Directory.CreateDirectory(updaterFilePath);
                }

                using (var webClient = new WebClient())
                {
                    // The URL is DownloadArchiveSource followed directly by the archive name, with
                    // nothing inserted between them, so the setting needs its own trailing
                    // separator.
                    using (var stream = new MemoryStream(webClient.DownloadData(DownloadArchiveSource + remoteManifestInfo.Archive)))
                    {
                        using (var writeStream = new FileStream(Path.Combine(updaterFilePath, remoteManifestInfo.Archive), FileMode.Create, FileAccess.Write))
                        {
                            var data = new byte[stream.Length];
                            stream.Read(data, 0, (int)stream.Length);
                            writeStream.Write(data, 0, data.Length);
                            stream.Close();
                        }

                        Log.Info("Download complete");
                    }
                }
            }
            catch (Exception exception)
            {
                // A failed download is only logged, and the existence check below then decides the
                // result.
                Log.Error(exception);
            }

            try
            {
                if (File.Exists(Path.Combine(updaterFilePath, remoteManifestInfo.Archive)))
                {
                    byte[] hash;
                    using (var openFileStream = File.OpenRead(Path.Combine(updaterFilePath, remoteManifestInfo.Archive)))
                    {
                        // MD5 yields 16 bytes, which are hex-encoded to 32 uppercase characters
                        // and matched against the manifest checksum ignoring case.
                        hash = new MD5CryptoServiceProvider().ComputeHash(openFileStream);
                    }

                    if (ByteArrayToString(hash).Equals(remoteManifestInfo.Checksum, StringComparison.InvariantCultureIgnoreCase))
                    {
                        success = true;
                    }
                    else
                    {
                        Log.Info("Checksum Failed");
                    }
                }
                else
                {
                    Log.Error("Unable to find file : " + Path.Combine(updaterFilePath, remoteManifestInfo.Archive));
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return success;
        }

        /// <summary>
        /// Accepts only a bare file name: it must be non-empty, contain none of the platform's
        /// invalid file-name characters (which include '/'), and not be "." or "..".
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "."
                && name != "..";
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, so for example {0x0A, 0xFF} becomes
        /// "0AFF".
        /// </summary>
        private static string ByteArrayToString(byte[] arrInput)
        {
            int i;
            var sOutput = new StringBuilder(arrInput.Length);
            for (i = 0; i < arrInput.Length; i++)
            {
                sOutput.Append(arrInput[i].ToString("X2"));
            }

            return sOutput.ToString();
        }

        /// <summary>
        /// Downloads the manifest into remoteManifestInfo and reports whether its version equals
        /// the local executable's assembly version. Any difference, higher or lower, returns false.
        /// Any exception, such as an unreachable manifest or a null or malformed version, is logged
        /// and returns true, so no update is tried. Versions compare part by part with unset parts
        /// counted as -1, so a manifest version of "1.2" does not equal assembly version 1.2.0.0.
        /// </summary>
        private bool IsServiceUpToDate()
        {
            try
            {
                var currentVersion = AssemblyName.GetAssemblyName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PinPadBridgeService.exe")).Version;

                using (var webClient = new WebClient())
                {
                    var result = webClient.DownloadString(ManifestUrl);
                    remoteManifestInfo = JsonConvert.DeserializeObject<ManifestInformation>(result);

                    var remoteVersion = new Version(remoteManifestInfo.Version);

                    if (currentVersion.CompareTo(remoteVersion) != 0)
                    {
                        Log.Info("Current version is " + currentVersion.Major + "." + currentVersion.Minor + "." + currentVersion.Build + "." + currentVersion.Revision);
                        Log.Info("An updated version was found: " + remoteVersion.Major + "." + remoteVersion.Minor + "." + remoteVersion.Build + "." + remoteVersion.Revision);
                        return false;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return true;
        }

        /// <summary>
        /// Creates a child domain that shares the wrapper's base directory and config file, then
        /// runs the bridge executable's entry point in it. ExecuteAssembly returns only when that
        /// entry point returns, and failures are logged rather than thrown.
        /// </summary>
        private void StartService()
        {
            try
            {
                var setup = new AppDomainSetup
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                    ShadowCopyFiles = "true", // This prevents the assembly files from being locked
                    ShadowCopyDirectories = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) // a trailing separator keeps Mono from shadow-copying
                };

                childDomain = AppDomain.CreateDomain(
                    "Bridge Service Child Domain",
                    AppDomain.CurrentDomain.Evidence,
                    setup);

                childDomain.ExecuteAssembly(
                    Path.Combine(
                        AppDomain.CurrentDomain.BaseDirectory,
                        "PinPadBridgeService.exe"));

                Log.Info("Bridge Service Started");
            }
            catch (Exception exception)
            {
                Log.Error("Error Starting Bridge Service", exception);
            }
        }

        /// <summary>
        /// Called by the host on stop and by OnTimer before a restart. It stops the timer if one
        /// exists and unloads the child domain, which aborts that domain's threads, then nulls the
        /// domain so a second call only stops the timer again.
        /// </summary>
        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
            }

            if (childDomain != null)
            {
                AppDomain.Unload(childDomain);
                childDomain = null;
                Log.Info("Stopped Bridge Service");
            }
        }
    }

    /// <summary>
    /// Holds the shape of the JSON manifest: Version must parse as System.Version, Archive is the
    /// file name appended to DownloadArchiveSource, and Checksum is the archive's MD5 in hex.
    /// </summary>
    public class ManifestInformation
    {
        public string Version { get; set; }
        public string Archive { get; set; }
        public string PubDate { get; set; }
        public string Checksum { get; set; }
    }
}
