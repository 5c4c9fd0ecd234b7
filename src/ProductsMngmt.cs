/*
 * Builds the list of product groups and their printers that the add-in shows, one group per
 * product family, from printers whose driver name matches a fixed lowercase prefix plus the
 * running major version. GetPrintersByProduct either reads a one-line cache file or enumerates the
 * spooler with the Win32 printer API. For each printer it locates a per-OEM folder, reads branding
 * from an encrypted .ctm file and a license map from a base64 .lic file, and AddPrinter keeps only
 * printers whose license enables the "pdfOutlook" flag. Each accepted printer is also appended to
 * a comma-separated cache string. A background thread then rewrites the cache file, so the next
 * call can skip enumeration.
 */
using CryptUtil;
using NovaPDFUtils.NovaUtil;
using ServiceClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;

namespace OutlookAddIn
{
    /// <summary>
    /// Loads printers with needed informations such as: ocmID, icon, header, product name, lic code etc
    /// </summary>
    public class ProductsMngmt
    {
        /// <summary>
        /// Product-family prefixes. AddPrinter groups any product name starting with one of these
        /// under the bare prefix, so differently suffixed editions share one ProductData.
        /// </summary>
        public static readonly string NOVAPDF = "novaPDF";
        public static readonly string DOPDF = "doPDF";
        /// <summary>
        /// Separates the four fields of one cache entry (printer name, OEM id, product name, icon
        /// hex). Entries are separated by commas. GetCachedPrinters splits on a literal '|' rather
        /// than on this field, so both must stay the same character.
        /// </summary>
        public static readonly string CACHE_SEPARATOR = "|";

        /// <summary>
        /// Filled by AddPrinter and read by callers after GetPrintersByProduct returns. Only the
        /// constructor creates the list; nothing here clears it, so each further call to
        /// GetPrintersByProduct appends to the existing groups.
        /// </summary>
        public List<ProductData> Products;
        /// <summary>
        /// Captured once when the object is built. Every WriteLog call below reads file name and
        /// line number from this same frame, so all log entries carry that one construction
        /// location rather than the line of the call.
        /// </summary>
        StackFrame StackFrame = new StackFrame(true);

        /// <summary>
        /// Initialize the Products list
        /// </summary>
        public ProductsMngmt()
        {
            // Starts empty. Products are only created as AddPrinter accepts the first licensed
            // printer of each family.
            this.Products = new List<ProductData>();
        }

