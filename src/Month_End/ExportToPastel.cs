/*
 * Runs a month-end export as soon as the object is constructed, using the month-end's date looked
 * up from SdlMonthEnds. Separately, it packages the active venue's export folder into a zip and
 * returns the zip's bytes for download.
 */
using SBase;
using GarletorUtils;
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;


namespace TorteBex.Month_End
{
    public class ExportToPastel
    {
        public ExportToPastel(
            int        pMonthEndID,
            bool       pSummarise,
            bool       pGroupAccounts,
            int        pMonthEndFilter)
        {
            // The date comes from getMonthEndDate, so a failed lookup throws before any export
            // starts.
            GarletorPastelExport SdlPastelExport = new GarletorPastelExport(
                pMonthEndID,
                getMonthEndDate(pMonthEndID),
                false);

            string l_message = "";

            SdlPastelExport.Export(pSummarise, pGroupAccounts, ref l_message, true);
        }

        private DateTime getMonthEndDate(int pMonthEndID)
        {
            // Stays the current time when no row matches the ID; if several rows match, the last
            // one wins.
            DateTime l_return = DateTime.Now;

            try
            {
                foreach (DataRow l_row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), "")).Rows)
                {
                    l_return = SBase.Utils.SQLObjectGetDateTime(l_row[0]);
                }
            }
            catch (Exception e)
            {
                // Any lookup or conversion failure surfaces with this message, keeping the cause
                // as the inner exception.
                throw new Exception("Could not get Month End Date", e);
            }

            return l_return;
        }

        public byte[] DownloadZipFile() {
            byte[] l_return = null;

            if (String.IsNullOrEmpty(GarletorCache.ActiveVenue.ExportPath))
            {
                return null;
            }

            string l_fullPath = GarletorCache.ActiveVenue.ExportPath;
            // The zip is written to the export folder's parent, so it does not end up inside the
            // folder being zipped.
            string l_directoryPath = Path.GetFullPath(Path.Combine(l_fullPath, @".."));
            string l_zipPath = Path.Combine(l_directoryPath, "PastelExport.zip");
            try
            {
                // When the folder does not exist, the method returns null, the same as for an
                // empty path.
                if (Directory.Exists(l_fullPath)) {
                    // CreateFromDirectory throws if the destination already exists, so an earlier
                    // zip is removed first.
                    if (File.Exists(l_zipPath))
                    {
                        File.Delete(l_zipPath);
                    }

                    ZipFile.CreateFromDirectory(l_fullPath, l_zipPath);

                    if (File.Exists(l_zipPath))
                    {
                        l_return = File.ReadAllBytes(l_zipPath);
                    }
                    else {
                        throw new Exception("Zip file not created");
                    }
                }

            }
            catch (IOException e) {
                // Logs both paths before rethrowing, so the caller still receives the original
                // IOException.
                SBase.Utils.WriteLog("Paths: "+ l_directoryPath +" => "+l_zipPath, SBase.Utils.LogType.logDEBUG);
                SBase.Utils.WriteLog(e, SBase.Utils.LogType.logDEBUG);
                throw;
            }


            return l_return;

        }
    }
}
