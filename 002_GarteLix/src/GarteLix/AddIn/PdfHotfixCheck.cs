/*
 * Decides whether the Word document can be exported to PDF. Any Word version other than 16.0
 * passes at once. For 16.0 it passes if any installed program's display name, read from the
 * machine's Uninstall registry keys in both the native and Wow6432Node views, contains one of two
 * KB identifiers; otherwise it attempts a real PDF export to a temporary file and passes only if
 * that succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace GarteLix.Addin
{
    class PdfHotfixCheck
    {
        public static bool CheckPdfHotfix(Document wordDoc)
        {
            if (wordDoc.Application.Version != "16.0")
            {
                return true;
            }
            // || short-circuits, so the trial export runs only when no registry entry matches;
            // ToUpper makes the match case-insensitive.
            return GetInstalledSoftwares().Any(i => i.ToUpper().Contains("KB3172514") || i.ToUpper().Contains("KB3178741")) ||
                   TrySaveTempPdf(wordDoc);
        }

        private static List<string> GetInstalledSoftwares()
        {
            List<string> returnList = new List<string>();
            // OpenSubKey returns null for an absent key, which the helper below skips.
            RegistryKey rekeyLocalMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            RegistryKey rekeyLocalMachineVs64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            GetInstalledSoftwares(returnList, rekeyLocalMachine);
            GetInstalledSoftwares(returnList, rekeyLocalMachineVs64);
            return returnList;
        }

        private static void GetInstalledSoftwares(List<string> rtn, RegistryKey pregkey)
        {
            if (pregkey == null) return;

            foreach (string keyName in pregkey.GetSubKeyNames())
            {
                try
                {
                    // A subkey without DisplayName makes GetValue return null and ToString throw;
                    // the empty catch skips that entry.
                    string temp = pregkey.OpenSubKey(keyName).GetValue("DisplayName").ToString();
                    rtn.Add(temp);
                }
                catch
                {
                }
            }
        }

        private static bool TrySaveTempPdf(Document wordDoc)
        {
            string tempFilePath = Path.GetTempFileName();
            try
            {
                // Any exception from the export counts as failure, so the check returns false.
                wordDoc.ExportAsFixedFormat(tempFilePath, WdExportFormat.wdExportFormatPDF);
                return true;
            }
            catch
            {
                return false;
            }


        }
    }
}