        /// <summary>
        /// Gets all novaPDF printers from the printer spooler
        /// </summary>
        public void GetPrintersByProduct()
        {
            // Data flow: default printer, then cache or spooler, then AddPrinter per printer, then
            // a background cache save. Products is only complete after this returns; the cache
            // write may still be running.
            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: Get all products and printers");
            try
            {
                // Only fills the add-in's default printer when none is set yet. PrinterSettings
                // with no printer chosen reports the system default, and IsDefaultPrinter is then
                // marked false.
                if (string.IsNullOrEmpty(ThisAddIn.DefaultPrinter))
                {
                    ThisAddIn.DefaultPrinter = new PrinterSettings().PrinterName;
                    ThisAddIn.IsDefaultPrinter = false;
                }
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetProducts: after getting default printer : " + ThisAddIn.DefaultPrinter);

                // A null result (no file, empty first line, or any read/decode error) forces a
                // full spooler enumeration. An empty but non-null list takes the cached branch and
                // adds nothing.
                var cachedPrinters = GetCachedPrinters();
                string printersList = string.Empty;
                if (cachedPrinters == null)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: cache is null or could be read");
                    try
                    {
                        // Two-call EnumPrinters pattern at level 2 (PRINTER_INFO_2), covering
                        // local printers and printer connections. The first call passes no buffer
                        // and is used only to get the required byte count in cbNeeded.
                        uint cbNeeded = 0;
                        uint cReturned = 0;

                        // When this sizing call returns true, the method logs and returns at once.
                        // No products are built and no cache-save thread is started on this path.
                        if (PrinterUtils.EnumPrinters(
                            PrinterUtils.PrinterEnumFlags.PRINTER_ENUM_LOCAL |
                            PrinterUtils.PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS,
                            null, 2, (IntPtr)0, 0, ref cbNeeded, ref cReturned) == true)
                        {
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: error enumerating printers");
                            return;
                        }

                        PrinterUtils.PRINTER_INFO_2[] printerInfo;
                        // One unmanaged block sized from the first call. It holds the struct array
                        // followed by the strings those structs point to. It is released after the
                        // loop, once every struct has been copied into managed memory.
                        IntPtr pPrinterEnum = Marshal.AllocHGlobal((int)cbNeeded);

                        // Second call fills the block, and cReturned then gives the number of
                        // structs. Printers are only processed when this returns true.
                        if (PrinterUtils.EnumPrinters(
                            PrinterUtils.PrinterEnumFlags.PRINTER_ENUM_LOCAL |
                            PrinterUtils.PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS,
                            null, 2, pPrinterEnum, cbNeeded, ref cbNeeded, ref cReturned) == true)
                        {
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: success enumerating printers");
                            printerInfo = new PrinterUtils.PRINTER_INFO_2[cReturned];
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: after initializing printerInfo");

                            // The structs lie back to back. Entry i is read at the block start
                            // plus i times the marshalled struct size, which is why offset is
                            // advanced by increment after each read.
                            long offset = pPrinterEnum.ToInt64();

                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: after getting offset: " + offset);
                            Type printerInfo2Type = typeof(PrinterUtils.PRINTER_INFO_2);
                            int increment = Marshal.SizeOf(printerInfo2Type);
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: after getting increment");
                            IntPtr hPrinter;
                            uint drvStatus, needed;
                            byte[] buffer = new byte[100];

                            // cReturned is the count reported by the second EnumPrinters call. A
                            // zero count leaves printersList empty, which SaveCachedPrinters
                            // treats as nothing to write.
                            for (int i = 0; i < cReturned; i++)
                            {
                                printerInfo[i] = (PrinterUtils.PRINTER_INFO_2)Marshal.PtrToStructure(
                                                                new System.IntPtr(offset), printerInfo2Type);
                                offset += increment;
                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: found printer " + printerInfo[i].pPrinterName + " with driver name " + printerInfo[i].pDriverName);
                                // Driver name is lowercased before comparison, so the match
                                // ignores case on the driver side only. The literal and
                                // ThisAddIn.MajorVersion must already be lowercase for a match.
                                if (printerInfo[i].pDriverName.ToLower() == "novapdf " + ThisAddIn.MajorVersion)
                                {
                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: found novaPDF printer : " + printerInfo[i].pPrinterName);
                                    // The handle is opened only to read the OEM id value and is
                                    // closed right after. The id selects both the config folder
                                    // and the .ctm/.lic file names.
                                    PrinterUtils.OpenPrinter(printerInfo[i].pPrinterName, out hPrinter, IntPtr.Zero);
                                    // The OEM id is read into a fixed 100-byte buffer shared by
                                    // every printer in the loop, so only the bytes this read
                                    // reports are taken, never bytes left from an earlier printer.
                                    PrinterUtils.GetPrinterData(hPrinter,
                                        PrinterUtils.OEM_ID, out drvStatus, buffer,
                                        100, out needed);
                                    PrinterUtils.ClosePrinter(hPrinter);

                                    // The value is UTF-16, so 100 bytes hold at most 50
                                    // characters. Its terminating NUL is trimmed so that the id
                                    // can be used in file names.
                                    string oemID = Encoding.Unicode.GetString(buffer, 0, (int)needed);
                                    oemID = oemID.TrimEnd(new char[] { '\0' });
                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: oem id is " + oemID);

                                    //verifies if the printer is remote so that we can use it in multi user environment
                                    string path = GetFolderPath(new KeyValuePair<string, string>(printerInfo[i].pPrinterName, oemID));

                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: ctm file path is " + path);
                                    // GetFolderPath returns empty only when it failed before
                                    // building any path, for example a remote name with no server
                                    // part. Such printers are skipped without loading branding.
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        // LoadCTMData never returns null. On a missing or
                                        // unrecognized file its fields stay null. A null
                                        // ProductName then makes AddPrinter's StartsWith throw,
                                        // which AddPrinter catches, so the printer is not added.
                                        var ctm = LoadCTMData(oemID, path);

                                        // Copies the branding into the same shape the cache
                                        // produces, so freshly enumerated and cached printers go
                                        // through the identical AddPrinter path.
                                        var ctmTemp = new CachePrinterData
                                        {
                                            PrinterName = printerInfo[i].pPrinterName,
                                            OemID = oemID,
                                            Icon = ctm.Icon,
                                            ProductName = ctm.ProductName,
                                            HeaderImage = ctm.HeaderImage,
                                            IconString = ctm.IconString
                                        };
                                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: before adding printer " + ctmTemp.PrinterName);
                                        // printersList is passed by ref because AddPrinter appends
                                        // a cache entry only for printers it actually accepts.
                                        AddPrinter(ctmTemp, ref printersList);
                                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: after adding printer " + ctmTemp.PrinterName);
                                    }
                                }
                            }
                        }
                        // Reached only when the sizing call did not return early. An exception
                        // thrown inside the loop goes to the catch below before this line runs.
                        Marshal.FreeHGlobal(pPrinterEnum);

                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetPrintersByProduct: error loading/addin printer " + ex.Message);
                    }
                }
                else
                {
                    // Cached entries still pass through AddPrinter. The folder lookup and the .lic
                    // license check therefore run on every call, and only the spooler enumeration
                    // and .ctm decryption are skipped.
                    foreach (var ctm in cachedPrinters)
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: before adding cached printer " + ctm.PrinterName);
                        AddPrinter(ctm, ref printersList);
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: after adding cached printer " + ctm.PrinterName);
                    }
                }
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetPrintersByProduct: start saving cache thread");
                // The save runs in the background even when the cache was just used.
                // SaveCachedPrinters rebuilds the file from a fresh enumeration whenever the file
                // already exists, so the next call sees current printers.
                Thread saveCache = new Thread(new ParameterizedThreadStart(SaveCachedPrinters));
                // STA apartment for the thread, whose refresh path loads .ctm data and creates
                // IconBitmapDecoder objects.
                saveCache.SetApartmentState(ApartmentState.STA);
                saveCache.Start(printersList);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetProducts: error " + ex.Message);
            }
        }

        /// <summary>
        /// Reads "&lt;path&gt;\&lt;oemID&gt;.ctm" as UTF-16 and returns the product name, a 32x32
        /// icon, the original icon hex and a header frame. Errors are logged and yield whatever
        /// fields were filled before the failure.
        /// </summary>
        private CTMData LoadCTMData(string oemID, string path)
        {

            CTMData ctmData = new CTMData();
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "LoadCTMData: start reading CTM file");
                string ctmFile = string.Empty;
                ctmFile = File.ReadAllText(path + "\\" + oemID + ".ctm", Encoding.Unicode);

                // Only the "NCTM#" family with version "01" is parsed. Any other header returns an
                // empty CTMData with every field null.
                if (ctmFile.StartsWith("NCTM#"))
                {
                    //check for version of ctm file
                    if (ctmFile.StartsWith("NCTM#01"))
                    {
                        // Drops the 7-character "NCTM#01" header. The remainder is the encrypted
                        // body that NovaCryptUtil turns back into key=value text.
                        ctmFile = ctmFile.Substring(7);
                        ctmFile = NovaCryptUtil.DecryptString(ctmFile, NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);

                        // Splitting on '\n' leaves a trailing carriage return on CRLF lines. That
                        // is why char 13 is removed from both key and value below.
                        string[] lines = ctmFile.Split('\n');

                        foreach (var line in lines)
                        {
                            if (!line.Contains('='))
                            {
                                continue;
                            }
                            int indexOfEq = line.IndexOf("=");
                            // Key is everything before the first '='. Value is everything after
                            // it, so values may themselves contain '='. Example: "CPN = Foo=Bar\r"
                            // gives key "CPN" and value "Foo=Bar".
                            string variable = line.Substring(0, indexOfEq).Trim().Replace(((char)13).ToString(), "").Replace("\n", "");
                            string value = line.Substring(indexOfEq + 1, line.Length - indexOfEq - 1).Trim().Replace(((char)13).ToString(), "").Replace("\n", "");

                            switch (variable)
                            {
                                // CPN carries the product name. AddPrinter later groups on it and
                                // writes it unchanged into the cache.
                                case "CPN":
                                    ctmData.ProductName = value;
                                    // Parsing stops as soon as both the product name and icon are
                                    // present, so later lines, including duplicate keys, are
                                    // ignored.
                                    if (CompleteCTMData(ctmData))
                                    {
                                        return ctmData;
                                    }
                                    break;
                                // CII carries the icon as a hex string. It is kept verbatim as
                                // IconString, which is what the cache stores, and decoded twice
                                // below.
                                case "CII":
                                    {
                                        //sets icon
                                        ctmData.IconString = value;

                                        // Two-digit hex pairs become bytes, for example "0AFF"
                                        // becomes {0x0A, 0xFF}. An odd-length value throws here,
                                        // and the outer catch then returns the partly filled data.
                                        byte[] convertedIconsAndBitmaps = StringToByteArray(value);
                                        MemoryStream icoMemoryStream = new MemoryStream(convertedIconsAndBitmaps);
                                        icoMemoryStream.Seek(0, SeekOrigin.Begin);
                                        Image iconImage = Image.FromStream(icoMemoryStream, true, true);
                                        // The first decode is scaled to a fixed 32x32 bitmap. The
                                        // decoded source image is disposed once copied.
                                        ctmData.Icon = new Bitmap(iconImage, 32, 32);
                                        iconImage.Dispose();

                                        //sets header image
                                        icoMemoryStream = new MemoryStream(convertedIconsAndBitmaps);
                                        icoMemoryStream.Seek(0, SeekOrigin.Begin);
                                        // A second stream over the same bytes feeds the WPF icon
                                        // decoder. Its first frame becomes the header image. A
                                        // failure here only leaves HeaderImage null and does not
                                        // abort parsing.
                                        try
                                        {
                                            IconBitmapDecoder ib = new IconBitmapDecoder(icoMemoryStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                                            ctmData.HeaderImage = ib.Frames[0];
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                // Unknown keys skip the completeness check below and go straight
                                // to the next line.
                                default:
                                    continue;
                            }
                            // Also reached after CPN, where it repeats the check already made in
                            // that case, and after CII.
                            if (CompleteCTMData(ctmData))
                            {
                                return ctmData;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "LoadCTMData: error " + ex.Message);
            }
            // Reached when the file ran out before both values were found, or after an exception.
            // Callers must expect null fields.
            return ctmData;
        }

        /// <summary>
        /// A record counts as complete with a non-empty product name and a non-null icon.
        /// HeaderImage and IconString are not required.
        /// </summary>
        private bool CompleteCTMData(CTMData ctmData)
        {
            if (!string.IsNullOrEmpty(ctmData.ProductName) && ctmData.Icon != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds printers to coresponding products
        /// </summary>
        /// <param name="printerInfo">printer info</param>
        private void AddPrinter(CachePrinterData printerInfo, ref string printersList)
        {
            // Accepts a printer only when a config folder is found, its .lic map exists, and the
            // map has "pdfOutlook" equal to "1". Accepted printers join the matching product
            // group, which is created on first use, and get a cache entry appended.
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddPrinter: try adding printer " + printerInfo.PrinterName + " and product " + printerInfo.ProductName);

                Dictionary<string, string> file = null;
                // Recomputes the folder from name and OEM id. Cached entries carry no path, so
                // this lookup runs for them too.
                string path = GetFolderPath(new KeyValuePair<string, string>(printerInfo.PrinterName, printerInfo.OemID));
                if (!string.IsNullOrEmpty(path))
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddPrinter: folder path is " + path);
                    file = GetKey(printerInfo.OemID, path);

                    // GetKey returns null on read errors and an empty map for an unknown .lic
                    // header. In both cases the printer is silently skipped.
                    if (file != null && file.ContainsKey("pdfOutlook") && file["pdfOutlook"] == "1")
                    {
                        // Example: a product name equal to the NOVAPDF value plus a suffix groups
                        // under the bare NOVAPDF value. A name matching neither prefix becomes its
                        // own group. The comparison is case-sensitive.
                        var productName = printerInfo.ProductName;
                        if (printerInfo.ProductName.StartsWith(NOVAPDF))
                        {
                            productName = NOVAPDF;
                        }
                        else if (printerInfo.ProductName.StartsWith(DOPDF))
                        {
                            productName = DOPDF;
                        }

                        bool isFound = false;

                        // Linear search by normalized name. At most one group per name exists,
                        // because a new group is added only when this finds none.
                        foreach (ProductData product in Products)
                        {
                            if (product.ProductName == productName)
                            {
                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddPrinter: found new printer " + printerInfo + " for product " + productName);
                                // Printer Index is 1-based within its group: the first printer
                                // gets 1, the next 2.
                                product.Printers.Add(new PrinterData() { Name = printerInfo.PrinterName, IsVisible = true, Index = product.Printers.Count + 1 });
                                isFound = true;
                                // Entry format is name|oem|product|iconhex followed by a comma,
                                // with the original product name rather than the normalized one.
                                // SaveCachedPrinters strips the final comma before writing.
                                printersList += printerInfo.PrinterName + CACHE_SEPARATOR + printerInfo.OemID + CACHE_SEPARATOR + printerInfo.ProductName + CACHE_SEPARATOR + printerInfo.IconString + ",";
                                break;
                            }

                        }
                        // The new group takes fixed default conversion options and the icon and
                        // header of the printer that created it. Later printers in the same family
                        // do not change them.
                        if (!isFound)
                        {
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddPrinter: found new product: " + productName);
                            // ProductIndex is 1-based in creation order. Languages needs the "KLG"
                            // key from the license map; if it is missing, the indexer throws and
                            // the catch skips the printer before anything is added.
                            Products.Add(new ProductData()
                            {
                                AddDocInfo = true,
                                AddEmailHeader = false,
                                ConvertBookmarks = true,
                                ConvertLinks = true,
                                ConvertStyles = true,
                                CrossDocLinks = true,
                                CrossRefLinks = true,
                                Icon = printerInfo.Icon,
                                HeaderImage = printerInfo.HeaderImage,
                                Printers = new List<PrinterData>(),
                                ProductName = productName,
                                WebLinks = true,
                                Styles = null,
                                ProductIndex = Products.Count() + 1,
                                EmbedAttachments = false,
                                Languages = new Languages(printerInfo.OemID, ThisAddIn.MajorVersion, file["KLG"])
                            });
                            // The just-added group is the last element, so its first printer gets
                            // Index 1.
                            Products[Products.Count() - 1].Printers.Add(new PrinterData() { Name = printerInfo.PrinterName, IsVisible = true, Index = Products[Products.Count() - 1].Printers.Count + 1 });
                            printersList += printerInfo.PrinterName + CACHE_SEPARATOR + printerInfo.OemID + CACHE_SEPARATOR + printerInfo.ProductName + CACHE_SEPARATOR + printerInfo.IconString + ",";
                        }
                    }
                }
                else
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddPrinter: folder path is null so we cannot add it");
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "AddPrinter: error addin printer - " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the string two characters at a time from each even index. Example: "1f00" gives
        /// {0x1F, 0x00}. A non-hex pair throws a FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Gets local or remote folder path where config printer files are stored
        /// </summary>
        /// <param name="printerInfo">name of printer</param>
        /// <returns>folder path</returns>
        private string GetFolderPath(KeyValuePair<string, string> printerInfo)
        {
            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetFolderPath: start");
            // Remote printers map to a per-user folder under roaming AppData, and local ones to a
            // folder under the all-users data folder. On an exception, whatever was assigned to
            // result so far is returned.
            string result = string.Empty;
            try
            {
                // A leading backslash marks a printer connection named "\\server\share".
                if (printerInfo.Key.StartsWith(@"\"))
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetFolderPath: printer is remote " + printerInfo.Key);
                    // Example: "\\srv01\Laser" becomes "srv01\Laser" after dropping two
                    // characters, then "srv01" up to the next backslash. A name with no second
                    // backslash makes Substring throw, and result is still empty.
                    string remoteComputerName = printerInfo.Key.Substring(2);
                    remoteComputerName = remoteComputerName.Substring(0, remoteComputerName.IndexOf(@"\"));

                    string userFolder = string.Empty;
                    // The OEM folder under roaming AppData, ending in a backslash. Its subfolders
                    // are expected to be named "<server>_<user>".
                    result = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Prilaria\\novaPDF " + ThisAddIn.MajorVersion + "\\" + printerInfo.Value + @"\";

                    // GetDirectories throws if the OEM folder is missing. result already holds the
                    // base path at that point, and the catch returns it.
                    foreach (var dir in Directory.GetDirectories(result))
                    {
                        var lastIdx = dir.LastIndexOf(@"\");
                        var remoteUser = dir.Substring(lastIdx + 1, dir.Length - lastIdx - 1);
                        if (remoteUser.StartsWith(remoteComputerName))
                        {
                            int startOfUserIndex = remoteUser.IndexOf(@"_");
                            // The user part is everything after the first underscore. Example:
                            // folder "srv01_jdoe" gives "jdoe", and the path
                            // "...\<oemID>\srv01_jdoe\Config".
                            userFolder = remoteUser.Substring(startOfUserIndex + 1, remoteUser.Length - startOfUserIndex - 1);
                            // The first folder that matches the computer name is taken. If none
                            // match, the bare OEM folder is returned.
                            result = result + remoteComputerName + @"_" + userFolder + @"\Config";
                            break;
                        }
                    }
                }
                else
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetFolderPath: printer is local " + printerInfo.Key);
                    // Local printers use the all-users data folder with no per-user subfolder and
                    // no "\Config" suffix.
                    result = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + NOVAPDF + " " + ThisAddIn.MajorVersion + "\\" + printerInfo.Value;
                }
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetFolderPath: config file path is : " + result);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetFolderPath: error getting config file path : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Cache lives at printers.csv in the roaming product folder. Only the first line is read,
        /// and it holds every comma-separated entry written by SaveCachedPrinters.
        /// </summary>
        private List<CachePrinterData> GetCachedPrinters()
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Prilaria\\novaPDF " + ThisAddIn.MajorVersion + "\\printers.csv";
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetCachedPrinters: path of printers.csv is : " + path);
                List<CachePrinterData> printers = null;
                if (System.IO.File.Exists(path))
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetCachedPrinters: cache file exists");
                    using (StreamReader streamReader = new StreamReader(path))
                    {
                        // A missing file or an empty first line leaves printers null. That tells
                        // GetPrintersByProduct to enumerate the spooler instead.
                        var line = streamReader.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            // Once the line is non-empty, a list is returned even if no entry
                            // parses, so a damaged non-empty line yields an empty cached result.
                            var fileColumns = line.Split(',');
                            printers = new List<CachePrinterData>();
                            if (fileColumns != null && fileColumns.Length > 0)
                            {
                                foreach (var cachePrinter in fileColumns)
                                {
                                    var printerC = cachePrinter.Split('|');

                                    // Only entries with exactly four '|'-separated fields are
                                    // used. Any other field count is dropped without logging.
                                    if (printerC != null && printerC.Length == 4)
                                    {
                                        var printerInfo = new CachePrinterData {PrinterName = printerC[0], OemID = printerC[1], ProductName = printerC[2], IconString = printerC[3] };
                                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetCachedPrinters: found printer  : " + printerInfo.PrinterName);
                                        // Icons are rebuilt from the stored hex in the same way
                                        // LoadCTMData does it. Here a header-decoder failure is
                                        // not caught locally, so it reaches the outer catch and
                                        // discards the whole cache.
                                        if (!string.IsNullOrEmpty(printerC[3]))
                                        {
                                            byte[] convertedIconsAndBitmaps = StringToByteArray(printerC[3]);
                                            MemoryStream icoMemoryStream = new MemoryStream(convertedIconsAndBitmaps);
                                            icoMemoryStream.Seek(0, SeekOrigin.Begin);
                                            Image iconImage = Image.FromStream(icoMemoryStream, true, true);
                                            printerInfo.Icon = new Bitmap(iconImage, 32, 32);
                                            icoMemoryStream = new MemoryStream(convertedIconsAndBitmaps);
                                            icoMemoryStream.Seek(0, SeekOrigin.Begin);
                                            IconBitmapDecoder ib = new IconBitmapDecoder(icoMemoryStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                                            printerInfo.HeaderImage = ib.Frames[0];
                                        }
                                        printers.Add(printerInfo);
                                    }
                                }
                            }
                        }
                    }
                }
                // The returned entries have no license check yet. AddPrinter applies it when they
                // are added.
                return printers;
            }
            catch
            {
                // Any failure, including a bad icon in any single entry, makes the whole cache
                // unusable, and the caller falls back to enumeration.
                return null;
            }
        }

        /// <summary>
        /// Runs on the background thread. It writes printersList from the first run when no cache
        /// file exists yet. Otherwise it discards that list and rebuilds it from a fresh spooler
        /// enumeration.
        /// </summary>
        private void SaveCachedPrinters(object printersList)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "SaveCachedPrinters: start");
                var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Prilaria\\novaPDF " + ThisAddIn.MajorVersion;
                var path = folderPath + "\\printers.csv";
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "SaveCachedPrinters: cache file path is  : " + path);
                // When the file exists, its contents are regenerated from the spooler. When it
                // does not, the caller's AddPrinter-filtered list is written.
                if (System.IO.File.Exists(path))
                {
                    uint cbNeeded = 0;
                    uint cReturned = 0;
                    // Replaces the caller's list. Entries built below are not filtered by the .lic
                    // "pdfOutlook" flag, unlike those AddPrinter produces.
                    printersList = string.Empty;
                    // Same sizing call as in GetPrintersByProduct. A true result returns before
                    // the file is opened, so the existing cache stays as it was.
                    if (PrinterUtils.EnumPrinters(
                        PrinterUtils.PrinterEnumFlags.PRINTER_ENUM_LOCAL |
                        PrinterUtils.PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS,
                        null, 2, (IntPtr)0, 0, ref cbNeeded, ref cReturned) == true)
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "SaveCachedPrinters: error enumerating printers");
                        return;
                    }

                    PrinterUtils.PRINTER_INFO_2[] printerInfo;
                    IntPtr pPrinterEnum = Marshal.AllocHGlobal((int)cbNeeded);

                    // A false result skips the loop. printersList stays empty, and the file is
                    // then truncated to nothing.
                    if (PrinterUtils.EnumPrinters(
                        PrinterUtils.PrinterEnumFlags.PRINTER_ENUM_LOCAL |
                        PrinterUtils.PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS,
                        null, 2, pPrinterEnum, cbNeeded, ref cbNeeded, ref cReturned) == true)
                    {
                        printerInfo = new PrinterUtils.PRINTER_INFO_2[cReturned];

                        long offset = pPrinterEnum.ToInt64();

                        Type printerInfo2Type = typeof(PrinterUtils.PRINTER_INFO_2);
                        int increment = Marshal.SizeOf(printerInfo2Type);

                        IntPtr hPrinter;
                        uint drvStatus, needed;
                        byte[] buffer = new byte[100];

                        for (int i = 0; i < cReturned; i++)
                        {
                            printerInfo[i] = (PrinterUtils.PRINTER_INFO_2)Marshal.PtrToStructure(
                                                            new System.IntPtr(offset), printerInfo2Type);
                            offset += increment;
                            // Same driver match and OEM id read as the first pass, so a refreshed
                            // cache covers the same printers before the license filter.
                            if (printerInfo[i].pDriverName.ToLower() == "novapdf " + ThisAddIn.MajorVersion)
                            {
                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "SaveCachedPrinters: found printer " + printerInfo[i].pPrinterName);
                                PrinterUtils.OpenPrinter(printerInfo[i].pPrinterName, out hPrinter, IntPtr.Zero);
                                PrinterUtils.GetPrinterData(hPrinter,
                                    PrinterUtils.OEM_ID, out drvStatus, buffer,
                                    100, out needed);
                                PrinterUtils.ClosePrinter(hPrinter);

                                // As in the first pass, only the bytes this read reports are
                                // taken from the shared buffer and the terminating NUL trimmed.
                                string oemID = Encoding.Unicode.GetString(buffer, 0, (int)needed).TrimEnd(new char[] { '\0' });

                                //verifies if the printer is remote so that we can use it in multi user environment
                                string remotePath = GetFolderPath(new KeyValuePair<string, string>(printerInfo[i].pPrinterName, oemID));

                                // An empty path means GetFolderPath failed early. Such printers
                                // are left out of the cache.
                                if (!string.IsNullOrEmpty(remotePath))
                                {
                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "SaveCachedPrinters: ctm file path for this printer is " + remotePath);
                                    // With a missing .ctm file, ctm's fields are null and
                                    // concatenate as empty text. The entry then has empty product
                                    // and icon fields, still four in total.
                                    var ctm = LoadCTMData(oemID, remotePath);

                                    // Same entry layout as AddPrinter writes:
                                    // name|oem|product|iconhex followed by a comma.
                                    printersList += printerInfo[i].pPrinterName + CACHE_SEPARATOR + oemID + CACHE_SEPARATOR + ctm.ProductName + CACHE_SEPARATOR + ctm.IconString + ",";
                                }
                            }
                        }
                    }
                    Marshal.FreeHGlobal(pPrinterEnum);
                }
                else
                {
                    // First save: the product folder may not exist yet, and StreamWriter needs it
                    // in order to create printers.csv.
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                }

                // StreamWriter creates or truncates the file. With an empty list, an empty file
                // remains, and GetCachedPrinters reads it as null, forcing enumeration next time.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(path))
                {
                    // printersList arrives as object, so "as string" recovers it. A non-string
                    // argument counts as empty.
                    if (!string.IsNullOrEmpty(printersList as string))
                    {
                        var fileContent = printersList as string;
                        // Removes the trailing comma left by the last entry. Example: "A|1|P|0A,"
                        // becomes "A|1|P|0A".
                        fileContent = fileContent.Substring(0, fileContent.Length - 1);
                        file.WriteLine(fileContent);
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "SaveCachedPrinters: printer data was written to the file ");
                    }
                    else
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "SaveCachedPrinters: no data to be written in the file");
                    }
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "SaveCachedPrinters: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Read key from .lic file from given folder path
        /// </summary>
        public Dictionary<string, string> GetKey(string oemID, string path)
        {
            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetKey: start getting lic codes for oemid " + oemID);

            // Returns null when the file is missing, unreadable or empty, or when decoding fails.
            // It returns an empty map when the first line lacks the "SLIC#01" header.
            Dictionary<string, string> licFile = null;
            try
            {
                licFile = new Dictionary<string, string>();
                // The file is "<path>\<oemID>.lic" in UTF-16. Only its first line is parsed.
                string[] lines = System.IO.File.ReadAllLines(path + "\\" + oemID + ".lic", Encoding.Unicode);
                if (lines == null || lines.Count() == 0)
                {
                    return null;
                }

                // Only version "01" of the "SLIC#" header is understood. Other versions fall
                // through and return the empty map.
                if (lines[0].StartsWith("SLIC#"))
                {
                    if (lines[0].StartsWith("SLIC#01"))
                    {
                        // Drops the 7-character "SLIC#01" header. The rest is base64 of UTF-8 text
                        // with one key=value per line.
                        lines[0] = lines[0].Substring(7);
                        StringReader sr = new StringReader(Encoding.UTF8.GetString((Convert.FromBase64String(lines[0]))));
                        string line = sr.ReadLine();

                        while (line != null)
                        {
                            if (line.Contains("="))
                            {
                                int indexOfEqual = line.IndexOf('=');
                                // Key is the text before the first '=', untrimmed. Value is the
                                // rest, trimmed. A repeated key makes Add throw, and the catch
                                // returns null for the whole file.
                                licFile.Add(line.Substring(0, indexOfEqual), line.Substring(indexOfEqual + 1).Trim());
                            }
                            line = sr.ReadLine();
                        }
                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetKey: error " + ex.Message);
                // Callers treat null as "no license data" and skip the printer.
                return null;
            }
            // Keys are case-sensitive. AddPrinter reads "pdfOutlook" and "KLG" from this map.
            return licFile;
        }
    }
}
