/*
 * Drives the DDE_Test form through xUnit tests that click its buttons by control name and check
 * what it printed and wrote to worksheet cells. Console output goes to a StringWriter only after
 * the form is shown, and Dispose restores the saved writer, so each test calls Open before any
 * other helper. Private fields of the form are read by reflection to reach its worksheets, writer
 * threads and stopwatch. Waits poll a condition instead of sleeping a fixed time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace excel_dde
{
    public class DDE_TestTests : IDisposable
    {
        /// <summary>
        /// Captured at construction, before Open redirects the console, so Dispose can put it back.
        /// </summary>
        readonly TextWriter stdout = Console.Out;
        readonly StringWriter output = new StringWriter();
        DDE_Test form;

        // The form, shown so that its buttons can be clicked; what the jobs print goes to output
        void Open()
        {
            form = new DDE_Test();
            form.Show();
            Console.SetOut(output);
        }

        public void Dispose()
        {
            if (form != null) form.Dispose();
            Console.SetOut(stdout);
        }

        /// <summary>
        /// Looks only at the form's top-level controls; a wrong name gives null, and the click then
        /// throws.
        /// </summary>
        void Click(string name)
        {
            ((Button)form.Controls[name]).PerformClick();
        }

        // Console.Out locks itself on each write, and the writer threads print too
        string Output()
        {
            lock (Console.Out) return output.ToString();
        }

        void WaitFor(Func<bool> condition)
        {
            // The condition is checked before the deadline, so one met late still passes; on
            // timeout the failure message carries everything printed so far.
            DateTime end = DateTime.Now.AddMinutes(1);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out. Output:\n" + Output());
                Thread.Sleep(10);
            }
        }

        object Field(string name)
        {
            // GetField returns null for an unknown or public field name, so a typo fails here with
            // a NullReferenceException.
            return typeof(DDE_Test).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        dynamic Cell(string sheet, int column)
        {
            // Reads row 1 only; Value2 is null for a cell never written.
            return ((dynamic)Field(sheet)).Cells[1, column].Value2;
        }

        static void AssertTick(decimal price, int volume, decimal bid, int quantityBid, decimal ask, int quantityAsk)
        {
            // For price 12.5 and volume 7, a correct tick has bid 1012.5, ask 5012.5, quantityBid
            // 10007 and quantityAsk 50007.
            Assert.Equal(price + 1000, bid);
            Assert.Equal(price + 5000, ask);
            Assert.Equal(volume + 10000, quantityBid);
            Assert.Equal(volume + 50000, quantityAsk);
        }

        [Fact]
        public void FormCreatesTheConsoleOnce()
        {
            // Any console is freed first, so the assertion below shows that the form itself
            // created one.
            DDE_Test.DebugConsole.FreeConsole();
            Open();
            Assert.NotEqual(IntPtr.Zero, DDE_Test.DebugConsole.GetConsoleWindow());

            Assert.Equal(-1, DDE_Test.DebugConsole.CreateConsole());
            Assert.Contains("Console already created. GetConsoleWindow returned", Output());
            Assert.Equal(-1, DDE_Test.DebugConsole.CreateConsoleEx(0, 0, 640, 480));

            Assert.True(DDE_Test.DebugConsole.FreeConsole());
            Assert.Equal(1, DDE_Test.DebugConsole.CreateConsoleEx(0, 0, 640, 480));
        }

        [Fact]
        public void WritePriceWritesBothWorkbooksUntilStopPrice()
        {
            Open();
            Click("cmdStartExel");
            // The second WritePrice after Stop Price runs the loops again
            for (int run = 0; run < 2; run++)
            {
                // Cleared each run so the wait below cannot be satisfied by lines from the
                // previous run.
                output.GetStringBuilder().Clear();
                Click("cmdWritePrice");
                // The speed is per elapsed millisecond, so at least one has to pass
                WaitFor(() => Output().Contains("workbook 1: tradeVolume = 1000") && Output().Contains("workbook 2: tradeVolume = 1000") && ((Stopwatch)Field("sw")).ElapsedMilliseconds > 0);
                Click("cmdStopPrice");
                // Stop Price ends both loops
                WaitFor(() => !((Thread)Field("thWb1")).IsAlive && !((Thread)Field("thWb2")).IsAlive);
            }

            // Holds only the second run's output, since the first run's was cleared.
            string stopped = Output();
            for (int wb = 1; wb <= 2; wb++)
            {
                Assert.Matches("workbook " + wb + " speed = [1-9][0-9]* cells / sec", stopped);
                Assert.Matches("workbook " + wb + " last value: Trade: [0-9.]+, [0-9]+, Bid: [0-9.]+, [0-9]+, Ask: [0-9.]+, [0-9]+", stopped);
            }
            AssertTick(Cell("ws11", 1), Cell("ws11", 2), Cell("ws11", 3), Cell("ws11", 4), Cell("ws11", 5), Cell("ws11", 6));
            // The second workbook spreads one tick over three sheets, two columns each, instead of
            // six columns on one sheet.
            AssertTick(Cell("ws21", 1), Cell("ws21", 2), Cell("ws22", 1), Cell("ws22", 2), Cell("ws23", 1), Cell("ws23", 2));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CloseExcelClosesBothWorkbooksWithoutSavingAndQuits(bool writing)
        {
            Open();
            Click("cmdStartExel");
            if (writing)
            {
                // The writers still running are stopped before the workbooks close
                Click("cmdWritePrice");
                WaitFor(() => Output().Contains("workbook 1: tradeVolume = 1000") && Output().Contains("workbook 2: tradeVolume = 1000"));
            }
            Click("cmdCloseExcel");
            // Writer lines are filtered out; the first close leaves one workbook open, and the
            // last empty entry follows the final newline.
            Assert.Equal(new[]
            {
                "Excel added a workbook with 3 sheets",
                "Excel added a workbook with 3 sheets",
                "Excel closed a workbook without saving, 1 still open",
                "Excel closed a workbook without saving, 0 still open",
                "Excel quit",
                ""
            }, Output().Split('\n').Where(line => !line.StartsWith("workbook ") && line != "Writing Started"));
        }
    }
}
