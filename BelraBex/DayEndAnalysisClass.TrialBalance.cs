/*
 * Builds the day-end trial balance for one reconciliation as a flat list of display rows. It first
 * drops transactions with a higher ReconID, then walks the remaining transactions section by
 * section: sales and levies, expenses and credit notes, deposits and other payments, then the
 * deposit, guest and AR ledger movements. The first sections group transactions by GL code, and
 * most of them also by tax rate; the helper methods it calls pick each group's transactions and
 * getBalances sums them. Section, overall and grand totals carry from one section to the next, so
 * moving a section changes every total row after it. The three ledger movements and a balance flag
 * come back through out parameters next to the row model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarletorVenueInfo = BelraBex.SdlVenueInfo;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        #region Trail Balance

        /// <summary>
        /// The trail balance report.
        /// </summary>
        /// <param name="reportdata">Report data containing list of accounting transactions.</param>
        /// <param name="pReconID">The recon identifier.</param>
        /// <param name="AccountingType">Accounting reconciliation type.</param>
        /// <param name="depMovement">Deposit movement.</param>
        /// <param name="inhMovement">In-house movement.</param>
        /// <param name="debMovement">Debit movement.</param>
        /// <param name="pBalancing">Whether debits and credits balance.</param>
        /// <returns>Trail balance data model for display.</returns>
        /// <exception cref="System.Exception">Catching trail balance report exceptions.</exception>
        public static TrailBalanceModel TrailBalanceReport(Structs.AccountingExportStruct reportdata, int pReconID, Enums.ReportAccountingType AccountingType, out decimal depMovement, out decimal inhMovement, out decimal debMovement, out bool pBalancing)
        {
            // Every out parameter gets a value before the try block, so the early return below
            // leaves them defined. pBalancing stays false unless there is no data or the final
            // debit/credit comparison succeeds.
            pBalancing = false;
            // The three ledger movements stay 0 unless execution reaches the ledger rows near the
            // end of the method.
            depMovement = inhMovement = debMovement = 0;
            // Rows are appended in display order and never sorted afterwards, so the order of the
            // Add calls is the report layout.
            List<TrailBalanceRow> TrailBalanceRows = new List<TrailBalanceRow>();
            // Reused as a scratch reference throughout; each new row is created fresh before it is
            // filled and added, so no row object is shared between list entries.
            TrailBalanceRow row = new TrailBalanceRow();
            TrailBalanceLabel labels = new TrailBalanceLabel();
            // Uses the short date pattern of the current culture for the heading date of the
            // report.
            labels.Date = reportdata.Balances.CloseDate.ToShortDateString();
            // A reconciliation id of -2 is shown as close number 0 and any other id is shown
            // unchanged. For example, 15 gives "15", -2 gives "0" and -1 gives "-1".
            labels.CloseNumber = (pReconID == -2 ? 0 : pReconID).ToString();
            // ----------------------------------------------------------------------------------------------------
            try
            {
                // This test runs on the list as passed in, before the ReconID filter further down.
                // A list whose transactions all belong to later reconciliations passes it and
                // still produces the section headers and the always-added total rows, but no
                // detail rows.
                if (reportdata.Transactions == null || reportdata.Transactions.Count <= 0)
                {
                    // An empty report counts as balanced. The model then carries the labels, no
                    // rows and the "No data to display" message, and the movements stay 0.
                    pBalancing = true;
                    return new TrailBalanceModel
                    {
                        Labels = labels,
                        Rows = TrailBalanceRows,
                        Reportdata = reportdata,
                        ErrorMessage = "No data to display"
                    };
                }

                // salesTotal and salesTaxTotal collect the incl-tax and tax amounts of both the
                // sales/levies and the expenses/credit-notes sections. totalDR and totalCR collect
                // the debits and credits of every section up to the ledger part. grandTotal
                // receives salesTotal and then the payment amount.
                var salesTotal = new decimal(0);
                var salesTaxTotal = new decimal(0);
                var totalDR = new decimal(0);
                var totalCR = new decimal(0);
                var grandTotal = new decimal(0);

                // Distinct tax rates found in the remaining transactions. In the sales, levies,
                // expenses and credit-note loops every GL code is evaluated once per rate, so one
                // GL code can produce several rows.
                List<double> TaxPercentages = new List<double>();
                List<int> InvoiceNumbers = new List<int>();

                // Read once from the cache. It is used only to choose the debtor text of the
                // deposit rows.
                GarletorVenueInfo activeVenue = GarletorCache.ActiveVenue;

                //Remove unused transactions according to recon ID.
                reportdata.Transactions.RemoveAll(T => T.ReconID > pReconID);

                // Collects each distinct TaxPercentage in order of first appearance; for example,
                // rates 15, 0, 15 give [15, 0]. Comparison is exact double equality, so 15 and
                // 15.0000001 become two separate rates.
                for (var i = 0; i < reportdata.Transactions.Count; i++)
                {
                    if (!TaxPercentages.Contains(reportdata.Transactions[i].TaxPercentage))
                        TaxPercentages.Add(reportdata.Transactions[i].TaxPercentage);

                    // Under CloseAndPost, every positive invoice id is recorded once, in the order
                    // it first appears.
                    if(AccountingType == Enums.ReportAccountingType.CloseAndPost && 
                       reportdata.Transactions[i].InvoiceID > 0 && 
                       !InvoiceNumbers.Contains(reportdata.Transactions[i].InvoiceID))
                        InvoiceNumbers.Add(reportdata.Transactions[i].InvoiceID);
                }

                // This only happens when the ReconID filter emptied the transaction list, because
                // every remaining transaction contributes its rate. The list then holds the single
                // rate 0.
                if (TaxPercentages.Count <= 0)
                    TaxPercentages.Add(0);

                //Sales.
                var incTotalCurrentRow = new List<TrailBalanceRow>();
                // Buffers a sub-section (its header, detail rows and an optional total) so the
                // whole block can be left out when it has no detail rows. It is cleared after each
                // use and reused by Credit Notes, Deposits and Other Payments.
                var sectionRows = new List<TrailBalanceRow>();
                // Leading bold blank row at the very top of the report. Its Tag is a fresh
                // TagStruct with no GL code set.
                row = new TrailBalanceRow();
                row.GLCode = string.Empty;
                row.Tag = new TagStruct();
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                // Running incl-tax amount and tax of the current section. Sales and levies share
                // these variables, so the Total Sales row covers both sub-parts.
                decimal invalue_bal = 0, taxvalue_bal = 0;
                // Section header rows carry the section name in Debtor and Tag.GLCode but no
                // amounts or DR/CR values.
                row = new TrailBalanceRow();
                row.Debtor = "Sales";
                row.Tag = new TagStruct() { GLCode = "Sales" };
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                // Makes sure each GL code is processed only once per section, in the order its
                // first transaction appears in the list. The selection helper then gathers all of
                // that code's transactions for the current rate itself.
                var glcodesEvaluated = new List<string>();

                // finvalue_bal is used only by the two payment sub-sections. sectionDR and
                // sectionCR hold the current section's debit and credit sums and are zeroed after
                // each section total is built.
                decimal finvalue_bal = 0, sectionDR = 0, sectionCR = 0;

                // The count check matters because the ReconID filter above may have emptied the
                // list.
                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                {
                    for (var i = 0; i < reportdata.Transactions.Count; i++)
                    {

                        if (!glcodesEvaluated.Contains(reportdata.Transactions[i].GLCode))
                        {
                            glcodesEvaluated.Add(reportdata.Transactions[i].GLCode);

                            for (var i_tax = 0; i_tax < TaxPercentages.Count; i_tax++)
                            {
                                // getProductTransactions selects the transactions for this GL code
                                // and this rate from reportdata. The selection rule lives in that
                                // helper; this loop only groups the results and decides whether to
                                // output a row.
                                var sales_transactions = getProductTransactions(reportdata.Transactions[i].GLCode,
                                    TaxPercentages[i_tax], reportdata, pReconID);

                                decimal credit = 0, amount = 0, debit = 0, taxAmount = 0;

                                // getBalances reduces the selected transactions to four sums:
                                // incl-tax amount, tax, credit and debit.
                                getBalances(sales_transactions, out amount, out taxAmount, out credit, out debit);

                                // A GL code/rate pair gets a row when its amount, credit or debit
                                // is non-zero. A pair with only a tax sum gets no row, and that
                                // tax is not added to the section.
                                if (amount != 0 || credit != 0 || debit != 0)
                                {
                                    // For example, amount 115 and tax 15 give ExclTax 100, Tax 15
                                    // and InclTax 115 on this row, and add 115 and 15 to the
                                    // section's running values.
                                    invalue_bal += amount;
                                    taxvalue_bal += taxAmount;
                                    row = new TrailBalanceRow();
                                    // Every detail row shows the debtor from the report balances.
                                    // The Deposits sub-section is the only place that replaces it.
                                    row.Debtor = reportdata.Balances.Debtor;
                                    // The Tag repeats this group's GL code and rate, with
                                    // ExcludeOthers set and IsExpense cleared for sales rows.
                                    row.Tag = new TagStruct()
                                    {
                                        TaxPercentage = TaxPercentages[i_tax],
                                        ExcludeOthers = true,
                                        IsExpense = false,
                                        GLCode = reportdata.Transactions[i].GLCode
                                    };
                                    row.FontBold = false;
                                    row.GLCode = reportdata.Transactions[i].GLCode;
                                    row.GLDescription = reportdata.Transactions[i].GLDescription;
                                    row.Folio = string.Empty;
                                    row.EffectiveDate = string.Empty;
                                    row.BankDate = string.Empty;
                                    row.CaptureDate = string.Empty;
                                    // The excl-tax column is derived, not summed: it is the
                                    // incl-tax amount minus the tax of the same group.
                                    row.ExclTax = formatStringForDayEnd(amount - taxAmount);
                                    row.Tax = formatStringForDayEnd(taxAmount);
                                    row.InclTax = formatStringForDayEnd(amount);
                                    // The double rate is converted to decimal so it goes through
                                    // the same formatter as the money columns.
                                    row.TaxPercentage =
                                        formatStringForDayEnd(Convert.ToDecimal(TaxPercentages[i_tax]));
                                    row.TrailBalanceDR = formatStringForDayEnd(debit);
                                    row.TrailBalanceCR = formatStringForDayEnd(credit);
                                    // These section sums feed the Total Sales row and, after it,
                                    // the overall totalDR and totalCR.
                                    sectionCR += credit;
                                    sectionDR += debit;
                                    TrailBalanceRows.Add(row);
                                }
                            }
                        }
                    }
                }

                if (incTotalCurrentRow.Count > 2)
                    foreach (var t in incTotalCurrentRow)
                        TrailBalanceRows.Add(t);

                incTotalCurrentRow.Clear();

                //Levies.
                row = new TrailBalanceRow();
                // Levies get their own header but no total of their own. Their amounts and DR/CR
                // join the sales running values, so Total Sales includes them.
                row.Debtor = "Levies";
                row.Tag = new TagStruct() { GLCode = "Levies" };
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                // A fresh list, so every GL code is evaluated again for levies regardless of what
                // the sales pass saw.
                glcodesEvaluated = new List<string>();

                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                {
                    for (var i = 0; i < reportdata.Transactions.Count; i++)
                    {
                        if (!glcodesEvaluated.Contains(reportdata.Transactions[i].GLCode))
                        {
                            glcodesEvaluated.Add(reportdata.Transactions[i].GLCode);

                            for (var i_tax = 0; i_tax < TaxPercentages.Count; i_tax++)
                            {
                                // getLevyTransactions applies the levy selection for this GL code
                                // and rate; grouping and summing work the same as for sales.
                                var levies_transactions = getLevyTransactions(reportdata.Transactions[i].GLCode,
                                    TaxPercentages[i_tax], reportdata, pReconID);

                                decimal credit = 0, amount = 0, debit = 0, taxAmount = 0;

                                getBalances(levies_transactions, out amount, out taxAmount, out credit, out debit);

                                // Unlike sales and expenses, a levy row needs a non-zero amount. A
                                // pair with only debits or credits is neither shown nor added to
                                // the section sums.
                                if (amount != 0)
                                {
                                    invalue_bal += amount;
                                    taxvalue_bal += taxAmount;
                                    row = new TrailBalanceRow();
                                    row.Debtor = reportdata.Balances.Debtor;
                                    row.Tag = new TagStruct()
                                    {
                                        TaxPercentage = TaxPercentages[i_tax],
                                        GLCode = reportdata.Transactions[i].GLCode,
                                        ExcludeOthers = true,
                                        IsExpense = false
                                    };
                                    row.FontBold = false;
                                    row.GLCode = reportdata.Transactions[i].GLCode;
                                    row.GLDescription = reportdata.Transactions[i].GLDescription;
                                    row.Folio = string.Empty;
                                    row.EffectiveDate = string.Empty;
                                    row.BankDate = string.Empty;
                                    row.CaptureDate = string.Empty;
                                    row.ExclTax = formatStringForDayEnd(amount - taxAmount);
                                    row.Tax = formatStringForDayEnd(taxAmount);
                                    row.InclTax = formatStringForDayEnd(amount);
                                    row.TaxPercentage =
                                        formatStringForDayEnd(Convert.ToDecimal(TaxPercentages[i_tax]));
                                    row.TrailBalanceDR = formatStringForDayEnd(debit);
                                    row.TrailBalanceCR = formatStringForDayEnd(credit);
                                    sectionCR += credit;
                                    sectionDR += debit;
                                    TrailBalanceRows.Add(row);
                                }
                            }
                        }
                    }
                }

                // The combined incl-tax and tax of sales and levies go into the revenue totals
                // before the expense section reuses the running values.
                salesTotal += invalue_bal;
                salesTaxTotal += taxvalue_bal;

                if (incTotalCurrentRow.Count > 1)
                    foreach (var t in incTotalCurrentRow)
                        TrailBalanceRows.Add(t);

                incTotalCurrentRow.Clear();

                // Insert total row.
                if (invalue_bal != 0 || sectionDR != 0 || sectionCR != 0)
                {
                    // Total Sales is added only when sales and levies produced a non-zero amount,
                    // debit or credit. For example, rows of 115/15 and 230/30 give ExclTax 300,
                    // Tax 45 and InclTax 345.
                    row = new TrailBalanceRow();
                    row.Debtor = "Total";
                    row.Tag = new TagStruct() { GLCode = "Total Sales" };
                    row.FontBold = true;
                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;
                    row.ExclTax = formatStringForDayEnd(invalue_bal - taxvalue_bal);
                    row.Tax = formatStringForDayEnd(taxvalue_bal);
                    row.InclTax = formatStringForDayEnd(invalue_bal);
                    row.TaxPercentage = string.Empty;
                    row.TrailBalanceDR = formatStringForDayEnd(sectionDR);
                    row.TrailBalanceCR = formatStringForDayEnd((sectionCR));
                    TrailBalanceRows.Add(row);
                }

                // The section's debits and credits are added to the overall totals before the
                // section sums are cleared.
                totalDR += sectionDR;
                totalCR += sectionCR; 

                // The expense section accumulates into the same two variables, so they must be
                // cleared here or sales DR/CR would be counted twice.
                sectionCR = 0;
                sectionDR = 0;

                //Blank.
                row = new TrailBalanceRow();
                // Bold spacer row between sections. It has no Tag set.
                row.GLCode = string.Empty;
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                //Expenses.
                row = new TrailBalanceRow();
                // Expenses header. The expense and credit-note rows that follow share one total.
                row.Debtor = "Expenses";
                row.Tag = new TagStruct() { GLCode = "Expenses" };
                row.FontBold = true;
                TrailBalanceRows.Add(row);
                // A fresh list, so GL codes already seen in sales or levies are evaluated again as
                // expenses.
                glcodesEvaluated = new List<string>();

                // Expenses and credit notes share these running values, so Total Expenses covers
                // both.
                invalue_bal = 0;
                taxvalue_bal = 0;
                

                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                {
                    for (var i = 0; i < reportdata.Transactions.Count; i++)
                    {
                        if (!glcodesEvaluated.Contains(reportdata.Transactions[i].GLCode))
                        {
                            glcodesEvaluated.Add(reportdata.Transactions[i].GLCode);
                            for (var i_tax = 0; i_tax < TaxPercentages.Count; i_tax++)
                            {
                                // getExpenseTransactions selects the expense transactions for this
                                // GL code and rate from the filtered data.
                                var expense_transactions = getExpenseTransactions(
                                    reportdata.Transactions[i].GLCode, TaxPercentages[i_tax], reportdata, pReconID);

                                decimal credit = 0, amount = 0, debit = 0, taxAmount = 0;

                                getBalances(expense_transactions, out amount, out taxAmount, out credit, out debit);

                                if (amount != 0 || credit != 0 || debit != 0)
                                {
                                    invalue_bal += amount;
                                    taxvalue_bal += taxAmount;
                                    row = new TrailBalanceRow();
                                    row.Debtor = reportdata.Balances.Debtor;
                                    row.FontBold = false;
                                    // IsExpense reflects only the GL code's first transaction in
                                    // the list: it is true when that transaction's ExpenseTypeID
                                    // is above 0. Later transactions with the same code do not
                                    // change it.
                                    row.Tag = new TagStruct()
                                    {
                                        GLCode = reportdata.Transactions[i].GLCode,
                                        ExcludeOthers = true,
                                        IsExpense =
                                            (reportdata.Transactions[i].ExpenseTypeID > 0),
                                        TaxPercentage = TaxPercentages[i_tax]
                                    };
                                    row.GLCode = reportdata.Transactions[i].GLCode;
                                    row.GLDescription = reportdata.Transactions[i].GLDescription;
                                    row.Folio = string.Empty;
                                    row.EffectiveDate = string.Empty;
                                    row.BankDate = string.Empty;
                                    row.CaptureDate = string.Empty;
                                    row.ExclTax = formatStringForDayEnd(amount - taxAmount);
                                    row.Tax = formatStringForDayEnd(taxAmount);
                                    row.InclTax = formatStringForDayEnd(amount);
                                    row.TaxPercentage =
                                        formatStringForDayEnd(Convert.ToDecimal(TaxPercentages[i_tax]));
                                    row.TrailBalanceDR = formatStringForDayEnd(debit);
                                    row.TrailBalanceCR = formatStringForDayEnd(credit);
                                    // Expense debits and credits go into the section sums that
                                    // Total Expenses shows.
                                    sectionDR += debit;
                                    sectionCR += credit;
                                    TrailBalanceRows.Add(row);
                                }
                            }
                        }
                    }
                }

                // Credit Notes. // Not in Close and Post
                if (AccountingType != Enums.ReportAccountingType.CloseAndPost)
                {
                    // Credit notes are built in the sectionRows buffer and skipped entirely for
                    // CloseAndPost. When included, their amounts and DR/CR still add to the
                    // expense section's running values.
                    row = new TrailBalanceRow();
                    row.Debtor = "C/N";
                    row.Tag = new TagStruct() { GLCode = "Credit Notes" };
                    row.FontBold = true;
                    sectionRows.Add(row);
                    // A fresh list for the credit-note pass, separate from the expense pass above.
                    glcodesEvaluated = new List<string>();
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (var i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            // Only transactions of the current reconciliation, or reversals, are
                            // looked at. For example, with pReconID 7 a credit note from
                            // reconciliation 5 is skipped unless it is a reversal.
                            if (reportdata.Transactions[i].ReconID == pReconID || reportdata.Transactions[i].IsReversal)
                            {
                                // A GL code is marked as evaluated only when a matching
                                // credit-note transaction is reached. A code whose earlier
                                // transactions fail the tests can therefore still be picked up by
                                // a later credit note.
                                if (reportdata.Transactions[i].ExpenseTypeID == (int)Enums.ExpenseTypes.CreditNote &&
                                    !glcodesEvaluated.Contains(reportdata.Transactions[i].GLCode))
                                {
                                    glcodesEvaluated.Add(reportdata.Transactions[i].GLCode);
                                    for (var i_tax = 0; i_tax < TaxPercentages.Count; i_tax++)
                                    {
                                        decimal credit = 0, debit = 0, amount = 0, taxAmount = 0;

                                        // Unlike the other sections, this getBalances overload
                                        // takes the GL code and rate and selects from reportdata
                                        // itself, so selection and summing happen in one call. The
                                        // two true flags are passed by position to that overload.
                                        getBalances(reportdata.Transactions[i].GLCode, TaxPercentages[i_tax],
                                            out amount, out taxAmount, true, true, out credit, out debit,
                                            reportdata, pReconID);

                                        if (amount != 0 || credit != 0 || debit != 0)
                                        {
                                            invalue_bal += amount;
                                            taxvalue_bal += taxAmount;

                                            row = new TrailBalanceRow();
                                            row.Debtor = reportdata.Balances.Debtor;
                                            row.FontBold = false;
                                            // The Tag carries only the GL code and rate;
                                            // ExcludeOthers, IsExpense and the payment flags are
                                            // not set for credit-note rows.
                                            row.Tag = new TagStruct()
                                            {
                                                GLCode = reportdata.Transactions[i].GLCode,
                                                TaxPercentage = TaxPercentages[i_tax]
                                            };
                                            row.GLCode = reportdata.Transactions[i].GLCode;
                                            row.GLDescription = reportdata.Transactions[i].GLDescription;
                                            row.Folio = string.Empty;
                                            row.EffectiveDate = string.Empty;
                                            row.BankDate = string.Empty;
                                            row.CaptureDate = string.Empty;
                                            row.ExclTax = formatStringForDayEnd(amount - taxAmount);
                                            row.Tax = formatStringForDayEnd(taxAmount);
                                            row.InclTax = formatStringForDayEnd(amount);
                                            row.TaxPercentage =
                                                formatStringForDayEnd(Convert.ToDecimal(TaxPercentages[i_tax]));
                                            row.TrailBalanceDR = formatStringForDayEnd(debit);
                                            row.TrailBalanceCR = formatStringForDayEnd(credit);
                                            sectionDR += debit;
                                            sectionCR += credit;
                                            sectionRows.Add(row);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The buffer is copied only when at least one credit-note row follows the
                    // header, that is when the count is above 1. Otherwise the lone header is
                    // dropped.
                    if (sectionRows.Count > 1)
                        foreach (var t in sectionRows)
                            TrailBalanceRows.Add(t);

                    // Emptied so the Deposits sub-section starts with a clean buffer.
                    sectionRows.Clear();
                }

                if (incTotalCurrentRow.Count > 2)
                    foreach (var t in incTotalCurrentRow)
                        TrailBalanceRows.Add(t);

                incTotalCurrentRow.Clear();

                // Expense and credit-note amounts go into the same revenue totals as sales, so
                // Total Revenue is the sum of both parts; for example, sales 345 and expenses 50
                // give 395.
                salesTotal += invalue_bal;
                salesTaxTotal += taxvalue_bal;

                // Total Expenses follows the same rule as Total Sales: it is shown only when the
                // amount, debit or credit is non-zero.
                if (invalue_bal != 0 || sectionDR != 0 || sectionCR != 0)
                {
                    row = new TrailBalanceRow();
                    row.Debtor = "Total";
                    row.Tag = new TagStruct() { GLCode = "Total Expenses" };
                    row.FontBold = true;
                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;
                    row.ExclTax = formatStringForDayEnd(invalue_bal - taxvalue_bal);
                    row.Tax = formatStringForDayEnd(taxvalue_bal);
                    row.InclTax = formatStringForDayEnd(invalue_bal);
                    row.TaxPercentage = string.Empty; //Master Total no tax %.
                    row.TrailBalanceDR = formatStringForDayEnd(sectionDR);
                    row.TrailBalanceCR = formatStringForDayEnd(sectionCR);
                    TrailBalanceRows.Add(row);
                }

                // Expense DR/CR join the overall totals, then the section sums are cleared for the
                // payment sub-sections.
                totalDR += sectionDR;
                totalCR += sectionCR;

                sectionCR = 0;
                sectionDR = 0;

                //Blank.
                row = new TrailBalanceRow();
                row.GLCode = string.Empty;
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                //Total Revenue.
                row = new TrailBalanceRow();
                // Total Revenue shows the combined sales-and-expense amounts and the DR/CR of all
                // sections up to this point.
                row.Debtor = "Total Revenue";
                row.Tag = new TagStruct() { GLCode = "Total Revenue" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = formatStringForDayEnd(salesTotal - salesTaxTotal);
                row.Tax = formatStringForDayEnd(salesTaxTotal);
                row.InclTax = formatStringForDayEnd(salesTotal);
                row.TaxPercentage = string.Empty;
                row.TrailBalanceDR = formatStringForDayEnd(totalDR);
                row.TrailBalanceCR = formatStringForDayEnd(totalCR);
                TrailBalanceRows.Add(row);

                // grandTotal receives the revenue amount here and the payment amount after the
                // payment sections.
                grandTotal += salesTotal;

                //Blank.
                row = new TrailBalanceRow();
                row.GLCode = string.Empty;
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                //Payments.
                decimal pay_bal = 0;

                // The Payments header goes straight into the row list, while its two sub-sections
                // below are buffered and may be dropped.
                row = new TrailBalanceRow();
                row.FontBold = true;
                row.Debtor = "Payments";
                row.Tag = new TagStruct() { GLCode = "Payments" };
                TrailBalanceRows.Add(row);

                // These collect the debits and credits of both payment sub-sections for the Total
                // Payments row.
                decimal paymentsDR = 0, paymentsCR = 0;

                // The Deposits header starts the buffered sub-section.
                row = new TrailBalanceRow();
                row.Debtor = "Deposits";
                row.Tag = new TagStruct() { GLCode = "Deposits Received" };
                row.FontBold = true;
                sectionRows.Add(row);
                invalue_bal = 0;

                glcodesEvaluated = new List<string>();

                // finvalue_bal collects this sub-section's payment amounts, which later flow into
                // pay_bal.
                invalue_bal = 0;
                taxvalue_bal = 0;
                finvalue_bal = 0;

                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    for (int i = 0; i < reportdata.Transactions.Count; i++)
                    {
                        if (!glcodesEvaluated.Contains(reportdata.Transactions[i].GLCode))
                        {
                            // Deposit rows use the venue's PastelDepositCode as debtor when a
                            // venue is active and the code is non-empty; otherwise they use the
                            // balances' debtor.
                            string debtor = reportdata.Balances.Debtor;
                            if (activeVenue != null && !string.IsNullOrEmpty(activeVenue.PastelDepositCode))
                                debtor = activeVenue.PastelDepositCode;

                            glcodesEvaluated.Add(reportdata.Transactions[i].GLCode);
                            // Payments are grouped by GL code only, with no tax-rate loop. The
                            // true flag and the (0, 0) key/value pair are passed to
                            // getPaymentTransactions as they stand.
                            List<Structs.AccountingTransStruct> payment_transactions = getPaymentTransactions(
                                reportdata.Transactions[i].GLCode, true,
                                new KeyValuePair<int, double>(0, 0), reportdata, pReconID);

                            decimal credit = 0,
                                debit = 0,
                                taxAmount = 0,
                                amount = 0;
                            getBalances(payment_transactions, out amount, out taxAmount, out credit, out debit);

                            if (amount != 0 || credit != 0 || debit != 0)
                            {
                                // For CloseAndPost, a set AdjustNegativeAmount on the GL code's
                                // first transaction flips the sign of the amount; for example, 200
                                // becomes -200. This changes only finvalue_bal, and through it
                                // pay_bal and the grand total; the debit and credit columns keep
                                // the values getBalances returned.
                                if(AccountingType == Enums.ReportAccountingType.CloseAndPost)
                                    if(reportdata.Transactions[i].AdjustNegativeAmount){
                                        amount = amount * -1;
                                    }

                                finvalue_bal += amount;
                                row = new TrailBalanceRow();
                                row.Debtor = debtor;
                                row.FontBold = false;
                                row.Tag = new TagStruct()
                                {
                                    GLCode = reportdata.Transactions[i].GLCode,
                                    IsDeposit = true,
                                    IsPayment = true
                                };
                                // The GL code and description are assigned and then replaced by
                                // empty strings, so deposit rows show no GL columns; the code
                                // remains available in the Tag.
                                row.GLCode = reportdata.Transactions[i].GLCode;
                                row.GLDescription = reportdata.Transactions[i].GLDescription;
                                row.GLCode = string.Empty;
                                row.GLDescription = string.Empty;
                                row.Folio = string.Empty;
                                row.EffectiveDate = string.Empty;
                                row.BankDate = string.Empty;
                                row.CaptureDate = string.Empty;
                                // Payment rows leave the tax columns empty and show only DR and
                                // CR.
                                row.ExclTax = string.Empty;
                                row.Tax = string.Empty;
                                row.InclTax = string.Empty;
                                row.TaxPercentage = string.Empty;
                                row.TrailBalanceDR = formatStringForDayEnd(debit);
                                row.TrailBalanceCR = formatStringForDayEnd(credit);
                                sectionDR += debit;
                                sectionCR += credit;
                                sectionRows.Add(row);
                            }
                        }
                    }


                // The Deposits total is always built, but it is shown only together with its
                // sub-section, as decided by the count check below.
                row = new TrailBalanceRow();
                row.Debtor = "Total";
                row.Tag = new TagStruct() { GLCode = "Total Deposits" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = string.Empty;
                row.Tax = string.Empty;
                row.InclTax = string.Empty;
                row.TaxPercentage = string.Empty;
                row.TrailBalanceDR = formatStringForDayEnd(sectionDR);
                row.TrailBalanceCR = formatStringForDayEnd(sectionCR);
                sectionRows.Add(row);

                // The sub-section's sums go into both the overall totals and the payments totals.
                totalDR += sectionDR;
                totalCR += sectionCR;

                paymentsDR += sectionDR;
                paymentsCR += sectionCR;

                sectionCR = 0;
                sectionDR = 0;
                // Adds this sub-section's (possibly sign-flipped) amounts to the payments amount
                // used by the grand total.
                pay_bal += finvalue_bal;

                // A count above two means a header, at least one deposit row and the total. With
                // no deposits the whole sub-section, total included, is dropped; its sums were
                // zero in that case, so no total is affected.
                if (sectionRows.Count > 2)
                    for (int i = 0; i < sectionRows.Count; i++)
                        TrailBalanceRows.Add(sectionRows[i]);

                sectionRows.Clear();

                // The Other Payments header starts the second buffered payment sub-section.
                row = new TrailBalanceRow();
                row.Debtor = "Other Payments";
                row.Tag = new TagStruct() { GLCode = "Other Payments Received" };
                row.FontBold = true;
                sectionRows.Add(row);
                glcodesEvaluated = new List<string>();

                invalue_bal = 0;
                taxvalue_bal = 0;
                finvalue_bal = 0;

                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    for (int i = 0; i < reportdata.Transactions.Count; i++)
                    {
                        if (!glcodesEvaluated.Contains(reportdata.Transactions[i].GLCode))
                        {
                            glcodesEvaluated.Add(reportdata.Transactions[i].GLCode);
                            // The false flag asks getPaymentTransactions for the non-deposit
                            // payments of this GL code.
                            List<Structs.AccountingTransStruct> payment_transactions =
                                getPaymentTransactions(reportdata.Transactions[i].GLCode, false, new KeyValuePair<int, double>(0, 0),
                                reportdata, pReconID);

                            decimal credit = 0,
                                debit = 0,
                                taxAmount = 0,
                                amount = 0;
                            getBalances(payment_transactions, out amount, out taxAmount, out credit, out debit);

                            if (amount != 0 || credit != 0 || debit != 0)
                            {
                                // Same CloseAndPost sign flip as for deposits, again driven by the
                                // GL code's first transaction.
                                if (AccountingType == Enums.ReportAccountingType.CloseAndPost)
                                    if (reportdata.Transactions[i].AdjustNegativeAmount)
                                    {
                                        amount = amount * -1;
                                    }

                                finvalue_bal += amount;
                                row = new TrailBalanceRow();
                                // Other payments always use the balances' debtor, unlike deposits.
                                row.Debtor = reportdata.Balances.Debtor;
                                row.FontBold = false;
                                row.Tag = new TagStruct()
                                {
                                    GLCode = reportdata.Transactions[i].GLCode,
                                    IsDeposit = false,
                                    IsPayment = true
                                };
                                // Unlike deposit rows, these rows keep their GL code and
                                // description.
                                row.GLCode = reportdata.Transactions[i].GLCode;
                                row.GLDescription = reportdata.Transactions[i].GLDescription;
                                row.Folio = string.Empty;
                                row.EffectiveDate = string.Empty;
                                row.BankDate = string.Empty;
                                row.CaptureDate = string.Empty;
                                row.ExclTax = string.Empty;
                                row.Tax = string.Empty;
                                row.InclTax = string.Empty;
                                row.TaxPercentage = string.Empty;
                                row.TrailBalanceDR = formatStringForDayEnd(debit);
                                row.TrailBalanceCR = formatStringForDayEnd(credit);
                                sectionDR += debit;
                                sectionCR += credit;
                                sectionRows.Add(row);
                            }
                        }
                    }


                // The Other Payments total is always built and shown only with its sub-section.
                row = new TrailBalanceRow();
                row.Debtor = "Total";
                row.Tag = new TagStruct() { GLCode = "Total Other Payments" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = string.Empty;
                row.Tax = string.Empty;
                row.InclTax = string.Empty;
                row.TaxPercentage = string.Empty;
                row.TrailBalanceDR = formatStringForDayEnd(sectionDR);
                row.TrailBalanceCR = formatStringForDayEnd(sectionCR);
                sectionRows.Add(row);

                totalDR += sectionDR;
                totalCR += sectionCR;

                paymentsDR += sectionDR;
                paymentsCR += sectionCR;

                sectionCR = 0;
                sectionDR = 0;

                pay_bal += finvalue_bal;
                // Same rule as for deposits: the sub-section, including its total, appears only
                // when it has at least one detail row.
                if (sectionRows.Count > 2)
                {
                    if (incTotalCurrentRow.Count > 1)
                    {
                        row = new TrailBalanceRow();
                        row.GLCode = string.Empty;
                        row.FontBold = true;
                        TrailBalanceRows.Add(row);
                    }

                    foreach (TrailBalanceRow t in sectionRows)
                        TrailBalanceRows.Add(t);
                }

                sectionRows.Clear();

                // Total Payments is always shown. When both sub-sections were dropped, it shows
                // zero DR and CR.
                row = new TrailBalanceRow();
                row.Debtor = "Total Payments";
                row.Tag = new TagStruct() { GLCode = "Total Payments" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = string.Empty;
                row.Tax = string.Empty;
                row.InclTax = string.Empty;
                row.TaxPercentage = string.Empty;
                row.TrailBalanceDR = formatStringForDayEnd(paymentsDR);
                row.TrailBalanceCR = formatStringForDayEnd(paymentsCR);
                TrailBalanceRows.Add(row);

                // The grand total amount is the revenue amount plus the payments amount, after any
                // CloseAndPost sign flips.
                grandTotal += pay_bal;

                if (incTotalCurrentRow.Count > 2)
                    foreach (TrailBalanceRow t in incTotalCurrentRow)
                        TrailBalanceRows.Add(t);

                incTotalCurrentRow.Clear();

                //Totals.
                row = new TrailBalanceRow();
                row.GLCode = string.Empty;
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                // Totals repeats the revenue amounts, but its DR/CR now also include both payment
                // sub-sections.
                row = new TrailBalanceRow();
                row.Debtor = "Totals";
                row.Tag = new TagStruct() { GLCode = "Totals" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = formatStringForDayEnd(salesTotal - salesTaxTotal);
                row.Tax = formatStringForDayEnd(salesTaxTotal);
                row.InclTax = formatStringForDayEnd(salesTotal);
                row.TaxPercentage = string.Empty; //Master Total no tax %.
                row.TrailBalanceDR = formatStringForDayEnd(totalDR);
                row.TrailBalanceCR = formatStringForDayEnd(totalCR);
                TrailBalanceRows.Add(row);

                row = new TrailBalanceRow();
                row.GLCode = string.Empty;
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                //Ledger Movement.
                sectionCR = 0;
                // The three ledger rows add into these sums, which feed the ledger Total row and
                // the grand total.
                sectionDR = 0;

                row = new TrailBalanceRow();
                row.Debtor = "Ledger Movement";
                row.Tag = new TagStruct() { GLCode = "Ledger Movement" };
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                //Deposit ledger.
                decimal ledgerAmount = 0, ledgerTax = 0;

                // The deposit ledger looks only at transactions with a positive ReconID or the -2
                // id, and only at payments (PaymentTypeID above 0).
                for (int i = 0; i < reportdata.Transactions.Count; i++)
                {
                    if (reportdata.Transactions[i].ReconID > 0 || reportdata.Transactions[i].ReconID == -2)
                    if (reportdata.Transactions[i].PaymentTypeID > 0)
                    {
                        // The applied test runs first, so a transaction that both tests accept
                        // counts as applied. Applied deposits reduce the ledger and their
                        // reversals increase it; for example, 1000 received and 400 applied give
                        // 600.
                        if (TransIsDepositApplied(reportdata.Transactions[i], pReconID, reportdata.Balances.CloseDate, reportdata.Balances.PrevCloseDate))
                        {
                            ledgerAmount += ((!reportdata.Transactions[i].IsReversal) ? (decimal)-1 : 1) * reportdata.Transactions[i].Amount;
                            ledgerTax += ((!reportdata.Transactions[i].IsReversal) ? (decimal)-1 : 1) * reportdata.Transactions[i].TaxAmount;
                        }
                        else if (TransIsDepositReceived(reportdata.Transactions[i], pReconID, reportdata.Balances.CloseDate, reportdata.Balances.PrevCloseDate))
                        {
                            // Deposits received add their amount and tax.
                            ledgerAmount += reportdata.Transactions[i].Amount;
                            ledgerTax += reportdata.Transactions[i].TaxAmount;
                        }
                    }
                }

                // The tax columns show the signed ledger sums before the DR/CR sign flip below.
                row = new TrailBalanceRow();
                row.Debtor = "Deposit Ledger";
                row.Tag = new TagStruct() { GLCode = "Deposit Ledger" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = formatStringForDayEnd(ledgerAmount - ledgerTax);
                row.Tax = formatStringForDayEnd(ledgerTax);
                row.InclTax = formatStringForDayEnd(ledgerAmount);
                row.TaxPercentage = string.Empty;

                // Sign handling shared by all three ledger rows: a positive sum is negated into DR
                // and sectionDR, while zero or a negative sum is made positive into CR. For
                // example, 600 shows DR -600, -250 shows CR 250 and 0 shows CR 0.
                if (ledgerAmount <= 0)
                {
                    row.TrailBalanceDR = string.Empty;
                    ledgerAmount = -1 * ledgerAmount;
                    sectionCR += ledgerAmount;
                    row.TrailBalanceCR = formatStringForDayEnd(ledgerAmount);
                }
                else
                {
                    ledgerAmount = -1 * ledgerAmount;
                    sectionDR += ledgerAmount;
                    row.TrailBalanceDR = formatStringForDayEnd(ledgerAmount);
                }

                TrailBalanceRows.Add(row);
                // The movement handed back is the value after the flip, for example -600 or 250.
                depMovement = ledgerAmount; 

                // Cleared so the guest ledger starts from zero.
                ledgerAmount = 0;
                ledgerTax = 0;

                //Inhouse Ledger.
                for (int i = 0; i < reportdata.Transactions.Count; i++)
                {
                    // Transactions that TransIsDebtor accepts with true are left out of the guest
                    // ledger; the AR ledger loop below handles them.
                    if (TransIsDebtor(reportdata.Transactions[i], true, pReconID))
                        continue;

                    // Transactions from the deposits ledger are skipped unless TransIsDebtor
                    // accepts them with false.
                    if(IsFromDepositsLedger(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate))
                        if(!TransIsDebtor(reportdata.Transactions[i], false, pReconID))
                            continue;

                    // The else-if chain gives each transaction at most one category, tested in
                    // this order, and the first match wins. Transfers to debtors are subtracted (a
                    // 300 transfer lowers the sum by 300); every other category adds.
                    if (transTransfToDebtorsAR(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate))
                    {
                        ledgerAmount += (-1 * reportdata.Transactions[i].Amount);
                        ledgerTax += (-1 * reportdata.Transactions[i].TaxAmount);
                    }
                    else if (transIsSales(reportdata.Transactions[i]) && TransIsInHouse(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate))
                    {
                        // Sales transactions count when TransIsInHouse accepts them.
                        ledgerAmount += reportdata.Transactions[i].Amount;
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                    else if(isExpenses(reportdata.Transactions[i]) && !TransIsRefund(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate) && 
                        TransIsInHouse(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate))
                    {
                        // In-house expenses count unless they are refunds; refunds fall through to
                        // the last branch instead.
                        ledgerAmount += reportdata.Transactions[i].Amount;
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                    else if (TransIsDepositApplied(reportdata.Transactions[i], pReconID, reportdata.Balances.CloseDate, reportdata.Balances.PrevCloseDate) &&
                            !IsFromDepositsLedger(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate) &&
                            !transTransfToDebtorsAR(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate) &&
                            !reportdata.Transactions[i].IsReversal)
                    {
                        // Applied deposits count here only if they are not from the deposits
                        // ledger, not transferred to debtors and not reversals.
                        ledgerAmount += reportdata.Transactions[i].Amount; 
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                    else if (CheckPayment(reportdata.Transactions[i], false, pReconID, reportdata.Balances.CloseDate, reportdata.Balances.PrevCloseDate))
                    {
                        // Payments that CheckPayment accepts with the false flag add their amount
                        // and tax.
                        ledgerAmount += reportdata.Transactions[i].Amount;
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                    else if(TransIsRefund(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate))
                    {
                        // Refunds reach this branch only when none of the earlier tests matched.
                        ledgerAmount += reportdata.Transactions[i].Amount;
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                }

                // The guest ledger row uses the same layout and sign rule as the deposit ledger.
                row = new TrailBalanceRow();
                row.Debtor = "Guest Ledger";
                row.Tag = new TagStruct() { GLCode = "Guest Ledger" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = formatStringForDayEnd(ledgerAmount - ledgerTax);
                row.Tax = formatStringForDayEnd(ledgerTax);
                row.InclTax = formatStringForDayEnd(ledgerAmount);
                row.TaxPercentage = string.Empty;

                if (ledgerAmount <= 0)
                {
                    row.TrailBalanceDR = string.Empty;
                    ledgerAmount = ledgerAmount * -1;
                    sectionCR += ledgerAmount;
                    row.TrailBalanceCR = formatStringForDayEnd(ledgerAmount);
                }
                else
                {
                    ledgerAmount = -1 * ledgerAmount;
                    sectionDR += ledgerAmount;
                    row.TrailBalanceDR = formatStringForDayEnd(ledgerAmount);
                }

                TrailBalanceRows.Add(row);
                // The guest movement is also the value after the DR/CR sign flip.
                inhMovement = ledgerAmount;

                ledgerAmount = 0;
                ledgerTax = 0;

                //Debtor Ledger.
                for (int i = 0; i < reportdata.Transactions.Count; i++)
                {
                    if (reportdata.Transactions[i].ReconID > pReconID)
                        continue;

                    // AR ledger: the first matching test wins, and every match adds its amount and
                    // tax.
                    if (TransIsDebtor(reportdata.Transactions[i], false, pReconID))
                    {
                        ledgerAmount += reportdata.Transactions[i].Amount;
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                    else if (TransIsDebtor(reportdata.Transactions[i], true, pReconID) && !TransIsDepositReceived(reportdata.Transactions[i], pReconID, reportdata.Balances.CloseDate, reportdata.Balances.PrevCloseDate))
                    {
                        // Debtor transactions accepted with the true flag count unless they are
                        // deposits received.
                        ledgerAmount += reportdata.Transactions[i].Amount;
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                    else if (IsFromDepositsLedger(reportdata.Transactions[i], pReconID, reportdata.Balances.PrevCloseDate, reportdata.Balances.CloseDate))
                    {
                        // Transactions from the deposits ledger that the two debtor tests did not
                        // accept are counted here.
                        ledgerAmount += reportdata.Transactions[i].Amount;
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                    else if (reportdata.Transactions[i].PaymentTypeID > 0 &&
                         reportdata.Transactions[i].IsReversal && !TransIsDepositApplied(reportdata.Transactions[i], pReconID, reportdata.Balances.CloseDate, reportdata.Balances.PrevCloseDate) &&
                         TransIsDebtor(reportdata.Transactions[i], false, pReconID))
                    {
                        ledgerAmount += reportdata.Transactions[i].Amount;
                        ledgerTax += reportdata.Transactions[i].TaxAmount;
                    }
                }

                row = new TrailBalanceRow();
                row.Debtor = "AR Ledger";
                row.Tag = new TagStruct() { GLCode = "AR Ledger" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = formatStringForDayEnd(ledgerAmount - ledgerTax);
                row.Tax = formatStringForDayEnd(ledgerTax);
                row.InclTax = formatStringForDayEnd(ledgerAmount);
                row.TaxPercentage = string.Empty;

                if (ledgerAmount <= 0)
                {
                    row.TrailBalanceDR = string.Empty;
                    ledgerAmount = ledgerAmount * -1;
                    sectionCR += ledgerAmount;
                    row.TrailBalanceCR = formatStringForDayEnd(ledgerAmount);
                }
                else
                {
                    ledgerAmount = -1 * ledgerAmount;
                    sectionDR += ledgerAmount;
                    row.TrailBalanceDR = formatStringForDayEnd(ledgerAmount);
                }

                TrailBalanceRows.Add(row);
                // The AR movement is the value after the DR/CR sign flip.
                debMovement = ledgerAmount;

                // This Total row covers only the three ledger rows' DR and CR.
                row = new TrailBalanceRow();
                row.Debtor = "Total";
                row.Tag = new TagStruct() { GLCode = "Total" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = string.Empty;
                row.Tax = string.Empty;
                row.InclTax = string.Empty;
                row.TaxPercentage = string.Empty;
                row.TrailBalanceDR = formatStringForDayEnd(sectionDR);
                row.TrailBalanceCR = formatStringForDayEnd(sectionCR);
                TrailBalanceRows.Add(row);

                //Blank.
                row = new TrailBalanceRow();
                row.GLCode = string.Empty;
                row.FontBold = true;
                TrailBalanceRows.Add(row);

                //Totals.
                row = new TrailBalanceRow();
                // Grand Total adds the ledger sums to the DR/CR of every earlier section; its
                // amount column holds only the revenue-plus-payments amount.
                row.Debtor = "Grand Total";
                row.Tag = new TagStruct() { GLCode = "Grand Total" };
                row.FontBold = true;
                row.GLCode = string.Empty;
                row.GLDescription = string.Empty;
                row.Folio = string.Empty;
                row.EffectiveDate = string.Empty;
                row.BankDate = string.Empty;
                row.CaptureDate = string.Empty;
                row.ExclTax = string.Empty;
                row.Tax = string.Empty;
                row.InclTax = formatStringForDayEnd(grandTotal);
                row.TaxPercentage = string.Empty; //Grand Total no tax %.
                row.TrailBalanceDR = formatStringForDayEnd(sectionDR + totalDR);
                row.TrailBalanceCR = formatStringForDayEnd(sectionCR + totalCR);
                TrailBalanceRows.Add(row);

                // The report balances when total credits equal the negated total debits, with
                // exact decimal equality and no tolerance; for example, CR 1500 and DR -1500 give
                // true.
                pBalancing = (sectionCR + totalCR) == (-1 * (sectionDR + totalDR));

            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Returns the rows together with the labels and the report data, whose transaction
            // list the ReconID filter has already shortened in place.
            if (TrailBalanceRows.Count > 0)
                return new TrailBalanceModel
                {
                    Labels = labels,
                    Rows = TrailBalanceRows,
                    Reportdata = reportdata
                };

            return new TrailBalanceModel
            {
                Labels = labels,
                Rows = TrailBalanceRows,
                Reportdata = reportdata,
                ErrorMessage = "No data to display"
            };
        }

        #endregion
    }
}
