using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using PrintingService.SlipPrinters;
using Xunit;

namespace Lordalia.Tests
{
    /// <summary>Reads what the CUPS-PDF printers (scripts/setup.sh) wrote: each job becomes a PDF in ~/PDF.</summary>
    public static class PrintedPdfs
    {
        public static string Folder
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF"); }
        }

        public static string[] Existing()
        {
            return Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.pdf") : new string[0];
        }

        /// <summary>Waits for pCount PDFs that were not in pBefore and returns their text.</summary>
        public static string WaitForNew(string[] pBefore, int pCount = 1)
        {
            for (int i = 0; i < 120; i++)
            {
                string[] lNew = Existing().Except(pBefore).ToArray();
                if (lNew.Length >= pCount)
                {
                    Thread.Sleep(500);
                    return string.Join("\n", lNew.Select(pdfText));
                }
                Thread.Sleep(500);
            }
            throw new TimeoutException("Fewer than " + pCount + " PDFs came out of the printers");
        }

        private static string pdfText(string pFile)
        {
            Process lProcess = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pFile + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            string lText = lProcess.StandardOutput.ReadToEnd();
            lProcess.WaitForExit();
            return lText;
        }
    }

    public class PrintingTests
    {
        [Fact]
        public void ARawSlipComesOutAsAPdfHoldingItsText()
        {
            string[] lBefore = PrintedPdfs.Existing();
            new UnformattedPrinting().Print("SlipPrinter", "LORDALIA HOTEL\nTable 7\n2 X Soup        R 90.00");
            string lText = PrintedPdfs.WaitForNew(lBefore);
            Assert.Contains("LORDALIA HOTEL", lText);
            Assert.Contains("2 X Soup", lText);
        }

        [Fact]
        public void AFormattedSlipEndsWithTheEndOfReportLine()
        {
            string[] lBefore = PrintedPdfs.Existing();
            new FormattedPrinting().Print("KitchenPrinter", "ORDER 12\n1 X Steak");
            string lText = PrintedPdfs.WaitForNew(lBefore);
            Assert.Contains("1 X Steak", lText);
            Assert.Contains("-- End of Report --", lText);
        }

        [Fact]
        public void PrintingToAPrinterThatDoesNotExistThrows()
        {
            Assert.ThrowsAny<Exception>(() => new UnformattedPrinting().Print("NoSuchPrinter", "text"));
            Assert.ThrowsAny<Exception>(() => new FormattedPrinting().Print((PrintDocument)null));
        }
    }
}
