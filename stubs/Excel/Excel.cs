// Stand-in for Microsoft Excel's interop assembly: Excel is not on this machine, so these few
// classes keep the workbooks in memory and print to the console what Excel would have shown.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; }
        public bool Visible { get; set; }
        public int SheetsInNewWorkbook { get; set; } = 1;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public void Quit()
        {
            Console.WriteLine("Excel quit");
        }
    }

    public class Workbooks
    {
        readonly Application app;
        readonly List<Workbook> open = new List<Workbook>();

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        public Workbook Add()
        {
            Workbook wb = new Workbook(this, app.SheetsInNewWorkbook);
            lock (open) open.Add(wb);
            Console.WriteLine("Excel added a workbook with {0} sheets", app.SheetsInNewWorkbook);
            return wb;
        }

        internal int Close(Workbook wb)
        {
            lock (open)
            {
                open.Remove(wb);
                return open.Count;
            }
        }
    }

    public class Workbook
    {
        readonly Workbooks owner;
        public Sheets Worksheets { get; }
        internal bool closed;

        internal Workbook(Workbooks owner, int sheets)
        {
            this.owner = owner;
            Worksheets = new Sheets(this, sheets);
        }

        // Nothing is ever saved here, whatever SaveChanges asks.
        public void Close(bool SaveChanges)
        {
            closed = true;
            Console.WriteLine("Excel closed a workbook without saving, {0} still open", owner.Close(this));
        }
    }

    public class Sheets
    {
        readonly List<Worksheet> sheets = new List<Worksheet>();

        internal Sheets(Workbook workbook, int count)
        {
            for (int i = 0; i < count; i++) sheets.Add(new Worksheet(workbook));
        }

        // 1-based, as in Excel
        public object this[int index] { get { return sheets[index - 1]; } }
    }

    public class Worksheet
    {
        internal readonly ConcurrentDictionary<Tuple<int, int>, object> values = new ConcurrentDictionary<Tuple<int, int>, object>();

        internal readonly Workbook workbook;
        public Range Cells { get; }

        internal Worksheet(Workbook workbook)
        {
            this.workbook = workbook;
            Cells = new Range(this, null);
        }
    }

    // The cells of a sheet; reading one gives a Range of that cell, whose Value2 holds what was written.
    // As in Excel, the cells of a closed workbook can be neither read nor written.
    public class Range
    {
        readonly Worksheet sheet;
        public object Value2 { get; private set; }

        internal Range(Worksheet sheet, object value2)
        {
            this.sheet = sheet;
            Value2 = value2;
        }

        public dynamic this[int row, int column]
        {
            get
            {
                Check();
                object value;
                sheet.values.TryGetValue(Tuple.Create(row, column), out value);
                return new Range(sheet, value);
            }
            set
            {
                Check();
                sheet.values[Tuple.Create(row, column)] = value;
            }
        }

        void Check()
        {
            if (sheet.workbook.closed) throw new COMException("The workbook of this sheet is closed");
        }
    }
}
