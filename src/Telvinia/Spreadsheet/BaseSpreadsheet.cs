/*
 * Picks the spreadsheet implementation from the file extension, optionally deleting an existing
 * file first. Also defines the workbook operations both formats share: sheet count, sheet
 * wrappers, save and close.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using olexlsf;

namespace Telvinia.Spreadsheet
{
    public abstract class BaseSpreadsheet
    {
        #region Get properties
        public abstract int SheetCount { get; }

        public abstract ReadOnlyCollection<BaseSheet> Sheets { get; }
        #endregion


        #region Operations
        public abstract void Save();

        public abstract void Close();
        #endregion

        public static BaseSpreadsheet OpenOrCreate(string file, bool overwrite, bool isreadonly)
        {
            if (overwrite && File.Exists(file))
            {
                File.Delete(file);
            }
            // The extension is lowercased, so the comparison ignores case. A trailing .tmp is
            // stripped and the extension before it is used instead, so report.xlsx.tmp opens as
            // .xlsx.
            string extension = (Path.GetExtension(file) ?? string.Empty).ToLowerInvariant();
            if(extension == ".tmp")
            {
                extension = Path.GetExtension(file.Substring(0, file.Length - 4)).ToLowerInvariant();
            }

            if (extension == ".xls")
            {
                return new XLSSpreadsheet(file);
            }
            else if (extension == ".xlsx")
            {
                return new XMLExcelSpreadsheet(file, isreadonly);
            }
            else
            {
                // Also reached by a bare name.tmp, whose inner extension is empty.
                throw new ArgumentException("Unsupported extension");
            }
        }
    }
}
