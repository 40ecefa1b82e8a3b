/*
 * Builds a plain-text cash-up report for one POS user and sends it to a terminal's printer.
 * terminalPrinterCashup turns the user's cash-up totals (numeric strings on ManagementUsersData),
 * per-category sales from Cashup.LoadCashUpTransNew, other payment types and float declarations
 * into fixed-width lines, and adds only figures that are not zero. Private helpers query
 * SdTransactions, SxCashUps and SxConsCashup directly for the amounts the system recorded. For a
 * consolidated cash-up they first expand the number into its child cash-up numbers with
 * getConsCashUpIDs and getCashupString. GetCashUpSlip joins the lines into a SlipData tied to the
 * terminal's printer, and PrintCashUp hands that to the shared printing service.
 */
namespace POSSlipBuilder.Unformatted
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DatabaseHandlers;
	using DatabaseHandlers.DatabaseInterface;
	using SBase;
	using BelraBex;
	using BelraBex.Structs;
    using System.Data.Common;
    using Models;
    /// <summary>
    /// All members are static and the class keeps no fields of its own. Printing goes through
    /// UnformattedSlip.mPrintingService.
    /// </summary>
    public class CashupSlip : UnformattedSlip
	{
	    /// <summary>
	    /// Reports failure with false instead of throwing. A null item list, a lookup error or a
	    /// printer error is logged at debug level and returns false. True is returned only after
	    /// Print has returned normally.
	    /// </summary>
	    public static bool PrintCashUp (BelraBex.SdhTerminal pPosTerminal,List<string> pPosCashupItem)
	    {
	        try
	        {
	            SlipData printData = GetCashUpSlip(pPosTerminal, pPosCashupItem);
	            // PrinterName comes from the terminal's Printer, set in GetCashUpSlip, so the slip
	            // goes to the printer of the terminal that was passed in.
	            UnformattedSlip.mPrintingService.Print(printData.PrinterName,printData.SlipText);
	        }
	        catch (Exception ex)
	        {
	            Utils.WriteLog(ex, Utils.LogType.Debug);
	            return false;
	        }
	        return true;
	    }
	    /// <summary>
	    /// Joins the lines and puts "\n" after each one, so ["A","B"] becomes "A\nB\n". An empty
	    /// list gives empty text but still returns a SlipData. A null list throws, which
	    /// PrintCashUp turns into false.
	    /// </summary>
	    public static SlipData GetCashUpSlip(BelraBex.SdhTerminal pPosTerminal, List<string> pPosCashupItem)
	    {
	        if (pPosCashupItem == null)
	        {
	            throw new Exception("List<string> pPosCashupItem may not be null");
	        }
	        string allText = string.Empty;
	        foreach (var text in pPosCashupItem)
	        {
	            allText += text + "\n";
	        }
	        return new SlipData(pPosTerminal.Printer, allText);
	    }

        /// <summary>
        /// Loads today's per-user cash-up data with pUserID as the only user and keeps the entry
        /// whose CashupNumberID equals pCashupID. That entry is rendered by terminalPrinterCashup
        /// and wrapped for the given terminal's printer.
        /// </summary>
        public static SlipData GetCashUpSlip(int pCashupID, int pUserID, BelraBex.SdhTerminal pPosTerminal)
        {
            CashupManagement.ManagementUsersData supervisorData =
                CashupManagement.LoadPerUserCashUp(pUserID, "", DateTime.Today, new List<int> { pUserID })
                        .Find(D => D.CashupNumberID == pCashupID);

            List<string> terminalCashUp = new List<string>();
            terminalCashUp.AddRange(terminalPrinterCashup(pUserID, supervisorData));
            if (terminalCashUp == null)
            {
                return null;
            }
            return GetCashUpSlip(pPosTerminal, terminalCashUp);
        }
        /// <summary>
        /// Renders one cash-up as 40-character slip lines in a fixed order: header, sales by
        /// category, sales totals, posted sales, payments, gratuities, balance, commissions, float
        /// control, short/over, the declared-float table and, when pIsConsolidated is set, a
        /// summary. Every pData figure is a string read with Trim and Convert.ToDecimal, so each
        /// must hold numeric text or the call throws. Posted figures are printed negated.
        /// </summary>
        private static List<string> terminalPrinterCashup(int pUserID, CashupManagement.ManagementUsersData pData,bool pIsConsolidated = false)
	    {
            List<UserCashupPayments> payments;
            List<string> sCashupSlip = new List<string>();

            // A cash-up number of zero or below means there is nothing to report. The list comes
            // back empty, without the header or the end marker.
            if (pData.CashupNumberID <= 0)
            {
                return sCashupSlip;
            }

            Cashup.CashUpContentModel cashUpContent;


            // Running totals used only by the consolidated summary. Each one receives a single
            // pData field, so the summary repeats the section figures under "Total" labels.
            decimal dCashupTotalSales = 0.0M;
            decimal dCashupTotalExpenses = 0.0M;
            decimal dCashupTotalRevenue = 0.0M;
            decimal dCashupDueCash = 0.0M;
            decimal dCashupDueCreditCard = 0.0M;
            decimal dCashupDueTransfer = 0.0M;
            decimal dCashupDueOther = 0.0M;
            decimal dCashupPayout = 0.0M;
            decimal dCashupDueServices = 0.0M;
            decimal dCashupPaidTotal = 0.0M;
            decimal dCashupBalance = 0.0M;
            decimal dCashupTotalPosted = 0.0M;
            decimal dCashupTotalPostedExpenses = 0.0M;
            decimal dCashupTotalPostedPayments = 0.0M;
            decimal dCashupTotalPostedGratuities = 0.0M;
            decimal dTotalPayout = 0.0M;
            string sText = "";
            string sCashupNr = "";
            DateTime dtCashupDate;
            int icashupNr = pData.CashupNumberID;
            sCashupNr = icashupNr.ToString();
            // The same timestamp supplies the "dd MMM yyyy" date line and the "HH:mm:ss" time line
            // below.
            dtCashupDate = Cashup.GetCashUpDate(icashupNr, pIsConsolidated);
            // Header lines are wrapped at 40 characters to match the total lines (20 + 20) and the
            // float lines (18 + 11 + 11).
            sText = SdlCache.ActiveVenue.Name + " " + SdlCache.ActiveVenue.VATRegNo;
            sCashupSlip.Add(WrapText(sText, 40));
            sCashupSlip.Add(WrapText("Cash-Ups Report", 40));
            sCashupSlip.Add(
                WrapText("Date:" + dtCashupDate.Date.ToString("dd MMM yyyy"), 40));



            // Supplies the Sales and PostedSales item lists for the category breakdown. It is
            // keyed by pData.UserID, while the ID line below shows the display name for pUserID.
            cashUpContent = Cashup.LoadCashUpTransNew(pData.UserID, pData.CashupNumberID, false);
            sCashupSlip.Add(WrapText("ID:" + SdlCache.UserDisplayName(pUserID), 40));
            sCashupSlip.Add(WrapText("Nr:" + sCashupNr, 40));
            sCashupSlip.Add(WrapText("Time:" + dtCashupDate.ToString("HH:mm:ss"), 40));

            List<string> addedList = new List<string>();
            // Sums Amount per Category. For example, items Food 10, Drinks 5 and Food 2.5 give
            // Food 12.5 and Drinks 5.
            Dictionary<string, decimal> SalesPerCategory =
                cashUpContent.DropDownItems.Sales.Item.GroupBy(i => i.Category).ToDictionary(i => i.Key,
                    i => i.Sum(categories => categories.Amount));
            // Walks the items rather than the dictionary, so categories print in the order they
            // first appear. addedList keeps each category to one line. Items with an empty
            // category print nothing. A category whose sum is zero is marked as added but not
            // printed.
            foreach (var i in cashUpContent.DropDownItems.Sales.Item)
            {
                if (!string.IsNullOrEmpty(i.Category) && i.Category != "Levies")
                {
                    if (!addedList.Contains(i.Category))
                    {
                        // Exactly one pair matches, because the dictionary was built from these
                        // same items.
                        var result =
                            SalesPerCategory.Where(g => g.Key == i.Category).Select(g => g.Value).Single();
                        if (result != decimal.Zero)
                        {
                            sCashupSlip.Add(getPOSTotalCashupLine("- " + i.Category, result));
                        }

                        addedList.Add(i.Category);
                    }
                }
                else if (i.Category == "Levies" && !addedList.Contains(i.Category))
                {
                    var result = SalesPerCategory.Where(g => g.Key == "Levies").Select(g => g.Value).Single();
                    if (result != decimal.Zero)
                    {
                        sCashupSlip.Add(getPOSTotalCashupLine("- Levies", result));
                    }
                    addedList.Add(i.Category);
                }
            }
            // Each total prints only when non-zero but is always added to its running total. A
            // zero value adds nothing either way.
            if (Convert.ToDecimal(pData.Sales.Trim()) != decimal.Zero)
            {           
                sCashupSlip.Add(getPOSTotalCashupLine("Total Sales", Convert.ToDecimal(pData.Sales.Trim())));
            }
            dCashupTotalSales += Convert.ToDecimal(pData.Sales.Trim());

            if (Convert.ToDecimal(pData.Expenses.Trim()) != decimal.Zero)
            {             
                sCashupSlip.Add(getPOSTotalCashupLine("Expenses", Convert.ToDecimal(pData.Expenses.Trim())));
            }
            dCashupTotalExpenses += Convert.ToDecimal(pData.Expenses.Trim());

            if (Convert.ToDecimal(pData.Revenue.Trim()) != decimal.Zero)
            {              
                sCashupSlip.Add(getPOSTotalCashupLine("Revenue", Convert.ToDecimal(pData.Revenue.Trim())));
                dCashupTotalRevenue += Convert.ToDecimal(pData.Revenue.Trim());
                // Because GetCashUpSlip appends another "\n" to this item, it leaves a gap before
                // the next section.
                sCashupSlip.Add("\n");
            }

            // Same walk as the sales categories, over posted sales. Amounts print negated, so a
            // posted Food total of 8 prints as -8.00. The keys in lAddedList carry a "Posted "
            // prefix.
            List<string> lAddedList = new List<string>();
            Dictionary<string, decimal> lPostedSalesPerCategory =
                cashUpContent.DropDownItems.PostedSales.Item.GroupBy(i => i.Category).ToDictionary(i => i.Key,
                    i => i.Sum(categories => categories.Amount));
            foreach (var i in cashUpContent.DropDownItems.PostedSales.Item)
            {
                if (!string.IsNullOrEmpty(i.Category) && i.Category != "Levies")
                {
                    if (!lAddedList.Contains("Posted " + i.Category))
                    {
                        var result = lPostedSalesPerCategory.Where(g => g.Key == i.Category).Select(g => g.Value).Single();
                        if (result != decimal.Zero)
                        {
                            sCashupSlip.Add(getPOSTotalCashupLine("- " + i.Category, -result));
                        }

                        lAddedList.Add("Posted " +i.Category);
                    }
                }
                else if (i.Category == "Levies" && !lAddedList.Contains("Posted " + i.Category))
                {
                    var result = lPostedSalesPerCategory.Where(g => g.Key == i.Category).Select(g => g.Value).Single();
                    if (result != decimal.Zero)
                    {
                        sCashupSlip.Add(getPOSTotalCashupLine("- Levies", -result));
                    }
                    lAddedList.Add("Posted " +i.Category);
                }
            }

            // Printed negated but accumulated as the positive value. The consolidated summary
            // negates it again when it prints.
            if (Convert.ToDecimal(pData.Posting.Trim()) != decimal.Zero)
            {
                sCashupSlip.Add(getPOSTotalCashupLine("Total Posted Sales", -Convert.ToDecimal(pData.Posting.Trim())));
            }
            dCashupTotalPosted += Convert.ToDecimal(pData.Posting.Trim());

            if (Convert.ToDecimal(pData.PostedExpenses.Trim()) != decimal.Zero)
            {
                sCashupSlip.Add(getPOSTotalCashupLine("Posted Expenses", -Convert.ToDecimal(pData.PostedExpenses.Trim())));
                dCashupTotalPostedExpenses += Convert.ToDecimal(pData.PostedExpenses.Trim());
                sCashupSlip.Add("\n");
            }


            if (Convert.ToDecimal(pData.Cash.Trim()) != decimal.Zero)
            {             
                sCashupSlip.Add(getPOSTotalCashupLine("Cash", Convert.ToDecimal(pData.Cash.Trim())));
            }
            dCashupDueCash += Convert.ToDecimal(pData.Cash.Trim());
               
            if (Convert.ToDecimal(pData.CreditCard.Trim()) != decimal.Zero)
            {
                sCashupSlip.Add(getPOSTotalCashupLine("Credit Card", Convert.ToDecimal(pData.CreditCard.Trim())));
            }
            dCashupDueCreditCard += Convert.ToDecimal(pData.CreditCard.Trim());

            if (Convert.ToDecimal(pData.Transfer.Trim()) != decimal.Zero)
            {
                sCashupSlip.Add(getPOSTotalCashupLine("Transfer", Convert.ToDecimal(pData.Transfer.Trim())));
            }
            dCashupDueTransfer += Convert.ToDecimal(pData.Transfer.Trim());

            // The other-payment lines come from getAllOtherPayments. A row prints once for each
            // entry in SdlCache.PaymentTypes with the same ID, so a type missing from the cache is
            // not listed, yet it still counts in OtherTotalPayment.
            if (Convert.ToDecimal(pData.OtherTotalPayment.Trim()) != decimal.Zero)
            {              
                List<OtherPayments> otherPayments = getAllOtherPayments(icashupNr, pIsConsolidated);
                if (otherPayments != null)
                {
                    foreach (OtherPayments payment in otherPayments)
                    {
                        foreach (var paymentType in SdlCache.PaymentTypes)
                        {
                            if (payment.PaymentID == paymentType.PaymentTypeID)
                            {
                                sCashupSlip.Add(getPOSTotalCashupLine(payment.Description, payment.Amount));
                            }
                        }
                    }
                }

                dCashupDueOther += Convert.ToDecimal(pData.OtherTotalPayment.Trim());
            }

            if (Convert.ToDecimal(pData.TotalPayments.Trim()) != decimal.Zero)
            {             
                sCashupSlip.Add(getPOSTotalCashupLine("Total Payments", Convert.ToDecimal(pData.TotalPayments.Trim())));
            }
            dCashupPaidTotal += Convert.ToDecimal(pData.TotalPayments.Trim());

            if (Convert.ToDecimal(pData.PostedPayments.Trim()) != decimal.Zero)
            {
                sCashupSlip.Add(getPOSTotalCashupLine("Posted Payments", -Convert.ToDecimal(pData.PostedPayments.Trim())));
                dCashupTotalPostedPayments += Convert.ToDecimal(pData.PostedPayments.Trim());
                sCashupSlip.Add("\n");
            }


            if (Convert.ToDecimal(pData.Grautities.Trim()) != decimal.Zero)
            {
                sCashupSlip.Add(getPOSTotalCashupLine("Gratuities", Convert.ToDecimal(pData.Grautities.Trim())));
            }
            dCashupDueServices += Convert.ToDecimal(pData.Grautities.Trim());

            if (Convert.ToDecimal(pData.GratuitiesPosted.Trim()) != decimal.Zero)
            {
                sCashupSlip.Add(getPOSTotalCashupLine("Posted Gratuities", -Convert.ToDecimal(pData.GratuitiesPosted.Trim())));
                dCashupTotalPostedGratuities += Convert.ToDecimal(pData.GratuitiesPosted.Trim());
                sCashupSlip.Add("\n");
            }


            // Balance is the one figure printed even when it is zero.
            sCashupSlip.Add(getPOSTotalCashupLine("Balance", Convert.ToDecimal(pData.Balance.Trim())));
            dCashupBalance += Convert.ToDecimal(pData.Balance.Trim());
            sCashupSlip.Add("\n");

            if (Convert.ToDecimal(pData.EmployeeCommissions.Trim()) != decimal.Zero)
            {                
                sCashupSlip.Add(getPOSTotalCashupLine("Employee Commissions",Convert.ToDecimal(pData.EmployeeCommissions.Trim())));
                dTotalPayout += Convert.ToDecimal(pData.EmployeeCommissions.Trim());
                sCashupSlip.Add("\n");
            }

            decimal computerCashAmount;
            decimal computerPayoutAmount;
            decimal userCashAmount;
            decimal userPayoutAmount;
            decimal userPaidInAmount;
            decimal computerPaidInAmount;
            decimal cashHand;
            // The cash control section appears only for users flagged FloatControl. It opens with
            // a label line whose two value columns are blank.
            if (SdlCache.GetUserFromUserID(pUserID).FloatControl)
            {
                sCashupSlip.Add(getPOSFloatCashupLine("Cash Control", "", ""));
                if (Convert.ToDecimal(pData.floatReceived.Trim()) != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Float Received", Convert.ToDecimal(pData.floatReceived.Trim())));
                }
            }


            // Always reads a single cash-up here, whatever pIsConsolidated says.
            getComputerUserValues(icashupNr, false, out userCashAmount, out userPayoutAmount,
                out computerCashAmount, out computerPayoutAmount);

            userPaidInAmount = 0;
            // Staff-declared amount: declared cash plus declared payout. For example, 500 and 30
            // give 530. It stays 0 when both are zero.
            if (userCashAmount != 0 || userPayoutAmount != 0)
            {
                userPaidInAmount = userCashAmount + userPayoutAmount; //money the staffmember pays in
            }

            // The Cash, Payout and Cash On Hand lines each need three things: the FloatControl
            // flag, a non-zero amount and a non-zero pData.Cash.
            if (SdlCache.GetUserFromUserID(pUserID).FloatControl)
            {
                if (!SdlCache.IsZero(userCashAmount))
                {
                    if (Convert.ToDecimal(pData.Cash.Trim()) != decimal.Zero)
                    {
                        sCashupSlip.Add(getPOSTotalCashupLine("Cash", userCashAmount));
                    }
                }
            }

            if (SdlCache.GetUserFromUserID(pUserID).FloatControl)
            {
                if (!SdlCache.IsZero(userPayoutAmount))
                {
                    if (Convert.ToDecimal(pData.Cash.Trim()) != decimal.Zero)
                    {
                        sCashupSlip.Add(getPOSTotalCashupLine("Payout", userPayoutAmount));
                    }
                }
            }
    
            if (SdlCache.GetUserFromUserID(pUserID).FloatControl)
            {
                if (!SdlCache.IsZero(userPaidInAmount))
                {
                    if (Convert.ToDecimal(pData.Cash.Trim()) != decimal.Zero)
                    {
                        sCashupSlip.Add(getPOSTotalCashupLine("Cash On Hand", userPaidInAmount));
                    }
                }
            }

            // The computer-side cash from getPaymentAmount comes back negated when it is positive.
            // Payout (type 20) is left as it is.
            computerPaidInAmount = 0;
            if (computerCashAmount != 0 || computerPayoutAmount != 0)
            {
                computerPaidInAmount = computerCashAmount + computerPayoutAmount;// money the computer says the staffmember paid in
            }

            // Absolute values make the negated computer figure comparable with the declared one.
            // For example, declared 450 against computer -470 gives -20, printed as "Short:"
            // 20.00. Declared 500 against -470 gives 30, printed as "Over:".
            cashHand = Math.Abs((userPaidInAmount)) - Math.Abs((computerPaidInAmount));
            if (cashHand != 0)
            {
                if (cashHand < 0)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Short:",  -cashHand));
                }
                else if (cashHand > 0)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Over:",  cashHand));
                }
            }

            // Declared-float table for a single cash-up; the consolidated block prints its own
            // version. Each user payment row is set against the computer amount. A positive
            // PaymentTypeID uses getPaymentAmount, a negative one uses getClosedToAmount by row
            // name. Rows where both amounts are zero are hidden, but the user amount still counts
            // toward tot.
            if (SdlCache.GetUserFromUserID(pUserID).FloatControl)
            {                       
                payments = CashupPayments.LoadUserCashPayments(Convert.ToInt32(sCashupNr), pIsConsolidated);
                if (payments != null && !pIsConsolidated)
                {
                    sCashupSlip.Add("\n");
                    decimal tot = 0;
                    decimal lTotalComp = 0;
                    decimal lAmountComp;
                    sCashupSlip.Add(getPOSFloatCashupLine("Float Declared", "User Entered", "Computer"));
                    foreach (var p in payments)
                    {
                        // The "Total Cash on Hand" row is left out entirely. A row with
                        // PaymentTypeID 0 matches neither branch and only adds to tot.
                        if (p.Name != "Total Cash on Hand")
                        {
                            if (p.PaymentTypeID > 0)
                            {
                                foreach (var paymentType in SdlCache.PaymentTypes)
                                {
                                    if (p.PaymentTypeID == paymentType.PaymentTypeID)
                                    {
                                        lAmountComp = getPaymentAmount(paymentType.PaymentTypeID, Convert.ToInt32(sCashupNr), pIsConsolidated);
                                        if (!SdlCache.IsZero(lAmountComp) || !SdlCache.IsZero(p.Amount))
                                        {
                                            sCashupSlip.Add(getPOSFloatCashupLine(p.Name,p.Amount.ToString("0.00"), lAmountComp.ToString("0.00")));
                                            lTotalComp += lAmountComp;
                                        }
                                    }
                                }
                            }
                            if (p.PaymentTypeID < 0)
                            {
                                lAmountComp = getClosedToAmount(p.Name, Convert.ToInt32(sCashupNr), pIsConsolidated);
                                if (!SdlCache.IsZero(lAmountComp) || !SdlCache.IsZero(p.Amount))
                                {
                                    sCashupSlip.Add(getPOSFloatCashupLine(p.Name,  p.Amount.ToString("0.00"),
                                        lAmountComp.ToString("0.00")));
                                    lTotalComp += lAmountComp;
                                }
                            }
                            tot += p.Amount;
                        }
                    }
                    sCashupSlip.Add(getPOSFloatCashupLine("Total",  tot.ToString("0.00"), lTotalComp.ToString("0.00")));
                    // Difference is the user total minus the computer total. For example, 300.00
                    // and 280.00 give 20.00.
                    sCashupSlip.Add(getPOSFloatCashupLine("Difference", (tot - lTotalComp).ToString("0.00"), ""));
                    sCashupSlip.Add("\n\n");
                }
            }

            // Consolidated summary built from the running totals. Total Balance is revenue +
            // payments + gratuities minus all four posted totals. For example, 1000 + 200 + 50 -
            // (100 + 0 + 20 + 5) = 1125.
            if (pIsConsolidated)
            {
                sCashupSlip.Add("\n");
                if (dCashupTotalSales != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Sales", dCashupTotalSales));
                }

                if (dCashupTotalExpenses != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Expenses", dCashupTotalExpenses));
                }

                if (dCashupTotalRevenue != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Revenue", dCashupTotalRevenue));
                }

                if (dCashupTotalPosted != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Posted Sales", -dCashupTotalPosted));
                }

                if (dCashupTotalPostedExpenses != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Posted Expenses", -dCashupTotalPostedExpenses));
                }

                if (dCashupDueCash != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Cash", dCashupDueCash));
                }

                if (dCashupDueCreditCard != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Credit Card", dCashupDueCreditCard));
                }

                if (dCashupDueOther != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Other Payments", dCashupDueOther));
                }

                if (dCashupDueTransfer != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Bank Transfer", dCashupDueTransfer));
                }

                if (dCashupPaidTotal != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Payments", dCashupPaidTotal));
                }

                if (dCashupTotalPostedPayments != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Posted Payments", -dCashupTotalPostedPayments));
                }

                if (dCashupDueServices != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Gratuities", dCashupDueServices));
                }

                if (dCashupTotalPostedGratuities != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Posted Grat", -dCashupTotalPostedGratuities));
                }

                sCashupSlip.Add(getPOSTotalCashupLine("Total Balance",
                    dCashupTotalRevenue + dCashupPaidTotal + dCashupDueServices - (dCashupTotalPosted +
                                                                                   dCashupTotalPostedExpenses +
                                                                                   dCashupTotalPostedPayments +
                                                                                   dCashupTotalPostedGratuities)));

                if (dCashupPayout != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Payouts", dCashupPayout));
                }

                if (dTotalPayout != decimal.Zero)
                {
                    sCashupSlip.Add(getPOSTotalCashupLine("Total Commission Due", dTotalPayout));
                }

                // Same table as the single cash-up version, but pIsConsolidated is true here. The
                // computer amounts therefore cover every child cash-up, and FloatControl is not
                // checked.
                payments = CashupPayments.LoadUserCashPayments(Convert.ToInt32(sCashupNr), pIsConsolidated);
                if (payments != null)
                {
                    sCashupSlip.Add("\n");
                    decimal tot = 0;
                    decimal lTotalComp = 0;
                    decimal lAmountComp;
                    sCashupSlip.Add(getPOSFloatCashupLine("Float Declared", "User Entered", "Computer"));
                    foreach (var p in payments)
                    {
                        if (p.Name != "Total Cash on Hand")
                        {
                            if (p.PaymentTypeID > 0)
                            {
                                foreach (var paymentType in SdlCache.PaymentTypes)
                                {
                                    if (p.PaymentTypeID == paymentType.PaymentTypeID)
                                    {
                                        lAmountComp = getPaymentAmount(paymentType.PaymentTypeID,
                                            Convert.ToInt32(sCashupNr), pIsConsolidated);
                                        if (!SdlCache.IsZero(lAmountComp) || !SdlCache.IsZero(p.Amount))
                                        {
                                            sCashupSlip.Add(getPOSFloatCashupLine(p.Name, p.Amount.ToString("0.00"),
                                                lAmountComp.ToString("0.00")));
                                            lTotalComp += lAmountComp;
                                        }
                                    }
                                }
                            }
                            if (p.PaymentTypeID < 0)
                            {
                                lAmountComp = getClosedToAmount(p.Name, Convert.ToInt32(sCashupNr), pIsConsolidated);
                                if (!SdlCache.IsZero(lAmountComp) || !SdlCache.IsZero(p.Amount))
                                {
                                    sCashupSlip.Add(getPOSFloatCashupLine(p.Name, p.Amount.ToString("0.00"),
                                        lAmountComp.ToString("0.00")));
                                    lTotalComp += lAmountComp;
                                }
                            }
                            tot += p.Amount;
                        }
                    }
                    sCashupSlip.Add(getPOSFloatCashupLine("Total", tot.ToString("0.00"), lTotalComp.ToString("0.00")));
                    sCashupSlip.Add(getPOSFloatCashupLine("Difference", (tot - lTotalComp).ToString("0.00"), ""));
                }

                sCashupSlip.Add("\n\n");
            }

            // The end marker is indented by 10 spaces and always closes a non-empty report.
            sCashupSlip.Add("".PadRight(10) + "-- End of Report --");
            return sCashupSlip;
        }

	   
		/// <summary>
		/// All four outputs stay 0 when no user payment rows load. The user side sums the declared
		/// Amount of rows with type 1 and type 20. The computer side calls getPaymentAmount for the
		/// same two types, always in single cash-up mode.
		/// </summary>
		private static void getComputerUserValues(int pCashUpID, bool pIsConsolidated, out decimal userCashAmount, out decimal userPayoutAmount, out decimal computerCashAmount, out decimal computerPayoutAmount)
		{
			userCashAmount = 0;
			userPayoutAmount = 0;
			computerCashAmount = 0;
			computerPayoutAmount = 0;

            List<UserCashupPayments> payments = CashupPayments.LoadUserCashPayments(pCashUpID, pIsConsolidated);
            if (payments != null)
            {
                userCashAmount = payments.Sum(p => (p.PaymentTypeID > 0 && p.PaymentTypeID == 1) ?
                             p.Amount : 0);

                userPayoutAmount = payments.Sum(p => (p.PaymentTypeID > 0 && p.PaymentTypeID == 20) ?
                             p.Amount : 0);

                computerCashAmount = getPaymentAmount(1, pCashUpID);
                computerPayoutAmount = getPaymentAmount(20, pCashUpID);
            }
		}

        /// <summary>
        /// One row of getAllOtherPayments: a payment type ID, its name and its summed amount.
        /// </summary>
        private struct OtherPayments
        {
            public int PaymentID;
            public string Description;
            public decimal Amount;
        }

        /// <summary>
        /// Sums Amount per PaymentTypeID for the cash-up, or for all its children when
        /// consolidated, leaving out the IDs in the fixed exclusion list. The name comes from
        /// SdlPaymentTypes. It returns one entry per remaining type ID, in ascending ID order, or
        /// an empty list when there are none.
        /// </summary>
        private static List<OtherPayments> getAllOtherPayments(int pCashupID, bool pIsConsolidated)
        {
            List<OtherPayments> AllOtherPayments = new List<OtherPayments>();
            int PaymentTypeID;
            decimal total;
            string Description;

            string sql = "SELECT PaymentTypeID, SUM(Amount), (SELECT Name FROM SdlPaymentTypes PT WHERE T.PaymentTypeID = PT.PaymentTypeID) FROM SdTransactions T WITH  (NOLOCK) WHERE ";
            if (pIsConsolidated)
            {
                string allChildIds = getCashupString(getConsCashUpIDs(pCashupID));
                sql = sql + " CashUpNumber IN (" + allChildIds + " )";
            }
            else
            {
                sql = sql + " CashUpNumber = " + pCashupID.ToString();
            }

            sql = sql + " AND PaymentTypeID NOT IN (1,2,17,4,8,9,20) GROUP BY PaymentTypeID ORDER BY PaymentTypeID";
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand(sql);
                using (DbDataReader reader = db.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Reader columns 0, 1 and 2 follow the SELECT order: ID, sum, name.
                        PaymentTypeID = db.SQLGetId(reader, 0);
                        total = db.SQLGetDecimal(reader, 1);
                        Description = db.SQLGetString(reader, 2);

                        OtherPayments payment=new OtherPayments();
                       
                        payment.PaymentID = PaymentTypeID;
                        payment.Amount = total;
                        payment.Description = Description;
                

                        AllOtherPayments.Add(payment);
                        
                    }
                }
            }
            return AllOtherPayments;
        }


		/// <summary>
		/// Makes a 40-character total line. The label is cut or padded to 20. The currency symbol
		/// and the "0.00" amount are right-aligned in 20. For example, with symbol "$", ("Cash",
		/// 12.5) gives "Cash" padded to 20 followed by "$12.50" padded on the left to 20. A null or
		/// empty label returns an empty string.
		/// </summary>
		private static string getPOSTotalCashupLine(string pText, decimal pAmount)
		{
			string lTemp = pText;

			if (String.IsNullOrEmpty(pText))
			{
				return String.Empty;
			}

			if (pText.Length > 20)
			{
				lTemp = pText.Substring(0, 20);
			}

			pText = lTemp.PadRight(20) + (SdlCache.ActiveVenue.CurrencySymbol + pAmount.ToString("0.00")).PadLeft(20);

			return pText;
		}

		/// <summary>
		/// Makes a three-column line. The label is cut to 15 and padded to 18. Each value is cut to
		/// its first 10 characters and right-aligned in 11. A null argument throws at its Length
		/// check.
		/// </summary>
		private static string getPOSFloatCashupLine( string pText1, string pText2, string pText3)
		{
			if (pText1.Length > 15)
			{
				pText1 = pText1.Substring(0, 15);
			}

			if (pText2.Length > 10)
			{
				pText2 = pText2.Substring(0, 10);
			}
			if (pText3.Length > 10)
			{
				pText3 = pText3.Substring(0, 10);
			}

			return pText1.PadRight(18) + pText2.PadLeft(11) + pText3.PadLeft(11);
		}

		/// <summary>
		/// Reads the child cash-up numbers stored under a consolidated number. The list is empty
		/// when there are none. Any failure is rethrown with the original as the inner exception.
		/// </summary>
		private static List<int> getConsCashUpIDs(int pCashUpID)
		{
			List<int> lIDs = new List<int>();
			string lsql = "";

			try
			{
				lsql = "SELECT CashUpNumber FROM SxConsCashup WHERE ConsCashUpNumber=" + pCashUpID.ToString();

				using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
				{
					db.CreateCommand(lsql);

					using (DbDataReader dr = db.ExecuteReader())
					{
						while (dr.Read())
						{
							lIDs.Add(db.SQLGetId(dr, 0));
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not get IDs", ex);
			}

			return lIDs;
		}

		/// <summary>
		/// Chooses a query by row name. "Closed to Account" and "Closed to Reservation" sum
		/// transactions of FloatControl users that are tied to accounts or reservations. "Float
		/// Amount" sums FloatReceived. Any other name returns 0 without querying.
		/// </summary>
		private static decimal getClosedToAmount(string pName, int cashupID, bool pConsolidated = false)
		{
			string allChildIds = "";
			if (pConsolidated)
			{
				allChildIds = getCashupString(getConsCashUpIDs(cashupID));
			}

			decimal lAmount = 0;
			string lsql = "";

			if (pName == "Closed to Account")
			{
				lsql = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK) ";
				if (pConsolidated)
				{
					lsql = lsql + " WHERE CashUpNumber in (" + allChildIds + " )";
				}
				else
				{
					lsql = lsql + " WHERE CashUpNumber=" + cashupID.ToString();
				}
				lsql = lsql + " AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";
				lsql = lsql + " AND UserID IN (SELECT UserID FROM SdUsers (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")";
			}
			else if (pName == "Closed to Reservation")
			{
				lsql = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK) ";
				if (pConsolidated)
				{
					lsql = lsql + " WHERE CashUpNumber in (" + allChildIds + " )";
				}
				else
				{
					lsql = lsql + " WHERE CashUpNumber=" + cashupID.ToString();
				}
				lsql = lsql + "AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalReservationID IS NOT NULL)))";
				lsql = lsql + " AND UserID IN (SELECT UserID FROM SdUsers (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")";
			}
			else if (pName == "Float Amount")
			{
				lsql = "SELECT SUM(FloatReceived) FROM SXCashUps ";
				if (pConsolidated)
				{
					lsql = lsql + " WHERE CashUpNumber in (" + allChildIds + " )";
				}
				else
				{
					lsql = lsql + " WHERE CashUpNumber=" + cashupID.ToString();
				}
			}

			// Only the three known names produce a query, so the database is not touched for any
			// other name.
			if (!string.IsNullOrEmpty(lsql))
			{
				using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
				{
					db.CreateCommand(lsql);

					using (DbDataReader dr = db.ExecuteReader())
					{
						while (dr.Read())
						{
							lAmount = db.SQLGetDecimal(dr, 0);
						}
					}
				}
			}

			// Float is returned negated, so 200 received becomes -200.
			if (pName == "Float Amount")
			{
				lAmount = lAmount * -1;
			}

			return lAmount;
		}

		/// <summary>
		/// Joins IDs for an IN list. [3, 7] builds "3 ,7 ," and dropping the final character gives
		/// "3 ,7 ". An empty list returns "".
		/// </summary>
		private static string getCashupString(List<int> pIDs)
		{
			string lReturnText = "";
			if (pIDs.Count > 0)
			{
				for (int i = 0; i < pIDs.Count; i++)
				{
					lReturnText = lReturnText + pIDs[i].ToString() + " ,";
				}
				lReturnText = lReturnText.Remove(lReturnText.Length - 1, 1);
			}
			return lReturnText;
		}

		/// <summary>
		/// Sums Amount for one payment type, counting only FloatControl users, over the cash-up or
		/// its children. A positive sum is negated unless the type is 20. For example, 470 for type
		/// 1 returns -470, while 30 for type 20 stays 30.
		/// </summary>
		private static decimal getPaymentAmount(int payTypeID, int cashupID, bool pConsolidated = false)
		{
			string allChildIds = "";
			decimal lAmount = 0;
			if (pConsolidated)
			{
				allChildIds = getCashupString(getConsCashUpIDs(cashupID));
			}

			string lsql = "SELECT SUM (Amount) FROM SdTransactions WHERE PaymentTypeID=" + payTypeID.ToString() + " AND UserID IN (SELECT UserID FROM SdUsers (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")";
			if (pConsolidated)
			{
				lsql = lsql + " AND CashUpNumber in (" + allChildIds + " )";
			}
			else
			{
				lsql = lsql + " AND CashUpNumber=" + cashupID.ToString();
			}

			using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
			{
				db.CreateCommand(lsql);

				using (DbDataReader dr = db.ExecuteReader())
				{
					// SUM returns a single row, so the loop reads one value.
					while (dr.Read())
					{
						lAmount = db.SQLGetDecimal(dr, 0);
					}
				}
			}

			if (lAmount > 0 && payTypeID != 20)
			{
				lAmount = lAmount * -1;
			}
			return lAmount;
		}
	}
}
