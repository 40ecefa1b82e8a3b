/*
 * Finds the PDFs that the printers write to a folder under HOME and extracts their text with
 * pdftotext, so that tests can match what was printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lordalia.Tests
{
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

        public static string WaitForNew(string[] pBefore, int pCount = 1)
        {
            // Polls up to 120 times at 500 ms, about a minute, for at least pCount files absent
            // from pBefore.
            for (int i = 0; i < 120; i++)
            {
                string[] lNew = Existing().Except(pBefore).ToArray();
                if (lNew.Length >= pCount)
                {
                    // Pauses once more before reading the new files, giving any that are still
                    // being written time to finish.
                    Thread.Sleep(500);
                    return string.Join("\n", lNew.Select(pdfText));
                }
                Thread.Sleep(500);
            }
            throw new TimeoutException("Fewer than " + pCount + " PDFs came out of the printers");
        }

        private static string pdfText(string pFile)
        {
            // -layout keeps the column alignment, and - sends the text to standard output, which
            // is read before WaitForExit so a full pipe cannot block the process.
            Process lProcess = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pFile + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            string lText = lProcess.StandardOutput.ReadToEnd();
            lProcess.WaitForExit();
            return lText;
        }
    }
}
