/*
 * A Windows Forms test harness that drives Excel through COM interop: it opens two three-sheet
 * workbooks, then two background threads write a rising series of trade, bid and ask values into
 * them until told to stop. The form's buttons set the order: Start Excel fills the workbook and
 * sheet fields, WritePrice starts the threads, Stop Price raises the exit flags and prints speed
 * and last values, and Close Excel stops the threads and shuts Excel. The flags, sheet fields and
 * stopwatch are shared between the UI thread and the writer threads. A nested helper opens a
 * console window so Console output is visible.
 */
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace excel_dde
{
    public partial class DDE_Test : Form
    {
        /// <summary>
        /// Each click of Start Excel launches a new Excel instance and overwrites this field and
        /// those below.
        /// </summary>
        Excel.Application app = null;
        Excel.Workbook wb1 = null;
        Excel.Workbook wb2 = null;
        /// <summary>
        /// wsNM is sheet M of workbook N; the writer threads and Stop Price all reach the cells
        /// through these fields.
        /// </summary>
        Excel.Worksheet ws11 = null;
        Excel.Worksheet ws12 = null;
        Excel.Worksheet ws13 = null;
        Excel.Worksheet ws21 = null;
        Excel.Worksheet ws22 = null;
        Excel.Worksheet ws23 = null;

        /// <summary>
        /// Each writer loop tests its flag only at the top of a pass, so a pass already begun still
        /// finishes its six writes.
        /// </summary>
        bool flagExitPrice1 = false;
        bool flagExitPrice2 = false;
        /// <summary>
        /// The threads are kept so Close Excel can Join them.
        /// </summary>
        Thread thWb1 = null;
        Thread thWb2 = null;

        /// <summary>
        /// Shared by WritePrice, which restarts it, and Stop Price, which stops it and divides by
        /// its elapsed time.
        /// </summary>
        Stopwatch sw = new Stopwatch();

        public DDE_Test()
        {
            InitializeComponent();

            //kernel32.dll를 이용하여 Console 창을 생성한다
            DebugConsole.CreateConsole();
        }

        private void cmdStartExel_Click(object sender, EventArgs e)
        {
            app = new Excel.Application();
            app.Visible = true;
            // A new workbook has one sheet by default; each workbook needs three.
            app.SheetsInNewWorkbook = 3;

            wb1 = app.Workbooks.Add();
            ws11 = (Excel.Worksheet)wb1.Worksheets[1];
            ws12 = (Excel.Worksheet)wb1.Worksheets[2];
            ws13 = (Excel.Worksheet)wb1.Worksheets[3];

            wb2 = app.Workbooks.Add();
            ws21 = (Excel.Worksheet)wb2.Worksheets[1];
            ws22 = (Excel.Worksheet)wb2.Worksheets[2];
            ws23 = (Excel.Worksheet)wb2.Worksheets[3];
        }

        private void cmdCloseExcel_Click(object sender, EventArgs e)
        {
            // The writer threads are stopped first, as the cells of a closed workbook can't be written.
            flagExitPrice1 = true;
            flagExitPrice2 = true;
            // Join blocks the UI thread until each loop sees its flag; a null thread means
            // WritePrice was never clicked.
            if (thWb1 != null) thWb1.Join();
            if (thWb2 != null) thWb2.Join();

            wb1.Close(false);
            wb2.Close(false);
            app.Quit();
        }

        private void cmdWritePrice_Click(object sender, EventArgs e)
        {
            // The flags are cleared here, not when a loop ends, so that one Stop Price stops every loop
            // that is running and a later WritePrice click runs them again.
            flagExitPrice1 = false;
            flagExitPrice2 = false;

            thWb1 = new Thread(Wb1Thread);
            thWb1.IsBackground = true;
            thWb1.Start();

            thWb2 = new Thread(Wb2Thread);
            thWb2.IsBackground = true;
            thWb2.Start();

            // The timer restarts after both threads are started, so thread start-up time doesn't
            // count toward the measured interval.
            sw.Restart();
            Console.WriteLine("Writing Started");
        }

        private void cmdStopPrice_Click(object sender, EventArgs e)
        {
            // Setting the flags does not wait for the threads, so a loop may still write one more
            // pass while the values below are read.
            flagExitPrice1 = true;
            flagExitPrice2 = true;

            sw.Stop();
            // Cell B1 holds the volume of the last pass, and each pass writes six cells. Example:
            // B1 = 5000 after 2000 ms gives 6 * 5000 * 1000 / 2000 = 15000 cells / sec.
            Console.WriteLine("workbook 1 speed = {0:#} cells / sec", 6 * ws11.Cells[1, 2].Value2 * 1000.0 / sw.ElapsedMilliseconds);
            Console.WriteLine("workbook 1 last value: Trade: {0}, {1}, Bid: {2}, {3}, Ask: {4}, {5}", ws11.Cells[1, 1].Value2, ws11.Cells[1, 2].Value2, ws11.Cells[1, 3].Value2, ws11.Cells[1, 4].Value2, ws11.Cells[1, 5].Value2, ws11.Cells[1, 6].Value2);

            Console.WriteLine("workbook 2 speed = {0:#} cells / sec", 6 * ws21.Cells[1, 2].Value2 * 1000.0 / sw.ElapsedMilliseconds);
            // Workbook 2 keeps trade, bid and ask on sheets 1, 2 and 3, so each pair is read from
            // columns 1 and 2 of a different sheet.
            Console.WriteLine("workbook 2 last value: Trade: {0}, {1}, Bid: {2}, {3}, Ask: {4}, {5}", ws21.Cells[1, 1].Value2, ws21.Cells[1, 2].Value2, ws22.Cells[1, 1].Value2, ws22.Cells[1, 2].Value2, ws23.Cells[1, 1].Value2, ws23.Cells[1, 2].Value2);

        }


        //Thread 함수
        private void Wb1Thread()
        {
            // Each pass adds 0.01 to every price and 1 to every count, so pass n writes price 0.01
            // * n, bid 1000.00 + 0.01 * n, quantityBid 10000 + n, ask 5000.00 + 0.01 * n and
            // quantityAsk 50000 + n.
            decimal currentPrice = 0.01M;
            int tradeVolume = 1;

            decimal currentBid = 1000.01M;
            int quantityBid = 10001;

            decimal currentAsk = 5000.01M;
            int quantityAsk = 50001;

            while (!flagExitPrice1)
            {
                // The count is written before its price in each pair; row 1, columns 1 to 6 hold
                // trade, bid and ask pairs.
                ws11.Cells[1, 2] = tradeVolume;
                ws11.Cells[1, 1] = currentPrice;

                ws11.Cells[1, 4] = quantityBid;
                ws11.Cells[1, 3] = currentBid;

                ws11.Cells[1, 6] = quantityAsk;
                ws11.Cells[1, 5] = currentAsk;

                // Logs on passes 1000, 2000 and so on; pass 1000 has written price 10.00, bid
                // 1010.00 and ask 5010.00.
                if (tradeVolume % 1000 == 0) Console.WriteLine("workbook 1: tradeVolume = {0}", tradeVolume);
                currentPrice += 0.01M;
                tradeVolume++;

                currentBid += 0.01M;
                quantityBid++;

                currentAsk += 0.01M;
                quantityAsk++;
            }
        }

        //Thread 함수
        private void Wb2Thread()
        {
            decimal currentPrice = 0.01M;
            int tradeVolume = 1;

            decimal currentBid = 1000.01M;
            int quantityBid = 10001;

            decimal currentAsk = 5000.01M;
            int quantityAsk = 50001;

            // This loop does the same work as Wb1Thread, but spreads trade, bid and ask across
            // three sheets, using columns 1 and 2 of each.
            while (!flagExitPrice2)
            {
                // Column 2 gets the count and column 1 the price, in the same order as workbook 1.
                ws21.Cells[1, 2] = tradeVolume;
                ws21.Cells[1, 1] = currentPrice;

                ws22.Cells[1, 2] = quantityBid;
                ws22.Cells[1, 1] = currentBid;

                ws23.Cells[1, 2] = quantityAsk;
                ws23.Cells[1, 1] = currentAsk;

                // Same logging rule as workbook 1, so the two threads' progress can be compared
                // line by line.
                if (tradeVolume % 1000 == 0) Console.WriteLine("workbook 2: tradeVolume = {0}", tradeVolume);
                currentPrice += 0.01M;
                tradeVolume++;

                currentBid += 0.01M;
                quantityBid++;

                currentAsk += 0.01M;
                quantityAsk++;
            }
        }


        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases designer components when disposing is true, then lets the base form release its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the four buttons, sets their positions and sizes, and wires each Click to its
        /// handler above.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmdStartExel = new System.Windows.Forms.Button();
            this.cmdWritePrice = new System.Windows.Forms.Button();
            this.cmdCloseExcel = new System.Windows.Forms.Button();
            this.cmdStopPrice = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmdStartExel
            // 
            this.cmdStartExel.Location = new System.Drawing.Point(17, 23);
            this.cmdStartExel.Name = "cmdStartExel";
            this.cmdStartExel.Size = new System.Drawing.Size(107, 42);
            this.cmdStartExel.TabIndex = 0;
            this.cmdStartExel.Text = "Start Excel";
            this.cmdStartExel.UseVisualStyleBackColor = true;
            this.cmdStartExel.Click += new System.EventHandler(this.cmdStartExel_Click);
            // 
            // cmdWritePrice
            // 
            this.cmdWritePrice.Location = new System.Drawing.Point(17, 93);
            this.cmdWritePrice.Name = "cmdWritePrice";
            this.cmdWritePrice.Size = new System.Drawing.Size(107, 42);
            this.cmdWritePrice.TabIndex = 1;
            this.cmdWritePrice.Text = "WritePrice";
            this.cmdWritePrice.UseVisualStyleBackColor = true;
            this.cmdWritePrice.Click += new System.EventHandler(this.cmdWritePrice_Click);
            // 
            // cmdCloseExcel
            // 
            this.cmdCloseExcel.Location = new System.Drawing.Point(158, 23);
            this.cmdCloseExcel.Name = "cmdCloseExcel";
            this.cmdCloseExcel.Size = new System.Drawing.Size(107, 42);
            this.cmdCloseExcel.TabIndex = 8;
            this.cmdCloseExcel.Text = "Close Excel";
            this.cmdCloseExcel.UseVisualStyleBackColor = true;
            this.cmdCloseExcel.Click += new System.EventHandler(this.cmdCloseExcel_Click);
            // 
            // cmdStopPrice
            // 
            this.cmdStopPrice.Location = new System.Drawing.Point(158, 93);
            this.cmdStopPrice.Name = "cmdStopPrice";
            this.cmdStopPrice.Size = new System.Drawing.Size(107, 42);
            this.cmdStopPrice.TabIndex = 9;
            this.cmdStopPrice.Text = "Stop Price";
            this.cmdStopPrice.UseVisualStyleBackColor = true;
            this.cmdStopPrice.Click += new System.EventHandler(this.cmdStopPrice_Click);
            // 
            // DDE_Test
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 160);
            this.Controls.Add(this.cmdStopPrice);
            this.Controls.Add(this.cmdCloseExcel);
            this.Controls.Add(this.cmdWritePrice);
            this.Controls.Add(this.cmdStartExel);
            this.Name = "DDE_Test";
            this.Text = "DDE_TEST";
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.Button cmdStartExel;
        private System.Windows.Forms.Button cmdWritePrice;
        private System.Windows.Forms.Button cmdCloseExcel;
        private System.Windows.Forms.Button cmdStopPrice;

        /// <summary>
        /// 쉽게 Debug Console 창을 생성시킬 수 있다는 사실!!! 
        /// WindowsAPI을 이용한다..
        /// </summary>
        public static class DebugConsole
        {
            /// <summary>
            /// The readers and writers are kept in static fields so they stay alive after
            /// CreateConsole returns and Console keeps using them.
            /// </summary>
            static StreamWriter sw = null;
            static StreamReader sr = null;
            static StreamWriter swError = null;

            #region Console Managed Wrapper
            /// <summary>
            /// Win32 imports used to create, release, find and position the process's console
            /// window.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern bool AllocConsole();
            [DllImport("kernel32.dll")]
            public static extern bool FreeConsole();
            [DllImport("kernel32.dll")]
            public static extern IntPtr GetConsoleWindow();
            [DllImport("user32.dll")]
            public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

            //console을 생성한다.
            //모든 stream도 이과정에서 생성한다. 
            public static int CreateConsole()
            {
                // Returns 1 when it creates a new console and -1 when one is already attached.
                int r = 0;

                // A zero handle means the process has no console, as a Windows Forms app starts
                // without one.
                if (GetConsoleWindow() == IntPtr.Zero)
                {
                    AllocConsole();

                    // The writer wraps the new console's standard output with the named code page;
                    // AutoFlush makes each WriteLine appear at once rather than when a buffer
                    // fills.
                    sw = new StreamWriter(Console.OpenStandardOutput(), Encoding.GetEncoding("ks_c_5601-1987"));
                    sw.AutoFlush = true;
                    // Console.SetOut redirects Console.WriteLine to this writer, so later output
                    // reaches the console opened just above.
                    Console.SetOut(sw);

                    sr = new StreamReader(Console.OpenStandardInput(), Encoding.GetEncoding("ks_c_5601-1987"));
                    Console.SetIn(sr);

                    swError = new StreamWriter(Console.OpenStandardOutput(), Encoding.GetEncoding("ks_c_5601-1987"));
                    swError.AutoFlush = true;
                    Console.SetError(swError);

                    r = 1;
                }
                else
                {
                    Console.WriteLine("Console already created. GetConsoleWindow returned {0}", GetConsoleWindow().ToString());
                    r = -1;
                }

                // Printed in both branches, after the streams are set up or the existing console
                // is reported.
                Console.WriteLine("CreateConsole finished.");
                return r;
            }

            //console을 생성한다.
            //모든 stream도 이과정에서 생성한다. 
            public static int CreateConsoleEx(int x, int y, int width, int height)
            {
                // Same as CreateConsole, and also moves and sizes the console window to x, y,
                // width and height.
                int r = 0;

                if (GetConsoleWindow() == IntPtr.Zero)
                {
                    AllocConsole();

                    sw = new StreamWriter(Console.OpenStandardOutput(), Encoding.GetEncoding("ks_c_5601-1987"));
                    sw.AutoFlush = true;
                    Console.SetOut(sw);

                    sr = new StreamReader(Console.OpenStandardInput(), Encoding.GetEncoding("ks_c_5601-1987"));
                    Console.SetIn(sr);

                    swError = new StreamWriter(Console.OpenStandardOutput(), Encoding.GetEncoding("ks_c_5601-1987"));
                    swError.AutoFlush = true;
                    Console.SetError(swError);

                    SetWindowPos(GetConsoleWindow(), 0, x, y, width, height, 0x0040);

                    r = 1;
                }
                else
                {
                    Console.WriteLine("Console already created. GetConsoleWindow returned {0}", GetConsoleWindow().ToString());
                    // An existing console is moved and sized too, though the result is still -1.
                    SetWindowPos(GetConsoleWindow(), 0, x, y, width, height, 0x0040);
                    r = -1;
                }

                Console.WriteLine("CreateConsole finished.");
                return r;
            }
            #endregion 

        }
    }


}
