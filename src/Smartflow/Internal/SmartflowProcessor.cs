/*
 * Turns logged sessions into telemetry records. ProcessSessions drops sessions with no client id,
 * no client data or a blacklisted client. It opens one native record per remaining session, logs
 * its serial number, license data, user data and extra info, then closes it, asking for a send
 * only on the last record. The storage file sits in an sf folder under the logging directory,
 * which is created if needed.
 */
using NationalInstruments.UDC.Core.Helpers;
using NationalInstruments.UDC.Core.Logging;
using NationalInstruments.UDC.Slcp.LogReader;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NationalInstruments.UDC.Slcp.Smartflow.Internal
{
    internal sealed class SmartflowProcessor : ISmartflowProcessor
    {
        internal const string SmartflowUrl = "data.phd";
        internal const string SmartflowDirectory = "sf";
        internal const string SmartflowFile = "data.phd";
        internal const long DefaultUploadTimeIncrement = TimeSpan.TicksPerDay;   // 1 day in 100 nanosecond intervals

        /// <summary>
        /// Entries are matched case-insensitively as substrings of the client id, so a client id
        /// such as ni_max_tool is excluded just like NI_MAX.
        /// </summary>
        internal static readonly IEnumerable<string> ClientBlacklist = new List<string>()
        {
            "UDC", "SYSTEM_INFO", "NI_MAX", "INSTRUMENTSTUDIO", "DAQExpress"
        };

        private readonly ISmartflow smartflow;
        private readonly IFileHelper fileHelper;

        public SmartflowProcessor()
            : this(new Smartflow(), new FileHelper())
        {
        }

        internal SmartflowProcessor(ISmartflow smartflow, IFileHelper fileHelper)
        {
            this.smartflow = smartflow;
            this.fileHelper = fileHelper;
        }

        /// <summary>
        /// Returns the last record's result: true only when upload was requested, at least one
        /// session remained after filtering, and closing the final record succeeded. With no
        /// sessions left, nothing is opened and false is returned.
        /// </summary>
        public bool ProcessSessions(string serverUrl, string storageDirectory, IEnumerable<SlcpData> slcpData, bool upload, ILogger exceptionLogger)
        {
            List<SlcpData> slcpDataToProcess = slcpData.Where(s => ShouldProcess(s)).ToList();
            bool hasUploaded = false;
            string storageFile = GetStorageFile(storageDirectory);
            for (int i = 0; i < slcpDataToProcess.Count; i++)
            {
                // Example: with three sessions and upload true, only i = 2 gets doUpload true; the
                // first two are closed without sending.
                bool doUpload = upload && slcpDataToProcess.Count == i + 1;
                hasUploaded = ProcessSession(serverUrl, storageFile, slcpDataToProcess[i], doUpload, exceptionLogger);
            }
            return hasUploaded;
        }

        internal static bool ShouldProcess(SlcpData slcpData)
        {
            // Count() enumerates ClientData; sessions with none are skipped because ProcessSession
            // reads the serial number from client data.
            if (string.IsNullOrWhiteSpace(slcpData.ClientId) || slcpData.ClientData.Count() == 0)
            {
                return false;
            }
            else if (ClientBlacklist.Any(blacklistedClient => slcpData.ClientId.ToLower(CultureInfo.InvariantCulture).Contains(blacklistedClient.ToLower(CultureInfo.InvariantCulture))))
            {
                return false;
            }

            return true;
        }

        internal static string ExtractAdditionalInfo(SlcpData slcpData)
        {
            string data = string.Empty;
            // Fields with a blank name or value are dropped by ToKeyValue, so the result can be
            // empty or contain only some of the three.
            data += ToKeyValue("AppPath", slcpData.ClientPath);
            data += ToKeyValue("mid", slcpData.MachineId);
            data += ToKeyValue("SessionDuration", slcpData.SessionDuration);
            return data;
        }

        internal static string ExtractUserData(SlcpData slcpData)
        {
            try
            {
                // Takes the first entry with a non-empty up value and returns it joined to its ue
                // value, as up,ue; a missing ue leaves a trailing comma. When nothing matches, the
                // default struct has null Data, the call throws, and the catch returns an empty
                // string.
                LicenseData licenseData = slcpData.LicenseData.FirstOrDefault(ld => ld.Data.ContainsKey("up") && !string.IsNullOrEmpty(ld.Data["up"]));
                licenseData.Data.TryGetValue("ue", out string value);

                return licenseData.Data["up"] + "," + value;
            }
            catch
            {
                return string.Empty;
            }
        }

        internal static string SerializeLicenseData(SlcpData slcpData)
        {
            string data = string.Empty;

            foreach (LicenseData licenseData in slcpData.LicenseData)
            {
                data += ToKeyValue(licenseData.Component, licenseData.RawData);
            }
            return data;
        }

        internal static string ToKeyValue(string key, string value)
        {
            string data = string.Empty;
            if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
            {
                // Example: key a and value b give "a":"b", including the trailing comma; quotes
                // inside the key or value are not escaped.
                data += "\"" + key + "\":\"" + value + "\",";
            }
            return data;
        }

        /// <summary>
        /// Creates the sf subfolder on every call, then returns the full path of data.phd inside
        /// it.
        /// </summary>
        internal string GetStorageFile(string storageDirectory)
        {
            string storageFileDirectory = Path.Combine(storageDirectory, SmartflowDirectory);
            fileHelper.CreateDirectory(storageFileDirectory);
            return Path.Combine(storageFileDirectory, SmartflowFile);
        }

        internal bool ProcessSession(string serverUrl, string storageFile, SlcpData slcpData, bool upload, ILogger exceptionLogger)
        {
            // An empty or null server URL falls back to localhost, so the native initialization
            // always receives a value.
            if (string.IsNullOrEmpty(serverUrl))
            {
                serverUrl = "localhost";
            }

            bool result = false;
            try
            {
                smartflow.Start(serverUrl, slcpData.ClientId, slcpData.ClientVersion, storageFile);
                // The serial comes from the client data entry whose id matches the session's, cut
                // at the first semicolon; if no entry matches, First throws and the catch below
                // logs it.
                smartflow.Log(NativeMethods.FieldName.LicenseSerialNumber, slcpData.ClientData.First(cd => cd.ClientId == slcpData.ClientId).Serial.Split(';').FirstOrDefault());
                smartflow.Log(NativeMethods.FieldName.ValidLicenseInfo, SerializeLicenseData(slcpData));
                smartflow.Log(NativeMethods.FieldName.LicensedTo, ExtractUserData(slcpData));
                smartflow.Log(NativeMethods.FieldName.AdditionalInfo, ExtractAdditionalInfo(slcpData));
            }
            catch (Exception ex)
            {
                exceptionLogger.LogException("SfProcessor: ProcessSession", ex);
            }
            finally
            {
                // Stop runs even after a failed Log, so the native record is always closed. A
                // record counts as sent only when upload was requested and Stop did not throw.
                try
                {
                    smartflow.Stop(upload);
                    result = upload;
                }
                catch (Exception ex)
                {
                    exceptionLogger.LogException("SfProcessor: ProcessSession Stop", ex);
                }
            }
            return result;
        }

    }
}
