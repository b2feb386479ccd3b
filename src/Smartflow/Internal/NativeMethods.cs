/*
 * Declares the entry points of the native telemetry library and the values it exchanges. A field
 * is written by passing a FieldName cast to int, and every call returns an int that maps onto
 * ErrorCode, where zero means success. Strings are marshalled as ANSI with best-fit mapping off,
 * so characters outside the code page are not swapped for look-alike characters.
 */
using System.Runtime.InteropServices;

namespace NationalInstruments.UDC.Slcp.Smartflow.Internal
{
    internal sealed class NativeMethods
    {
        private const string _libraryName = "NationalInstruments.UDC.SF.dll";

        /// <summary>
        /// These values cross the native boundary as plain integers, so each number must match the
        /// library's own numbering.
        /// </summary>
        internal enum FieldName
        {
            LastAccessedFile = 0,
            Features = 1,
            Trigger = 2,
            ServiceRelease = 3,
            LicenseSerialNumber = 4,
            LicensedTo = 5,
            LicenseExpiryDate = 6,
            EventType = 7,
            AdditionalInfo = 8,
            ValidLicenseInfo = 9,
            PiracyLicenseInfo = 10,
            PiracyAuthorID = 11
        }

        /// <summary>
        /// The wrapper treats only Success specially; any other value, listed or not, is reported
        /// by its enum name or bare number.
        /// </summary>
        internal enum ErrorCode
        {
            NotInitialized = -1,
            Success = 0,
            MemAllocFailed = 1,
            NullParameter = 2,
            GatherFailed = 3,
            SendFailed = 4,
            SendInProgress = 5,
            CaptureConfigEmpty = 6,
            UnknownType = 7,
            InvalidInfoFieldValue = 8,
            InvalidDataSendOption = 9,
            InvalidCaptureMask = 10,
            StorageFileNotConfigured = 11,
            NotImplemented = 10000,
            NullServerUrls = 100,
            ServerUrlsContainsNull = 101,
            InvalidNumberOfUrls = 102,
            InvalidSendRetryInterval = 103,
            InvalidCaptureInterval = 104,
            InvalidSendInterval = 105,
            InvalidProductName = 106,
            InvalidProductVersion = 107,
            InvalidCaptureInterval2 = 108,
            InvalidSendInterval2 = 109,
            InvalidCaptureSendInterval = 110,
            NullEncryptionKey = 111
        }

        /// <summary>
        /// The wrapper calls InitializePhdl first, then LogField for each field, then ClosePhdl,
        /// and ForceSendData last when a send is requested.
        /// </summary>
        [DllImport(_libraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
        internal static extern int InitializePhdl(string serverUrl, string productName, string productVersion, string storagePath);

        [DllImport(_libraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
        internal static extern int LogField(int fieldName, string data);

        [DllImport(_libraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
        internal static extern int ForceSendData();

        [DllImport(_libraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
        internal static extern int ClosePhdl();
    }
}
