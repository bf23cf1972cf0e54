/*
 * Tests that drive RequestPrinters and RequestPrintDocument against the machine's CUPS queues
 * "Receipt" and "Offline". AssertPrinted runs every successful print the same way: it waits until
 * the Receipt queue is idle, empties the file that queue writes to, and sends the request. It then
 * checks that IdRequest 7 is echoed with status Printed, polls until the PostScript page is
 * complete and returns it. The text tests compare only the page's %%DocumentMedia line, taken by
 * PageSize. Polling uses ServiceTests.WaitFor, and the assembly-wide attribute in ServiceTests
 * keeps these tests from running alongside the service tests.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CyveLia.Enum;
using CyveLia.Model;
using Xunit;

namespace CyveLia.Tests
{
    public class PrintingTests
    {
        // The device of stubs/printers.sh's Receipt printer.
        private const string ReceiptFile = "/var/tmp/Receipt.ps";

        [Fact]
        public void Printers_AreListedWithTheirStatus()
        {
            var printers = new RequestPrinters().GetPrinters();
            // Each printer name must appear exactly once in the list, since Single throws on zero
            // or several matches.
            Assert.Equal(PrinterStatusTypeEnum.Active, printers.Single(p => p.PrinterName == "Receipt").PrinterStatus);
            Assert.Equal(PrinterStatusTypeEnum.Inactive, printers.Single(p => p.PrinterName == "Offline").PrinterStatus);
            // The lookup ignores case, and the model carries the queue's own spelling, "Receipt",
            // rather than the argument.
            Assert.Equal("Receipt", new RequestPrinters().CheckStatusPrinter("rECEIPT").PrinterName);
            // An unknown printer gives a model with status NotFound; this asserts that no
            // exception is thrown and null is not returned.
            Assert.Equal(PrinterStatusTypeEnum.NotFound, new RequestPrinters().CheckStatusPrinter("Nothing").PrinterStatus);
        }

        [Fact]
        public void PrintImage_ReachesThePrinter()
        {
            // A 40 by 20 bitmap with a black rectangle is saved as PNG and sent as Base64, the
            // form PrinterData takes for PrintImage.
            using (var bitmap = new Bitmap(40, 20))
            using (var stream = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(bitmap)) graphics.FillRectangle(Brushes.Black, 5, 5, 30, 10);
                bitmap.Save(stream, ImageFormat.Png);
                AssertPrinted(CommandTypeEnum.PrintImage, Convert.ToBase64String(stream.ToArray()));
            }
        }

        [Fact]
        public void PrintText_ReachesThePrinter()
        {
            string threeLines = PageSize(AssertPrinted(CommandTypeEnum.PrintText, "Tea 2.00\nCake 3.10\nTotal 5.10"));
            // A line wider than the page is wrapped, and each line of the text counts on its own.
            Assert.Equal(threeLines, PageSize(AssertPrinted(CommandTypeEnum.PrintText, "Coffee large with oat milk 2 x 3.50 = 7.00 and a muffin 2.10")));
            // A different three-line text must give the same media line, so the page length
            // follows the number of lines rather than their characters.
            Assert.Equal(threeLines, PageSize(AssertPrinted(CommandTypeEnum.PrintText, "Coffee 3.50\nMuffin 2.10\nTotal 5.60")));
        }

        [Fact]
        public void RequestPrint_AnswersEachError()
        {
            // The text after the colon is not part of the queue name, as "Receipt:80mm" prints on
            // Receipt, so "Nothing:80mm" still fails the lookup.
            Assert.Equal(ResultStatusTypeEnum.PrintNotFound, Print(CommandTypeEnum.PrintImage, "Nothing:80mm", "").ResultStatusType);
            Assert.Equal(ResultStatusTypeEnum.PrinterDeviceOff, Print(CommandTypeEnum.PrintText, "Offline", "Total").ResultStatusType);
            // Data that is not Base64 is reported as UnknownError rather than thrown.
            Assert.Equal(ResultStatusTypeEnum.UnknownError, Print(CommandTypeEnum.PrintImage, "Receipt", "not base64!").ResultStatusType);
            // A command value that the print code does not handle gives UnknownPrinterFileType.
            Assert.Equal(ResultStatusTypeEnum.UnknownPrinterFileType, Print((CommandTypeEnum)9, "Receipt", "").ResultStatusType);
        }

        private static ResultPrintModel Print(CommandTypeEnum command, string printer, string data)
        {
            // AssertPrinted checks that IdRequest 7 comes back unchanged in the result.
            return new RequestPrintDocument().RequestPrint(new RequestModel { IdRequest = 7, CommandTypeEnum = command, PrinterName = printer, PrinterData = data });
        }

        private static string PageSize(string postScript)
        {
            // Exactly one %%DocumentMedia line is required; none or several make Single throw and
            // the test fail.
            return postScript.Split('\n').Single(line => line.StartsWith("%%DocumentMedia:"));
        }

        private static string AssertPrinted(CommandTypeEnum command, string data)
        {
            // Waiting for an empty queue first keeps an earlier job from writing into the file
            // after it has been emptied.
            ServiceTests.WaitFor(() => PendingJobs() == "");
            File.WriteAllText(ReceiptFile, "");
            ResultPrintModel result = Print(command, "Receipt:80mm", data);
            Assert.Equal(7, result.IdRequest);
            Assert.Equal(ResultStatusTypeEnum.Printed, result.ResultStatusType);
            // The file holds a finished page only once PostScript's showpage appears, so the text
            // is read after that.
            ServiceTests.WaitFor(() => File.ReadAllText(ReceiptFile).Contains("showpage"));
            return File.ReadAllText(ReceiptFile);
        }

        private static string PendingJobs()
        {
            // lpstat -o Receipt lists the queue's unfinished jobs, so empty output means nothing
            // is pending.
            using (Process lpstat = Process.Start(new ProcessStartInfo("lpstat", "-o Receipt") { UseShellExecute = false, RedirectStandardOutput = true }))
                return lpstat.StandardOutput.ReadToEnd();
        }
    }
}
