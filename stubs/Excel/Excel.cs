// Stand-in for Excel's COM interop (Microsoft.Office.Interop.Excel). Excel and COM are not on
// these machines, so this reads the .xlsx file itself through ExcelDataReader, and holds only the
// members that the add-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlWindows = 2 }

    public enum XlCellType { xlCellTypeLastCell = 11 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>Ends Excel. There is no Excel process here, so there is nothing to end.</summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>Reads every worksheet of the file, read-only. As Excel does, it holds the file open
        /// until the workbook is closed. Only the file name is used.</summary>
        public _Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            var workbook = new _Workbook { file = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) };
            using (var reader = ExcelReaderFactory.CreateReader(workbook.file, new ExcelReaderConfiguration { LeaveOpen = true }))
            {
                do
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
                    workbook.Worksheets.Add(new Worksheet(reader.Name, rows));
                } while (reader.NextResult());
            }
            return workbook;
        }
    }

    public class _Workbook
    {
        internal FileStream file;

        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        /// <summary>Closes the workbook and lets go of its file. Nothing is saved: it was opened read-only.</summary>
        public void Close(object SaveChanges)
        {
            file.Dispose();
        }
    }

    public class Worksheet
    {
        readonly List<object[]> rows;

        internal Worksheet(string name, List<object[]> rows)
        {
            Name = name;
            this.rows = rows;
            // The last used cell: the last row and the last column that hold a value (A1 on an empty sheet).
            int lastRow = rows.FindLastIndex(r => r.Any(v => v != null)) + 1;
            int lastColumn = rows.Select(r => Array.FindLastIndex(r, v => v != null) + 1).DefaultIfEmpty(0).Max();
            Cells = new Range(this, 1, 1, Math.Max(lastRow, 1), Math.Max(lastColumn, 1));
        }

        public string Name { get; }

        /// <summary>The used cells, from A1 to the last used cell.</summary>
        public Range Cells { get; }

        /// <summary>The range between two corners, each an address such as "A1" or a range's first cell.</summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            var first = Corner(Cell1);
            var last = Corner(Cell2);
            return new Range(this, first.Item1, first.Item2, last.Item1, last.Item2);
        }

        static Tuple<int, int> Corner(object cell)
        {
            if (cell is Range range)
                return Tuple.Create(range.Row, range.Column);
            string letters = new string(cell.ToString().ToUpperInvariant().TakeWhile(char.IsLetter).ToArray());
            int column = letters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);
            return Tuple.Create(int.Parse(cell.ToString().Substring(letters.Length)), column);
        }

        internal object Value(int row, int column)
        {
            return row <= rows.Count && column <= rows[row - 1].Length ? rows[row - 1][column - 1] : null;
        }
    }

    public class Range
    {
        readonly Worksheet sheet;
        readonly int lastRow, lastColumn;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            this.sheet = sheet;
            Row = row;
            Column = column;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
        }

        /// <summary>The first row and first column of the range, from 1.</summary>
        public int Row { get; }
        public int Column { get; }

        /// <summary>The number of cells.</summary>
        public int Count => (lastRow - Row + 1) * (lastColumn - Column + 1);

        /// <summary>The first column of the range, one cell per row.</summary>
        public Range Rows => new Range(sheet, Row, Column, lastRow, Column);

        /// <summary>The first row of the range, one cell per column.</summary>
        public Range Columns => new Range(sheet, Row, Column, Row, lastColumn);

        /// <summary>The sheet's last used cell.</summary>
        public Range SpecialCells(XlCellType Type, object Value)
        {
            var used = sheet.Cells;
            return new Range(sheet, used.lastRow, used.lastColumn, used.lastRow, used.lastColumn);
        }

        /// <summary>The cells' values in a 1-based two-dimensional array: a number as double, text as
        /// string, a boolean as bool, an empty cell as null.</summary>
        public object Value2
        {
            get
            {
                var values = (object[,])Array.CreateInstance(typeof(object),
                    new[] { lastRow - Row + 1, lastColumn - Column + 1 }, new[] { 1, 1 });
                for (int r = Row; r <= lastRow; r++)
                    for (int c = Column; c <= lastColumn; c++)
                        values[r - Row + 1, c - Column + 1] = sheet.Value(r, c);
                return values;
            }
        }
    }
}
