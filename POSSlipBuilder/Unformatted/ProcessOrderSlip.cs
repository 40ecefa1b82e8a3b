/*
 * Builds kitchen order slips for a POS tab and routes them to installed printers or to a
 * local-print list. PrintOrder calls GetPOSOrderSlips, which converts the list-view rows into
 * process structs once and runs getProcessSlip twice, first for each category's Printer column and
 * then for Printer2 as copies. It may then add one combined slip holding every new item. Slips
 * with an empty printer name are returned as text for local printing, and the rest are sent
 * through the printing service only on raw-printing terminals. The builders also write back into
 * the shared POSPrintDetails: the table name, shortened modifier rows and placeholder category
 * printers.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using POSSlipBuilder.Models;
using SBase;
using BelraBex;
using BelraBex.Structs;

namespace POSSlipBuilder.Unformatted
{
    /// <summary>
    /// All members are static; callers use PrintOrder, or GetPOSOrderSlips when they want the slips
    /// without printing them.
    /// </summary>
    public class ProcessOrderSlip : UnformattedSlip
    {

        /// <summary>
        /// Drops the local-print texts, so any slip routed to local printing is built but never
        /// reaches this caller.
        /// </summary>
        public static bool PrintOrder(POSPrintDetails pPrintDetails, out bool pPrintError, out bool pCombinedPrinterNotFound)
        {
            List<String> _tmpOutSlipsForLocalPrinting;
            return PrintOrder(pPrintDetails, out pPrintError, out pCombinedPrinterNotFound, out _tmpOutSlipsForLocalPrinting);
        }

        public static bool PrintOrder(POSPrintDetails pPrintDetails, out bool pPrintError, out bool pCombinedPrinterNotFound, out List<String> outSlipsForLocalPrinting)
        {
            // Created first so callers get an empty list, not null, even when building fails.
            outSlipsForLocalPrinting = new List<String>();
            // Installed printer names are read once and passed down, and every printer match below
            // is made against this snapshot.
            List<String> tInstalledPrinters = PrinterSettings.InstalledPrinters.Cast<String>().ToList();

            List<SlipData> tOrderSlips = GetPOSOrderSlips(pPrintDetails, tInstalledPrinters, out pPrintError, out pCombinedPrinterNotFound); 
            // Null means an exception was caught while building; pPrintError is already true in
            // that case.
            if (tOrderSlips == null) { return false; }

            // A printer name means a real printer; an empty name means the text is handed back for
            // local printing.
            List<SlipData> _tmpPrintableSlips = tOrderSlips.Where(S => !String.IsNullOrEmpty(S.PrinterName)).ToList();

            //Push local print slips to Out list
            foreach (SlipData tmp_local_slip in tOrderSlips.Where(S => String.IsNullOrEmpty(S.PrinterName)).ToList())
            {
                if (String.IsNullOrEmpty(tmp_local_slip.PrinterName))
                {
                    outSlipsForLocalPrinting.Add(tmp_local_slip.ToString());
                }
            }

            //Print slips for Printers
            if (pPrintDetails.PosTerminal.PrintRaw)
            {
                // Only raw-printing terminals print from here; on other terminals the named slips
                // are built but this method sends them nowhere.
                foreach (SlipData tSlip in _tmpPrintableSlips)
                {
                    mPrintingService.Print(tSlip.PrinterName, tSlip.SlipText);
                }
            }

            // True when any slip was built, including slips that only went to the local list.
            return (tOrderSlips.Count > 0);
        }

        /// <summary>
        /// Returns the slips in order: Printer 1 slips, Printer 2 copies, then the combined slip.
        /// Any exception discards everything built so far, logs it, sets pPrintError and returns
        /// null. pCombinedPrinterNotFound is set only when a combined printer is configured, the
        /// combined slip has items and no installed printer name equals it ignoring case.
        /// </summary>
        public static List<SlipData> GetPOSOrderSlips(POSPrintDetails pPrintDetails, List<String> pInstalledPrinters,
            out bool pPrintError, out bool pCombinedPrinterNotFound)
        {
            // Both flags start false, so a successful call reports no errors.
            pPrintError = pCombinedPrinterNotFound = false;
            List<SlipData> tOrderSlips = new List<SlipData>();

            try
            {
                // Covers and operator name are looked up once here for the combined slip; the
                // per-printer headers read the operator from the user cache instead.
                int tCovers = BelraBex.SdhPosTab.GetPOSCovers(pPrintDetails.PosTabId);
                string tOperator = BelraBex.SdlUsers.getUserFirstLastName(pPrintDetails.UserId);

                string tProcessingSlip = "";

                // Stored back on pPrintDetails, so every slip header built later reads the
                // resolved table name.
                pPrintDetails.TableName = SdhPosTab.GetPOSTableName(pPrintDetails.TableName);

                if (!pPrintDetails.IsVoid)
                {
                    // Runs before any slip is built, so it has already happened even when a later
                    // step throws and null is returned.
                    SdhTransaction.UpdatePOSPrinted(pPrintDetails.PosTabId, false);
                }

                #region Printer 1

                // The rows are converted once and shared by both printer passes.
                List<PosProcessStruct> tTrans = getPosProcessStruct(pPrintDetails);
                List<SlipData> tSlips = getProcessSlip(pPrintDetails, tTrans, tCovers, true, pInstalledPrinters);
                tOrderSlips.AddRange(tSlips);

                #endregion

                #region Printer 2

                // The same rows are used with the second printer column; these slips carry the
                // copy marker.
                tSlips = getProcessSlip(pPrintDetails, tTrans, tCovers, false, pInstalledPrinters);
                tOrderSlips.AddRange(tSlips);

                #endregion

                #region Combined Printer

                //Combined Printer
                if (!pPrintDetails.IsVoid && pPrintDetails.CombinedPrinter != "< None >" && !string.IsNullOrEmpty(pPrintDetails.CombinedPrinter))
                {
                    // The body starts with one newline, and each entry adds two more before its
                    // line.
                    tProcessingSlip = "\n";
                    bool printerFound = false;
                    // Acts as a latch: once one row passes the filters, later rows are taken even
                    // if already processed, so only leading processed rows are skipped.
                    bool allTransactionsPrinted = false;

                    // tModifiers gathers the current group between separators, and
                    // tAllTransactions receives each finished group followed by its separator
                    // entry.
                    List<PrintValues> tAllTransactions = new List<PrintValues>();
                    List<PrintValues> tModifiers = new List<PrintValues>();

                    for (int i = 0; i < pPrintDetails.TransactionListViewDetails.Count; i++)
                    {
                        PosTransactionListViewDetails listViewTran = pPrintDetails.TransactionListViewDetails[i];

                        if (!listViewTran.IsProcessed || allTransactionsPrinted)
                        {
                            // Rows starting with '*' are modifiers and are read below as part of
                            // their item; rows the terminal may not print are dropped.
                            if (listViewTran.Text.StartsWith("*") || 
                                !MayPrintTransaction(listViewTran.TransactionId, pPrintDetails.PosTerminal))
                            {
                                continue;
                            }
                            allTransactionsPrinted = true;
                            // A separator closes the current group, so merging never crosses it.
                            if (listViewTran.Text == mSeparatorText)
                            {
                                tAllTransactions.AddRange(tModifiers);
                                tAllTransactions.Add(new PrintValues()
                                {
                                    Text = mSeparatorText,
                                    Quantity = 0,
                                    Modifiers = ""
                                });
                                tModifiers = new List<PrintValues>();
                                continue;
                            }
                            string modifiers = "";
                            // Collects the run of '*' rows directly after the item as its modifier
                            // text, one line each.
                            for (int j = i + 1; j < pPrintDetails.TransactionListViewDetails.Count; j++)
                            {
                                PosTransactionListViewDetails modifier1 = pPrintDetails.TransactionListViewDetails[j];
                                if (!modifier1.Text.StartsWith("*"))
                                {
                                    break;
                                }
                                //Testing length after * symbol
                                if (modifier1.Text.Length >= 40)
                                {
                                    // Rows of 40 or more characters are cut to 38, and the
                                    // shortened row is written back into the caller's list.
                                    modifier1.Text = modifier1.Text.Remove(38);
                                    pPrintDetails.TransactionListViewDetails[j] = modifier1;
                                }
                                modifiers += modifier1.Text;
                                modifiers += "\n";
                            }

                            if (String.IsNullOrEmpty(modifiers)) //Add if something already exist
                            {
                                // Only items without modifiers merge, and only with an equal entry
                                // in the same group. Example: two 'Chips' rows with quantities 1
                                // and 2 and no modifiers give one entry '3 X Chips'.
                                int index = tModifiers.FindIndex(a => a.Text == listViewTran.Text && a.Modifiers == modifiers);
                                if (index >= 0 && listViewTran.SubItemsCount > 1)
                                {
                                    // a match was found
                                    tModifiers[index] = new PrintValues()
                                    {
                                        Text = listViewTran.Text,
                                        Quantity = listViewTran.Quantity + tModifiers[index].Quantity,
                                        Modifiers = modifiers
                                    }; //Set the Quantity
                                    continue;
                                }
                            }

                            // Rows with one sub-item or fewer are left off the combined slip.
                            if (listViewTran.SubItemsCount > 1)
                            {
                                tModifiers.Add(new PrintValues()
                                {
                                    Text = listViewTran.Text,
                                    Quantity = listViewTran.Quantity,
                                    Modifiers = modifiers
                                });
                            }
                        }
                    }
                    // Flushes the last group, which has no separator after it.
                    tAllTransactions.AddRange(tModifiers);
                    if (tAllTransactions.Count > 0)
                    {
                        for (int i = 0; i < tAllTransactions.Count; i++)
                        {
                            // Example: quantity 2, text 'Soup' and modifiers '*No salt\n' add
                            // '\n\n2 X Soup\n*No salt\n'; separator entries print without a
                            // quantity.
                            tProcessingSlip += "\n" + "\n" +
                                               ((tAllTransactions[i].Text == mSeparatorText)
                                                   ? ""
                                                   : tAllTransactions[i].Quantity.ToString() + " X ") +
                                               tAllTransactions[i].Text +
                                               (string.IsNullOrEmpty(tAllTransactions[i].Modifiers) ? "" : "\n" + tAllTransactions[i].Modifiers);
                        }

                        for (int i = 0; i < pInstalledPrinters.Count; i++)
                        {
                            // The combined printer must equal an installed name ignoring case;
                            // unlike the per-category passes, a substring does not match.
                            if (pInstalledPrinters[i].ToUpper() != pPrintDetails.CombinedPrinter.ToUpper())
                            {
                                continue;
                            }
                            printerFound = true;
                            // The header goes in front of the collected body: padding, time,
                            // covers when above zero, table and operator.
                            tProcessingSlip = AddBlankText() +
                                              DateTime.Now.ToString() +
                                              (tCovers > 0 ? "\nCovers : " + tCovers.ToString() : "") +
                                              "\n" + pPrintDetails.TableName +
                                              "\nOperator : " + tOperator +
                                              tProcessingSlip;

                            // With raw printing off, the slip keeps the printer name; with it on,
                            // the slip goes to the local list when local printing is used and
                            // otherwise to the named printer.
                            if (!pPrintDetails.PosTerminal.PrintRaw)
                            {
                                tOrderSlips.Add(new SlipData(pInstalledPrinters[i], tProcessingSlip));
                            }
                            else if (pPrintDetails.UsingLocalPrinting)
                            {
                                //Push the Slip to local printing
                                tOrderSlips.Add(new SlipData(string.Empty, tProcessingSlip));
                            }
                            else
                            {
                                tOrderSlips.Add(new SlipData(pInstalledPrinters[i], tProcessingSlip));
                            }

                            break;
                        }
                        // Reached only when the combined slip has items, so an empty combined slip
                        // never reports a missing printer.
                        if (!printerFound)
                            pCombinedPrinterNotFound = true;
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Logged to file; the partly built list is dropped and the caller receives null.
                Utils.WriteLog(ex, Utils.LogType.FILE);
                pPrintError = true;
                return null;
            }
            return tOrderSlips;
        }

        /// <summary>
        /// Turns list-view rows into process structs for the printer passes. Leading processed rows
        /// are skipped unless voiding, and from the first unprocessed row on every row is kept.
        /// Rows with ID -2 are free-text lines taken from the row itself with category -1. Other
        /// rows copy their data from the matching transaction in Trans, and a row with no match is
        /// left out.
        /// </summary>
        private static List<PosProcessStruct> getPosProcessStruct(POSPrintDetails pPrintDetails)
        {
            List<PosProcessStruct> tTrans = new List<PosProcessStruct>();
            var tPosProcessStruct = new PosProcessStruct();
            bool atLeastOneTransactionEntered = false;
            foreach (PosTransactionListViewDetails posTransactionListViewDetails in pPrintDetails.TransactionListViewDetails)
            {
                if (!pPrintDetails.IsVoid && posTransactionListViewDetails.IsProcessed && !atLeastOneTransactionEntered)
                {
                    continue;
                }
                atLeastOneTransactionEntered = true;
                tPosProcessStruct = new PosProcessStruct();
                // -2 rows carry their own text and quantity, and POSComments stays null for them.
                if (posTransactionListViewDetails.TransactionId == -2)
                {
                    tPosProcessStruct.Comments = posTransactionListViewDetails.Text;
                    tPosProcessStruct.TransactionID = posTransactionListViewDetails.TransactionId;
                    tPosProcessStruct.CategoryID = -1;
                    tPosProcessStruct.Qty = posTransactionListViewDetails.Quantity;
                    tTrans.Add(tPosProcessStruct);
                    continue;
                }
                // The first transaction with the same ID supplies the data; later ones with that
                // ID are ignored.
                foreach (SdhTransaction sdhTransaction in pPrintDetails.Trans)
                {
                    if (sdhTransaction.TransactionID != posTransactionListViewDetails.TransactionId)
                    {
                        continue;
                    }
                    tPosProcessStruct.Comments = sdhTransaction.Comments;
                    tPosProcessStruct.ProcessMessage = sdhTransaction.ProcessMessage;
                    tPosProcessStruct.TransactionID = sdhTransaction.TransactionID;
                    tPosProcessStruct.CategoryID = sdhTransaction.CategoryID;
                    tPosProcessStruct.Qty = sdhTransaction.Quantity;
                    tPosProcessStruct.POSComments = new List<string>();
                    if (!string.IsNullOrEmpty(sdhTransaction.POSComment))
                    {
                        // A multi-line POS comment becomes one entry per line.
                        string[] tCommentLines = sdhTransaction.POSComment.Split('\n');
                        tPosProcessStruct.POSComments.AddRange(tCommentLines);
                    }

                    tTrans.Add(tPosProcessStruct);
                    break;
                }
            }
            return tTrans;
        }

        /// <summary>
        /// Builds one slip for each distinct printer in the chosen column (Printer when
        /// pIsPrinter1, otherwise Printer2) that has at least one row in its categories. Each slip
        /// lists that printer's items with comments, modifiers, exclusions and process messages,
        /// then gets a header and is matched to an installed printer. A printer with no installed
        /// match produces no slip.
        /// </summary>
        private static List<SlipData> getProcessSlip(POSPrintDetails pPrintDetails, List<PosProcessStruct> pTransactions,
            int pCovers, bool pIsPrinter1, List<string> pInstalledPrinters)
        {
            List<SlipData> tOrderSlips = new List<SlipData>();

            List<int> tCategoryIDs = new List<int>();
            List<string> tPrinters = new List<string>();

            bool tPrintTransactions = false;
            string tPrintText = string.Empty;
            int tPrintCovers = pCovers;
            string tPrinter = string.Empty;
            bool isVoid = pPrintDetails.IsVoid;

            // Rewrites pPrintDetails itself, so the caller sees the change; for example 'Delivery
            // 5' becomes 'Delivery : 5'.
            if (pPrintDetails.TableName.Contains("Delivery"))
                pPrintDetails.TableName = pPrintDetails.TableName.Replace("Delivery", "Delivery :").Trim();


            // Applies when local printing is used and no category has either printer set. Each
            // category then gets a placeholder Printer name carrying its index, so the Printer 1
            // pass makes one slip per category with items, while Printer2 stays unset and the copy
            // pass makes none.
            if (pPrintDetails.UsingLocalPrinting && pPrintDetails.PosTerminal.CategoryStoragePrinterList.All(
                    csp => ((csp.Printer == "<None>" || csp.Printer == "< None >") && (csp.Printer2 == "<None>" || csp.Printer2 == "< None >")))
                )
            {
                for (int i = 0; i < pPrintDetails.PosTerminal.CategoryStoragePrinterList.Count; i++)
                {
                    CategoryStoragePrinter csp = pPrintDetails.PosTerminal.CategoryStoragePrinterList[i];
                    csp.Printer = String.Format("UsingLocalPrinting_Default{0}", i);
                    // Written back so the change persists even when the element is a value type;
                    // it stays on the terminal for later calls.
                    pPrintDetails.PosTerminal.CategoryStoragePrinterList[i] = csp;
                }
            }

            foreach (CategoryStoragePrinter tPrinterCategory in pPrintDetails.PosTerminal.CategoryStoragePrinterList)
            {
                tPrinter = string.Empty;
                if (pIsPrinter1)
                {
                    if (String.IsNullOrEmpty(tPrinterCategory.Printer) || 
                        tPrinterCategory.Printer == "<None>" || tPrinterCategory.Printer == "< None >")
                    {
                        continue;
                    }
                    tPrinter = tPrinterCategory.Printer;
                }
                else
                {
                    if (String.IsNullOrEmpty(tPrinterCategory.Printer2) || 
                        tPrinterCategory.Printer2 =="<None>" || tPrinterCategory.Printer2 == "< None >")
                    {
                        continue;
                    }
                    tPrinter = tPrinterCategory.Printer2;
                }
                // Gathers every category routed to this printer, so one slip covers all of them.
                tCategoryIDs = getCategoriesForPrinter(tPrinter, pPrintDetails.PosTerminal.CategoryStoragePrinterList, pIsPrinter1);
                // Printers with no row in their categories are skipped.
                if (tCategoryIDs.Intersect(pTransactions.Select(T => T.CategoryID)).Any())
                {
                    // A printer shared by several categories is built once; later categories
                    // naming it are skipped here.
                    if (!tPrinters.Contains(tPrinter))
                    {
                        tPrintTransactions = false;
                        tPrintText = string.Empty;
                        tPrinters.Add(tPrinter);
                        for (int j = 0; j < pTransactions.Count; j++)
                        {
                            PosProcessStruct p = pTransactions[j];
                            // Separator rows produce nothing by themselves and are added only
                            // through the look-ahead steps below.
                            if (!((p.TransactionID == -2) && (p.Comments == mSeparatorText)))
                            {
                                // '*' rows are left out of normal orders. On a void they are kept
                                // only when every transaction in Trans starts with '*' or the row
                                // ID is not positive, such as a -2 text row.
                                if (p.Comments.StartsWith("*"))
                                {
                                    if (!isVoid)
                                    {
                                        continue;
                                    }
                                    else if (!pPrintDetails.Trans.All(T => T.Comments.StartsWith("*")) && p.TransactionID > 0)
                                    {
                                        continue;
                                    }
                                }

                                // An item for another printer is skipped, but a separator right
                                // after it is still written so the groups stay apart.
                                if (!tCategoryIDs.Contains(p.CategoryID))
                                {
                                    if ((j + 1) < pTransactions.Count)
                                    {
                                        p = pTransactions[j + 1];
                                        if ((p.TransactionID == -2) && (p.Comments == mSeparatorText))
                                        {
                                            tPrintText += "\n" + mSeparatorText;
                                        }
                                    }
                                    continue;
                                }

                                #region Double
                                // Items marked double print half their quantity; for example,
                                // quantity 4 prints as '2 X'. Item text is cut to 34 characters.
                                if (BelraBex.SdhTransaction.IsTransPOSDouble(p.TransactionID))
                                {
                                    tPrintText += "\n" + "\n" + (p.Qty / 2).ToString() + " X " + TruncateString(p.Comments, 34);
                                }
                                else
                                {
                                    tPrintText += "\n" + "\n" + p.Qty.ToString() + " X " + TruncateString(p.Comments, 34);
                                }
                                #endregion

                                // POS comment lines are cut to 37 characters.
                                if (p.POSComments != null && p.POSComments.Count > 0)
                                {
                                    foreach (string comment in p.POSComments)
                                    {
                                        tPrintText += "\n" + TruncateString(comment, 37);
                                    }
                                }
                                // Nested modifiers come first under the item, then its recipe
                                // exclusions.
                                PrintModifiers(pPrintDetails.Trans, ref tPrintText, p.TransactionID);
                                PrintRecipeExclusions(ref tPrintText, p.TransactionID, pPrintDetails.Trans);

                                if (!string.IsNullOrEmpty(p.ProcessMessage))
                                {
                                    // Messages wrap at 40 columns for raw printing and at 26
                                    // otherwise.
                                    tPrintText += "\n" + WordWrap(p.ProcessMessage, pPrintDetails.PosTerminal.PrintRaw ? 40 : 26);
                                }

                                // Looks past '*' rows to the next row; if that row is a separator,
                                // one separator line closes this item.
                                for (int z = j + 1; z < pTransactions.Count; z++)
                                {
                                    p = pTransactions[z];
                                    if (p.Comments.StartsWith("*"))
                                    {
                                        continue;
                                    }
                                    if ((p.TransactionID == -2) && (p.Comments == mSeparatorText))
                                    {
                                        tPrintText += "\n" + mSeparatorText;
                                        break;
                                    }
                                    break;
                                }
                                tPrintTransactions = true;
                            }
                        }
                        // Trailing copies of the separator's first character are removed so the
                        // slip does not end on a separator.
                        tPrintText = tPrintText.TrimEnd(mSeparatorText.ToCharArray()[0]);
                        if (tPrintTransactions)
                        {
                            if (!tPrintText.Contains(mSeparatorText))
                            { //only summarise if we don't have any seperator, otherwise items don't match
                                tPrintText = SummariseText(tPrintText); //summarise the slip before printing
                            }
                            // The configured name must contain the installed name ignoring case,
                            // so a configured 'Kitchen Main' matches an installed 'kitchen'. With
                            // local printing the name check is skipped and the first installed
                            // printer is used; with no installed printers no slip is made.
                            for (int i = 0; i < pInstalledPrinters.Count; i++)
                            {
                                if (!(pPrintDetails.UsingLocalPrinting) && !tPrinter.ToUpper().Contains(pInstalledPrinters[i].ToUpper()))
                                {
                                    continue;
                                }

                                // The header goes in front of the body: padding, a copy marker on
                                // the Printer 2 pass, time, covers when above zero, table, the
                                // operator's full name from the user cache and a void marker.
                                tPrintText = AddBlankText() + (pIsPrinter1 ? "" : "** COPY **\n\n") + DateTime.Now.ToString() + (tPrintCovers > 0 ? "\nCovers : " + tPrintCovers.ToString() : "") + "\n" + pPrintDetails.TableName + "\nOperator : " + (SdlCache.Users.FirstOrDefault(u => u.UserID == pPrintDetails.UserId)).FullName + (isVoid ? "\n\n-- VOID --" : "") + tPrintText;
                                if (pPrintDetails.ProcessWithMessage)
                                {
                                    // The message is looked up with this category's printer
                                    // columns and follows the item list.
                                    tPrintText += getProcessMessage(pIsPrinter1, tPrinterCategory.Printer, tPrinterCategory.Printer2,
                                        pPrintDetails.PosProductsPerPrinterList, pPrintDetails.PosTerminal.CategoryStoragePrinterList,
                                        pPrintDetails.PosTerminal.PrintRaw);
                                }
                                if (pPrintDetails.PosTerminal.PrintRaw)
                                {
                                    // Raw slips end with a centred footer.
                                    tPrintText += "\n\n" + CenterText("-- End of Report --", false);
                                }
                                // On the Printer 1 pass the installed name is kept unless local
                                // printing is used, in which case the name is empty and the text
                                // goes to the local list.
                                if (pIsPrinter1)
                                {
                                    if (!pPrintDetails.UsingLocalPrinting && !pPrintDetails.PosTerminal.PrintRaw)
                                    {
                                        tOrderSlips.Add(new SlipData(pInstalledPrinters[i], tPrintText));
                                    }
                                    else if (pPrintDetails.UsingLocalPrinting)
                                    {
                                        //Push the Slip to local printing
                                        tOrderSlips.Add(new SlipData(string.Empty, tPrintText));
                                    }
                                    else
                                    {
                                        tOrderSlips.Add(new SlipData(pInstalledPrinters[i], tPrintText));
                                    }
                                }
                                else
                                {
                                    // On the copy pass the installed printer is searched again,
                                    // this time against this category's Printer2, and '< None >'
                                    // is excluded.
                                    if (!string.IsNullOrEmpty(tPrinterCategory.Printer2) && tPrinterCategory.Printer2 != "< None >")
                                    {
                                        for (int j = 0; j < pInstalledPrinters.Count; j++)
                                        {
                                            if (tPrinterCategory.Printer2.ToUpper().Contains(pInstalledPrinters[j].ToUpper()))
                                            {
                                                if (!pPrintDetails.UsingLocalPrinting && !pPrintDetails.PosTerminal.PrintRaw)
                                                {
                                                    tOrderSlips.Add(new SlipData(pInstalledPrinters[j], tPrintText));
                                                }
                                                else if (pPrintDetails.UsingLocalPrinting)
                                                {
                                                    //Push the Slip to local printing
                                                    tOrderSlips.Add(new SlipData(string.Empty, tPrintText));
                                                }
                                                else
                                                {
                                                    tOrderSlips.Add(new SlipData(pInstalledPrinters[j], tPrintText));
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    
                                }
                                // Only the first matching installed printer gets the slip; the
                                // text is cleared before the next printer is built.
                                tPrintText = "";
                                break;
                            }
                        }
                    }
                }
            }
            return tOrderSlips;
        }
        

        #region Modifiers

        /// <summary>
        /// Appends every transaction whose Modifier_TransactionID is pTranID, followed by its POS
        /// comment lines and then, through recursion, its own modifiers, so nested modifiers appear
        /// depth-first under their parent. Does nothing when tmpTrans is null. Recursion ends where
        /// no transaction names the current ID as its parent.
        /// </summary>
        public static void PrintModifiers(List<SdhTransaction> tmpTrans, ref string printText, int pTranID)
        {
            if (tmpTrans != null)
            {
                int i = 0;
                string s;
                string Q = "";
                foreach (SdhTransaction t in tmpTrans)
                {
                    if (t.Modifier_TransactionID == pTranID)
                    {
                        // The quantity goes right after the first '*', or at the start if there is
                        // none; for example, '*Extra cheese' with quantity 2 becomes '*2 X Extra
                        // cheese'.
                        s = t.Comments.Trim();
                        Q = t.Quantity.ToString() + " X ";
                        i = 0;
                        if (s.Contains("*"))
                        {
                            i = s.IndexOf("*") + 1;
                        }
                        // The text is cut to 34 characters before the quantity is inserted, so a
                        // line can run past 34 by the length of the prefix.
                        if (s.Length > 34)
                        {
                            s = s.Substring(0, 34);
                            printText = printText + "\n" + s.Insert(i, Q);
                        }
                        else
                        {
                            printText = printText + "\n" + s.Insert(i, Q);
                        }
                        if (t.POSComment != "")
                        {
                            string[] tSplitText = t.POSComment.Split('\n');
                            foreach (string comm in tSplitText)
                            {
                                // Each comment line is trimmed and cut to 37 characters.
                                if (comm.Trim().Length > 37)
                                {
                                    printText = printText + "\n" + comm.Trim().Substring(0, 37);
                                }
                                else
                                {
                                    printText = printText + "\n" + comm.Trim();
                                }
                            }
                        }
                        PrintModifiers(tmpTrans, ref printText, t.TransactionID);
                    }
                }
            }
        }

        #endregion


        #region Recipe Exclusions

        /// <summary>
        /// Looks up the Transaction ID in the pTmpTransaction List, gets a list of RecipeExclusions and adds them
        /// to the passed printText prefixed with "*** Exclude "
        /// </summary>
        /// <param name="printText"></param>
        /// <param name="pTransactionID"></param>
        /// <param name="pTmpTransactions"></param>
        public static void PrintRecipeExclusions(ref string printText, int pTransactionID, List<SdhTransaction> pTmpTransactions)
        {
            // IDs of zero or below, such as -2 text rows, get no exclusions.
            if ((pTmpTransactions == null) || (pTmpTransactions.Count <= 0)) return;
            if (pTransactionID <= 0) return;
            foreach (SdhTransaction tempTrans in pTmpTransactions)
            {
                // Only the first transaction with this ID is used, and the loop ends after it.
                if (tempTrans.TransactionID == pTransactionID)
                {
                    if ((tempTrans.RecipeExclusions == null) || (tempTrans.RecipeExclusions.Count <= 0))
                        break;
                    foreach (int tempProdID in tempTrans.RecipeExclusions)
                    {
                        // Each excluded product ID is named through the product cache, and an
                        // empty name adds no line.
                        string tempExcludeText = SdlCache.Products.FirstOrDefault(p => p.ProductID == tempProdID).Name;

                        if (!String.IsNullOrEmpty(tempExcludeText))
                        {
                            printText += "\n" + " *** Exclude " + TruncateString(tempExcludeText, 37);
                        }
                    }
                    break;
                }
            }
        }

        #endregion Recipe Exclusions

        #region Private methods
        /// <summary>
        /// Returns the comment of the first products-per-printer entry that matches the printer
        /// being built, word-wrapped after four line breaks, or an empty string. An entry qualifies
        /// only if its mPrinter is some category's Printer. On the Printer 1 pass pPrinter must
        /// contain mPrinter; on the copy pass mPrinter2 must be set and contained in pPrinter2.
        /// </summary>
        private static string getProcessMessage(bool pIsPrinter1, string pPrinter, string pPrinter2,
            List<POSProductsPerPrinter> pPosProductsPerPrinterList, List<CategoryStoragePrinter> pCategoryStoragePrinterList,
            bool pPrintRaw)
        {
            for (int i = 0; i < pPosProductsPerPrinterList.Count; i++)
            {
                POSProductsPerPrinter productsPerPrinterDetails = pPosProductsPerPrinterList[i];
                if (pCategoryStoragePrinterList.Count(x => x.Printer == productsPerPrinterDetails.mPrinter) > 0)
                {
                    if ((pIsPrinter1 || (!string.IsNullOrEmpty(productsPerPrinterDetails.mPrinter2))))
                    {
                        if (pIsPrinter1 && pPrinter.Contains(productsPerPrinterDetails.mPrinter))
                        {
                            return "\n\n\n\n" + WordWrap(productsPerPrinterDetails.mComment, pPrintRaw ? 40 : 26);
                        }
                        else if (!pIsPrinter1 && pPrinter2.Contains(productsPerPrinterDetails.mPrinter2))
                        {
                            return "\n\n\n\n" + WordWrap(productsPerPrinterDetails.mComment, pPrintRaw ? 40 : 26);
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the IDs of all categories whose chosen column equals pPrinter exactly, with case
        /// counted; null, empty and both None spellings never match.
        /// </summary>
        private static List<int> getCategoriesForPrinter(string pPrinter, List<CategoryStoragePrinter> pCategoryStoragePrinterList, bool pIsPrinter1)
        {
            List<int> tCategoryIDs = new List<int>();

            foreach (CategoryStoragePrinter tPrinterCategory in pCategoryStoragePrinterList)
            {
                if (pIsPrinter1)
                {
                    if ((tPrinterCategory.Printer == null) ||
                        (tPrinterCategory.Printer == "<None>") ||
                        (tPrinterCategory.Printer == "< None >") ||
                        (tPrinterCategory.Printer == string.Empty))
                    {
                        continue;
                    }
                    if (string.Equals(pPrinter, tPrinterCategory.Printer))
                    {
                        tCategoryIDs.Add(tPrinterCategory.CategoryID);
                    }
                }
                else
                {
                    if ((tPrinterCategory.Printer2 == null) ||
                        (tPrinterCategory.Printer2 == "<None>") ||
                        (tPrinterCategory.Printer2 == "< None >") ||
                        (tPrinterCategory.Printer2 == string.Empty))
                    {
                        continue;
                    }
                    if (string.Equals(pPrinter, tPrinterCategory.Printer2))
                    {
                        tCategoryIDs.Add(tPrinterCategory.CategoryID);
                    }
                }
            }
            return tCategoryIDs;
        }

        #endregion Private methods

        /// <summary>
        /// One entry of the combined slip: the item text, its summed quantity and its modifier
        /// lines, each ending in a newline; separator entries have quantity 0 and no modifiers.
        /// </summary>
        private struct PrintValues
        {
            public string Text;
            public int Quantity;
            public string Modifiers;
        }
    }
}
