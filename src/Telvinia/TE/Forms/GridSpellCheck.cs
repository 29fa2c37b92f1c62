using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Data.SpellCheck;

namespace Telvinia.TE.Forms
{
    /// <summary>
    /// Spell check of the markup cells of a grid: the misspelled words of each cell, per text
    /// line, kept by row key and column until the cell is checked again.
    /// </summary>
    public class GridSpellCheck : DocSpellCheck
    {
        private readonly DataGridView m_grid;
        private readonly GridRowKeyGetter m_getter;
        private readonly Dictionary<object, Dictionary<int, List<List<WordEntry>>>> m_cache =
            new Dictionary<object, Dictionary<int, List<List<WordEntry>>>>();

        public List<DataGridViewColumn> Columns = new List<DataGridViewColumn>();
        public string UserDict;

        public GridSpellCheck(DataGridView grid, GridRowKeyGetter getter, string dictfile, string afffile)
            : base(dictfile, afffile)
        {
            m_grid = grid;
            m_getter = getter;
        }

        private object Key(int row)
        {
            object key = m_getter != null ? m_getter(row) : null;
            return key ?? row;
        }

        /// <summary>
        /// The misspelled words of a cell per line, checked on first use.
        /// </summary>
        public List<List<WordEntry>> GetEntry(int row, int col)
        {
            Dictionary<int, List<List<WordEntry>>> cols;
            List<List<WordEntry>> res;
            if (m_cache.TryGetValue(Key(row), out cols) && cols.TryGetValue(col, out res))
                return res;
            return CheckCell(row, col, null);
        }

        /// <summary>
        /// Checks a cell's text (the cell value when text is null, parsed by the row's
        /// "contenttype") and keeps the result.
        /// </summary>
        public List<List<WordEntry>> CheckCell(int row, int col, string text)
        {
            if (text == null)
            {
                object value = m_grid[col, row].Value;
                text = value == null ? "" : value.ToString();
            }
            string ctype = null;
            if (m_grid.Columns.Contains("contenttype") && m_grid["contenttype", row].Value != null)
                ctype = m_grid["contenttype", row].Value.ToString();
            IDocument doc = ctype != null ? TextParserFactory.GetParser(ctype).ParseData(text)
                                          : new TextParser().ParseData(text);
            List<string> lines = new List<string>();
            for (int i = 0; i < doc.LineCount; i++)
                lines.Add(doc.GetLine(i));
            List<List<WordEntry>> res = CheckDoc(lines);
            object key = Key(row);
            if (!m_cache.ContainsKey(key))
                m_cache[key] = new Dictionary<int, List<List<WordEntry>>>();
            m_cache[key][col] = res;
            return res;
        }

        public void ClearCache()
        {
            m_cache.Clear();
        }
    }
}
