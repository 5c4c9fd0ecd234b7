// Stand-in for the maker's PrinterUtils, the add-in's door to the Windows print spooler (host):
// plain, it enumerates the printers it is told about instead of the spooler.
// Its source is the registry, under HKCU\SOFTWARE\Stubs\Spooler:
//   Printers\<any key>  one subkey a printer, listed in the order of the key names, with the
//                       string values
//     Name   = the printer's name; one starting with "\\" (as "\\srv01\Nova") is a connection,
//              any other a local printer. Names compare without regard to case.
//     Driver = the printer's driver name (PRINTER_INFO_2.pDriverName)
//     OemID  = read by GetPrinterData(h, OEM_ID, ...); any other value of the key is read the
//              same way by its name
//   Default = the default printer, written by SetDefaultPrinter
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace NovaPDFUtils.NovaUtil
{
    public static class PrinterUtils
    {
        public const string SPOOLER_KEY = "SOFTWARE\\Stubs\\Spooler";
        public const string OEM_ID = "OemID";
        const uint ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_HANDLE = 6, ERROR_MORE_DATA = 234;

        [Flags]
        public enum PrinterEnumFlags : uint
        {
            PRINTER_ENUM_LOCAL = 0x2,
            PRINTER_ENUM_CONNECTIONS = 0x4
        }

        /// <summary>
        /// The part of the spooler's PRINTER_INFO_2 record that the add-in reads
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PRINTER_INFO_2
        {
            public string pPrinterName;
            public string pDriverName;
        }

        static readonly List<string> handles = new List<string>();

        /// <summary>
        /// Lists the known printers as level-2 records laid one after another from pPrinterEnum,
        /// their strings after the records in the same block. When cbBuf is too small it reports
        /// the size in pcbNeeded and returns false, as the spooler does.
        /// </summary>
        public static bool EnumPrinters(PrinterEnumFlags Flags, string Name, uint Level, IntPtr pPrinterEnum, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned)
        {
            pcReturned = 0;
            if (Name != null || Level != 2)
                return false;
            var printers = Printers().Select(p => p.Key).Where(p => (p.StartsWith("\\\\") ? Flags & PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS : Flags & PrinterEnumFlags.PRINTER_ENUM_LOCAL) != 0)
                .Select(p => new[] { p, Convert.ToString(Value(p, "Driver")) }).ToList();
            int size = Marshal.SizeOf(typeof(PRINTER_INFO_2));
            pcbNeeded = (uint)(printers.Count * size + printers.Sum(p => (p[0].Length + p[1].Length + 2) * 2));
            if (cbBuf < pcbNeeded)
                return false;
            long record = pPrinterEnum.ToInt64(), text = record + printers.Count * size;
            foreach (var printer in printers)
            {
                for (int field = 0; field < 2; field++)
                {
                    Marshal.WriteIntPtr(new IntPtr(record), Marshal.OffsetOf(typeof(PRINTER_INFO_2), field == 0 ? "pPrinterName" : "pDriverName").ToInt32(), new IntPtr(text));
                    char[] chars = (printer[field] + "\0").ToCharArray();
                    Marshal.Copy(chars, 0, new IntPtr(text), chars.Length);
                    text += chars.Length * 2;
                }
                record += size;
            }
            pcReturned = (uint)printers.Count;
            return true;
        }

        /// <summary>
        /// Gives a handle to a known printer
        /// </summary>
        public static bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault)
        {
            phPrinter = IntPtr.Zero;
            if (Value(pPrinterName, "Name") == null)
                return false;
            lock (handles)
            {
                handles.Add(pPrinterName);
                phPrinter = new IntPtr(handles.Count);
            }
            return true;
        }

        /// <summary>
        /// Reads a string value of the printer as UTF-16 with its terminating NUL; returns 0 or an
        /// error code. pcbNeeded is the value's size in bytes, also when pData is too small.
        /// </summary>
        public static uint GetPrinterData(IntPtr hPrinter, string pValueName, out uint pType, byte[] pData, uint nSize, out uint pcbNeeded)
        {
            pType = 1; // REG_SZ
            pcbNeeded = 0;
            string printer;
            lock (handles)
            {
                int index = hPrinter.ToInt32() - 1;
                if (index < 0 || index >= handles.Count || handles[index] == null)
                    return ERROR_INVALID_HANDLE;
                printer = handles[index];
            }
            object value = Value(printer, pValueName);
            if (value == null)
                return ERROR_FILE_NOT_FOUND;
            byte[] data = System.Text.Encoding.Unicode.GetBytes(Convert.ToString(value) + "\0");
            pcbNeeded = (uint)data.Length;
            if (nSize < pcbNeeded)
                return ERROR_MORE_DATA;
            Array.Copy(data, pData, data.Length);
            return 0;
        }

        /// <summary>
        /// Releases a handle given by OpenPrinter; a released handle reads nothing more
        /// </summary>
        public static bool ClosePrinter(IntPtr hPrinter)
        {
            lock (handles)
            {
                int index = hPrinter.ToInt32() - 1;
                if (index < 0 || index >= handles.Count || handles[index] == null)
                    return false;
                handles[index] = null;
            }
            return true;
        }

        /// <summary>
        /// Makes a known printer the default one
        /// </summary>
        public static bool SetDefaultPrinter(string pszPrinter)
        {
            if (Value(pszPrinter, "Name") == null)
                return false;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SPOOLER_KEY))
                key.SetValue("Default", pszPrinter);
            return true;
        }

        /// <summary>
        /// Would show the printer's preferences; there is no printer UI here. Throws for a printer
        /// the spooler does not know.
        /// </summary>
        public static void StartPreferences(IntPtr hWnd, string printerName)
        {
            if (Value(printerName, "Name") == null)
                throw new ArgumentException("Unknown printer: " + printerName);
        }

        /// <summary>
        /// The known printers: their names and the subkeys that hold them
        /// </summary>
        static List<KeyValuePair<string, string>> Printers()
        {
            var printers = new List<KeyValuePair<string, string>>();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SPOOLER_KEY + "\\Printers"))
                foreach (string sub in (key?.GetSubKeyNames() ?? new string[0]).OrderBy(k => k, StringComparer.OrdinalIgnoreCase))
                    using (RegistryKey printer = key.OpenSubKey(sub))
                        if (!string.IsNullOrEmpty(Convert.ToString(printer.GetValue("Name"))))
                            printers.Add(new KeyValuePair<string, string>(Convert.ToString(printer.GetValue("Name")), sub));
            return printers;
        }

        static object Value(string printer, string name)
        {
            var found = Printers().FirstOrDefault(p => string.Equals(p.Key, printer, StringComparison.OrdinalIgnoreCase));
            if (found.Value == null)
                return null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SPOOLER_KEY + "\\Printers\\" + found.Value))
                return key.GetValue(name);
        }
    }
}
