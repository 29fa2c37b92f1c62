/*
 * Wraps an olexlsf file object for .xls workbooks. The constructor loads the file when it exists,
 * Sheets wraps each workbook sheet in an XLSSheet, and Save writes back to the same path with
 * SaveAs.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using olexlsf;

namespace Telvinia.Spreadsheet
{
    public class XLSSpreadsheet : BaseSpreadsheet
    {
        #region protected atributes
        private XLSFileObject m_xlsfile;
        private string m_filename;
        #endregion

        #region Contructor and initialization
        public XLSSpreadsheet(string filename)
        {
            m_filename = filename;
            // When the file does not exist, nothing is opened, and the workbook starts as the new
            // file object provides it.
            m_xlsfile = new XLSFileObjectClass();
            IXLSFile xlsfile = m_xlsfile.XLSFile;
            if (File.Exists(m_filename))
            {
                xlsfile.OpenFile(m_filename);
            }
        }
        #endregion

        #region Properties

        public override int SheetCount
        {
            get
            {
                return m_xlsfile.XLSFile.Workbook.Sheets.Count;
            }
        }

        public override ReadOnlyCollection<BaseSheet> Sheets
        {
            get 
            {
                List<BaseSheet> list = new List<BaseSheet>();
                for (int n = 0; n < this.m_xlsfile.XLSFile.Workbook.Sheets.Count; n++)
                {
                    // Sheets are addressed from 1, hence n + 1; new wrappers are built on every
                    // access.
                    list.Add(new XLSSheet(m_xlsfile.XLSFile.Workbook.Sheets[n + 1]));
                }
                return list.AsReadOnly();
            }
        }

        #endregion
        #region Operations

        public override void Save()
        {
            m_xlsfile.XLSFile.SaveAs(m_filename);
        }

        public override void Close()
        {
            // Close only drops the reference, so any later member call on this instance fails with
            // a NullReferenceException.
            m_xlsfile = null;
        }
        #endregion
    }
}
