/*
 * Builds one SlcpData per session id from the .xml log files in a directory. ReadSessions reads
 * each file's lines and hands them to MergeLogLines, which parses each line into an SlcpRow with
 * ParseRow and folds it into that session's entry with MergeRow, so rows sharing an sid merge even
 * across files. Failures are contained per file and per line: IOException and
 * InvalidOperationException are skipped silently, and anything else goes to LogException, which
 * either forwards it to the logger or collects the message in Exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NationalInstruments.UDC.Core.Helpers;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Slcp.LogReader.Internal
{
    internal class LogReader : ILogReader
    {
        private readonly IFileHelper fileHelper;
        /// <summary>
        /// Chooses LogException's path: true forwards to the ILogger, false only records the
        /// message in Exceptions.
        /// </summary>
        private readonly bool logExceptions;

        public LogReader() : this(new FileHelper(), true)
        {
        }

        internal LogReader(IFileHelper fileHelper, bool logExceptions)
        {
            this.fileHelper = fileHelper;
            this.logExceptions = logExceptions;
            Exceptions = new List<string>();
        }

        /// <summary>
        /// Messages gathered when logExceptions is false; it accumulates across ReadSessions calls
        /// and is never cleared here.
        /// </summary>
        internal List<string> Exceptions { get; private set; }

        public IEnumerable<SlcpData> ReadSessions(string logsDirectory, ILogger exceptionLogger)
        {
            var slcpSessions = new Dictionary<string, SlcpData>();

            var logFiles = fileHelper.EnumerateFilesInDirectory(logsDirectory);
            foreach (var logFile in logFiles)
            {
                // Any exception aborts only the current file; the loop moves on to the next one.
                try
                {
                    // The suffix check is case-sensitive, so a file named LOG.XML is skipped.
                    if (logFile.EndsWith(".xml", StringComparison.InvariantCulture))
                    {
                        var logLines = fileHelper.ReadFile(logFile);
                        MergeLogLines(slcpSessions, logLines, exceptionLogger);
                    }
                }
                catch (IOException) // Ignore IOExceptions which typically occur when trying to read a locked file
                {
                }
                catch (Exception exception)
                {
                    LogException(exceptionLogger, "LogReader: ReadSessions", exception);
                }
            }

            // Returns a list copy of the merged sessions; the dictionary is local, so each call
            // starts empty.
            return slcpSessions.Values.ToList();
        }

        private static SlcpRow ParseRow(string logLine, ILogger logger)
        {
            var serializer = new XmlSerializer(typeof (SlcpRow));
            using (var stringReader = new StringReader(logLine))
            {
                // A null resolver stops the reader from fetching external resources named in the
                // line's XML.
                var settings = new XmlReaderSettings {XmlResolver = null};
                var reader = XmlReader.Create(stringReader, settings);
                var row = (SlcpRow) serializer.Deserialize(reader);

                // Only name and value pass through the logger's DecodeValue; the ids stay as read.
                row.Name = logger.DecodeValue(row.Name);
                row.Value = logger.DecodeValue(row.Value);
                return row;
            }
        }

        private static void MergeRow(SlcpData data, SlcpRow row)
        {
            // The first row with a non-empty sid or mid fills these, and later rows never
            // overwrite them.
            if (string.IsNullOrEmpty(data.SessionId))
            {
                data.SessionId = row.SessionId;
            }

            if (string.IsNullOrEmpty(data.MachineId))
            {
                data.MachineId = row.MachineId;
            }

            switch (row.Name)
            {
                case "NILM_DATA":
                    var licenseInfo = JArray.Parse(StripJsonV1(row.Value)).ToList();
                    foreach (var license in licenseInfo)
                    {
                        var licenseToken = license.ToObject<Dictionary<string, JToken>>();
                        var licenseDataSet = new List<IDictionary<string, string>>();
                        // licenseData may be one object or an array of objects; each object
                        // becomes its own LicenseData sharing the license's component and
                        // sessionData, so an array of two objects adds two entries.
                        if (licenseToken["licenseData"].Type == JTokenType.Object)
                        {
                            var licenseDatumSet = licenseToken["licenseData"]
                                .ToObject<Dictionary<string, string>>();
                            licenseDataSet.Add(licenseDatumSet);
                        }
                        else if (licenseToken["licenseData"].Type == JTokenType.Array)
                        {
                            var licenseDatumSets =
                                licenseToken["licenseData"].ToList();
                            foreach (var licenseDatumSetToken in licenseDatumSets)
                            {
                                var licenseDatumSet = licenseDatumSetToken
                                    .ToObject<Dictionary<string, string>>();
                                licenseDataSet.Add(licenseDatumSet);
                            }
                        }
                        else
                        {
                            // The throw reaches the general catch in MergeLogLines; entries
                            // already added for earlier licenses in the same row stay in data.
                            throw new ArgumentException("Unrecognized NILM_DATA license_data " + row.Value);
                        }

                        foreach (var licenseDatumSet in licenseDataSet)
                        {
                            // A missing component or sessionData key throws KeyNotFoundException
                            // from the dictionary indexer, which is logged like any other row
                            // failure.
                            data.LicenseData.Add(new LicenseData
                            {
                                Component = licenseToken["component"].ToString(),
                                Data = licenseDatumSet,
                                RawData = JsonConvert.SerializeObject(licenseDatumSet),
                                SessionData = licenseToken["sessionData"].ToString()
                            });
                        }
                    }

                    break;
                case "CLIENT_DATA":
                    // CLIENT_DATA must be a JSON object after the prefix; each of its four keys
                    // must be present or the indexer throws, and every such row appends a record,
                    // duplicates included.
                    var clientInfo =
                        JObject.Parse(StripJsonV1(row.Value)).Root?.ToObject<Dictionary<string, string>>();
                    if (clientInfo != null)
                    {
                        data.ClientData.Add(new ClientData
                        {
                            ClientId = clientInfo["clientId"],
                            Version = clientInfo["version"],
                            Serial = clientInfo["serialNumber"],
                            Reserved = clientInfo["reserved"]
                        });
                    }

                    break;
                case "CLIENT_PATH":
                    // For these scalar fields the first non-empty value wins; a later row with the
                    // same name is dropped.
                    if (string.IsNullOrEmpty(data.ClientPath))
                    {
                        data.ClientPath = row.Value;
                    }

                    break;
                case "CLIENT_ID":
                    if (string.IsNullOrEmpty(data.ClientId))
                    {
                        data.ClientId = row.Value;
                    }

                    break;
                case "CLIENT_VERSION":
                    if (string.IsNullOrEmpty(data.ClientVersion))
                    {
                        data.ClientVersion = row.Value;
                    }

                    break;
                case "SESSION_DURATION":
                    if (string.IsNullOrEmpty(data.SessionDuration))
                    {
                        data.SessionDuration = row.Value;
                    }

                    break;
                default:
                    // Any other name is kept as a key/value pair in row order, duplicates
                    // included.
                    data.OtherData.Add(new OtherData
                    {
                        Key = row.Name,
                        Value = row.Value
                    });
                    break;
            }
        }

        private static string StripJsonV1(string value)
        {
            const string JsonV1Key = "JSON.V1::";

            // Case-sensitive prefix check: "JSON.V1::[...]" yields "[...]"; a value without the
            // prefix throws, and the whole row is logged as failed.
            if (value.StartsWith(JsonV1Key, StringComparison.InvariantCulture))
            {
                return value.Substring(JsonV1Key.Length);
            }

            throw new ArgumentException($"value {value} did not start with {JsonV1Key}.");
        }

        private void MergeLogLines(IDictionary<string, SlcpData> slcpSessions, IEnumerable<string> logLines,
            ILogger exceptionLogger)
        {
            foreach (var logLine in logLines)
            {
                if (string.IsNullOrWhiteSpace(logLine))
                {
                    continue;
                }

                try
                {
                    var row = ParseRow(logLine, exceptionLogger);
                    var sessionId = row.SessionId;
                    // A row with no sid attribute leaves SessionId null, and ContainsKey then
                    // throws ArgumentNullException, which the general catch logs.
                    if (!slcpSessions.ContainsKey(sessionId))
                    {
                        slcpSessions.Add(sessionId, new SlcpData());
                    }

                    MergeRow(slcpSessions[sessionId], row);
                }
                catch (InvalidOperationException) // Catch parsing issues that can occur with partially written logs
                {
                }
                catch (Exception exception)
                {
                    // Logging here and continuing means one bad line never stops the rest of the
                    // file.
                    LogException(exceptionLogger, "LogReader: MergeLogLines", exception);
                }
            }
        }

        private void LogException(ILogger exceptionLogger, string source, Exception exception)
        {
            if (logExceptions)
            {
                exceptionLogger.LogException(source, exception);
                return;
            }

            Exceptions.Add(exception.Message);
        }
    }
}
