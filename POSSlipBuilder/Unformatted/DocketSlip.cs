/*
 * Builds the plain-text docket slip (invoice, pro-forma or credit note) for a POS tab and can send
 * it to the terminal's printer. PrintDocket calls GetDocketSlip, which reads the venue, the tab,
 * any delivery contact, reservation and closing data from SdlCache and the database. It appends
 * everything into one string laid out in 40-character columns and returns it with the terminal's
 * printer name. The tab's DocketPrintCount in SdPosTabs is state shared across calls: an invoice
 * build resets it first, each build reads it for the REPRINT banner, and each successful build
 * increments it afterwards through UpdateDocketPrintCount. ShouldBeOnDocket picks the gratuity and
 * signature lines from terminal settings, and LogDocketPrint records the print in the activity log
 * once the text is complete.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using BelraBex;
using BelraBex.Enums;
using BelraBex.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using POSSlipBuilder.Models;

namespace POSSlipBuilder.Unformatted
{
    /// <summary>
    /// Every method here is static, and the column widths and padding below add up to a
    /// 40-character printed line.
    /// </summary>
    public class DocketSlip : UnformattedSlip
    {
		#region Docket printing

		/// <summary>
		/// Returns false and leaves pStrText empty when GetDocketSlip returned null (it caught an
		/// exception) or gave no text; otherwise it hands the text to mPrintingService. Print
		/// counts and the activity log are already updated inside GetDocketSlip before the print
		/// call runs.
		/// </summary>
		public static bool PrintDocket(out string pStrText, List<SdhTransaction> pTrans, SdhTerminal posTerminal, string tableName, bool showDeleted, string userName, string roomName, int resId, long pSiteID, int pInvoiceID = -1, bool pTranDetail = false, bool pExcludeResSystem = false, int pSupervisorID = -1, int pActiveUserID = -1, bool pPrintToLocal = false)
        {
            pStrText = string.Empty;

            var slipData = GetDocketSlip(pTrans, posTerminal, tableName, showDeleted, userName, roomName, resId, pSiteID, pInvoiceID, pTranDetail, pExcludeResSystem, pSupervisorID, pActiveUserID);
            if (slipData == null || string.IsNullOrEmpty(slipData.SlipText))
            {
                return false;
            }

            pStrText = slipData.SlipText;
            // The printer name is posTerminal.Printer, packed into the SlipData at the end of
            // GetDocketSlip.
            mPrintingService.Print(slipData.PrinterName, slipData.SlipText);

            return true;
        }

        /// <summary>
        /// Builds the slip text without printing it, but still writes to the database: it may reset
        /// print counts at the start, and it increments them and logs the print at the end. Returns
        /// null if anything inside the main try throws, including an empty pTrans, since pTrans[0]
        /// is read there.
        /// </summary>
        public static SlipData GetDocketSlip(List<SdhTransaction> pTrans, SdhTerminal posTerminal, string tableName, bool showDeleted, string userName, string roomName, int resId, long pSiteID, int pInvoiceID, bool pTranDetail, bool pExcludeResSystem, int pSupervisorID, int pActiveUserID)
        {
            string sReprintStr = string.Empty;
            // For a non-deleted invoice print, the tab's docket count and the invoice print count
            // restart before the tab is loaded below, so the increment at the end of this build
            // leaves the docket count at 1. The Count check keeps pTrans[0] from throwing here,
            // outside the try.
            if (pInvoiceID > 0 && showDeleted == false && pTrans.Count > 0 && pTrans[0].PosTabID > 0)
            {
                UpdateDocketPrintCount(pTrans[0].PosTabID, true);
                SdhInvoice.UpdatePrintCount(pInvoiceID, true);
            }

            // Blanking room and reservation id suppresses the room lookup and the Room and Folio
            // lines; the Room Number write-in line in the footer checks this flag on its own.
            if (pExcludeResSystem)
            {
                roomName = string.Empty;
                resId = -1;
            }

            try
            {
                SdlVenueInfo venueInfo = SdlCache.ActiveVenue;

                // sReprintStr holds the whole slip, and every step below appends to it in print
                // order, starting with the centred venue header.
                sReprintStr = CenterText(venueInfo.Name, false);

                // Running totals filled by the line loop and combined in the totals section
                // further down.
                decimal totalCharges = 0, totalVatCharges = 0, totalPayments = 0, totalPayouts = 0, totalChange = 0, totalGratuities = 0, discountAmount = 0;
                SdhPosTab posTable = null;
                PosDelivery posDelivery = null;
                posTable = new SdhPosTab();
                // Tabs of type 4 also load a PosDelivery for the tab's contact, which drives the
                // customer block, the comma cut of the label and the special requirements text.
                posTable.Load(pTrans[0].PosTabID);
                if (posTable.TableTypeID == 4)
                {
                    posDelivery = PosDelivery.Load(posTable.PosTabID, posTable.ContactID);
                }

                // When the caller passed no room name but does have a reservation id, the room is
                // read as the reservation's product "Name - Description"; no row gives an empty
                // name, and the Room line is then skipped.
                if (string.IsNullOrEmpty(roomName) && resId > 0)
                {
                    DataTable roomTable = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT (ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')) FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId = (SELECT R.ProductId FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationId=" + resId.ToString() + ")"));
                    roomName = roomTable.Rows.Count > 0 ? roomTable.Rows[0].ItemArray[0].ToString() : "";
                }

                sReprintStr += CenterText("Reg# : " + venueInfo.CompanyRegNumber, true);
                // The tax registration label is the default tax's name followed by "# :".
                TaxInfo defTax = SdlCache.GetTaxInfo(SdlCache.GetDefaultTaxID());
                sReprintStr += CenterText(defTax.mName + "# : " + venueInfo.VATRegNo, true);

                // A null phone or fax still prints the bare label, so the header keeps the same
                // number of lines.
                if (venueInfo.TelBusiness != null)
                {
                    sReprintStr += CenterText("Tel : " + venueInfo.TelBusiness, true);
                }
                else
                {
                    sReprintStr += CenterText("Tel : ", true);
                }
                if (venueInfo.TelFax != null)
                {
                    sReprintStr += CenterText("Fax : " + venueInfo.TelFax, true);
                }
                else
                {
                    sReprintStr += CenterText("Fax : ", true);
                }

                sReprintStr += CenterText("Email : " + venueInfo.EmailManager, true);
                sReprintStr += CenterText("Website : " + venueInfo.WebSite, true);
                // This is the time the slip is built; the tab's opened and closed times follow
                // further down.
                sReprintStr += "\n\nDate : " + DateTime.Now.ToString("dddd dd MMMM yyyy HH:mm:ss");

                // When deleted rows are shown and no invoice id was passed, the first transaction
                // that carries an invoice id supplies it, so the title, Operator, footer choice
                // and print-count update treat the slip as that invoice.
                if (pInvoiceID <= 0 & showDeleted)
                {
                    foreach (var tran in pTrans)
                    {
                        if (tran.InvoiceID > 0)
                        {
                            pInvoiceID = tran.InvoiceID;
                            break;
                        }
                    }
                }
                // The REPRINT banner appears only on pro-forma slips or slips showing deleted
                // rows, and uses the count as loaded before this build's increment: 0 prints no
                // banner, 1 prints "REPRINT", 3 prints "REPRINT # 3".
                if (pInvoiceID <= 0 || pInvoiceID > 0 & showDeleted == true)
                {
                    if (posTable != null && posTable.DocketPrintCount > 0)
                    {
                        sReprintStr += "\n\n";
                        sReprintStr += CenterText("REPRINT" + (posTable.DocketPrintCount > 1 ? " # " + posTable.DocketPrintCount.ToString() : ""), true);
                        // The supervisor's name is added only when a supervisor id other than -1
                        // was passed.
                        if (pSupervisorID != -1)
                        {
                            sReprintStr += "\nSupervisor : " + SdlUsers.getUserFirstLastName(pSupervisorID);
                        }
                    }
                }
                sReprintStr += "\n\n";
                // The title is checked in this order: a tab name ending in "(CN)" wins, then an
                // invoice id gives the venue header plus number, then a live view gives "Pro-Forma
                // Invoice", and a deleted view gives only the venue header.
                if (posTable.Name.EndsWith("(CN)"))
                {
                    sReprintStr += "\nCredit Note";
                }
                else if (pInvoiceID > 0)
                {
                    sReprintStr += venueInfo.InvoiceHeader;
                    sReprintStr += "\nInvoice# : " + pInvoiceID.ToString();
                }
                else if (!showDeleted)
                {
                    sReprintStr += "Pro-Forma Invoice";
                }
                else
                {
                    sReprintStr += venueInfo.InvoiceHeader;
                }
                sReprintStr += "\n\n";
                // The label is reshaped by tab type, e.g. for type 3 "Table : Take Out 5 Covers 2"
                // becomes "Take Out : 5 Covers 2" and is then cut before the last "Covers",
                // leaving "Take Out : 5".
                if (posTable.TableTypeID == 3)
                {
                    tableName = tableName.Replace("Table :", "").Replace("Take Out", "Take Out :").Trim();
                    if (tableName.Contains("Covers")) { tableName = tableName.Substring(0, tableName.LastIndexOf("Covers")); }
                }
                else if (posTable.TableTypeID == 2)
                {
                    tableName = tableName.Replace("Table :", "").Replace("Sale", "Sale :").Trim();
                    if (tableName.Contains("Covers")) { tableName = tableName.Substring(0, tableName.LastIndexOf("Covers")); }
                }
                else if (posTable.TableTypeID == 4)
                {
                    tableName = tableName.Replace("Table :", "").Replace("Delivery", "Delivery :").Trim();
                    // Delivery labels are cut at the first comma, and only when there is no comma
                    // are they cut at the last "Covers".
                    if (tableName.Contains(",")) { tableName = tableName.Substring(0, tableName.IndexOf(",")); }
                    else if (tableName.Contains("Covers")) { tableName = tableName.Substring(0, tableName.LastIndexOf("Covers")); }
                }
                else
                {
                    // Other tab types rename "Table" to "Sit Down" and keep any covers text, which
                    // the next line moves onto its own line.
                    tableName = tableName.Replace("Table", "Sit Down").Trim();
                }
                sReprintStr += WrapText(tableName.Replace("Covers", "\nCovers"), 40);
                // The Room line needs both a name and a reservation id, while Folio needs only the
                // id.
                if (!string.IsNullOrEmpty(roomName) && resId > 0 && pExcludeResSystem == false)
                {
                    sReprintStr += "\nRoom : " + roomName;
                }
                if (resId > 0)
                {
                    sReprintStr += "\nFolio : " + resId.ToString();
                }

                DateTime closedDateTime = DateTime.MinValue;
                // For invoice or deleted views the operator is the user who closed the tab, read
                // from SdPosTabs; Rows[0] is read without a row check, so a missing tab row throws
                // into the catch, and an empty Closed_UserID passes -1 to getUserFirstLastName.
                if (showDeleted || pInvoiceID > 0)
                {
                    int closedUserId = -1;
                    DataTable dbTable = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT Closed_UserID, Closed_Date FROM SdPosTabs WHERE PosTabID = " + pTrans[0].PosTabID.ToString()));
                    if (!string.IsNullOrEmpty(dbTable.Rows[0][0].ToString()))
                    {
                        closedUserId = Convert.ToInt32(dbTable.Rows[0][0]);
                    }
                    if (!string.IsNullOrEmpty(dbTable.Rows[0][1].ToString()))
                    {
                        // A close date that is empty or fails to parse leaves MinValue, which
                        // makes the Closed On line below be skipped.
                        DateTime.TryParse(dbTable.Rows[0][1].ToString(), out closedDateTime);
                    }
                    sReprintStr += "\nOperator : " + SdlUsers.getUserFirstLastName(closedUserId);
                }
                else if (!showDeleted)
                {
                    // A live pro-forma slip names the user passed in by the caller as operator.
                    sReprintStr += "\nOperator : " + userName;
                }
                sReprintStr += "\nOpened On : " + posTable.DateCreated.ToString("ddd dd/MM/yyyy HH:mm:ss") + "\n";
                if (!closedDateTime.Equals(DateTime.MinValue))
                {
                    sReprintStr += "Closed On : " + closedDateTime.ToString("ddd dd/MM/yyyy HH:mm:ss") + "\n";
                }

                // Delivery customer block: the title comes from the active titles lookup and is
                // dropped when no id matches, the first name only when present, then the cell
                // number and home address.
                if (posTable.TableTypeID == 4 && posDelivery != null)
                {
                    SdlContact contact = SdlContact.getContact(posDelivery.ContactID);
                    SdlLookupElement title = SdlCache.LuLookupTitlesActive.list.FirstOrDefault(T => T.ID == contact.TitleID);
                    sReprintStr += "\n";
                    sReprintStr += CenterText((title == null ? "" : title.name + " ") + (string.IsNullOrEmpty(contact.Firstname) ? "" : contact.Firstname + " ") + contact.Lastname, true);
                    sReprintStr += CenterText(contact.TelNumberCell, true);
                    // The address is split on commas, and each part is trimmed, cleaned, wrapped
                    // at 40 and split on Environment.NewLine so every resulting line is centred by
                    // itself.
                    string[] addressParts = contact.GetFullHomeAddress().Split(',');
                    foreach (string contactAddress in addressParts)
                    {
                        string[] wrappedContactAddress = WrapText(CleanString(contactAddress.Trim()), 40).Split(new[] {Environment.NewLine}, StringSplitOptions.None);
                        foreach (var contactAddressLine in wrappedContactAddress)
                        {
                            sReprintStr += CenterText(CleanString(contactAddressLine.Trim()), true);
                        }
                    }

                    // For online orders the payment option is read from OnlineOrders; an empty
                    // value keeps the POC default, printed as "Payment On Collection", and a value
                    // outside the four cases leaves "Payment : " with nothing after it.
                    if (posTable.OnlineOrderID > 0)
                    {
                        OnlineOrder.OnlineOrderPaymentOption paymentOption = OnlineOrder.OnlineOrderPaymentOption.POC;
                        DataTable dbTable = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT PaymentOption FROM OnlineOrders WHERE OrderID= " + posTable.OnlineOrderID));
                        if (!string.IsNullOrEmpty(dbTable.Rows[0][0].ToString()))
                        {
                            paymentOption = (OnlineOrder.OnlineOrderPaymentOption)Convert.ToInt32(dbTable.Rows[0][0]);
                        }

                        sReprintStr += "\nPayment : ";
                        switch (paymentOption)
                        {
                            case OnlineOrder.OnlineOrderPaymentOption.OnlinePayment:
                                sReprintStr += "Online Payment";
                                break;
                            case OnlineOrder.OnlineOrderPaymentOption.COD:
                                sReprintStr += "Card On Delivery";
                                break;
                            case OnlineOrder.OnlineOrderPaymentOption.CashCOD:
                                sReprintStr += "Cash On Delivery";
                                break;
                            case OnlineOrder.OnlineOrderPaymentOption.POC:
                                sReprintStr += "Payment On Collection";
                                break;
                        }
                    }
                    sReprintStr += "\n";
                }

                // Column header: "QTY" (3) + " ITEM" padded to 17 + " UNIT" and " TOTAL"
                // left-padded to 10 each gives 40; the rule under it is "\n" padded to 41, a
                // newline plus 40 dashes.
                sReprintStr += "\n\nQTY";
                sReprintStr += " ITEM".PadRight(17, ' ');
                sReprintStr += " UNIT".PadLeft(10, ' ');
                sReprintStr += " TOTAL".PadLeft(10, ' ');
                sReprintStr += "\n".PadRight(41, '-');

                // transIdList holds ids already folded into a grouped line so they are not printed
                // again; tranList receives the reordered transactions.
                List<int> transIdList = new List<int>();
                List<SdhTransaction> tranList = new List<SdhTransaction>();
                // Change is summed before reordering, only from payment rows with a positive
                // CashChangeAmount; it is taken off payments in balanceDue and printed as the
                // Change line.
                for (int i = 0; i < pTrans.Count; i++)
                {
                    if (pTrans[i].PaymentTypeID > 0 && pTrans[i].CashChangeAmount > 0)
                    {
                        totalChange += pTrans[i].CashChangeAmount;
                    }
                }

                // Orders by creation time, then expense type, then payment type; if ordering
                // throws, the exception is swallowed and the list keeps its incoming order.
                try { pTrans = pTrans.OrderBy(T => T.DateCreated).ThenBy(T => T.ExpenseTypeID).ThenBy(T => T.PaymentTypeID).ToList(); }
                catch { }
                bool useSummarisedLevies = false;
                List<SdhTransaction> levyTrans = new List<SdhTransaction>();
                // SummariseLevyTrans fills levyTrans by ref, and that list drives the levy lines
                // under "This amount includes" at the end.
                SdhPosTab.SummariseLevyTrans(pTrans, ref levyTrans);
                // Each levy is folded into its source transaction, e.g. source quantity 2 at 50.00
                // with a levy of unit 10.00 and amount 10.00 gives unit 50.00 + 10.00 / 2 = 55.00
                // (passed through TruncateDecimals with 2) and amount raised by 10.00.
                foreach (var levyTran in pTrans.Where(T => T.LevyID > 0))
                {
                    if (levyTran.LevySource_TransactionID > 0)
                    {
                        SdhTransaction srcTran = pTrans.FirstOrDefault(ST => ST.TransactionID == levyTran.LevySource_TransactionID);
                        if (srcTran != null && srcTran.TransactionID > 0)
                        {
                            srcTran.UnitPrice += levyTran.UnitPrice / srcTran.Quantity;
                            srcTran.UnitPrice = SdlCache.TruncateDecimals(srcTran.UnitPrice, 2);
                            srcTran.Tax1 += levyTran.Tax1;
                            srcTran.Amount += levyTran.Amount;
                        }
                    }
                }
                
                // Passes rebuild the list in print order: pass 0 products and packages except
                // product 2, pass 2 expense rows, pass 3 product 2 rows, pass 4 payment rows; pass
                // 1 stops at once unless useSummarisedLevies is set. A transaction matching none
                // of these tests is not carried into tranList.
                for (int order = 0; order < 5; order++)
                {
                    foreach (var tran in pTrans)
                    {
                        if (!useSummarisedLevies && order == 1) { break; }
                        switch (order)
                        {
                            case 0: if ((tran.ProductID > 0 && tran.ProductID != 2) || tran.PackageID > 0) { tranList.Add(tran); } break;
                            case 1:
                                if (useSummarisedLevies)
                                {
                                    foreach (SdhTransaction T in levyTrans)
                                    {
                                        tranList.Add(T);
                                    }
                                    useSummarisedLevies = false;
                                } break;
                            case 2: if (tran.ExpenseTypeID > 0) { tranList.Add(tran); } break;
                            case 3: if (tran.ProductID == 2) { tranList.Add(tran); } break;
                            case 4: if (tran.PaymentTypeID > 0) { tranList.Add(tran); } break;
                        }
                    }
                }

                // From here pTrans refers to the reordered list.
                pTrans = tranList;

                Dictionary<int, decimal> totalTenders = new Dictionary<int, decimal>();
                foreach (var tran in pTrans)
                {
                    if (!transIdList.Contains(tran.TransactionID))
                    {
                        int qty = 0;
                        decimal lineAmount = 0, tax1 = 0;
                        // In grouped mode every row with the same product, package, expense type
                        // or payment type and the same unit price is merged, including the row
                        // itself, e.g. three single colas at 20.00 give one line of qty 3 and
                        // amount 60.00, and all three ids go into transIdList.
                        if (pTranDetail == false && tran.LevyID <= 0)
                        {
                            foreach (var tran2 in pTrans)
                            {
                                if ((tran2.ProductID > 0 && tran.ProductID == tran2.ProductID && tran.UnitPrice == tran2.UnitPrice) ||
                                    (tran2.PackageID > 0 && tran.PackageID == tran2.PackageID && tran.UnitPrice == tran2.UnitPrice) ||
                                    (tran2.ExpenseTypeID > 0 && tran.ExpenseTypeID == tran2.ExpenseTypeID && tran.UnitPrice == tran2.UnitPrice) ||
                                    (tran2.PaymentTypeID > 0 && tran.PaymentTypeID == tran2.PaymentTypeID && tran.UnitPrice == tran2.UnitPrice))
                                {
                                    qty += tran2.Quantity;
                                    lineAmount += tran2.Amount;
                                    tax1 += tran2.Tax1;
                                    transIdList.Add(tran2.TransactionID);
                                }
                            }
                        }
                        else
                        {
                            // Detail mode and levy rows print each transaction on its own line,
                            // and these ids are not added to transIdList.
                            qty += tran.Quantity;
                            lineAmount += tran.Amount;
                            tax1 += tran.Tax1;
                        }


                        // Discount rows, expense type 26 rows and payment rows get no item line,
                        // but still feed the totals below.
                        if (!(tran.ExpenseTypeID > 0 && (tran.ExpenseTypeID == (int)ExpenseTypes.Discount || tran.ExpenseTypeID == 26) ||
                            tran.PaymentTypeID > 0))
                        {
                            // The quantity column is 3 wide: 1250 prints as "125", 7 as "7"
                            // followed by two spaces.
                            if (qty.ToString().Trim().Length > 3)
                            {
                                sReprintStr += "\n" + qty.ToString().Trim().Substring(0, 3);
                            }
                            else
                            {
                                sReprintStr += "\n" + qty.ToString().Trim().PadRight(3, ' ');
                            }

                            sReprintStr += " ";

                            if (tran.ExpenseTypeID == (int)ExpenseTypes.Discount)
                            {
                                tran.Comments = SdlExpenseTypes.GetExpenseTypeName((int)ExpenseTypes.Discount);
                            }

                            string printComments = tran.Comments.Trim();
                            if (tran.IsPOSDouble)
                            {
                                printComments = tran.Comments.Replace(" (Dbl)", "").Trim(); // We don't care about the double here
                            }

                            if (printComments.StartsWith("*") && printComments.Contains('('))
                            {
                                printComments = printComments.Substring(0, printComments.LastIndexOf('(')); // Remove pricegroup bit
                            }

                            if (!string.IsNullOrEmpty(tran.TaxLabel))
                            {
                                printComments = printComments + " (" + tran.TaxLabel + ")"; // Append TaxLabel, if it exists
                            }

                            // The description column is 16 wide, and the tax label is appended
                            // before the cut, so "Chicken Burger" with label "A" becomes "Chicken
                            // Burger (A)" and prints as "Chicken Burger (".
                            if (printComments.Length > 16)
                            {
                                sReprintStr += printComments.Substring(0, 16);
                            }
                            else
                            {
                                sReprintStr += printComments.PadRight(16, ' ');
                            }

                            sReprintStr += " ";

                            // Start of unit price column
                            sReprintStr += tran.UnitPrice.ToString("0.00").PadLeft(9, ' ');

                            sReprintStr += " ";

                            // The total column is the summed amount of the group, not unit price
                            // times quantity.
                            sReprintStr += lineAmount.ToString("0.00").PadLeft(9, ' ');
                        }

                        // Charges take product, levy and package lines, plus lines that carry none
                        // of product, levy, expense or payment ids; tax is summed from every line.
                        if (tran.ProductID > 0 || tran.LevyID > 0 || tran.PackageID > 0)
                        {
                            totalCharges += lineAmount;
                        }
                        else if (tran.ProductID <= 0 && tran.LevyID <= 0 && tran.ExpenseTypeID <= 0 && tran.PaymentTypeID <= 0)
                        {
                            totalCharges += lineAmount;
                        }
        
                        totalVatCharges += tax1;

                        // Payment rows, and expense rows other than product 2, type 26 and
                        // discounts, count as payments: payment type 20 goes to totalPayouts, all
                        // others are summed per PaymentTypeID in totalTenders (expense rows
                        // without a payment type land under key 0) and into totalPayments.
                        if (tran.PaymentTypeID > 0 || (tran.ExpenseTypeID > 0 && tran.ProductID != 2 && tran.ExpenseTypeID != 26 && tran.ExpenseTypeID != (int)ExpenseTypes.Discount))
                        {
                            if (tran.PaymentTypeID == 20)
                            {
                                totalPayouts += lineAmount;
                            }
                            else
                            {
                                if (totalTenders.ContainsKey(tran.PaymentTypeID))
                                {
                                    totalTenders[tran.PaymentTypeID] += lineAmount;
                                }
                                else
                                {
                                    totalTenders.Add(tran.PaymentTypeID, lineAmount);
                                }
                                totalPayments += lineAmount;
                            }
                        }

                        if (tran.ExpenseTypeID == (int)ExpenseTypes.Discount)
                        {
                            discountAmount += lineAmount;
                        }
                        if (tran.ProductID == 2 || tran.ExpenseTypeID == 26)
                        {
                            totalGratuities += lineAmount;
                        }
                    }
                }

                // Example: charges 200.00, discount -20.00 and gratuities 15.00 give totalDue
                // 195.00, since Math.Abs makes the discount's sign irrelevant; payments of -150.00
                // with no change give balanceDue -150.00.
                decimal totalDue = (totalCharges - Math.Abs(discountAmount) + totalGratuities);
                decimal balanceDue = (totalPayments - totalChange);

                // Totals rows are label, spaces and a 9-wide amount adding up to 40, e.g. "Total
                // Charges" (13) + 18 spaces + 9.
                sReprintStr += "\n\nTotal Charges" + string.Empty.PadRight(18) + totalCharges.ToString("0.00").PadLeft(9);

                if (totalGratuities != 0) { sReprintStr += "\nTotal Gratuity" + string.Empty.PadRight(17) + totalGratuities.ToString("0.00").PadLeft(9); }
                // The discount row appears only when the summed discount is negative.
                if (discountAmount < 0) { sReprintStr += "\nTotal Discount" + string.Empty.PadRight(17) + discountAmount.ToString("0.00").PadLeft(9); }
                if (totalDue != 0)
                {
                    sReprintStr += "\nTotal (Incl.)" + string.Empty.PadRight(18) + totalDue.ToString(" 0.00").PadLeft(9);

                    // With foreign currency active, a second Total line shows the amount from
                    // SdhCurrencies.GetAltCurr.
                    if (SdlCache.ActiveVenue.ActivateForeignCurrency)
                    {
                        sReprintStr += "\nTotal (Incl.)" + string.Empty.PadRight(18) + SdhCurrencies.GetAltCurr(totalDue, false).PadLeft(9);
                    }
                }
                if (totalPayouts > 0) { sReprintStr += "\nTotal Payouts" + string.Empty.PadRight(18) + totalPayouts.ToString("0.00").PadLeft(9); }

                // The tender breakdown appears only when balanceDue is negative, listing active
                // payment types with a summed tender in SdlCache order; padding counts the leading
                // newline, so "\n * Cash" (8) gets 24 spaces, giving 31 visible characters + 9 =
                // 40.
                if (balanceDue < 0)
                {
                    sReprintStr += "\n";
                    int i = 0;

                    foreach (var paymentType in SdlCache.PaymentTypes.Where(PT => PT.IsActive).ToList())
                    {
                        if (totalTenders.ContainsKey(paymentType.PaymentTypeID))
                        {
                            string strPayment = "\n * " + paymentType.Name;
                            sReprintStr += strPayment + string.Empty.PadRight((32 - strPayment.Length)) + totalTenders[paymentType.PaymentTypeID].ToString("0.00").PadLeft(9);
                            i += 1;
                        }
                    }

                    // The Total Payments row appears only when more than one tender was listed.
                    if (i > 1) { sReprintStr += "\n\nTotal Payments" + string.Empty.PadRight(17) + balanceDue.ToString("0.00").PadLeft(9); }                    
                }

                sReprintStr += "\n\n".PadRight(41, '-');
                // With the example above, 195.00 - |-150.00| = 45.00 is printed; when payments
                // reach or exceed the total, the result is zero or negative and 0.00 prints
                // instead.
                decimal calculatedBalDue = (totalDue - Math.Abs(balanceDue));
                sReprintStr += "\nBalance Due" + string.Empty.PadRight(20) + (calculatedBalDue > 0 ? calculatedBalDue : 0).ToString(" 0.00").PadLeft(9);
                sReprintStr += "\n".PadRight(41, '-');

                // The "This amount includes" heading appears when tax is nonzero or any summarised
                // levy exists; the tax line is the name padded to 30 plus the amount padded to 10.
                if (totalVatCharges != 0 || levyTrans != null && levyTrans.Count > 0)
                {
                    sReprintStr += "\nThis amount includes" + string.Empty.PadRight(20);
                }
                if (totalVatCharges != 0)
                {
                    sReprintStr += "\n" + SdlCache.GetDefaultTaxName().PadRight(30, ' ') + totalVatCharges.ToString("0.00").PadLeft(10, ' ');
                }
                // Each summarised levy prints its comment cut or padded to 30, followed by its
                // amount padded to 10.
                foreach (var L in levyTrans)
                {
                    sReprintStr += "\n";
                    if (L.Comments.Length > 30)
                    {
                        sReprintStr += L.Comments.Substring(0, 30);
                    }
                    else
                    {
                        sReprintStr += L.Comments.PadRight(30, ' ');
                    }
                    sReprintStr += L.Amount.ToString("0.00").PadLeft(10, ' ');
                }
                if (totalVatCharges != 0 || levyTrans != null && levyTrans.Count > 0)
                {
                    sReprintStr += "\n";
                }

                if (totalChange > 0) { sReprintStr += "\nChange" + string.Empty.PadRight(25) + totalChange.ToString("0.00").PadLeft(9); }

                // The write-in lines, footer text and delivery requirements appear only on grouped
                // slips, not in transaction detail mode.
                if (pTranDetail == false)
                {
                    // The terminal's gratuity setting for invoice or pro-forma decides the
                    // Gratuity and Total write-in lines; one venue id gets separate waiter and
                    // kitchen lines.
                    if (ShouldBeOnDocket(pInvoiceID, posTerminal, true))
                    {
                        if (SdlCache.ActiveVenue.VenueID == 15693)
                        {
                            sReprintStr += "\n\nGratuity Waiter  " + string.Empty.PadRight(23, '_');
                            sReprintStr += "\n\nGratuity Kitchen " + string.Empty.PadRight(23, '_');
                        }
                        else
                        {
                            sReprintStr += "\n\nGratuity  " + string.Empty.PadRight(30, '_');
                        }

                        sReprintStr += "\n\nTotal     " + string.Empty.PadRight(30, '_');
                    }

                    // The listed venue ids each get an extra write-in line.
                    if (SdlCache.ActiveVenue.VenueID == 15799)
                    {
                        sReprintStr += "\n\nName & Surname " + string.Empty.PadRight(28, '_');
                    }

                    if (SdlCache.ActiveVenue.VenueID == 17900)
                    {
                        sReprintStr += "\n\nGuest Name " + string.Empty.PadRight(28, '_');
                    }

                    // The Room Number write-in line depends only on the exclusion flag, so it
                    // prints even when no reservation is attached.
                    if (pExcludeResSystem == false)
                    {
                        sReprintStr += "\n\nRoom Number " + string.Empty.PadRight(28, '_');
                    }

                    if (ShouldBeOnDocket(pInvoiceID, posTerminal, false))
                    {
                        sReprintStr += "\n\nSignature " + string.Empty.PadRight(30, '_');
                    }

                    // An invoice uses the invoice footer when one is set; otherwise the pro-forma
                    // footer is used if set, including on an invoice whose terminal has no invoice
                    // footer.
                    if (pInvoiceID > 0 && !string.IsNullOrEmpty(posTerminal.FooterInvoice))
                    {
                        sReprintStr += "\n\n" + WordWrap(posTerminal.FooterInvoice, 40);
                    }
                    else if (!string.IsNullOrEmpty(posTerminal.FooterProForma))
                    {
                        sReprintStr += "\n\n" + WordWrap(posTerminal.FooterProForma, 40);
                    }
                    if (posTable.TableTypeID == 4 && posDelivery != null)
                    {
                        sReprintStr += "\n\n\n" + WordWrap(posDelivery.SpecialRequirements, 40);
                    }
                }

                // Buyer values are right-aligned to column 40, e.g. "TPIN" (4) + (36 - length)
                // spaces + the value; a value longer than its pad room makes the count negative,
                // PadRight throws, and the catch returns null.
                if (!string.IsNullOrEmpty(posTable.BuyerRegName))
                {
                    sReprintStr += "\n\nBUYER DETAILS";
                    sReprintStr += "\nTPIN" + string.Empty.PadRight(36 - posTable.BuyerTPIN.Length) + posTable.BuyerTPIN;
                    sReprintStr += "\nLPO Number" + string.Empty.PadRight(30 - posTable.BuyerLPONumber.Length) + posTable.BuyerLPONumber;
                    sReprintStr += GetWrappedText("Registered Name", posTable.BuyerRegName);
                    sReprintStr += GetWrappedText("Tax Account Name", posTable.BuyerTaxAccName);
                    sReprintStr += GetWrappedText("Buyer Address", posTable.BuyerAddress);
                }
                // For ESD device 2 the original invoice code and number are added, right-aligned
                // the same way, with the heading and the return reason depending on whether the
                // tab has a CNOrigPosTabID.
                if (SdlCache.Interfaces.ESDDeviceID == 2)
                {
                    string returnInvCode, returnInvNumber, returnReason;
                    SdhPosTab.GetPosReturnDetails(posTable.PosTabID, out returnInvCode, out returnInvNumber, out returnReason);
                    sReprintStr += "\n\n" + (posTable.CNOrigPosTabID <= 0 ? "Invoice Details" : "Return Details"); // Only print this on the return slips, otherwise just print "Invoice Details"
                    sReprintStr += "\nOriginal Invoice Code" + string.Empty.PadRight(19 - returnInvCode.Length) + returnInvCode;
                    sReprintStr += "\nOriginal Invoice Number" + string.Empty.PadRight(17 - returnInvNumber.Length) + returnInvNumber;
                    if (posTable.CNOrigPosTabID > 0) // Only print if it's a return, otherwise there is no return reason...
                    {
                        sReprintStr += GetWrappedText("Return Reason", returnReason);
                    }
                }

                // These side effects run only after the whole text was built without an exception:
                // the log entry uses the balance as calculated, and the count increment makes the
                // next build show one more reprint.
                LogDocketPrint(posTable, calculatedBalDue, pActiveUserID, pSupervisorID);
                UpdateDocketPrintCount(posTable.PosTabID);
                SdhInvoice.UpdatePrintCount(pInvoiceID);
            }
            catch (Exception ex)
            {
                // Exceptions are written to the file log and null is returned; a count reset made
                // before the try stays in the database.
                Utils.WriteLog(ex, Utils.LogType.File);
                return null;
            }

            return new SlipData(posTerminal.Printer, sReprintStr);
        }

        /// <summary>
        /// Sets the tab's DocketPrintCount to 0 when resetting, otherwise adds 1 in SQL. Returns
        /// true only when at least one row changed; a tab id of 0 or less returns false without
        /// touching the database, and any exception is logged and returns false.
        /// </summary>
        public static bool UpdateDocketPrintCount(int pPosTabID, bool pResetCount = false)
        {
            bool success = false;
            try
            {
                if (pPosTabID > 0)
                {
                    using (IDatabase database = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        database.CreateCommand("UPDATE SdPosTabs SET DocketPrintCount=" + (pResetCount ? "0" : "(DocketPrintCount + 1)") + " WHERE PosTabID=" + pPosTabID.ToString(), (DbTransaction)null);
                        success = database.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.File);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Picks one of four terminal flags: pIsGratuity chooses gratuity or signature, and an
        /// invoice id above 0 chooses the invoice flag over the pro-forma one, e.g. invoice 0 with
        /// gratuity true returns ShowGratuityProForma.
        /// </summary>
        public static bool ShouldBeOnDocket(int pInvoiceID, SdhTerminal pPosTerminal, bool pIsGratuity)
        {
            if (pIsGratuity)
            {
                return pInvoiceID > 0 ? pPosTerminal.ShowGratuityInvoice : pPosTerminal.ShowGratuityProForma;
            }
            else
            {
                return pInvoiceID > 0 ? pPosTerminal.ShowSignatureInvoice : pPosTerminal.ShowSignatureProForma;
            }
        }

        /// <summary>
        /// Writes a POS activity entry for the tab only when a positive user id is available, so
        /// passing -1 for both ids logs nothing.
        /// </summary>
        public static void LogDocketPrint(SdhPosTab pPosTable, decimal pBalanceDue, int pActiveUserID, int pSupervisorID)
        {
            if (pActiveUserID > 0 || pSupervisorID > 0)
            {
                int userID = -1;
                // The supervisor takes precedence, e.g. supervisor 7 with active user 3 logs under
                // 7.
                if (pSupervisorID > 0) { userID = pSupervisorID; }
                else if (pActiveUserID > 0) { userID = pActiveUserID; }

                if (userID > 0)
                {
                    // The balance is clamped at zero in the message, so -10.00 is logged as
                    // "0.00".
                    SdlActivityLog.AddActivity("Docket printed for Table: " + pPosTable.Name + ", Balance Due: " +
                        (pBalanceDue > 0 ? pBalanceDue : 0).ToString("0.00"), ActivityCategory.POS, pPosTable.PosTabID, userID);
                }
            }
        }

        #endregion
    }
}
