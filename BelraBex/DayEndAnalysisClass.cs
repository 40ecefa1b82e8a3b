/*
 * Builds the header labels and the ordered row list for an accounting summary export from one
 * AccountingExportStruct. The sections are sales, levies, expenses with credit notes, payments, an
 * extra block for close-and-post runs, and supplier GRV totals. A single static method walks
 * ReportData.Transactions several times, once per section, and for each distinct GL code asks a
 * balance helper in the same partial class for amounts split by tax pair. Each section is staged
 * in a temporary list and copied into the output only when it holds more than its heading and
 * total rows. Running decimal totals feed the section totals, Total Revenue and, for
 * close-and-post, Grand Total, and every number reaches a row as a string through
 * formatStringForDayEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using BelraBex.Base;
using BelraBex.BaseClasses;
using DatabaseHandlers;
using Structs.Utils;
using System.Security.Cryptography;
using DatabaseHandlers.Platys;
using BelraBex.Properties;
using Structs.Struct;
using BelraBex.Structs;
using BelraBex.Enums;
using jsreport.Client;
using jsreport.Types;
using Enums.Utilities;
using Newtonsoft.Json;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Returns labels plus ordered rows. Outside close-and-post, pReconID selects which
        /// transactions count, and AccountingType switches the filters, the sign handling and which
        /// sections appear. When neither Transactions nor GRVInvoices has items, Rows is an empty
        /// list and only the labels are filled.
        /// </summary>
        public static AccountingSummaryExportModel AccountingSummaryExportPrintReport(AccountingExportStruct ReportData, int pReconID, ReportAccountingType AccountingType)
        {
            try
            {
                // Output rows in display order. Each section appends here in sequence, so the
                // order of the blocks below is the order printed.
                var Data = new List<AccountingSummaryExportRow>();

                var labels = new AccountingSummaryExportLabel();
                // Opening and closing balances go through formatStringForDayEnd, the same
                // formatter used for every amount cell in the rows.
                labels.OpenBalanceLabel = formatStringForDayEnd(ReportData.Balances.OpeningBalance);
                labels.CloseBalanceLabel = formatStringForDayEnd(ReportData.Balances.ClosingBalance);
                // The custom format gives day, abbreviated month name and four-digit year. The
                // month name follows the current culture of the running thread.
                labels.CloseDateLabel = ReportData.Balances.CloseDate.ToString("dd MMM yyyy");
                var tPID = pReconID;
                // Only for a day-end run is a recon ID of -2 shown as 0. For example, DayEnd with
                // -2 prints "0", DayEnd with 5 prints "5", and CloseAndPost with -2 prints "-2".
                // pReconID itself is unchanged and is what the filters below compare against.
                if ((AccountingType == ReportAccountingType.DayEnd) && (tPID == -2)) tPID = 0;
                labels.CloseNoLabel = tPID.ToString();

                // Every row-building step sits inside this check, so a report with no transactions
                // and no GRV invoices goes straight to the return with an empty row list.
                if ((ReportData.Transactions != null && ReportData.Transactions.Count > 0) ||
                    (ReportData.GRVInvoices != null && ReportData.GRVInvoices.Count > 0))
                {
                    // Read once here and read again in the deposits loop if it was null there. A
                    // venue that is missing now can therefore still supply the deposit debtor code
                    // later in the run.
                    var tCurVenue = GarletorCache.ActiveVenue;
                    // Distinct (TaxID, TaxPercentage) pairs in first-seen order. Each section loop
                    // calls its balance helper once per pair, so one GL code can yield one row per
                    // tax rate.
                    var mTaxes = new List<KeyValuePair<int, double>>();
                    var mInvoices = new List<int>();

                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            // A pair is added only if no existing entry matches both key and
                            // percentage exactly. For transactions with pairs (1, 15), (1, 15),
                            // (2, 0) the list ends as [(1, 15), (2, 0)], and the same TaxID with
                            // two different percentages gives two entries.
                            if (!(from K in mTaxes
                                  where K.Key == ReportData.Transactions[i].TaxID && K.Value == ReportData.Transactions[i].TaxPercentage
                                  select K).Any())
                                mTaxes.Add(new KeyValuePair<int, double>(ReportData.Transactions[i].TaxID, ReportData.Transactions[i].TaxPercentage));

                            if (AccountingType == ReportAccountingType.CloseAndPost)
                            {
                                if ((ReportData.Transactions[i].InvoiceID > 0) && !(mInvoices.Contains(ReportData.Transactions[i].InvoiceID)))
                                    mInvoices.Add(ReportData.Transactions[i].InvoiceID);
                            }
                        }
                    }

                    // Guarantees at least one pair, (0, 0), so the per-tax loops still run once
                    // when no transaction supplied a pair, for example when only GRV invoices are
                    // present.
                    if (mTaxes.Count <= 0)
                        mTaxes.Add(new KeyValuePair<int, double>(0, 0));

                    // Staging buffer for the current section; it is copied into Data only if it
                    // holds more than its heading rows, so an empty section leaves no headings
                    // behind. mExpenseRow plays the same role for subsections that are later
                    // merged into mTempRow.
                    List<AccountingSummaryExportRow> mTempRow = new List<AccountingSummaryExportRow>();
                    List<AccountingSummaryExportRow> mExpenseRow = new List<AccountingSummaryExportRow>();
                    AccountingSummaryExportRow tRow = new AccountingSummaryExportRow();
                    TagStruct tTag = new TagStruct();

                    tTag.GLCode = string.Empty;
                    // The first staged row is a bold blank spacer with an empty GL tag. That
                    // spacer is why the Sales flush below needs more than two rows.
                    tRow.FontBold = true;

                    tRow.Tag = tTag;
                    mTempRow.Add(tRow);

                    // tTotalExcl and tTotalTax hold the running section totals. They are not reset
                    // between Sales and Levies, so the Total Sales row covers both; they are
                    // zeroed again before Expenses, Payments Made and Other.
                    decimal tTotalExcl = decimal.Zero;
                    decimal tTotalTax = decimal.Zero;
                    // Grand total for close-and-post runs: Total Revenue, then Total Payments and
                    // finally Total Other are added to it.
                    decimal tTotal = decimal.Zero;
                    // Collects the Sales, Levies and Expenses totals that make up the Total
                    // Revenue row.
                    decimal tRevenueExcl = decimal.Zero;
                    decimal tRevenueTax = decimal.Zero;

                    TagStruct tSalesTag = new TagStruct();

                    // GL codes already emitted in the current section. The balance helpers are
                    // called per GL code rather than per transaction, so a later transaction with
                    // the same code is skipped. Each section gets a fresh list, so the same code
                    // can appear in several sections.
                    List<string> tGLAdded = new List<string>();

                    decimal tExcl = decimal.Zero;
                    decimal tTax = decimal.Zero;
                    // Credit amount for payment-style rows. It stays at zero until the deposits
                    // section reassigns it.
                    decimal tCredit = decimal.Zero;

                    // Bold "Sales" heading row. Its tag GLCode holds the text "Sales" rather than
                    // a real GL code, as with every other heading and total row.
                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Sales";
                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Sales";
                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    mTempRow.Add(tRow);

                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            // A transaction opens a sales GL code only if isSales accepts it for
                            // this recon and accounting type, its ReturnedDate passes
                            // isDateMinValue, and the code is not yet in this section. The code is
                            // recorded only when all three conditions hold.
                            if ((isSales(ReportData.Transactions[i], pReconID, AccountingType)) &&
                                (isDateMinValue(ReportData.Transactions[i].ReturnedDate)) &&
                                !(tGLAdded.Contains(ReportData.Transactions[i].GLCode)))
                            {
                                tGLAdded.Add(ReportData.Transactions[i].GLCode);
                                // One helper call per tax pair. With pairs (1, 15) and (2, 0), a
                                // GL code gets up to two rows, and a pair whose returned tExcl is
                                // zero adds no row.
                                for (int j = 0; j < mTaxes.Count; j++)
                                {
                                    tExcl = decimal.Zero;
                                    tTax = decimal.Zero;
                                    // The helper fills tExcl and tTax through out parameters. The
                                    // reset just above keeps each pair's values separate, and the
                                    // rows below treat tExcl as the tax-inclusive amount.
                                    getSalesBalances(ReportData.Transactions[i].GLCode, mTaxes[j], out tExcl, out tTax, ReportData, AccountingType, pReconID, false);

                                    if (tExcl != decimal.Zero)
                                    {
                                        // For close-and-post only, a set AdjustNegativeAmount flag
                                        // flips both amounts before they reach the totals. The
                                        // flag read is the one on the transaction that first
                                        // introduced the GL code; later transactions with that
                                        // code are not consulted.
                                        if ((AccountingType == ReportAccountingType.CloseAndPost) && (ReportData.Transactions[i].AdjustNegativeAmount))
                                        {
                                            tExcl *= (decimal)(-1);
                                            tTax *= (decimal)(-1);
                                        }

                                        tTotalExcl += tExcl;
                                        tTotalTax += tTax;

                                        tRow = new AccountingSummaryExportRow();
                                        // Every detail row shows the balance debtor prefixed with
                                        // "+ ", with the GL code and description in their own
                                        // columns.
                                        tRow.Debtor = "+ " + ReportData.Balances.Debtor;
                                        tSalesTag = new TagStruct();
                                        tSalesTag.TaxPercentage = mTaxes[j].Value;
                                        tSalesTag.TaxID = mTaxes[j].Key;
                                        // Detail rows in Sales, Levies and Expenses set
                                        // ExcludeOthers to true, while the close-and-post Other
                                        // section sets it to false. IsSalesSection is set only in
                                        // this section.
                                        tSalesTag.ExcludeOthers = true;
                                        tSalesTag.IsExpense = (ReportData.Transactions[i].ExpenseTypeID > 0);
                                        tSalesTag.GLCode = ReportData.Transactions[i].GLCode;
                                        tSalesTag.IsSalesSection = true;
                                        tRow.Tag = tSalesTag;
                                        tRow.GLCode = ReportData.Transactions[i].GLCode;
                                        tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                        tRow.Folio = string.Empty;
                                        tRow.EffectiveDate = string.Empty;
                                        tRow.BankDate = string.Empty;
                                        tRow.CaptureDate = string.Empty;
                                        // The excl column is derived as inclusive minus tax. For
                                        // example, tExcl 115 with tTax 15 gives ExclTax 100, Tax
                                        // 15 and InclTax 115.
                                        tRow.ExclTax = formatStringForDayEnd(tExcl - tTax);
                                        tRow.Tax = formatStringForDayEnd(tTax);
                                        tRow.InclTax = formatStringForDayEnd(tExcl);
                                        // The pair's double percentage is converted to decimal so
                                        // it can use the same formatter as the amounts.
                                        tRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(mTaxes[j].Value));
                                        tRow.FontBold = false;
                                        mTempRow.Add(tRow);
                                    }
                                }
                            }
                        }
                    }

                    // More than two rows means the spacer and the Sales heading plus at least one
                    // detail row. Otherwise the whole Sales block, heading included, is dropped.
                    if (mTempRow.Count > 2)
                    {
                        for (int i = 0; i < mTempRow.Count; i++)
                            Data.Add(mTempRow[i]);
                    }

                    // The Levies buffer has no leading spacer, so its flush threshold below only
                    // has to clear one heading row.
                    mTempRow = new List<AccountingSummaryExportRow>();

                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Levies";
                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Levies";
                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    mTempRow.Add(tRow);

                    tGLAdded = new List<string>();

                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            // Transaction filter shared by most later sections. A close-and-post
                            // run takes every transaction; other runs take those whose ReconID
                            // equals pReconID or that are reversals.
                            if ((AccountingType == ReportAccountingType.CloseAndPost) || (ReportData.Transactions[i].ReconID == pReconID) || (ReportData.Transactions[i].IsReversal))
                            {
                                // A levy candidate must not be returned and must not carry a
                                // payment type.
                                if ((isDateMinValue(ReportData.Transactions[i].ReturnedDate)) &&
                                    (ReportData.Transactions[i].PaymentTypeID <= 0))
                                {
                                    // Combined with the next check, both accounting types end up
                                    // requiring ExpenseTypeID <= 0. Close-and-post also drops GL
                                    // codes ending in " (Credit Note)", which other types keep.
                                    if ((AccountingType != ReportAccountingType.CloseAndPost) ||
                                        ((ReportData.Transactions[i].ExpenseTypeID <= 0 && !(ReportData.Transactions[i].GLCode.EndsWith(" (Credit Note)")))))
                                    {
                                        if (((AccountingType == ReportAccountingType.CloseAndPost) || (ReportData.Transactions[i].ExpenseTypeID <= 0)))
                                        {
                                            // Only transactions with a positive LevyID count as
                                            // levies. A code is recorded as seen only after it
                                            // passes every check above.
                                            if (ReportData.Transactions[i].LevyID > 0)
                                            {
                                                if (!(tGLAdded.Contains(ReportData.Transactions[i].GLCode)))
                                                {
                                                    tGLAdded.Add(ReportData.Transactions[i].GLCode);
                                                    for (int j = 0; j < mTaxes.Count; j++)
                                                    {
                                                        tExcl = decimal.Zero;
                                                        tTax = decimal.Zero;
                                                        // ExpenseTypeID is at most zero at this point, so
                                                        // the expense flag passed here is false. The two
                                                        // following flags are both true in this section.
                                                        getBalances(ReportData.Transactions[i].GLCode, mTaxes[j], out tExcl, out tTax, (ReportData.Transactions[i].ExpenseTypeID > 0), true, true, ReportData, AccountingType, pReconID);
                                                        if (tExcl != decimal.Zero)
                                                        {
                                                            if ((AccountingType == ReportAccountingType.CloseAndPost) && (ReportData.Transactions[i].AdjustNegativeAmount))
                                                            {
                                                                tExcl *= (decimal)(-1);
                                                                tTax *= (decimal)(-1);
                                                            }

                                                            tTotalExcl += tExcl;
                                                            tTotalTax += tTax;

                                                            tRow = new AccountingSummaryExportRow();
                                                            tRow.Debtor = "+ " + ReportData.Balances.Debtor;
                                                            tSalesTag = new TagStruct();
                                                            tSalesTag.TaxPercentage = mTaxes[j].Value;
                                                            tSalesTag.TaxID = mTaxes[j].Key;
                                                            tSalesTag.GLCode = ReportData.Transactions[i].GLCode;
                                                            tSalesTag.ExcludeOthers = true;
                                                            tSalesTag.IsExpense = (ReportData.Transactions[i].ExpenseTypeID > 0);
                                                            tRow.Tag = tSalesTag;
                                                            tRow.GLCode = ReportData.Transactions[i].GLCode;
                                                            tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                                            tRow.Folio = string.Empty;
                                                            tRow.EffectiveDate = string.Empty;
                                                            tRow.BankDate = string.Empty;
                                                            tRow.CaptureDate = string.Empty;
                                                            tRow.ExclTax = formatStringForDayEnd(tExcl - tTax);
                                                            tRow.Tax = formatStringForDayEnd(tTax);
                                                            tRow.InclTax = formatStringForDayEnd(tExcl);
                                                            tRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(mTaxes[j].Value));
                                                            tRow.FontBold = false;
                                                            mTempRow.Add(tRow);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Sales and Levies go into the revenue totals before tTotalExcl is reset for
                    // Expenses.
                    tRevenueExcl += tTotalExcl;
                    tRevenueTax += tTotalTax;

                    // Levies appear only if at least one detail row follows the heading.
                    if (mTempRow.Count > 1)
                    {
                        for (int i = 0; i < mTempRow.Count; i++)
                            Data.Add(mTempRow[i]);
                    }

                    mTempRow = new List<AccountingSummaryExportRow>();

                    // The Total row is added only when the combined Sales and Levies amount is
                    // nonzero. Rows that cancel each other out therefore leave no Total line.
                    if (tTotalExcl != decimal.Zero)
                    {
                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = "Total";

                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Total Sales";
                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        tRow.GLCode = string.Empty;
                        tRow.GLDescription = string.Empty;
                        tRow.Folio = string.Empty;
                        tRow.EffectiveDate = string.Empty;
                        tRow.BankDate = string.Empty;
                        tRow.CaptureDate = string.Empty;
                        tRow.ExclTax = formatStringForDayEnd(tTotalExcl - tTotalTax);
                        tRow.Tax = formatStringForDayEnd(tTotalTax);
                        tRow.InclTax = formatStringForDayEnd(tTotalExcl);
                        tRow.TaxPercentage = string.Empty;
                        tRow.TotalCredit = formatStringForDayEnd(tCredit);
                        Data.Add(tRow);
                    }

                    // The Expenses buffer again starts with a blank spacer and a heading, so it
                    // needs more than two rows to be printed.
                    tRow = new AccountingSummaryExportRow();
                    tTag = new TagStruct();
                    tRow.Debtor = string.Empty;
                    tTag.GLCode = string.Empty;
                    tRow.Tag = tTag;
                    tRow.FontBold = true;
                    mTempRow.Add(tRow);

                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Expenses";

                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Expenses";
                    tRow.FontBold = true;
                    tRow.Tag = tSalesTag;
                    mTempRow.Add(tRow);
                    tGLAdded = new List<string>();

                    // Zeroing here keeps the Sales and Levies figures out of the expense totals.
                    tTotalExcl = decimal.Zero;
                    tTotalTax = decimal.Zero;

                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            // Which transactions are expenses is decided entirely by isExpense,
                            // which receives the whole ReportData, the accounting type and the
                            // recon ID.
                            if ((isExpense(ReportData.Transactions[i], ReportData, AccountingType, pReconID)) &&
                                (!(tGLAdded.Contains(ReportData.Transactions[i].GLCode))))
                            {
                                tGLAdded.Add(ReportData.Transactions[i].GLCode);
                                for (int j = 0; j < mTaxes.Count; j++)
                                {
                                    tExcl = decimal.Zero;
                                    tTax = decimal.Zero;

                                    // Unlike getBalances, getExpenseBalances takes no section
                                    // flags. Its results are signed and formatted exactly like the
                                    // sales rows.
                                    getExpenseBalances(ReportData.Transactions[i].GLCode, mTaxes[j], out tExcl, out tTax, ReportData, AccountingType, pReconID);
                                    if (tExcl != decimal.Zero)
                                    {
                                        if ((AccountingType == ReportAccountingType.CloseAndPost) && (ReportData.Transactions[i].AdjustNegativeAmount))
                                        {
                                            tExcl *= (decimal)(-1);
                                            tTax *= (decimal)(-1);
                                        }

                                        tTotalExcl += tExcl;
                                        tTotalTax += tTax;

                                        tRow = new AccountingSummaryExportRow();
                                        tRow.Debtor = "+ " + ReportData.Balances.Debtor; ;
                                        tSalesTag = new TagStruct();
                                        tSalesTag.GLCode = ReportData.Transactions[i].GLCode;
                                        tSalesTag.ExcludeOthers = true;
                                        tSalesTag.IsExpense = (ReportData.Transactions[i].ExpenseTypeID > 0);
                                        tSalesTag.IsExpenseSection = true;
                                        tSalesTag.TaxPercentage = mTaxes[j].Value;
                                        tSalesTag.TaxID = mTaxes[j].Key;

                                        tRow.Tag = tSalesTag;
                                        tRow.GLCode = ReportData.Transactions[i].GLCode;
                                        tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                        tRow.Folio = string.Empty;
                                        tRow.EffectiveDate = string.Empty;
                                        tRow.BankDate = string.Empty;
                                        tRow.CaptureDate = string.Empty;
                                        tRow.ExclTax = formatStringForDayEnd(tExcl - tTax);
                                        tRow.Tax = formatStringForDayEnd(tTax);
                                        tRow.InclTax = formatStringForDayEnd(tExcl);
                                        tRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(mTaxes[j].Value));
                                        tRow.FontBold = false;
                                        mTempRow.Add(tRow);
                                    }
                                }
                            }
                        }
                    }

                    //Add the credit notes to the expenses
                    if (AccountingType != ReportAccountingType.CloseAndPost)
                    {
                        // Credit notes form a subsection in mExpenseRow with their own bold "C/N"
                        // heading, and are built only for runs other than close-and-post.
                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = "C/N";

                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Credit Notes";
                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        mExpenseRow.Add(tRow);
                        tGLAdded = new List<string>();

                        if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                        {
                            for (int i = 0; i < ReportData.Transactions.Count; i++)
                            {
                                // Inside this block the accounting type is never close-and-post,
                                // so only a ReconID match or the reversal flag admits a
                                // transaction.
                                if ((AccountingType == ReportAccountingType.CloseAndPost) || (ReportData.Transactions[i].ReconID == pReconID) || (ReportData.Transactions[i].IsReversal))
                                {
                                    // The expense type is compared with the integer value of
                                    // ExpenseTypes.CreditNote. Each matching GL code yields at
                                    // most one row per tax pair.
                                    if ((ReportData.Transactions[i].ExpenseTypeID == Convert.ToInt32(ExpenseTypes.CreditNote)) &&
                                    (!(tGLAdded.Contains(ReportData.Transactions[i].GLCode))))
                                    {
                                        tGLAdded.Add(ReportData.Transactions[i].GLCode);

                                        for (int j = 0; j < mTaxes.Count; j++)
                                        {
                                            tExcl = decimal.Zero;
                                            tTax = decimal.Zero;
                                            // The flags here are true, true, false, against false,
                                            // true, true for levies. The results add into the same
                                            // tTotalExcl and tTotalTax as expenses, so Total
                                            // Expenses includes credit notes.
                                            getBalances(ReportData.Transactions[i].GLCode, mTaxes[j], out tExcl, out tTax, true, true, false, ReportData, AccountingType, pReconID);

                                            if (tExcl != decimal.Zero)
                                            {
                                                if ((AccountingType == ReportAccountingType.CloseAndPost) && (ReportData.Transactions[i].AdjustNegativeAmount))
                                                {
                                                    tExcl *= (decimal)(-1);
                                                    tTax *= (decimal)(-1);
                                                }

                                                tTotalExcl += tExcl;
                                                tTotalTax += tTax;

                                                tRow = new AccountingSummaryExportRow();
                                                tRow.Debtor = "+ " + ReportData.Balances.Debtor; ;
                                                tSalesTag = new TagStruct();
                                                tSalesTag.GLCode = ReportData.Transactions[i].GLCode;
                                                tSalesTag.TaxPercentage = mTaxes[j].Value;
                                                tSalesTag.TaxID = mTaxes[j].Key;
                                                // IsCreditNote marks these rows, in place of the
                                                // ExcludeOthers and IsExpenseSection flags that the
                                                // other expense rows set.
                                                tSalesTag.IsCreditNote = true;
                                                tRow.Tag = tSalesTag;
                                                tRow.GLCode = ReportData.Transactions[i].GLCode;
                                                tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                                tRow.Folio = string.Empty;
                                                tRow.EffectiveDate = string.Empty;
                                                tRow.BankDate = string.Empty;
                                                tRow.CaptureDate = string.Empty;
                                                tRow.ExclTax = formatStringForDayEnd(tExcl - tTax);
                                                tRow.Tax = formatStringForDayEnd(tTax);
                                                tRow.InclTax = formatStringForDayEnd(tExcl);
                                                tRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(mTaxes[j].Value));
                                                tRow.FontBold = false;
                                                mExpenseRow.Add(tRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The credit-note block is merged only when it has at least one detail row
                        // beyond its heading, and it lands after the expense rows.
                        if (mExpenseRow.Count > 1)
                        {
                            for (int i = 0; i < mExpenseRow.Count; i++)
                                mTempRow.Add(mExpenseRow[i]);
                        }

                        mExpenseRow = new List<AccountingSummaryExportRow>();
                    }

                    // The spacer and Expenses heading must be joined by something else, which may
                    // be only the merged credit-note block.
                    if (mTempRow.Count > 2)
                    {
                        for (int i = 0; i < mTempRow.Count; i++)
                            Data.Add(mTempRow[i]);
                    }

                    mTempRow = new List<AccountingSummaryExportRow>();

                    // Total Revenue is therefore Sales plus Levies plus Expenses, credit notes
                    // included, all as inclusive amounts with their own signs.
                    tRevenueExcl += tTotalExcl;
                    tRevenueTax += tTotalTax;

                    // As with sales, the Total Expenses row is skipped when the combined amount is
                    // zero. It fills no TaxPercentage or TotalCredit.
                    if (tTotalExcl != decimal.Zero)
                    {
                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = "Total";

                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Total Expenses";
                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        tRow.GLCode = string.Empty;
                        tRow.GLDescription = string.Empty;
                        tRow.Folio = string.Empty;
                        tRow.EffectiveDate = string.Empty;
                        tRow.BankDate = string.Empty;
                        tRow.CaptureDate = string.Empty;
                        tRow.ExclTax = formatStringForDayEnd(tTotalExcl - tTotalTax);
                        tRow.Tax = formatStringForDayEnd(tTotalTax);
                        tRow.InclTax = formatStringForDayEnd(tTotalExcl);
                        Data.Add(tRow);
                    }

                    // This spacer and the Total Revenue row are added unconditionally inside the
                    // data check, so they appear even when every section above was dropped.
                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = string.Empty;
                    tTag = new TagStruct();
                    tRow.FontBold = true;
                    tTag.GLCode = string.Empty;
                    tRow.Tag = tTag;
                    Data.Add(tRow);

                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Total Revenue"; ;
                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Total Revenue";
                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    tRow.GLCode = string.Empty;
                    tRow.GLDescription = string.Empty;
                    tRow.Folio = string.Empty;
                    tRow.EffectiveDate = string.Empty;
                    tRow.BankDate = string.Empty;
                    tRow.CaptureDate = string.Empty;
                    // Example: tRevenueExcl 920 and tRevenueTax 120 give ExclTax 800, Tax 120 and
                    // InclTax 920.
                    tRow.ExclTax = formatStringForDayEnd(tRevenueExcl - tRevenueTax);
                    tRow.Tax = formatStringForDayEnd(tRevenueTax);
                    tRow.InclTax = formatStringForDayEnd(tRevenueExcl);
                    Data.Add(tRow);

                    // tTotal starts from the revenue figure; payments and, for close-and-post,
                    // Other are added to it later.
                    tTotal += tRevenueExcl;

                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = string.Empty;
                    tTag = new TagStruct();
                    tRow.FontBold = true;
                    tTag.GLCode = string.Empty;
                    tRow.Tag = tTag;
                    Data.Add(tRow);

                    // Reused as the running total, first for deposits and then, after a reset, for
                    // other payments.
                    decimal tGrandTotal = decimal.Zero;

                    // The Payments heading starts mTempRow without a spacer. The Deposits
                    // subsection is built separately in mExpenseRow and merged only if it has
                    // detail rows.
                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Payments";

                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Payments";

                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    mTempRow.Add(tRow);

                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Deposits";

                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Deposits Received";

                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    mExpenseRow.Add(tRow);
                    tGLAdded = new List<string>();

                    tTotalExcl = decimal.Zero;
                    tTotalTax = decimal.Zero;
                    tCredit = decimal.Zero;

                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            if ((AccountingType == ReportAccountingType.CloseAndPost) || (ReportData.Transactions[i].ReconID == pReconID) || (ReportData.Transactions[i].IsReversal))
                            {
                                // Deposits are payments of any type except SalesInvoice whose
                                // EffectiveDate is after the balance CloseDate; those dated on or
                                // before CloseDate go to Other Payments instead. A payment dated
                                // one day after CloseDate is a deposit, and one dated on CloseDate
                                // is not.
                                if ((ReportData.Transactions[i].PaymentTypeID > 0) &&
                                    (ReportData.Transactions[i].PaymentTypeID != Convert.ToInt32(PaymentTypes.SalesInvoice)) &&
                                    (!(ReportData.Transactions[i].EffectiveDate <= ReportData.Balances.CloseDate)) &&
                                    (!(tGLAdded.Contains(ReportData.Transactions[i].GLCode))))
                                {
                                    var tDebtor = ReportData.Balances.Debtor;

                                    if (tCurVenue == null)
                                        tCurVenue = GarletorCache.ActiveVenue;

                                    // A non-empty PastelDepositCode on the venue replaces the
                                    // balance debtor, for deposit rows only. Otherwise the debtor
                                    // is unchanged.
                                    if ((tCurVenue != null) && (!string.IsNullOrEmpty(tCurVenue.PastelDepositCode)))
                                        tDebtor = tCurVenue.PastelDepositCode;

                                    tGLAdded.Add(ReportData.Transactions[i].GLCode);

                                    tCredit = decimal.Zero;
                                    // This getBalances overload returns a single credit amount
                                    // rather than an excl and tax pair.
                                    getBalances(ReportData.Transactions[i].GLCode, ReportData, AccountingType, pReconID, out tCredit, true, true);
                                    if (tCredit != decimal.Zero)
                                    {
                                        if ((AccountingType == ReportAccountingType.CloseAndPost) && (ReportData.Transactions[i].AdjustNegativeAmount))
                                            tCredit *= (decimal)(-1);

                                        // Only nonzero credits, already sign-adjusted, reach the
                                        // deposits total.
                                        tGrandTotal += tCredit;

                                        tRow = new AccountingSummaryExportRow();
                                        tRow.Debtor = "+ " + tDebtor; ;
                                        tSalesTag = new TagStruct();
                                        tSalesTag.GLCode = ReportData.Transactions[i].GLCode;
                                        tSalesTag.IsDeposit = true;
                                        tSalesTag.IsPayment = true;
                                        tRow.Tag = tSalesTag;
                                        tRow.GLCode = ReportData.Transactions[i].GLCode;
                                        tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                        tRow.Folio = string.Empty;
                                        tRow.EffectiveDate = string.Empty;
                                        tRow.BankDate = string.Empty;
                                        tRow.CaptureDate = string.Empty;
                                        // Payment rows leave the tax columns blank and carry their
                                        // amount in TotalCredit alone.
                                        tRow.ExclTax = string.Empty; ;
                                        tRow.Tax = string.Empty;
                                        tRow.InclTax = string.Empty;
                                        tRow.TaxPercentage = string.Empty;
                                        tRow.TotalCredit = formatStringForDayEnd(tCredit);
                                        tRow.FontBold = false;
                                        mExpenseRow.Add(tRow);
                                    }
                                }
                            }
                        }
                    }
                    // The Total Deposits row is always added to the subsection, so the merge check
                    // below needs more than two rows: heading, total and at least one deposit.
                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Total";

                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Total Deposits";
                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    tRow.GLCode = string.Empty;
                    tRow.GLDescription = string.Empty;
                    tRow.Folio = string.Empty;
                    tRow.EffectiveDate = string.Empty;
                    tRow.BankDate = string.Empty;
                    tRow.CaptureDate = string.Empty;
                    tRow.ExclTax = string.Empty; ;
                    tRow.Tax = string.Empty;
                    tRow.InclTax = string.Empty;
                    tRow.TaxPercentage = string.Empty;
                    tRow.TotalCredit = formatStringForDayEnd(tGrandTotal);
                    mExpenseRow.Add(tRow);

                    // Payment totals start with deposits. A dropped deposit block contributes
                    // zero, because tGrandTotal only grows when a detail row is made.
                    decimal tTotalCreditsForPayments = tGrandTotal;

                    if (mExpenseRow.Count > 2)
                    {
                        for (int i = 0; i < mExpenseRow.Count; i++)
                            mTempRow.Add(mExpenseRow[i]);
                    }

                    mExpenseRow = new List<AccountingSummaryExportRow>();

                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Other Payments";

                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Other Payments Received";

                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    mExpenseRow.Add(tRow);
                    tGLAdded = new List<string>();

                    tTotalExcl = decimal.Zero;
                    tTotalTax = decimal.Zero;
                    tGrandTotal = decimal.Zero;

                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            if ((AccountingType == ReportAccountingType.CloseAndPost) || (ReportData.Transactions[i].ReconID == pReconID) || (ReportData.Transactions[i].IsReversal))
                            {
                                if ((ReportData.Transactions[i].PaymentTypeID > 0))
                                {
                                    // For close-and-post, SalesInvoice payments are taken here
                                    // only when they carry a positive InvoiceID. Other runs take
                                    // every payment type, SalesInvoice included.
                                    if ((AccountingType != ReportAccountingType.CloseAndPost) ||
                                        (ReportData.Transactions[i].PaymentTypeID != Convert.ToInt32(PaymentTypes.SalesInvoice)) ||
                                        (ReportData.Transactions[i].InvoiceID > 0))
                                    {
                                        if ((!(ReportData.Transactions[i].EffectiveDate > ReportData.Balances.CloseDate)) &&
                                            (!(tGLAdded.Contains(ReportData.Transactions[i].GLCode))))
                                        {
                                            tGLAdded.Add(ReportData.Transactions[i].GLCode);

                                            tCredit = decimal.Zero;

                                            // A (0, 0) tax pair is passed because these rows are
                                            // not split by tax. The tax output lands in tTax and
                                            // is not shown in this section.
                                            getPaymentBalances(ReportData.Transactions[i].GLCode, new KeyValuePair<int, double>(0, 0), out tCredit, out tTax, false, true, true, ReportData, AccountingType, pReconID);
                                            if (tCredit != decimal.Zero)
                                            {
                                                if ((AccountingType == ReportAccountingType.CloseAndPost) && (ReportData.Transactions[i].AdjustNegativeAmount))
                                                    tCredit *= (decimal)(-1);

                                                tGrandTotal += tCredit;

                                                tRow = new AccountingSummaryExportRow();
                                                tRow.Debtor = "+ " + ReportData.Balances.Debtor;
                                                tSalesTag = new TagStruct();
                                                tSalesTag.GLCode = ReportData.Transactions[i].GLCode;
                                                tSalesTag.IsDeposit = false;
                                                tSalesTag.IsPayment = true;
                                                // Rows here are tagged as invoiced payments. The
                                                // Payments Made rows below set IsInvoiced false and
                                                // IsPaymentMade true instead.
                                                tSalesTag.IsInvoiced = true;
                                                tSalesTag.IsPaymentMade = false;
                                                tRow.Tag = tSalesTag;
                                                tRow.GLCode = ReportData.Transactions[i].GLCode;
                                                tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                                tRow.Folio = string.Empty;
                                                tRow.EffectiveDate = string.Empty;
                                                tRow.BankDate = string.Empty;
                                                tRow.CaptureDate = string.Empty;
                                                tRow.ExclTax = string.Empty;
                                                tRow.Tax = string.Empty;
                                                tRow.InclTax = string.Empty;
                                                tRow.TaxPercentage = string.Empty;
                                                tRow.TotalCredit = formatStringForDayEnd(tCredit);
                                                tRow.FontBold = false;
                                                mExpenseRow.Add(tRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Total";

                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Total Other Payments";
                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    tRow.GLCode = string.Empty;
                    tRow.GLDescription = string.Empty;
                    tRow.Folio = string.Empty;
                    tRow.EffectiveDate = string.Empty;
                    tRow.BankDate = string.Empty;
                    tRow.CaptureDate = string.Empty;
                    tRow.ExclTax = string.Empty;
                    tRow.Tax = string.Empty;
                    tRow.InclTax = string.Empty;
                    tRow.TaxPercentage = string.Empty;
                    tRow.TotalCredit = formatStringForDayEnd(tGrandTotal);
                    mExpenseRow.Add(tRow);

                    // Total Payments is deposits plus other payments.
                    tTotalCreditsForPayments += tGrandTotal;

                    // Other Payments is merged only with at least one detail row. If deposits were
                    // already merged, mTempRow holds more than the Payments heading, and a blank
                    // spacer separates the two blocks.
                    if (mExpenseRow.Count > 2)
                    {
                        if (mTempRow.Count > 1)
                        {
                            tRow = new AccountingSummaryExportRow();
                            tRow.Debtor = string.Empty;
                            tTag = new TagStruct();
                            tTag.GLCode = string.Empty;
                            tRow.Tag = tTag;
                            tRow.FontBold = true;
                            mTempRow.Add(tRow);
                        }

                        for (int i = 0; i < mExpenseRow.Count; i++)
                            mTempRow.Add(mExpenseRow[i]);
                    }

                    mExpenseRow = new List<AccountingSummaryExportRow>();

                    // The Total Payments row is always added to mTempRow, so mTempRow holds at
                    // least two rows from here on and the Payments flush needs more than two.
                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = "Total Payments";

                    tSalesTag = new TagStruct();
                    tSalesTag.GLCode = "Total Payments";
                    tRow.Tag = tSalesTag;
                    tRow.FontBold = true;
                    tRow.GLCode = string.Empty;
                    tRow.GLDescription = string.Empty;
                    tRow.Folio = string.Empty;
                    tRow.EffectiveDate = string.Empty;
                    tRow.BankDate = string.Empty;
                    tRow.CaptureDate = string.Empty;
                    tRow.ExclTax = string.Empty;
                    tRow.Tax = string.Empty;
                    tRow.InclTax = string.Empty;
                    tRow.TaxPercentage = string.Empty;
                    tRow.TotalCredit = formatStringForDayEnd(tTotalCreditsForPayments);
                    mTempRow.Add(tRow);

                    // Added to tTotal whether or not the Payments section is printed; an empty
                    // section adds zero.
                    tTotal += tTotalCreditsForPayments;

                    if (AccountingType == ReportAccountingType.CloseAndPost)
                    {
                        // mTempRow already holds the Payments heading and the Total Payments row
                        // here, so a spacer row leads the Payments Made subsection.
                        if (mTempRow.Count > 1)
                        {
                            tRow = new AccountingSummaryExportRow();
                            tRow.Debtor = string.Empty;
                            tTag = new TagStruct();
                            tTag.GLCode = string.Empty;
                            tRow.Tag = tTag;
                            tRow.FontBold = true;
                            mExpenseRow.Add(tRow);
                        }

                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = "Payments Made";

                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Payments Made";

                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        mExpenseRow.Add(tRow);
                        tGLAdded = new List<string>();

                        tTotalExcl = decimal.Zero;
                        tTotalTax = decimal.Zero;

                        if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                        {
                            for (int i = 0; i < ReportData.Transactions.Count; i++)
                            {
                                if ((AccountingType == ReportAccountingType.CloseAndPost) || (ReportData.Transactions[i].ReconID == pReconID) || (ReportData.Transactions[i].IsReversal))
                                {
                                    // Payments Made are SalesInvoice payments without a positive
                                    // InvoiceID: the SalesInvoice payments that Other Payments
                                    // leaves out in close-and-post runs. No date condition applies
                                    // here.
                                    if ((ReportData.Transactions[i].PaymentTypeID == Convert.ToInt32(PaymentTypes.SalesInvoice)) &&
                                        (ReportData.Transactions[i].InvoiceID <= 0) &&
                                        (!(tGLAdded.Contains(ReportData.Transactions[i].GLCode))))
                                    {
                                        tGLAdded.Add(ReportData.Transactions[i].GLCode);

                                        tCredit = decimal.Zero;
                                        decimal tCreditVAT = decimal.Zero;
                                        // The flag pattern here is true, false, false, unlike the
                                        // other-payments call. The VAT output is shown on the row
                                        // rather than discarded.
                                        getPaymentBalances(ReportData.Transactions[i].GLCode, new KeyValuePair<int, double>(0, 0), out tCredit, out tCreditVAT, true, false, false, ReportData, AccountingType, pReconID);
                                        if (tCredit != decimal.Zero)
                                        {
                                            // This branch runs only for close-and-post, so the
                                            // flag alone decides the sign.
                                            if (ReportData.Transactions[i].AdjustNegativeAmount)
                                                tCredit *= (decimal)(-1);

                                            // The Payments Made total is kept in tTotalExcl and is
                                            // not added to tTotal, so Grand Total does not include
                                            // it.
                                            tTotalExcl += tCredit;

                                            tRow = new AccountingSummaryExportRow();
                                            tRow.Debtor = "+ " + ReportData.Balances.Debtor;
                                            tSalesTag = new TagStruct { GLCode = ReportData.Transactions[i].GLCode, IsPayment = true, IsInvoiced = false, IsPaymentMade = true };
                                            tRow.Tag = tSalesTag;
                                            tRow.GLCode = ReportData.Transactions[i].GLCode;
                                            tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                            tRow.Folio = string.Empty;
                                            tRow.EffectiveDate = string.Empty;
                                            tRow.BankDate = string.Empty;
                                            tRow.CaptureDate = string.Empty;
                                            // Example: tCredit 230 with tCreditVAT 30 gives
                                            // ExclTax 200, Tax 30 and InclTax 230, while the tax
                                            // percentage column is formatted from zero.
                                            tRow.ExclTax = formatStringForDayEnd(tCredit - tCreditVAT);
                                            tRow.Tax = formatStringForDayEnd(tCreditVAT);
                                            tRow.InclTax = formatStringForDayEnd(tCredit);
                                            tRow.TaxPercentage = formatStringForDayEnd(decimal.Zero);
                                            tRow.FontBold = false;
                                            mExpenseRow.Add(tRow);
                                        }
                                    }
                                }
                            }
                        }

                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = "Total";

                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Total Payments Made";
                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        tRow.GLCode = string.Empty;
                        tRow.GLDescription = string.Empty;
                        tRow.Folio = string.Empty;
                        tRow.EffectiveDate = string.Empty;
                        tRow.BankDate = string.Empty;
                        tRow.CaptureDate = string.Empty;
                        tRow.ExclTax = string.Empty;
                        tRow.Tax = string.Empty;
                        // This total is placed in InclTax, not in TotalCredit as the other payment
                        // totals are.
                        tRow.InclTax = formatStringForDayEnd(tTotalExcl);
                        mExpenseRow.Add(tRow);

                        // mExpenseRow holds spacer, heading and total when the spacer was added,
                        // or heading and total otherwise. Each threshold therefore means at least
                        // one detail row.
                        if (((mTempRow.Count > 1) && (mExpenseRow.Count > 3)) ||
                            ((mTempRow.Count <= 1) && (mExpenseRow.Count > 2)))
                        {
                            for (int i = 0; i < mExpenseRow.Count; i++)
                                mTempRow.Add(mExpenseRow[i]);
                        }

                        mExpenseRow = new List<AccountingSummaryExportRow>();
                    }
                    else
                    {
                        // Variant for other runs: no spacer at the start, no total row, and only
                        // transactions matching pReconID or reversals.
                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = "Payments Made";

                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Payments Made";

                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        mExpenseRow.Add(tRow);
                        tGLAdded = new List<string>();

                        tTotalExcl = decimal.Zero;
                        tTotalTax = decimal.Zero;

                        if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                        {
                            for (int i = 0; i < ReportData.Transactions.Count; i++)
                            {
                                if ((ReportData.Transactions[i].ReconID == pReconID) || (ReportData.Transactions[i].IsReversal))
                                {
                                    if ((ReportData.Transactions[i].PaymentTypeID == Convert.ToInt32(PaymentTypes.SalesInvoice)) &&
                                        (ReportData.Transactions[i].InvoiceID <= 0) &&
                                        (!(tGLAdded.Contains(ReportData.Transactions[i].GLCode))))
                                    {
                                        tGLAdded.Add(ReportData.Transactions[i].GLCode);

                                        tCredit = decimal.Zero;
                                        decimal tCreditVAT = decimal.Zero;
                                        getPaymentBalances(ReportData.Transactions[i].GLCode, new KeyValuePair<int, double>(0, 0), out tCredit, out tCreditVAT, true, false, false, ReportData, AccountingType, pReconID);
                                        if (tCredit != decimal.Zero)
                                        {
                                            if ((AccountingType == ReportAccountingType.CloseAndPost) && (ReportData.Transactions[i].AdjustNegativeAmount))
                                                tCredit *= (decimal)(-1);

                                            tTotalExcl += tCredit;

                                            tRow = new AccountingSummaryExportRow();
                                            tRow.Debtor = "+ " + ReportData.Balances.Debtor;
                                            tSalesTag = new TagStruct { GLCode = ReportData.Transactions[i].GLCode, IsPayment = true, IsInvoiced = false, IsPaymentMade = true };
                                            tRow.Tag = tSalesTag;
                                            tRow.GLCode = ReportData.Transactions[i].GLCode;
                                            tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                            tRow.Folio = string.Empty;
                                            tRow.EffectiveDate = string.Empty;
                                            tRow.BankDate = string.Empty;
                                            tRow.CaptureDate = string.Empty;
                                            tRow.ExclTax = formatStringForDayEnd(tCredit - tCreditVAT);
                                            tRow.Tax = formatStringForDayEnd(tCreditVAT);
                                            tRow.InclTax = formatStringForDayEnd(tCredit);
                                            tRow.TaxPercentage = formatStringForDayEnd(decimal.Zero);
                                            tRow.FontBold = false;
                                            mExpenseRow.Add(tRow);
                                        }
                                    }
                                }
                            }
                        }

                        // More than one row means the heading plus at least one detail row. A
                        // spacer then separates the block from the Payments rows already staged.
                        if (mExpenseRow.Count > 1)
                        {
                            if (mTempRow.Count > 1)
                            {
                                tRow = new AccountingSummaryExportRow();
                                tRow.Debtor = string.Empty;
                                tTag = new TagStruct();
                                tTag.GLCode = string.Empty;
                                tRow.Tag = tTag;
                                tRow.FontBold = true;
                                mTempRow.Add(tRow);
                            }

                            for (int i = 0; i < mExpenseRow.Count; i++)
                                mTempRow.Add(mExpenseRow[i]);
                        }

                        mExpenseRow = new List<AccountingSummaryExportRow>();
                    }

                    // The Payments section, with any merged subsections, is printed only if
                    // something beyond the Payments heading and the Total Payments row was staged.
                    if (mTempRow.Count > 2)
                    {
                        for (int i = 0; i < mTempRow.Count; i++)
                            Data.Add(mTempRow[i]);
                    }

                    mTempRow = new List<AccountingSummaryExportRow>();


                    // The Other section and the Grand Total row exist only for close-and-post
                    // runs.
                    if (AccountingType == ReportAccountingType.CloseAndPost)
                    {
                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = string.Empty;
                        tTag = new TagStruct();
                        tTag.GLCode = string.Empty;
                        tRow.Tag = tTag;
                        tRow.FontBold = true;
                        mTempRow.Add(tRow);

                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = "Other"; ;
                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Other";
                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        mTempRow.Add(tRow);
                        tGLAdded = new List<string>();

                        tTotalExcl = decimal.Zero;
                        tTotalTax = decimal.Zero;

                        if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                        {
                            for (int i = 0; i < ReportData.Transactions.Count; i++)
                            {
                                if ((AccountingType == ReportAccountingType.CloseAndPost) || (ReportData.Transactions[i].ReconID == pReconID) || (ReportData.Transactions[i].IsReversal))
                                {
                                    // Other takes transactions with any positive ExpenseTypeID
                                    // unless ExcludeFromOthers is set. Each GL code gets at most
                                    // one row per tax pair.
                                    if ((ReportData.Transactions[i].ExpenseTypeID > 0) &&
                                    (!(ReportData.Transactions[i].ExcludeFromOthers)) &&
                                    (!(tGLAdded.Contains(ReportData.Transactions[i].GLCode))))
                                    {
                                        tGLAdded.Add(ReportData.Transactions[i].GLCode);

                                        for (int j = 0; j < mTaxes.Count; j++)
                                        {
                                            tExcl = decimal.Zero;
                                            tTax = decimal.Zero;

                                            // The last two flags are false here. The expense flag
                                            // evaluates true because ExpenseTypeID is positive.
                                            getBalances(ReportData.Transactions[i].GLCode, mTaxes[j], out tExcl, out tTax, (ReportData.Transactions[i].ExpenseTypeID > 0), false, false, ReportData, AccountingType, pReconID);
                                            // Equivalent to a nonzero check on the inclusive
                                            // amount.
                                            if ((tExcl < decimal.Zero) || (tExcl > decimal.Zero))
                                            {
                                                if ((AccountingType == ReportAccountingType.CloseAndPost) && (ReportData.Transactions[i].AdjustNegativeAmount))
                                                {
                                                    tExcl *= (decimal)(-1);
                                                    tTax *= (decimal)(-1);
                                                }

                                                tTotalExcl += tExcl;
                                                tTotalTax += tTax;

                                                tRow = new AccountingSummaryExportRow();
                                                tRow.Debtor = "+ " + ReportData.Balances.Debtor;
                                                tSalesTag = new TagStruct();
                                                tSalesTag.GLCode = ReportData.Transactions[i].GLCode;
                                                tSalesTag.ExcludeOthers = false;
                                                tSalesTag.IsExpense = (ReportData.Transactions[i].ExpenseTypeID > 0);
                                                tSalesTag.TaxPercentage = mTaxes[j].Value;
                                                tSalesTag.TaxID = mTaxes[j].Key;
                                                tRow.Tag = tSalesTag;
                                                tRow.GLCode = ReportData.Transactions[i].GLCode;
                                                tRow.GLDescription = ReportData.Transactions[i].GLDescription;
                                                tRow.Folio = string.Empty;
                                                tRow.EffectiveDate = string.Empty;
                                                tRow.BankDate = string.Empty;
                                                tRow.CaptureDate = string.Empty;
                                                tRow.ExclTax = formatStringForDayEnd(tExcl - tTax);
                                                tRow.Tax = formatStringForDayEnd(tTax);
                                                tRow.InclTax = formatStringForDayEnd(tExcl);
                                                tRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(mTaxes[j].Value));
                                                tRow.FontBold = false;
                                                mTempRow.Add(tRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The Total Other row is always staged, so the buffer needs more than
                        // three rows (spacer, heading, total and at least one detail) to be
                        // printed. tTotal takes the amount either way.
                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = "Total Other";

                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Total Other";
                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        tRow.GLCode = string.Empty;
                        tRow.GLDescription = string.Empty;
                        tRow.Folio = string.Empty;
                        tRow.EffectiveDate = string.Empty;
                        tRow.BankDate = string.Empty;
                        tRow.CaptureDate = string.Empty;
                        tRow.ExclTax = formatStringForDayEnd(tTotalExcl - tTotalTax);
                        tRow.Tax = formatStringForDayEnd(tTotalTax);
                        tRow.InclTax = formatStringForDayEnd(tTotalExcl);
                        mTempRow.Add(tRow);

                        tTotal += tTotalExcl;

                        if (mTempRow.Count > 3)
                        {
                            for (int i = 0; i < mTempRow.Count; i++)
                                Data.Add(mTempRow[i]);
                        }

                        mTempRow = new List<AccountingSummaryExportRow>();

                        tRow = new AccountingSummaryExportRow();
                        tRow.Debtor = string.Empty;
                        tTag = new TagStruct();
                        tRow.FontBold = true;
                        tTag.GLCode = string.Empty;
                        tRow.Tag = tTag;
                        Data.Add(tRow);

                        tRow = new AccountingSummaryExportRow();
                        // Grand Total example: Total Revenue 920, Total Payments 500 and Total
                        // Other 80 give 1500 in InclTax.
                        tRow.Debtor = "Grand Total";

                        tSalesTag = new TagStruct();
                        tSalesTag.GLCode = "Grand Total";
                        tRow.Tag = tSalesTag;
                        tRow.FontBold = true;
                        tRow.FontBold = true;
                        tRow.GLCode = string.Empty;
                        tRow.GLDescription = string.Empty;
                        tRow.Folio = string.Empty;
                        tRow.EffectiveDate = string.Empty;
                        tRow.BankDate = string.Empty;
                        tRow.CaptureDate = string.Empty;
                        tRow.ExclTax = string.Empty;
                        tRow.Tax = string.Empty;
                        tRow.InclTax = formatStringForDayEnd(tTotal);
                        Data.Add(tRow);
                    }
                    // A spacer is added for every report with data, ahead of the supplier block.
                    tRow = new AccountingSummaryExportRow();
                    tRow.Debtor = string.Empty;
                    tTag = new TagStruct();
                    tTag.GLCode = string.Empty;
                    tRow.Tag = tTag;
                    tRow.FontBold = true;
                    Data.Add(tRow);

                    decimal tSuppliersExcl = decimal.Zero;
                    decimal tSuppliersVat = decimal.Zero;
                    decimal tSuppliersCOSExcl = decimal.Zero;
                    decimal tSuppliersCOSVat = decimal.Zero;
                    decimal tGenExpenses = decimal.Zero;
                    decimal tDeliveryFee = decimal.Zero;
                    decimal tDiscount = decimal.Zero;
                    decimal tSuppliersCredit = decimal.Zero;
                    decimal tTotalSuppliers = decimal.Zero;


                    // The supplier figures come from two getGRVBalances overloads. The
                    // out-parameter form is called three times with different leading and fifth
                    // flags, and the returning form twice. These calls run even when GRVInvoices
                    // is empty; the rows below are added only when it has items.
                    getGRVBalances(false, ReportData, AccountingType, pReconID, false, string.Empty, out tSuppliersExcl, out tSuppliersVat);
                    getGRVBalances(false, ReportData, AccountingType, pReconID, true, string.Empty, out tSuppliersCOSExcl, out tSuppliersCOSVat);
                    // This call overwrites tTax, and the General Expenses row reads tTax later. No
                    // other assignment to tTax may come between them.
                    getGRVBalances(true, ReportData, AccountingType, pReconID, false, string.Empty, out tGenExpenses, out tTax);
                    tDeliveryFee = getGRVBalances(true, false, string.Empty, ReportData, AccountingType, pReconID);
                    tDiscount = getGRVBalances(false, true, string.Empty, ReportData, AccountingType, pReconID);
                    // The COS pair contributes net of its VAT, while the first pair contributes
                    // its full value. For example, 1150 + (230 - 30) + 100 + 20 + (-10) = 1460.
                    tTotalSuppliers = (tSuppliersExcl + (tSuppliersCOSExcl - tSuppliersCOSVat) + tGenExpenses + tDeliveryFee + tDiscount);

                    if ((ReportData.GRVInvoices != null) && (ReportData.GRVInvoices.Count > 0))
                    {

                        // The heading row uses mSuppliersGLCode as both debtor text and tag GL
                        // code, and shows the combined amount in TotalCredit.
                        if (tTotalSuppliers != decimal.Zero)
                        {
                            tRow = new AccountingSummaryExportRow();
                            tRow.Debtor = mSuppliersGLCode;
                            tSalesTag = new TagStruct();
                            tSalesTag.GLCode = mSuppliersGLCode;
                            tSalesTag.SupplierName = string.Empty;
                            tRow.Tag = tSalesTag;
                            tRow.FontBold = true;
                            tRow.GLCode = string.Empty;
                            tRow.GLDescription = string.Empty;
                            tRow.Folio = string.Empty;
                            tRow.EffectiveDate = string.Empty;
                            tRow.BankDate = string.Empty;
                            tRow.CaptureDate = string.Empty;
                            tRow.ExclTax = string.Empty;
                            tRow.Tax = string.Empty;
                            tRow.InclTax = string.Empty;
                            tRow.TaxPercentage = string.Empty;
                            tRow.TotalCredit = formatStringForDayEnd(tTotalSuppliers);
                            Data.Add(tRow);
                        }


                        // Shows tSuppliersVat in Tax and the full tSuppliersExcl in TotalCredit.
                        if (tSuppliersExcl != decimal.Zero)
                        {
                            tRow = new AccountingSummaryExportRow();
                            tRow.Debtor = "+ C.O.S. (Incl.)";
                            tSalesTag = new TagStruct();
                            tSalesTag.GLCode = mSuppliersGLCode;
                            tSalesTag.SupplierName = string.Empty;
                            tRow.Tag = tSalesTag;
                            tRow.FontBold = false;
                            tRow.GLCode = string.Empty;
                            tRow.GLDescription = string.Empty;
                            tRow.Folio = string.Empty;
                            tRow.EffectiveDate = string.Empty;
                            tRow.BankDate = string.Empty;
                            tRow.CaptureDate = string.Empty;
                            tRow.ExclTax = string.Empty;
                            tRow.Tax = formatStringForDayEnd(tSuppliersVat);
                            tRow.InclTax = string.Empty;
                            tRow.TaxPercentage = string.Empty;
                            tRow.TotalCredit = formatStringForDayEnd(tSuppliersExcl);
                            Data.Add(tRow);
                        }

                        // Tax is the literal "0.00" rather than a formatted value, and TotalCredit
                        // shows the net amount used in the combined total.
                        if (tSuppliersCOSExcl != decimal.Zero)
                        {
                            tRow = new AccountingSummaryExportRow();
                            tRow.Debtor = "+ C.O.S. (Excl.)";
                            tSalesTag = new TagStruct();
                            tSalesTag.GLCode = mSuppliersGLCode;
                            tSalesTag.SupplierName = string.Empty;
                            tRow.Tag = tSalesTag;
                            tRow.FontBold = false;
                            tRow.GLCode = string.Empty;
                            tRow.GLDescription = string.Empty;
                            tRow.Folio = string.Empty;
                            tRow.EffectiveDate = string.Empty;
                            tRow.BankDate = string.Empty;
                            tRow.CaptureDate = string.Empty;
                            tRow.ExclTax = string.Empty;
                            tRow.Tax = "0.00";
                            tRow.InclTax = string.Empty;
                            tRow.TaxPercentage = string.Empty;
                            tRow.TotalCredit = formatStringForDayEnd(tSuppliersCOSExcl - tSuppliersCOSVat);
                            Data.Add(tRow);
                        }

                        if (tGenExpenses != decimal.Zero)
                        {
                            tRow = new AccountingSummaryExportRow();
                            tRow.Debtor = "+ General Expenses";
                            tSalesTag = new TagStruct();
                            tSalesTag.GLCode = mSuppliersGLCode;
                            tSalesTag.SupplierName = string.Empty;
                            tRow.Tag = tSalesTag;
                            tRow.GLCode = string.Empty;
                            tRow.GLDescription = string.Empty;
                            tRow.Folio = string.Empty;
                            tRow.EffectiveDate = string.Empty;
                            tRow.BankDate = string.Empty;
                            tRow.CaptureDate = string.Empty;
                            tRow.ExclTax = string.Empty;
                            // tTax here is the second output of the general-expenses call above.
                            tRow.Tax = formatStringForDayEnd(tTax);
                            tRow.InclTax = string.Empty;
                            tRow.TaxPercentage = string.Empty;
                            tRow.TotalCredit = formatStringForDayEnd(tGenExpenses);
                            tRow.FontBold = false;
                            Data.Add(tRow);


                        }

                        // The delivery fee and discount rows come from the returning overload and
                        // show only TotalCredit, with the tax columns blank.
                        if (tDeliveryFee != decimal.Zero)
                        {
                            tRow = new AccountingSummaryExportRow();
                            tRow.Debtor = "+ Delivery Fee";
                            tSalesTag = new TagStruct();
                            tSalesTag.GLCode = mSuppliersGLCode;
                            tSalesTag.SupplierName = string.Empty;
                            tRow.Tag = tSalesTag;
                            tRow.GLCode = string.Empty;
                            tRow.GLDescription = string.Empty;
                            tRow.Folio = string.Empty;
                            tRow.EffectiveDate = string.Empty;
                            tRow.BankDate = string.Empty;
                            tRow.CaptureDate = string.Empty;
                            tRow.ExclTax = string.Empty;
                            tRow.Tax = string.Empty;
                            tRow.InclTax = string.Empty;
                            tRow.TaxPercentage = string.Empty;
                            tRow.TotalCredit = formatStringForDayEnd(tDeliveryFee);
                            tRow.FontBold = false;
                            Data.Add(tRow);
                        }

                        if (tDiscount != decimal.Zero)
                        {
                            tRow = new AccountingSummaryExportRow();
                            tRow.Debtor = "+ Discount";
                            tSalesTag = new TagStruct();
                            tSalesTag.GLCode = mSuppliersGLCode;
                            tSalesTag.SupplierName = string.Empty;
                            tRow.Tag = tSalesTag;
                            tRow.GLCode = string.Empty;
                            tRow.GLDescription = string.Empty;
                            tRow.Folio = string.Empty;
                            tRow.EffectiveDate = string.Empty;
                            tRow.BankDate = string.Empty;
                            tRow.CaptureDate = string.Empty;
                            tRow.ExclTax = string.Empty;
                            tRow.Tax = string.Empty;
                            tRow.InclTax = string.Empty;
                            tRow.TaxPercentage = string.Empty;
                            tRow.TotalCredit = formatStringForDayEnd(tDiscount);
                            tRow.FontBold = false;
                            Data.Add(tRow);
                        }
                    }
                }
                // Labels are filled in every case. Rows holds only the sections that passed their
                // thresholds.
                return new AccountingSummaryExportModel
                {
                    Labels = labels,
                    Rows = Data
                };

            }
            catch (Exception ex) { throw ex; }
        }
    }
}
