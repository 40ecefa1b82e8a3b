/*
 * Shared helpers for plain-text slips laid out on a 40-character line. The helpers cover centring,
 * wrapping, truncation and line-break cleanup, and they merge repeated items on kitchen slips. The
 * class also holds the static printing service that derived slip builders use to send text.
 * MayPrintTransaction looks up a transaction's category on a terminal to read its combined-print
 * setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POSSlipBuilder.Models;
using BelraBex;

namespace POSSlipBuilder.Unformatted
{
    public class UnformattedSlip
    {
        public const String mSeparatorText = "--------------------";
        /// <summary>
        /// SummariseText strips this separator wherever a newline comes right before it.
        /// </summary>
        public const String mCategorySeparatorStr = "__________________";

        /// <summary>
        /// Turns every CRLF, LF or CR into a space and trims the result, so multi-line text fits on
        /// one slip line. Null or empty input is returned as is.
        /// </summary>
        public static String CleanString(String pString)
        {
            if (String.IsNullOrEmpty(pString))
                return pString;

            return pString.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Trim();
        }

        /// <summary>
        /// Returns exactly four newlines, used as blank feed space.
        /// </summary>
        public static String AddBlankText()
        {
            String lSlipString = "";
            for (int i = 0; i < 4; i++)
            {
                lSlipString += "\n";
            }

            return lSlipString;
        }

        /// <summary>
        /// Returns true for a non-positive ID or a transaction that fails to load. Otherwise it
        /// returns the CombinedPrint flag of the first terminal category entry matching the
        /// transaction's category.
        /// </summary>
        public static bool MayPrintTransaction(Int32 pTransactionID, BelraBex.SdhTerminal pTerminal)
        {
            if (pTransactionID <= 0)
                return true;

            BelraBex.SdhTransaction lTran = new BelraBex.SdhTransaction();
            if (lTran.Load(pTransactionID))
            {
                return pTerminal.CategoryStoragePrinterList.FirstOrDefault(a => (a.CategoryID == lTran.CategoryID)).CombinedPrint;
            }

            return true;
        }

        /// <summary>
        /// Trims before cutting, so the result is at most pMaxLength characters of the trimmed
        /// text.
        /// </summary>
        public static String TruncateString(String pStr, int pMaxLength)
        {
            if (String.IsNullOrEmpty(pStr))
                return pStr;
            else
            {
                pStr = pStr.Trim();
                return pStr.Substring(0, Math.Min(pStr.Length, pMaxLength));
            }
        }        

        /// <summary>
        /// Greedy word wrap: a word goes onto the current line unless the line's length plus the
        /// word's length would exceed the limit. For example, "aaa bbb" with a limit of 5 becomes
        /// "aaa \nbbb". A single word longer than the limit stays on its own line unbroken.
        /// </summary>
        public static String WordWrap(String pStr, int pMaxCharLength = 40)
        {
            if (String.IsNullOrEmpty(pStr))
                return String.Empty;

            if (pStr.Length <= pMaxCharLength)
                return pStr;

            Int32 lCounter = 0;
            List<String> lStrList = new List<String>();
            lStrList.Add(String.Empty);

            // With embedded newlines, each input line is wrapped separately and then forced onto a
            // new output line, so the original breaks are kept.
            if (pStr.Contains('\n'))
            {
                String[] lSplit1 = pStr.Split('\n');
                foreach (String lSplit1Line in lSplit1)
                {
                    String[] lSplit2 = lSplit1Line.Split(' ');
                    foreach(String lSplit2Line in lSplit2)
                    {
                        if((lStrList[lCounter].Length + lSplit2Line.Length) > pMaxCharLength)
                        {
                            lStrList.Add(String.Empty);
                            lCounter++;
                        }
                        lStrList[lCounter] += lSplit2Line + " ";
                    }

                    lStrList.Add(String.Empty);
                    lCounter++;
                }
            }
            else
            {
                String[] lSplit1 = pStr.Split(' ');
                foreach (String lSplit1Line in lSplit1)
                {
                    if ((lStrList[lCounter].Length + lSplit1Line.Length) > pMaxCharLength)
                    {
                        lCounter++;
                        lStrList.Add(String.Empty);
                    }
                    lStrList[lCounter] += lSplit1Line + " ";
                }
            }

            // Trim removes the empty entry left after the last input line and the trailing space
            // of the last word. Inner lines keep their trailing space.
            return String.Join("\n", lStrList).Trim();
        }

        /// <summary>
        /// Merges repeated single-line items of the form "Q X description" by summing their
        /// quantities. For example, "\n\n2 X Chips\n\n1 X Chips" becomes "\n\n3 X Chips".
        /// Multi-line items, such as those with comments, are kept separate and unmerged. Any parse
        /// failure is logged, and the input is returned unchanged.
        /// </summary>
        public static String SummariseText(string pText)
        {
            // For this one venue ID, summarising is skipped and the text passes through unchanged.
            if (SdlCache.ActiveVenue.VenueID == 17169)
                return pText;

            try
            {
                bool lMatches = false;
                int lQuantity = 0;
                int lTotQuantity = 0;
                string lQuantifiedItem = "";
                string lAddedItem = "";

                // Items are delimited by blank lines: each "\n\n" becomes "|" for the split. This
                // is why item text built elsewhere starts with "\n\n".
                string[] lTrans = pText.Replace("\n" + mCategorySeparatorStr, "").Replace("\n\n", "|").Split('|');
                var lOutputList = new List<string>();
                string lSummText = string.Empty;

                for (int i = 0; i < lTrans.Length; i++)
                {
                    string lTran = lTrans[i];

                    if (!String.IsNullOrEmpty(lTran))
                    {
                        // A block with an inner newline carries extra detail. It is kept verbatim
                        // and never merged into, or used as a merge target.
                        if (lTran.Contains('\n'))
                        {
                            lOutputList.Add(lTran);
                        }
                        else
                        {
                            lMatches = false;
                            lQuantifiedItem = lTran.Trim();
                            // The description is everything after the first " X ". The quantity
                            // text before it must parse as Int32, or the catch returns the
                            // original text.
                            String lQuantifiedItemDescription = lQuantifiedItem.Substring(lQuantifiedItem.IndexOf(" X ") + 3);
                            for (int j = 0; j < lOutputList.Count; j++)
                            {
                                lAddedItem = (lOutputList[j]).Replace("\n\n", "").Trim();
                                if (lAddedItem.Contains('\n'))
                                    continue;

                                String lAddedItemDescription = lAddedItem.Substring(lAddedItem.IndexOf(" X ") + 3);

                                if (lAddedItemDescription == lQuantifiedItemDescription)
                                {
                                    lMatches = true;
                                    lQuantity = Convert.ToInt32(lQuantifiedItem.Substring(0, lQuantifiedItem.IndexOf(" X ")));
                                    lTotQuantity = lQuantity;
                                    lQuantity = Convert.ToInt32(lAddedItem.Substring(0, lAddedItem.IndexOf(" X ")));
                                    lTotQuantity += lQuantity;

                                    // The earlier entry is rewritten with the combined quantity,
                                    // and the matched line is not added again.
                                    lOutputList[j] = lTotQuantity + " X " + lAddedItemDescription;
                                }
                            }

                            if (!lMatches)
                            {
                                lOutputList.Add(lTran);
                            }
                        }
                    }
                }

                lSummText = "";
                foreach (string lItem in lOutputList)
                {
                    lSummText += "\n\n" + lItem;
                }

                // Each output item is prefixed with "\n\n", so the result keeps the same block
                // shape as the input.
                return lSummText;
            }
            catch (Exception e)
            {
                SBase.Utils.WriteLog(e);
                return pText;
            }
        }

        /// <summary>
        /// A single static printing service shared by every slip builder deriving from this class.
        /// </summary>
        public static PrintingService.SlipPrinters.UnformattedPrinting mPrintingService = new PrintingService.SlipPrinters.UnformattedPrinting();

        public static String CenterText(String pText, bool pNewLine)
        {
            return centerText(pText, pNewLine);
        }

        private static String centerText(String pText, bool pNewLine, int pCharWidth = 40)
        {
            if (String.IsNullOrEmpty(pText))
            {
                return "";
            }

            Int32 lLineEndPos = pText.LastIndexOf(" : ");

            // A labelled line such as "Tel : " with nothing after the last " : " gives an empty
            // string, so empty fields are left off the slip.
            if (lLineEndPos > 0 && String.IsNullOrEmpty(pText.Substring(lLineEndPos + 3)))
            {
                return "";
            }

            int lPaddingCount = pCharWidth - pText.Length;

            // Center if padding is still availabe
            if (lPaddingCount > 0)
            {
                // Both sides get half the spare width, rounded down. "ABC" at width 40 has 37
                // spare, so 18 spaces go on each side and the line is 39 wide. Text of 40 or more
                // characters is returned unpadded.
                int padLeft = lPaddingCount / 2;

                pText = pText.PadLeft(pText.Length + padLeft);
                pText = pText.PadRight(pText.Length + padLeft);
            }

            // The newline is put before the text, not after it, so the caller's first line can
            // leave it off.
            return (pNewLine ? "\n" + pText : pText);
        }

        // Wrap the text to length pCharLength
        public static String WrapText(String pStr, int pCharLength = 40)
        {
            if (String.IsNullOrEmpty(pStr))
            {
                return String.Empty;
            }

            // This is a hard wrap: a newline goes after every pCharLength characters, even
            // mid-word. Since '.' does not match a newline, counting restarts at each existing
            // line break.
            return System.Text.RegularExpressions.Regex.Replace(pStr, "(.{" + pCharLength + "})", "$1" + Environment.NewLine);
        }

        /// <summary>
        /// Lays out a heading with its value wrapped into the remaining width. Each value line is
        /// right-aligned to end at column 40. Later lines are indented to the heading's width.
        /// </summary>
        public static String GetWrappedText(String pHeading, String pValue)
        {
            // With a 6-character gap, the value area is 40 minus the heading length minus 6. For
            // example, a 5-character heading leaves 29 characters.
            Int32 lMaxLength = 40 - pHeading.Length - 6;
            Int32 lPadding = (pValue.Length < lMaxLength) ? (lMaxLength - pValue.Length) : 6;
            String lWrappedTxt = "";
            String[] lLines = WordWrap(pValue, lMaxLength).Split('\n');
            for (int i = 0; i < lLines.Length; i++)
            {
                if (i == 0)
                    lWrappedTxt += "\n" + pHeading;
                else
                    lWrappedTxt += "\n" + String.Empty.PadRight(pHeading.Length);

                // Padding is the spare value width plus the 6-character gap. A 10-character line
                // under a 5-character heading gets 29 - 10 + 6 = 25 spaces and ends at column 40.
                // A line of at least the maximum width falls back to lPadding instead.
                lWrappedTxt += String.Empty.PadRight((lLines[i].Trim().Length < lMaxLength) ? (lMaxLength - lLines[i].Trim().Length + 6) : lPadding) + lLines[i].Trim();
            }

            return lWrappedTxt;
        }

    }
}
