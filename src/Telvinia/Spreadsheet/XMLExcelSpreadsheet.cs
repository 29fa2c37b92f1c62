/*
 * Wraps an OfficeOpenXml ExcelPackage for .xlsx workbooks, opened from a path or a stream. Opening
 * a path whose workbook has no worksheets adds three blank ones, Sheets wraps each worksheet in an
 * XMLExcelSheet, and Save writes the package in place. Save(filename) may first rebuild the
 * package through CorrectTIA1_0, which copies only cell values into a fresh package and replaces
 * m_xlsfile, before writing to the given path. Close disposes the package and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using OfficeOpenXml;
using OfficeOpenXml.Style.XmlAccess;
using System.ComponentModel;

namespace Telvinia.Spreadsheet
{
    public class XMLExcelSpreadsheet : BaseSpreadsheet
    {
        #region protected atributes
        private ExcelPackage m_xlsfile;

        /// <summary>
        /// Hands out the live package so callers can reach OfficeOpenXml features not covered here;
        /// after Close or CorrectTIA1_0, a package returned earlier is disposed.
        /// </summary>
        public ExcelPackage getEPP()
        {
            return m_xlsfile;
        }

        private string m_filename;
        /// <summary>
        /// Set only by the stream constructor, which leaves m_filename null.
        /// </summary>
        private Stream m_stream;
        #endregion
        #region Constructor and initialization

        public XMLExcelSpreadsheet(string filename)
        {
            _initNewXMLExcelSpreadsheet(filename, false);
        }

        public XMLExcelSpreadsheet(string filename, Boolean ReadOnly)
        {
            _initNewXMLExcelSpreadsheet(filename, false);
        }

        private void _initNewXMLExcelSpreadsheet(string filename, Boolean ReadOnly)
        {
            m_filename = filename;
            FileInfo fileinfo = new FileInfo(filename);

            // The FileInfo is passed whether or not the file exists; the package reads the file
            // when it is present and otherwise starts empty.
            m_xlsfile = new ExcelPackage(fileinfo);

            // add sheets if xlsfile is empty:
            try
            {
                // A package without worksheets gets three named sheets, so a new workbook starts
                // with three sheets.
                if (m_xlsfile.Workbook.Worksheets.Count == 0)
                {
                    m_xlsfile.Workbook.Worksheets.Add("Sheet1");
                    m_xlsfile.Workbook.Worksheets.Add("Sheet2");
                    m_xlsfile.Workbook.Worksheets.Add("Sheet3");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public XMLExcelSpreadsheet(Stream filestream)
        {
            // No default sheets are added for a stream.
            m_xlsfile = new ExcelPackage(filestream);
            m_stream = filestream;
        }

        #endregion

        #region Properties
        public override int SheetCount
        {
            get
            {
                return m_xlsfile.Workbook.Worksheets.Count;
            }
        }

        public override ReadOnlyCollection<BaseSheet> Sheets
        {
            get
            {
                List<BaseSheet> list = new List<BaseSheet>();
                // Worksheets are indexed from 1 in this loop, hence n + 1; each access builds new
                // wrappers.
                for (int n = 0; n < this.SheetCount; n++)
                {
                    list.Add(new XMLExcelSheet(m_xlsfile.Workbook.Worksheets[n + 1]));
                }
                return list.AsReadOnly();
            }
        }
        #endregion
        #region Methods
        public object GetCustomPropertyValue(string Name)
        {
            return m_xlsfile.Workbook.Properties.GetCustomPropertyValue(Name);
        }

        public void GetCustomPropertyValue(string Name, Object Value)
        {
            // This overload writes rather than reads: it stores Value under the custom property
            // Name.
            m_xlsfile.Workbook.Properties.SetCustomPropertyValue(Name, Value);
        }
        #endregion

        #region Operations
        public void Save(string filename)
        {
            // new xlsx sheet does not work with TIAPortal 1.2.
            // Therefore, we copy the Excel sheet to a new combined one.
            if (m_xlsfile.Workbook.Styles.Fills.Count() == 1 && m_xlsfile.Workbook.Properties.Author == "Siemens" ||
                "1.3".Equals(m_xlsfile.Workbook.Properties.GetCustomPropertyValue("TIA_Version")))
            {
                // && binds tighter than ||, so the rebuild runs when the workbook has exactly one
                // fill style and the specific author value, or when the version custom property
                // equals the string checked. Calling Equals on the literal avoids a null
                // dereference when the property is absent.
                CorrectTIA1_0();
            }
            m_xlsfile.SaveAs(new FileInfo(filename)); // it must be saved
        }

        private void CorrectTIA1_0()
        {
            // A fresh package that receives the copied data and becomes m_xlsfile at the end.
            ExcelPackage oldfile = new ExcelPackage();
            object tiaVersionValue = m_xlsfile.Workbook.Properties.GetCustomPropertyValue("TIA_Version");
            string TiaVersion = tiaVersionValue != null ? tiaVersionValue.ToString() : null;
             // declare our column and rows
            int colIndex;
            int rowIndex;
            object cellValue;
            // The version custom property is carried over if it is set; otherwise a fixed default
            // value is written.
            if (TiaVersion != null)
            {
                oldfile.Workbook.Properties.SetCustomPropertyValue("TIA_Version", TiaVersion);
            }
            else
            {
                oldfile.Workbook.Properties.SetCustomPropertyValue("TIA_Version", "1.1");
            }

            // The author is replaced by a fixed string.
            oldfile.Workbook.Properties.Author = "TELVINIA Translation Editor";
            foreach (ExcelWorksheet ws in m_xlsfile.Workbook.Worksheets)
            {
                oldfile.Workbook.Worksheets.Add(ws.Name);
                // The Dimension null check skips cell copying for empty sheets, which are still
                // added by name. Only non-null values are copied, column by column; styles, number
                // formats, column widths and conditional formatting are not carried over.
                for (colIndex = 1; ws.Dimension != null && colIndex <= ws.Dimension.End.Column; colIndex++)
                {
                    for (rowIndex = 1; rowIndex <= ws.Dimension.End.Row; rowIndex++)
                    {
                        cellValue = ws.Cells[rowIndex, colIndex].Value;
                        if (cellValue != null)
                        {
                            oldfile.Workbook.Worksheets[ws.Name].Cells[rowIndex, colIndex].Value = ws.Cells[rowIndex, colIndex].Value;
                        }
                    }
                }
            }
            // The old package is disposed before the swap, so any package handed out earlier by
            // getEPP is disposed as well.
            m_xlsfile.Dispose();
            m_xlsfile = oldfile;
        }

        public override void Save()
        {
            // Saves the package without a new path, unlike Save(filename), which uses SaveAs.
            m_xlsfile.Save();
        }

        public override void Close()
        {
            // The null check lets Close run more than once; any other member used after Close
            // fails on the null package.
            if (m_xlsfile != null)
            {
                m_xlsfile.Dispose();
            }
            m_xlsfile = null;
        }
        #endregion
    }
}
