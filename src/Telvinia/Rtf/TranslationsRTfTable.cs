/*
 * Builds an RTF table from the selected cells of a spell-check grid, reporting progress to a
 * BackgroundWorker and checking its cancellation between steps. The constructor measures the
 * selection, maps visible columns and selected rows to table indices, creates a header row from
 * the columns and one row per selected grid row, fills in the selected cells, and pairs each
 * column with a culture. createHeaderData then sizes the columns to the paper width, sets row
 * backgrounds and the header style, marks paragraphs as in-table, runs the base step and sets each
 * text's language. Progress reported climbs through 1–40 while constructing, 30–60 in
 * createHeaderData, 60–80 while linking and 80–100 while emitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Telvinia.TE.Forms;
using System.ComponentModel;
using Telvinia.Globalization;

namespace Telvinia.Rtf
{
    internal class TranslationsRTfTable : ParaGraph
    {
        /// <summary>
        /// Lower bound, in the grid's pixel units, for each column's width before it is converted
        /// to twips.
        /// </summary>
        protected internal const int _minimalColWidth = 72;
        /// <summary>
        /// Index 0 is the header row; index i ≥ 1 holds grid row rowMap[i].
        /// </summary>
        protected Row[] _children;











        /// <summary>
        /// Every step reads this worker for cancellation and progress, so it must not be null.
        /// </summary>
        private BackgroundWorker bw;
        protected SpellCheckDataGridView dgv;
        /// <summary>
        /// One entry per grid column in grid order, so an entry's position equals its column's
        /// Index. The culture stays null for columns that are not TETextBoxColumn.
        /// </summary>
        private List<KeyValuePair<DataGridViewColumn, Cul>> colsWithCult;

        /// <summary>
        /// Stops between rows once cancellation is pending. Progress is 80 + 20 * counter / count
        /// in integer arithmetic; with 4 rows it reports 85, 90, 95 and 100. An empty table runs no
        /// loop, so count is never used as a divisor.
        /// </summary>
        protected internal override void emitChildren(StreamWriter w)
        {
            var count = children.Count();
            var counter = 1;
            foreach (BaseElement child in children)
            {
                if (bw.CancellationPending)
                {
                    break;
                }
                child.emit(w);
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(80 + (20 * counter++ / count));
                }
            }
        }

        /// <summary>
        /// Links only children that are BodyElements, reporting 60 to 80 in the same way as
        /// emitChildren.
        /// </summary>
        protected internal override void linkHeaderData(ManageSet mgs)
        {
            var count = children.Count();
            var counter = 1;
            if (children != null)
            {
                foreach (BaseElement ch in children)
                {
                    if (bw.CancellationPending)
                    {
                        break;
                    }
                    if (ch is BodyElement)
                    {
                        (ch as BodyElement).linkHeaderData(mgs);
                    }
                    if (bw.WorkerReportsProgress)
                    {
                        bw.ReportProgress(60 + (20 * counter++ / count));
                    }
                }
            }
        }
        protected internal override bool mustHaveChildren { get { return true; } }
        protected internal override InlineFormat Format
        {
            get
            {
                return base.Format;
            }
            protected set
            {
                base.Format = value;
            }
        }
        protected internal override IEnumerable<BaseElement> children { get { return (_children.Cast<BaseElement>()); } protected set { _children = value.Cast<Row>().ToArray(); } }

        /// <summary>
        /// Registers the grid's default font and colours and a light grey header colour. The
        /// returned handles index color_m.list, as the comparisons below show. Each row gets its
        /// own clone of cellStyles inside a TblDef. The header row is all light grey and marked
        /// isHeader. Data rows alternate, starting with the standard background on the first data
        /// row, because altbool is flipped for the header too. A colour produced by the grid's
        /// CellFormatting handlers that differs from both alternating colours, and is not
        /// Color.Empty, is registered and used instead.
        /// </summary>
        protected virtual void setCellStyles(ManageSet mgs)
        {
            //Für jede Zeile
            //für jede Zelle. Achtung, die ist bereits in der Zeile drin
            bool altbool = true;

            mgs.font_m.registerByHandle(new FontTableEntry(dgv.DefaultCellStyle.Font));
            int standardBackColor = mgs.color_m.registerByHandle(new ColorTableEntry(dgv.DefaultCellStyle.BackColor));
            int altBackColor = mgs.color_m.registerByHandle(new ColorTableEntry(dgv.getDefaultCellBgColor(1)));
            mgs.color_m.registerByHandle(new ColorTableEntry(dgv.DefaultCellStyle.ForeColor));
            int headerBackColor = mgs.color_m.registerByHandle(new ColorTableEntry(Color.LightGray));
            // Starts at -1 so that the header row counts as 0 and the first data row as 1.
            int RowCount = -1;
            foreach (Row row in _children)
            {
                if (bw.CancellationPending)
                {
                    break;
                }
                RowCount++;
                altbool = !altbool;
                // Cloned per row so that changing one row's background does not touch the shared
                // defaults.
                var tmplist = cellStyles.Select(p => (InlCellFormat)p.Clone()).ToArray();
                if (RowCount != 0)
                {
                    for (var i = 0; i < colMap.Count(); i++)
                    {
                        //wir laden den Background
                        //zuerst Defaultcellstyle
                        var tmpCellStyle = new DataGridViewCellStyle();
                        // Raises the grid's formatting event on a fresh style to learn the
                        // background its handlers would give this cell.
                        dgv.RaiseCellFormatEvent(new DataGridViewCellFormattingEventArgs(colsWithCult[colMap[i]].Key.Index, row.dgvIndex, dgv.Rows[row.dgvIndex].Cells[colsWithCult[colMap[i]].Key.Index].Value, typeof(String), tmpCellStyle));
                        tmplist[i].CellBackCol = (altbool ? standardBackColor : altBackColor);
                        if (tmpCellStyle.BackColor != mgs.color_m.list[standardBackColor].col && tmpCellStyle.BackColor != mgs.color_m.list[altBackColor].col && tmpCellStyle.BackColor != Color.Empty)
                        {
                            tmplist[i].CellBackCol = mgs.color_m.registerByHandle(new ColorTableEntry(tmpCellStyle.BackColor));
                        }
                    }
                    row._tbldef = new TblDef(tmplist, RowCount);
                }
                else
                {
                    //hier Headerstyle
                    foreach (var cell in tmplist)
                    {
                        cell.CellBackCol = headerBackColor;
                    }
                    row._tbldef = new TblDef(tmplist, RowCount);
                    (_children[0].Format as TblDef).isHeader = true;
                }

            }

        }

        /// <summary>
        /// The same InlTextParaFormat instance is handed to every row.
        /// </summary>
        protected virtual void setParaStyles(ManageSet mgs)
        {
            InlTextParaFormat inl = new InlTextParaFormat()
            {
                intbl = true,
            };
            foreach (Row row in _children)
            {
                row.setChildParaStyle(inl);
            }
        }


        /// <summary>
        /// The order is required: setCellStyles clones the cellStyles that createDefaultRowStyle
        /// builds, and adjustRowStyle runs after the base step. Each step is skipped once
        /// cancellation is pending, but 60 is always reported at the end.
        /// </summary>
        protected internal override void createHeaderData(ManageSet mgs)
        {
            if (!bw.CancellationPending)
            {
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(30);
                }
                createDefaultRowStyle();
            }
            if (!bw.CancellationPending)
            {
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(35);
                }
                setCellStyles(mgs);
            }
            if (!bw.CancellationPending)
            {
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(40);
                }
                setParaStyles(mgs);
            }
            if (!bw.CancellationPending)
            {
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(45);
                }
                base.createHeaderData(mgs);
            }
            if (!bw.CancellationPending)
            {
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(50);
                }
                adjustRowStyle();
            }
            if (bw.WorkerReportsProgress)
            {
                bw.ReportProgress(60);
            }
        }

        #region Data- und Tabellenaufbereitung Funktionen

        /// <summary>
        /// Taken from the grid's selection when the table is constructed.
        /// </summary>
        DataGridViewSelectedCellCollection cellcoll;

        private List<DataGridViewColumn> cols { get { return colsWithCult.Select(p => p.Key).ToList(); } }

        /// <summary>
        /// One entry per table column, each holding the running total width in twips up to that
        /// column's right edge.
        /// </summary>
        protected InlCellFormat[] cellStyles;

        #region spalten und RowMappings
        /// <summary>
        /// Table column index to grid column index: every visible grid column from the leftmost to
        /// the rightmost selected column, whether or not it has a selected cell.
        /// </summary>
        private int[] colMap;
        /// <summary>
        /// Grid column index to table column index, or int.MinValue for columns not in the table.
        /// </summary>
        private int[] RevColMap;
        /// <summary>
        /// rowMap[0] is int.MinValue for the header; the rest are the selected grid row indices in
        /// ascending order.
        /// </summary>
        private int[] rowMap;





        int colCount;
        int effColCount;
        int FirstCol;
        int firstRow;
        int colMin = int.MaxValue;
        int colMax = int.MinValue;


        /// <summary>
        /// Grid row index to table row index, starting at 1.
        /// </summary>
        Dictionary<int, int> revRowMap;

        /// <summary>
        /// Example: cells selected in grid rows 5 and 2 and columns 1 to 3, with column 2 hidden,
        /// give colMap [1, 3], RevColMap[1] = 0 and RevColMap[3] = 1, rowMap [int.MinValue, 2, 5]
        /// and revRowMap {2→1, 5→2}. With no selected cells, colMap comes out empty and rowMap
        /// holds only the header entry.
        /// </summary>
        protected void createTableMetrics()
        {
            DataGridViewSelectedCellCollection cells = dgv.SelectedCells;
            firstRow = Int32.MaxValue;
            int lastRow = Int32.MinValue;
            colMin = firstRow;
            colMax = lastRow;
            List<int> rowind = new List<Int32>();
            foreach (DataGridViewCell cell in cells)
            {
                firstRow = Math.Min(firstRow, cell.RowIndex);
                lastRow = Math.Max(lastRow, cell.RowIndex);
                colMin = Math.Min(colMin, cell.ColumnIndex);
                colMax = Math.Max(colMax, cell.ColumnIndex);
                if (!rowind.Contains(cell.RowIndex))
                {
                    rowind.Add(cell.RowIndex);
                }
            }
            colCount = colMax - colMin + 1;

            //Mapping der Columns
            colMap = (from p in dgv.Columns.Cast<DataGridViewColumn>()
                      where p.Index >= colMin && p.Index < (colMax + 1)
                      where p.Visible
                      select p.Index
                ).ToArray();


            RevColMap = new int[(dgv.Columns).Count];
            for (int i = 0; i < RevColMap.Length; i++)
            {
                RevColMap[i] = Int32.MinValue;
            }
            for (int i = 0; i < colMap.Length; i++)
            {
                RevColMap[colMap[i]] = i;
            }
            effColCount = colMap.Length;

            //Mapping der Rows
            rowind.Add(int.MinValue);
            // int.MinValue sorts first, reserving index 0 for the header row.
            rowind.Sort();
            rowMap = rowind.ToArray();
            revRowMap = new Dictionary<int, int>(rowMap.Length);
            for (int i = 1; i < rowMap.Length; i++)
            {
                revRowMap.Add(rowMap[i], i);
            }
        }

        /// <summary>
        /// Creates the header row from the mapped columns, then one row of Cell.Empty placeholders
        /// per selected grid row, then puts each selected visible cell in place through revRowMap
        /// and RevColMap. Progress reported runs 5, 7, then 7 + 28 * counter / count.
        /// </summary>
        protected void createRows()
        {
            int count = cellcoll.Count;
            int counter = 0;

            //Rows
            children = new Row[rowMap.Length];
            Cell[] hcells = new Cell[colMap.Length];
            for (int i = 0; i < colMap.Length; i++)
            {
                hcells[i] = new TranslationsRtfCell(dgv.Columns[colMap[i]]);
            }
            // The header row passes int.MinValue where data rows pass their grid row index.
            _children[0] = new Row(int.MinValue, 0, hcells);
            if (bw.WorkerReportsProgress)
            {
                bw.ReportProgress(5);
            }

            for (int i = 1; i < rowMap.Length; i++)
            {
                if (bw.CancellationPending)
                {
                    break;
                }
                Cell[] cells = new Cell[colMap.Length];
                for (int j = 0; j < colMap.Length; j++)
                {
                    cells[j] = Cell.Empty;
                }
                _children[i] = new Row(rowMap[i], i, cells);
            }
            if (bw.WorkerReportsProgress)
            {
                bw.ReportProgress(7);
            }

            //Cells
            if (!bw.CancellationPending)
            {
                Cell lookingForCell;
                foreach (DataGridViewCell cell in cellcoll)
                {
                    if (bw.CancellationPending)
                    {
                        break;
                    }
                    if (bw.WorkerReportsProgress)
                    {
                        bw.ReportProgress(7 + (28 * counter++ / count));
                    }
                    // Hidden columns have no table column (RevColMap holds int.MinValue), so their
                    // cells are skipped.
                    if (!(cell.OwningColumn.Visible))
                    {
                        continue;
                    }
                    lookingForCell = new TranslationsRtfCell(cell, dgv);
                    _children[revRowMap[cell.RowIndex]].setCell(lookingForCell, RevColMap[cell.ColumnIndex]);
                }
            }

        }

        /// <summary>
        /// Widths are at least _minimalColWidth pixels. The pixel total is converted to twips and
        /// capped at paperWidth, and the resulting factor scales each width, so the right edges
        /// stay within 8640 twips. Example: columns of 100 and 50 px total 150. If PIXEL_TO_TWIPS
        /// gave 2250, the factor would be 15 and the edges 1500 and 2250; if it gave 12000, the
        /// factor would be 57.6 and the edges 5760 and 8640.
        /// </summary>
        protected void createDefaultRowStyle()
        {
            //normale Cellenstyles via datagridView Columnwidths. Einer Jeder Cell zu jeder Row wird einer der cellStyles Definitionen zugeordnet.
            //newCellDefinitions laden
            int[] colWidths = new int[colMap.Length];
            cellStyles = new InlCellFormat[colMap.Length];

            double totalColWidth = 0;
            for (int i = 0; i < colWidths.Length; i++)
            {
                //https://msdn.microsoft.com/de-de/library/office/aa155651(v=office.10).aspx#odc_ce2003_ta_getting_column_widths
                totalColWidth += colWidths[i] = Math.Max(dgv.Columns[colMap[i]].Width, _minimalColWidth);
            }

            //max Papierbreite wird eingehalten
            const int paperWidth = 8640;
            int tmp = PaperConsts.PIXEL_TO_TWIPS(totalColWidth);
            var stretch_factor = (1.0 * Math.Min(paperWidth, tmp)) / totalColWidth;

            totalColWidth = 0;
            for (int i = 0; i < colWidths.Length; i++)
            {
                totalColWidth += colWidths[i] * stretch_factor;
                // Each cell format receives the cumulative edge, not that column's own width.
                cellStyles[i] = new InlCellFormat(Convert.ToInt32(totalColWidth));
            }
        }

        /// <summary>
        /// A TETextBoxColumn named "txt|&lt;IETF tag&gt;" gets that culture, e.g. "txt|fr-FR" gives
        /// fr-FR. Any other name, or a tag for which FromIETF throws ArgumentException, falls back
        /// to de-DE. Other column types keep a null culture.
        /// </summary>
        void createDefaultStyles(SpellCheckDataGridView dgv)
        {
            //cols with cult
            colsWithCult = new List<KeyValuePair<DataGridViewColumn, Cul>>();
            for (int i = 0; i < dgv.Columns.Count; i++)
            {
                colsWithCult.Add(new KeyValuePair<DataGridViewColumn, Cul>(dgv.Columns[i], null));
            }

            for (int i = 0; i < colsWithCult.Count; i++)
            {
                if (!(colsWithCult[i].Key is TETextBoxColumn))
                {
                    continue;
                }
                //first check colname
                TETextBoxColumn tmp = colsWithCult[i].Key as TETextBoxColumn;
                string[] name = tmp.Name.Split('|').ToArray();
                if ((name.FirstOrDefault() ?? "").Equals("txt") && name.Length > 1)
                {
                    try
                    {
                        colsWithCult[i] = new KeyValuePair<DataGridViewColumn, Cul>(colsWithCult[i].Key, CulFac.FromIETF(name[1]));
                        continue;
                    }
                    catch (ArgumentException)
                    {

                    }
                }
                colsWithCult[i] = new KeyValuePair<DataGridViewColumn, Cul>(colsWithCult[i].Key, CulFac.FromIETF("de-DE"));
            }

        }
        #endregion

        /// <summary>
        /// Sets lang on every InlCharFormat text node in the table's columns that have a culture,
        /// header row included. Only paragraphs whose runtime type is exactly TextPara are touched;
        /// subclasses such as TranslationsRtfTextPara are passed over.
        /// </summary>
        protected void adjustRowStyle()
        {
            foreach (var pair in colsWithCult)
            {
                // A negative RevColMap entry (int.MinValue) means the column is not in the table.
                if (pair.Value == null || RevColMap[pair.Key.Index] < 0)
                {
                    continue;
                }
                foreach (Row row in _children)
                {
                    var cell = row.children.ToArray()[RevColMap[pair.Key.Index]] as Cell;
                    foreach (TextPara textpara in cell.children.Where(p => (p.GetType() == typeof(TextPara))).Cast<TextPara>())
                    {
                        foreach (TextNode text in textpara.children.Cast<TextNode>())
                        {
                            if (text.Format is InlCharFormat)
                            {
                                (text.Format as InlCharFormat).lang = pair.Value.LCID;
                            }
                        }
                    }

                }
            }
        }


        #endregion


        /// <summary>
        /// Builds the table structure in order: metrics, rows and cells, then column cultures.
        /// Progress 1, 3, 35 and 40 is reported, and each step is skipped once cancellation is
        /// pending.
        /// </summary>
        internal TranslationsRTfTable(DataGridView dgv, BackgroundWorker bw)
        {
            this.bw = bw;
            // The grid is kept only through this cast, so a grid of another type is stored as
            // null.
            this.dgv = dgv as SpellCheckDataGridView;
            cellcoll = dgv.SelectedCells;
            if (bw.WorkerReportsProgress)
            {
                bw.ReportProgress(1);
            }
            if (!this.bw.CancellationPending)
            {
                createTableMetrics();
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(3);
                }
            }
            if (!this.bw.CancellationPending)
            {
                createRows();
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(35);
                }
            }
            if (!this.bw.CancellationPending)
            {
                createDefaultStyles(dgv as SpellCheckDataGridView);
                if (bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(40);
                }
            }
        }
    }
}
