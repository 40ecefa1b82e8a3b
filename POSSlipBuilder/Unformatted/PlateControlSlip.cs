/*
 * Builds the "fire table" kitchen slips for a tab's transactions and groups the lines by each
 * category's configured printer. GetPlateNowSlips makes two passes over the terminal's
 * category-printer list. The first pass covers the primary printers and the second covers the copy
 * printers. In each pass, all transactions whose categories route to the same printer are gathered
 * into one summarised slip. That slip is addressed to the first installed printer whose name
 * appears in the configured one. After building the slips, it marks the transactions as plated.
 * PlateNow gets the installed printer names, calls the builder, and prints the slips only when the
 * terminal uses raw printing.
 */
using POSSlipBuilder.Models;
using BelraBex;
using BelraBex.Structs;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace POSSlipBuilder.Unformatted
{
    public class PlateControlSlip : UnformattedSlip
    {
        public static bool PlateNow(PosPlateDetails pPosPlateDetails, out String outPrintError)
        {
            // These installed printer names are the only names a slip can be addressed to, because
            // configured names are matched against this list.
            List<String> lInstalledPrinters = PrinterSettings.InstalledPrinters.Cast<String>().ToList();

            // get the slips
            List<SlipData> lSlipDataS = GetPlateNowSlips(pPosPlateDetails, lInstalledPrinters, out outPrintError);
            // Null means slip building threw. GetPlateNowSlips has already set outPrintError in
            // that case.
            if (lSlipDataS == null)
                return false;

            // lets remove any null or BLank printers
            List<SlipData> lRealPrinters = lSlipDataS.Where(S => !string.IsNullOrEmpty(S.PrinterName)).ToList();

            // print the slips if we need to print here
            if (pPosPlateDetails.PosTerminal.PrintRaw)
            {
                // Slips are only sent from here when the terminal is set to PrintRaw. The method
                // still returns true when slips exist but were not printed.
                foreach (SlipData lSlip in lRealPrinters)
                {
                    mPrintingService.Print(lSlip.PrinterName, lSlip.SlipText);
                }
            }

            // and return based on the count of slips
            return (lRealPrinters.Count > 0);
        }

        /// <summary>
        /// Returns null on a build failure. A failure in the later plated update only sets
        /// outPrintError, and the slips are still returned. A configured printer that matches no
        /// installed printer yields no slip, but it still counts as handled for de-duplication.
        /// </summary>
        public static List<SlipData> GetPlateNowSlips(PosPlateDetails pPosPlateDetails, List<String> pInstalledPrinters, out String outPrintError)
        {
            outPrintError = String.Empty;
            String lSlipText = String.Empty;

            List<String> lPrinters = new List<String>();    // so we dont print two categories twice to the same printer
            List<SlipData> lSlipDataS = new List<SlipData>();

            try
            {
                SdhPosTab lTab = new SdhPosTab();
                lTab.Load(pPosPlateDetails.PosTabID);
                // This header is built once and shared by every primary and copy slip in this
                // call.
                var lTableInfo = DateTime.Now.ToString("dd MMM yyyy HH:mm tt") + "\n" + lTab.Name + "\nCovers : " + lTab.Covers + "\nOperator : " + SdlUsers.getUserFirstLastName(pPosPlateDetails.ActiveUserID) + "\n\n**** FIRE TABLE ****";


                foreach (var terminalCategory in pPosPlateDetails.PosTerminal.CategoryStoragePrinterList)
                {
                    // Categories with no printer, or with either spelling of the "<None>"
                    // placeholder, produce no slip.
                    if (String.IsNullOrEmpty(terminalCategory.Printer) || terminalCategory.Printer == "<None>" || terminalCategory.Printer == "< None >")
                        continue;

                    if ((pPosPlateDetails.TransToPlate.All(T => T.CategoryID != terminalCategory.CategoryID)))
                        continue;   // no, no transactions to plate for this category

                    if (lPrinters.Contains(terminalCategory.Printer))
                        continue;   // no, already printing to this printer, skip it

                    lPrinters.Add(terminalCategory.Printer);
                    // The inner filter gathers transactions from every category routed to this
                    // printer, not just this category. One slip per printer therefore covers all
                    // of them, and the lPrinters check stops the same printer being filled again.
                    lSlipText = String.Empty;


                    // cool lets print some stuff!
                    foreach (var lTran in pPosPlateDetails.TransToPlate.Where(T => pPosPlateDetails.PosTerminal.CategoryStoragePrinterList.Any(C => C.CategoryID == T.CategoryID && C.Printer == terminalCategory.Printer)))
                    {
                        // The trimmed comment is written back onto the transaction object, not
                        // just into the slip text.
                        lTran.Comments = lTran.Comments.Trim();

                        // Each item starts a block with a blank line before it, "quantity X
                        // description", with the description cut to 34 characters. SummariseText
                        // relies on this shape to find and merge items.
                        lSlipText += "\n\n" + lTran.Quantity + " X " + (lTran.Comments.Length > 34 ? lTran.Comments.Substring(0, 34) : lTran.Comments);

                        if (!String.IsNullOrEmpty(lTran.POSComment))
                        {
                            foreach (string s in lTran.POSComment.Split('\n'))
                            {
                                // Each POS comment line is trimmed and cut to 37 characters. The
                                // extra lines make the item block multi-line, so SummariseText
                                // will not merge it.
                                if (s.Trim().Length > 37)
                                    lSlipText += "\n" + s.Trim().Substring(0, 37);
                                else
                                    lSlipText += "\n" + s.Trim();
                            }
                        }

                        //Printing Modifiers                        
                        ProcessOrderSlip.PrintModifiers(pPosPlateDetails.AllTrans, ref lSlipText, lTran.TransactionID);

                        //Print Recipe Exclusions
                        ProcessOrderSlip.PrintRecipeExclusions(ref lSlipText, lTran.TransactionID, pPosPlateDetails.AllTrans);

                        // Process messages are wrapped at 40 characters. Only the primary-printer
                        // slips include them.
                        if (!String.IsNullOrEmpty(lTran.ProcessMessage))
                            lSlipText += "\n" + WordWrap(lTran.ProcessMessage, 40);
                    }

                    //Summarise the text
                    lSlipText = UnformattedSlip.SummariseText(lSlipText);
                    // The header is added after summarising, so it is never parsed as an item.
                    lSlipText = lTableInfo + lSlipText;

                    for (int i = 0; i < pInstalledPrinters.Count; i++)
                    {
                        // The match is case-insensitive and tests whether the configured name
                        // contains the installed name. The first installed printer in list order
                        // wins, and the break keeps it to one slip per configured printer.
                        if (terminalCategory.Printer.ToUpper().Contains(pInstalledPrinters[i].ToUpper()))
                        {
                            lSlipDataS.Add(new SlipData(pInstalledPrinters[i], lSlipText));
                            lSlipText = "";
                            //Should be executed only once to prevent printing Duplicate orders.
                            break;
                        }
                    }
                }

                // now printing the copy printers, reset the text
                lSlipText = String.Empty;
                // The copy pass has its own de-duplication list, so one printer can receive both a
                // primary slip and a copy slip.
                lPrinters = new List<string>();

                foreach (var terminalCategory in pPosPlateDetails.PosTerminal.CategoryStoragePrinterList)
                {
                    if (String.IsNullOrEmpty(terminalCategory.Printer2) || terminalCategory.Printer2 == "<None>" || terminalCategory.Printer2 == "< None >")
                        continue;
                    if ((pPosPlateDetails.TransToPlate.All(T => T.CategoryID != terminalCategory.CategoryID)))
                        continue;   // no, no transactions to plate for this category

                    if (lPrinters.Contains(terminalCategory.Printer2))
                        continue;   // no, already printing to this printer, skip it

                    lPrinters.Add(terminalCategory.Printer2);
                    lSlipText = String.Empty;


                    // cool lets print some stuff!
                    foreach (var lTran in pPosPlateDetails.TransToPlate.Where(T => pPosPlateDetails.PosTerminal.CategoryStoragePrinterList.Any(C => C.CategoryID == T.CategoryID && C.Printer2 == terminalCategory.Printer2)))
                    {
                        lTran.Comments = lTran.Comments.Trim();

                        lSlipText += "\n\n" + lTran.Quantity + " X " + (lTran.Comments.Length > 34 ? lTran.Comments.Substring(0, 34) : lTran.Comments);

                        if (!String.IsNullOrEmpty(lTran.POSComment))
                        {
                            foreach (string s in lTran.POSComment.Split('\n'))
                            {
                                if (s.Trim().Length > 37)
                                    lSlipText += "\n" + s.Trim().Substring(0, 37);
                                else
                                    lSlipText += "\n" + s.Trim();
                            }
                        }

                        //Printing Modifiers                        
                        ProcessOrderSlip.PrintModifiers(pPosPlateDetails.AllTrans, ref lSlipText, lTran.TransactionID);

                        //Print Recipe Exclusions
                        ProcessOrderSlip.PrintRecipeExclusions(ref lSlipText, lTran.TransactionID, pPosPlateDetails.AllTrans);
                    }

                    //Summarise the text
                    lSlipText = UnformattedSlip.SummariseText(lSlipText);
                    // Copy slips get a "**COPY**" banner above the shared header.
                    lSlipText = "**COPY**\n\n" + lTableInfo + lSlipText;

                    for (int i = 0; i < pInstalledPrinters.Count; i++)
                    {
                        // Copy printers use the same contains-based, first-match rule as the
                        // primary printers.
                        if (terminalCategory.Printer2.ToUpper().Contains(pInstalledPrinters[i].ToUpper()))
                        {
                            lSlipDataS.Add(new SlipData(pInstalledPrinters[i], lSlipText));
                            lSlipText = "";
                            //Should be executed only once to prevent printing Duplicate orders.
                            break;
                        }
                    }
                } //CATEGORYCOPY-FOREACH
            }
            catch (Exception e)
            {
                outPrintError = "Could not print!";
                // Any exception during either pass discards all slips built so far, and the caller
                // gets null.
                SBase.Utils.WriteLog(e, SBase.Utils.LogType.Normal);
                return null;
            }

            //update transactions that have been Plated.
            try
            {
                // The plated flag is updated here, before PlateNow prints anything. Transactions
                // are marked plated even if printing later fails.
                SdhTransaction.updatePOSPlated(pPosPlateDetails.PosTabID, pPosPlateDetails.TransToPlate);
            }
            catch (Exception e)
            {
                // This failure does not discard the slips: they are still returned, and the error
                // text is left in outPrintError.
                outPrintError = "Could not Update the Plated Items!";
                SBase.Utils.WriteLog(e, SBase.Utils.LogType.Normal);
            }

            return lSlipDataS;
        }

    }
}
