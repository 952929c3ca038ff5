// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program; its interop assembly is not
// served here): only the members that ExcelController uses. It reads the real .xlsx file through
// the ExcelDataReader package; rows and columns are 1-based, as in Excel.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFindLookIn { xlValues }
    public enum XlLookAt { xlWhole }
    public enum XlSearchOrder { xlByRows }
    public enum XlSearchDirection { xlNext }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Quit does nothing in this stub, whereas Excel's Quit ends the Excel application.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        // the file is read whole when opened: nothing stays open
        public Workbook Open(string fileName)
        {
            return new Workbook(fileName);
        }

        public void Close() { }
    }

    public class Workbook
    {
        private readonly Dictionary<string, Worksheet> sheets = new Dictionary<string, Worksheet>();

        internal Workbook(string fileName)
        {
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.GetValue(i);
                        rows.Add(row);
                    }
                    sheets[reader.Name] = new Worksheet(rows);
                } while (reader.NextResult());
            }
        }

        public Dictionary<string, Worksheet> Worksheets => sheets;
    }

    public class Worksheet
    {
        internal readonly List<object[]> rows;
        internal readonly int columnCount;

        internal Worksheet(List<object[]> rows)
        {
            this.rows = rows;
            foreach (var row in rows)
                columnCount = Math.Max(columnCount, row.Length);
        }

        public Range UsedRange => new Range(this, 1, 1, rows.Count, columnCount);

        public Cells Cells => new Cells(this);

        public Columns Columns => new Columns(this);

        internal object ValueAt(int row, int column)
        {
            if (row < 1 || row > rows.Count || column < 1 || column > rows[row - 1].Length)
                return null;
            return rows[row - 1][column - 1];
        }
    }

    public class Cells
    {
        private readonly Worksheet sheet;
        internal Cells(Worksheet sheet) { this.sheet = sheet; }
        public object this[int row, int column] => new Range(sheet, row, column, 1, 1);
    }

    public class Columns
    {
        private readonly Worksheet sheet;
        internal Columns(Worksheet sheet) { this.sheet = sheet; }
        public object this[int column] => new Range(sheet, 1, column, sheet.rows.Count, 1);
    }

    public class Counted
    {
        internal Counted(int count) { Count = count; }
        public int Count { get; }
    }

    public class Range
    {
        private readonly Worksheet sheet;

        internal Range(Worksheet sheet, int row, int column, int rowCount, int columnCount)
        {
            this.sheet = sheet;
            Row = row;
            Column = column;
            Rows = new Counted(rowCount);
            Columns = new Counted(columnCount);
        }

        public int Row { get; }
        public int Column { get; }
        public Counted Rows { get; }
        public Counted Columns { get; }

        /// <summary>
        /// Value2 gives only the range's first cell here, even for a larger range, where Excel
        /// returns a two-dimensional array of values.
        /// </summary>
        public object Value2 => sheet.ValueAt(Row, Column);

        // the first cell, by rows, whose text is what (xlWhole); null when there is none
        public Range Find(object What, object After, XlFindLookIn LookIn, XlLookAt LookAt,
            XlSearchOrder SearchOrder, XlSearchDirection SearchDirection, object MatchCase, object MatchByte, object SearchFormat)
        {
            // After and MatchCase are ignored here: the search always begins at the range's first
            // cell and matches case exactly, while Excel begins after the After cell and, unless
            // MatchCase is true, ignores case.
            string wanted = What.ToString();
            for (int r = Row; r < Row + Rows.Count; r++)
                for (int c = Column; c < Column + Columns.Count; c++)
                {
                    object value = sheet.ValueAt(r, c);
                    if (value != null && value.ToString() == wanted)
                        return new Range(sheet, r, c, 1, 1);
                }
            return null;
        }
    }
}
