/*
 * Builds the summary lines of an accounting export by grouping the report's transactions by GL
 * code and tax pair. DoSummaryTotals runs a fixed series of passes over the same transaction list
 * and appends lines in this order: sales, levies, expenses, credit notes, deposits after the close
 * date, payments up to the close date, payments made, and finally the CloseAndPost "others". Each
 * pass lets only the first qualifying transaction of each GL code start a group. It then asks a
 * balance helper to total every matching transaction for that GL code and each tax pair. Scope and
 * sign depend on the accounting type: CloseAndPost takes every transaction and keeps the totals'
 * own signs, while other types take only the given recon's transactions and reversals and negate
 * payment-like amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex
{
    public  partial class GarletorAccountingExports
    {
        /// <summary>
        /// Returns the summary line items for pReportData. For every type except CloseAndPost, a
        /// transaction counts only when its ReconID equals pReconID or it is a reversal. No line is
        /// ever added with a zero Amount. Every pass reads pReportData.Transactions and
        /// pReportData.Balances (Debtor and CloseDate) and shares only the Taxes list built at the
        /// start. Each pass gets its own fresh GL code list.
        /// </summary>
        public static List<Structs.AccountingLineItem> DoSummaryTotals(Structs.AccountingExportStruct pReportData, 
            Enums.ReportAccountingType pAccountingType, int pReconID)
        {
            // Accumulates the result across all passes. It is returned even when a pass throws, so
            // a failure yields the lines added before it rather than an empty list.
            List<Structs.AccountingLineItem> Balances = new List<Structs.AccountingLineItem>();
            try
            {
                // Distinct (TaxID, TaxPercentage) pairs found across all transactions. Every
                // tax-split pass below runs its balance helper once per pair, so each GL code gets
                // at most one line per pair.
                List<KeyValuePair<int, double>> Taxes = new List<KeyValuePair<int, double>>();
                List<int> Invoices = new List<int>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int I = 0; I < pReportData.Transactions.Count; I++)
                    {
                        // A pair is added only if no existing entry matches both key and
                        // percentage exactly. Transactions with TaxID 1 at 15 and TaxID 1 at 14
                        // give two pairs, and three transactions at TaxID 1, 15 give one.
                        if (!Taxes.Any(K => K.Key == pReportData.Transactions[I].TaxID &&
                            K.Value == pReportData.Transactions[I].TaxPercentage))
                        {
                            Taxes.Add(new KeyValuePair<int, double>(pReportData.Transactions[I].TaxID,
                                pReportData.Transactions[I].TaxPercentage));
                        }
                        if (pAccountingType == Enums.ReportAccountingType.CloseAndPost &&
                            pReportData.Transactions[I].InvoiceID > 0)
                        {
                            if (!Invoices.Contains(pReportData.Transactions[I].InvoiceID))
                            {
                                Invoices.Add(pReportData.Transactions[I].InvoiceID);
                            }
                        }
                    }
                }
                // With no transactions, or none giving a pair, a single (0, 0.00) pair is added so
                // the per-tax loops still run once and match untaxed transactions recorded with
                // TaxID 0 and percentage 0.
                if (Taxes.Count <= 0)
                {
                    Taxes.Add(new KeyValuePair<int, double>(0, 0.00));
                }

                // Records GL codes already summed in the sales pass. The whole GL code is totalled
                // at its first qualifying transaction, so later transactions with the same code
                // must not add a second set of lines.
                List<String> GlCodeList = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int I = 0; I < pReportData.Transactions.Count; I++)
                    {
                        // The Contains check comes after isSales and the ReturnedDate test. A
                        // transaction that fails them cannot claim the GL code, and the code's
                        // first qualifying sale supplies the GLDescription and expense flag.
                        if (isSales(pReportData.Transactions[I], pAccountingType, pReconID) && 
                            isDateMinValue(pReportData.Transactions[I].ReturnedDate) && !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                        {
                            GlCodeList.Add(pReportData.Transactions[I].GLCode);

                            // One balance call per tax pair. With pairs (1, 15) and (0, 0) a GL
                            // code can yield up to two lines, and a pair with no matching
                            // transactions totals zero and is dropped.
                            for (int J = 0; J < Taxes.Count; J++)
                            {
                                decimal Amount = new decimal();
                                decimal taxBalance = new decimal();
                                // getSalesBalances applies the same isSales and ReturnedDate
                                // filters as this loop, then keeps only transactions with this GL
                                // code and exactly this tax pair. Example: two sales on GL 4000 at
                                // (1, 15) of 115 and 230 with tax 15 and 30 give Amount 345 and
                                // taxBalance 45.
                                getSalesBalances(new BalanceStruct()
                                {
                                    Transactions = pReportData.Transactions,
                                    GLCode = pReportData.Transactions[I].GLCode,
                                    IsExpenseType = pReportData.Transactions[I].ExpenseTypeID > 0,
                                    ExcludeOthers = true,
                                    ReconID = pReconID, AccountingType = pAccountingType, Tax = Taxes[J],

                                }, out Amount, out taxBalance);
                                // Groups whose total nets to zero, for example a sale of 100 and a
                                // reversal of -100, produce no line.
                                if (Amount != 0)
                                {
                                    // Amount holds the tax-inclusive total and AmountExl is
                                    // derived by subtracting the summed tax. In the example above,
                                    // AmountExl is 345 - 45 = 300.
                                    Balances.Add(new Structs.AccountingLineItem()
                                    {
                                        GLCode = pReportData.Transactions[I].GLCode,
                                        GLDescription = pReportData.Transactions[I].GLDescription,
                                        Debtor = pReportData.Balances.Debtor,
                                        IsWriteOff = pReportData.Transactions[I].ExpenseTypeID == 14,
                                        IsRefund = false,
                                        IsCreditNote = false,
                                        CredNoteTransIds = new List<int>(),
                                        Amount = Amount,
                                        AmountExl = Amount - taxBalance,
                                        TaxAmount = taxBalance,
                                        TaxPerc = Taxes[J].Value,
                                        TaxID = Taxes[J].Key
                                    });
                                }
                            }
                        }
                    }
                }

                // Fresh GL code list for the levy pass, so a code already used for sales can still
                // produce levy lines.
                GlCodeList = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int I = 0; I < pReportData.Transactions.Count; I++)
                    {
                        // Scope test: under CloseAndPost every transaction is considered,
                        // otherwise only those in this recon or marked as reversals.
                        if (pAccountingType == Enums.ReportAccountingType.CloseAndPost ||
                            pReportData.Transactions[I].ReconID == pReconID ||
                            pReportData.Transactions[I].IsReversal)
                        {
                            // Levy lines exclude transactions whose ReturnedDate is set beyond
                            // either minimum sentinel, and any with a payment type.
                            if (isDateMinValue(pReportData.Transactions[I].ReturnedDate) &&
                                pReportData.Transactions[I].PaymentTypeID <= 0)
                            {
                                // For CloseAndPost the transaction must have no expense type or
                                // type 26, and its GL code must not end with " (Credit Note)". For
                                // other types this test always passes and the next one applies
                                // instead.
                                if (pAccountingType != Enums.ReportAccountingType.CloseAndPost ||
                                    ((pReportData.Transactions[I].ExpenseTypeID <= 0 ||
                                        pReportData.Transactions[I].ExpenseTypeID == 26) &&
                                        !pReportData.Transactions[I].GLCode.EndsWith(" (Credit Note)")))
                                {
                                    // For types other than CloseAndPost only transactions without
                                    // an expense type reach the levy check. These are the same
                                    // kinds that isSales accepts, except that isSales rejects any
                                    // LevyID above zero.
                                    if (pAccountingType == Enums.ReportAccountingType.CloseAndPost ||
                                        pReportData.Transactions[I].ExpenseTypeID <= 0)
                                    {
                                        // Only transactions with a levy claim a GL code here. This
                                        // makes the levy pass the counterpart of the sales pass,
                                        // which rejects levies.
                                        if (pReportData.Transactions[I].LevyID > 0 && !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                                        {
                                            GlCodeList.Add(pReportData.Transactions[I].GLCode);
                                            for (int J = 0; J < Taxes.Count; J++)
                                            {
                                                decimal Amount = new decimal();
                                                decimal taxBalance = new decimal();
                                                // IsLevies is set so getBalances totals this GL code
                                                // and tax pair as levies. The result comes back
                                                // through the same Amount and taxBalance outs as the
                                                // sales helper.
                                                getBalances(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[I].GLCode,
                                                    IsExpenseType = pReportData.Transactions[I].ExpenseTypeID > 0,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = Taxes[J],
                                                    IsLevies = true
                                                }, out Amount, out taxBalance);
                                                if (Amount != 0)
                                                {
                                                    // Unlike sales lines, levy lines carry the
                                                    // transaction's IsReFund flag as IsRefund.
                                                    Balances.Add(new Structs.AccountingLineItem()
                                                    {
                                                        GLCode = pReportData.Transactions[I].GLCode,
                                                        GLDescription = pReportData.Transactions[I].GLDescription,
                                                        Debtor = pReportData.Balances.Debtor,
                                                        IsWriteOff = pReportData.Transactions[I].ExpenseTypeID == 14,
                                                        IsRefund = pReportData.Transactions[I].IsReFund,
                                                        IsCreditNote = false,
                                                        CredNoteTransIds = new List<int>(),
                                                        Amount = Amount,
                                                        AmountExl = Amount - taxBalance,
                                                        TaxAmount = taxBalance,
                                                        TaxPerc = Taxes[J].Value,
                                                        TaxID = Taxes[J].Key
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Fresh GL code list for the expense pass.
                GlCodeList = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int I = 0; I < pReportData.Transactions.Count; I++)
                    {
                        // isExpense applies the scope rule and the expense filters. Under
                        // CloseAndPost it also requires ExcludeFromOthers, so only excluded
                        // expenses are summarised here, and the rest go to the final "others"
                        // pass.
                        if (isExpense(pReportData.Transactions[I], pAccountingType, pReconID) && !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                        {
                            GlCodeList.Add(pReportData.Transactions[I].GLCode);
                            for (int J = 0; J < Taxes.Count; J++)
                            {
                                decimal Amount = new decimal();
                                decimal taxBalance = new decimal();
                                // getExpenseBalances re-applies isExpense to each transaction and
                                // sums Amount and TaxAmount for this GL code and exact tax pair.
                                // No ReturnedDate filter applies here.
                                getExpenseBalances(new BalanceStruct()
                                {
                                    Transactions = pReportData.Transactions,
                                    GLCode = pReportData.Transactions[I].GLCode,
                                    IsExpenseType = pReportData.Transactions[I].ExpenseTypeID > 0,
                                    ExcludeOthers = true,
                                    ReconID = pReconID,
                                    AccountingType = pAccountingType,
                                    Tax = Taxes[J],
                                }, out Amount, out taxBalance);
                                // Zero totals are skipped, the same as the != 0 test used in the
                                // other passes.
                                if (Amount < 0 || Amount > 0)
                                {
                                    // Outside CloseAndPost, payment-like expense types and refunds
                                    // are reported with the opposite sign. CloseAndPost keeps the
                                    // sign the helper returned.
                                    if (pAccountingType != Enums.ReportAccountingType.CloseAndPost)
                                    {
                                        if (pReportData.Transactions[I].ExpenseTypeID == 6 || //Payment
                                            pReportData.Transactions[I].ExpenseTypeID == 19 || //Apartment Deposit
                                            pReportData.Transactions[I].ExpenseTypeID == 17 || //Invoice Payment
                                            pReportData.Transactions[I].ExpenseTypeID == 18 || //Cash up to Bank Account Deposit
                                            pReportData.Transactions[I].IsReFund)//Is Payment Made
                                        {
                                            // Both the total and its tax are negated so AmountExl
                                            // stays consistent. For example, 115 with 15 tax
                                            // becomes -115 with -15, giving AmountExl -100.
                                            Amount = -1 * Amount;
                                            taxBalance = -1 * taxBalance;
                                        }
                                    }
                                    // IsPayment depends only on the expense type, not on the
                                    // accounting type or the refund flag. A refund that is not one
                                    // of these four types is negated above but not marked as a
                                    // payment.
                                    bool isPayment = ((pReportData.Transactions[I].ExpenseTypeID == 6) | //Payment
                                                (pReportData.Transactions[I].ExpenseTypeID == 19) | //Apartment Deposit
                                                (pReportData.Transactions[I].ExpenseTypeID == 17) | //Invoice Payment
                                                (pReportData.Transactions[I].ExpenseTypeID == 18));
                                    Balances.Add(new Structs.AccountingLineItem()
                                    {
                                        GLCode = pReportData.Transactions[I].GLCode,
                                        GLDescription = pReportData.Transactions[I].GLDescription,
                                        Debtor = pReportData.Balances.Debtor,
                                        IsWriteOff = pReportData.Transactions[I].ExpenseTypeID == 14,
                                        IsPayment = isPayment,
                                        IsRefund = pReportData.Transactions[I].IsReFund,
                                        IsCreditNote = false,
                                        CredNoteTransIds = new List<int>(),
                                        Amount = Amount,
                                        AmountExl = Amount - taxBalance,
                                        TaxAmount = taxBalance,
                                        TaxPerc = Taxes[J].Value,
                                        TaxID = Taxes[J].Key
                                    });
                                }
                            }
                        }
                    }
                }

                // Credit notes get their own lines only outside CloseAndPost. Under CloseAndPost
                // they are reported by the final "others" pass instead.
                if (pAccountingType != Enums.ReportAccountingType.CloseAndPost)
                {
                    GlCodeList = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int I = 0; I < pReportData.Transactions.Count; I++)
                        {
                            // Inside this branch the accounting type is never CloseAndPost, so
                            // only recon and reversal transactions pass.
                            if (pAccountingType == Enums.ReportAccountingType.CloseAndPost ||
                                pReportData.Transactions[I].ReconID == pReconID ||
                                pReportData.Transactions[I].IsReversal)
                            {
                                // Each GL code that has at least one credit-note transaction is
                                // totalled once. The first such transaction supplies the
                                // description.
                                if (pReportData.Transactions[I].ExpenseTypeID == (int)Enums.ExpenseTypes.CreditNote &&
                                    !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                                {
                                    GlCodeList.Add(pReportData.Transactions[I].GLCode);
                                    for (int J = 0; J < Taxes.Count; J++)
                                    {
                                        decimal Amount = new decimal();
                                        decimal taxBalance = new decimal();
                                        // The struct is kept in a variable because the same filter
                                        // values are reused below to collect the contributing
                                        // transaction IDs. IsExpenseType is forced true for credit
                                        // notes.
                                        BalanceStruct lBalStruct=new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[I].GLCode,
                                            IsExpenseType = true,
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            Tax = Taxes[J],
                                            IsLevies = false
                                        };
                                        // This pass flips no sign, so credit-note lines carry
                                        // getBalances' sign as-is.
                                        getBalances(lBalStruct, out Amount, out taxBalance);
                                        if (Amount != 0)
                                        {
                                            Structs.AccountingLineItem lLineItem = new Structs.AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[I].GLCode,
                                                GLDescription = pReportData.Transactions[I].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = false,
                                                IsCreditNote = true,
                                                CredNoteTransIds = new List<int>(),
                                                Amount = Amount,
                                                AmountExl = Amount - taxBalance,
                                                TaxAmount = taxBalance,
                                                TaxPerc = Taxes[J].Value,
                                                TaxID = Taxes[J].Key
                                            };
                                            // Attaches the IDs of every in-scope transaction
                                            // sharing the line's GL code and tax pair, so the
                                            // credit-note line can be traced back to its
                                            // transactions.
                                            lLineItem.CredNoteTransIds.AddRange(getCreditNoteTransactions(lBalStruct, lLineItem));
                                            Balances.Add(lLineItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Fresh GL code list for deposit payments that fall after the close date.
                GlCodeList = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int I = 0; I < pReportData.Transactions.Count; I++)
                    {
                        if (pAccountingType == Enums.ReportAccountingType.CloseAndPost ||
                                pReportData.Transactions[I].ReconID == pReconID ||
                                pReportData.Transactions[I].IsReversal)
                        {
                            // Only transactions with a payment type are considered in this and the
                            // next two payment passes.
                            if (pReportData.Transactions[I].PaymentTypeID > 0)
                            {
                                // Payments of the SalesInvoice type are kept only when tied to an
                                // invoice. Unlinked ones are left to the payments-made pass,
                                // whatever the accounting type.
                                if (pReportData.Transactions[I].PaymentTypeID != (int)Enums.PaymentTypes.SalesInvoice || //Is not a payment made
                                    pReportData.Transactions[I].InvoiceID > 0)
                                {
                                    // Only payments effective after the close date count here. The
                                    // comparison uses the full date and time of both values.
                                    if (pReportData.Transactions[I].EffectiveDate > pReportData.Balances.CloseDate &&
                                        !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                                    {
                                        GlCodeList.Add(pReportData.Transactions[I].GLCode);
                                        decimal Amount = new decimal();
                                        // Uses the single-result overload of getBalances with
                                        // IsDeposit and CloseDate set. No tax pair is passed, so
                                        // the deposit line is one untaxed total per GL code, and
                                        // its AmountExl, TaxAmount, TaxPerc and TaxID are not set.
                                        getBalances(new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[I].GLCode,
                                            IsDeposit = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            CloseDate = pReportData.Balances.CloseDate,
                                            IsLevies = false
                                        }, out Amount);
                                        if (Amount != 0)
                                        {
                                            // As with the other payment passes, only types other
                                            // than CloseAndPost report the deposit total with the
                                            // opposite sign.
                                            if (pAccountingType != Enums.ReportAccountingType.CloseAndPost)
                                            {
                                                Amount = -1 * Amount;
                                            }
                                            // Given the filter above, IsPaymentMade is true here
                                            // only for SalesInvoice payments that are linked to an
                                            // invoice.
                                            Balances.Add(new Structs.AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[I].GLCode,
                                                GLDescription = pReportData.Transactions[I].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = false,
                                                IsCreditNote = false,
                                                CredNoteTransIds = new List<int>(),
                                                Amount = Amount,
                                                IsDepositPayment = true,
                                                IsPaymentMade = (pReportData.Transactions[I].PaymentTypeID == (int)Enums.PaymentTypes.SalesInvoice),
                                                IsPayment = true
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Fresh GL code list for payments effective on or before the close date. It is
                // separate from the deposit list, so a GL code can appear in both passes.
                GlCodeList = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int I = 0; I < pReportData.Transactions.Count; I++)
                    {
                        if (pAccountingType == Enums.ReportAccountingType.CloseAndPost ||
                                pReportData.Transactions[I].ReconID == pReconID ||
                                pReportData.Transactions[I].IsReversal)
                        {
                            if (pReportData.Transactions[I].PaymentTypeID > 0)
                            {
                                // Outside CloseAndPost even unlinked SalesInvoice payments pass
                                // this gate and may claim a GL code. getPaymentBalances with
                                // PaymentsMade false skips them when summing, so they add nothing
                                // to the total.
                                if (pAccountingType != Enums.ReportAccountingType.CloseAndPost ||
                                    pReportData.Transactions[I].PaymentTypeID != (int)Enums.PaymentTypes.SalesInvoice || //Is not a payment made
                                    pReportData.Transactions[I].InvoiceID > 0)
                                {
                                    // This pass and the deposit pass use complementary date tests
                                    // on EffectiveDate, so a payment transaction starts a group in
                                    // exactly one of them.
                                    if (pReportData.Transactions[I].EffectiveDate <= pReportData.Balances.CloseDate &&
                                        !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                                    {
                                        GlCodeList.Add(pReportData.Transactions[I].GLCode);
                                        decimal Amount = new decimal();
                                        decimal taxBalance = new decimal();
                                        // AllTaxes makes getPaymentBalances ignore the tax pair
                                        // and sum every rate for this GL code, so a single line is
                                        // produced per GL code. It also applies its own close-date
                                        // cut, which compares against the date part of
                                        // EffectiveDate.
                                        getPaymentBalances(new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[I].GLCode,
                                            IsDeposit = false,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            CloseDate = pReportData.Balances.CloseDate,
                                            PaymentsMade = false,
                                            AllTaxes = true,
                                            Invoiced = false
                                        }, out Amount, out taxBalance);
                                        if (Amount != 0)
                                        {
                                            // The total is negated for every type except
                                            // CloseAndPost. Only Amount is set on these lines,
                                            // with no tax figures.
                                            if (pAccountingType != Enums.ReportAccountingType.CloseAndPost)
                                            {
                                                Amount = -1 * Amount;
                                            }
                                            Balances.Add(new Structs.AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[I].GLCode,
                                                GLDescription = pReportData.Transactions[I].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = false,
                                                IsCreditNote = false,
                                                CredNoteTransIds = new List<int>(),
                                                Amount = Amount,
                                                IsPaymentMade = (pReportData.Transactions[I].PaymentTypeID == (int)Enums.PaymentTypes.SalesInvoice),
                                                IsPayment = true
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The payments-made pass runs in two versions. Under CloseAndPost every
                // transaction is eligible and signs are kept, while other types restrict scope and
                // negate.
                if (pAccountingType == Enums.ReportAccountingType.CloseAndPost)
                {
                    GlCodeList = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int I = 0; I < pReportData.Transactions.Count; I++)
                        {
                            // Selects unlinked SalesInvoice payments, the only kind
                            // getPaymentBalances counts when PaymentsMade is true. No close-date
                            // filter is applied to them.
                            if (pReportData.Transactions[I].PaymentTypeID == (int)Enums.PaymentTypes.SalesInvoice && //Is a payment made
                                    pReportData.Transactions[I].InvoiceID <= 0 &&
                                    !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                            {
                                GlCodeList.Add(pReportData.Transactions[I].GLCode);
                                for (int J = 0; J < Taxes.Count; J++)
                                {
                                    decimal Amount = new decimal();
                                    decimal taxBalance = new decimal();
                                    // PaymentsMade with AllTaxes false makes the helper total one
                                    // tax pair at a time. A GL code can therefore yield one
                                    // payments-made line per tax pair.
                                    getPaymentBalances(new BalanceStruct()
                                    {
                                        Transactions = pReportData.Transactions,
                                        GLCode = pReportData.Transactions[I].GLCode,
                                        IsExpenseType = false,
                                        ExcludeOthers = true,
                                        ReconID = pReconID,
                                        AccountingType = pAccountingType,
                                        CloseDate = pReportData.Balances.CloseDate,
                                        Tax = Taxes[J],
                                        PaymentsMade = true,
                                        AllTaxes = false,
                                        Invoiced = false
                                    }, out Amount, out taxBalance);
                                    if (Amount != 0)
                                    {
                                        // These lines keep the helper's sign and carry the full
                                        // tax split, unlike the payments pass above.
                                        Balances.Add(new Structs.AccountingLineItem()
                                        {
                                            GLCode = pReportData.Transactions[I].GLCode,
                                            GLDescription = pReportData.Transactions[I].GLDescription,
                                            Debtor = pReportData.Balances.Debtor,
                                            IsWriteOff = false,
                                            IsRefund = false,
                                            IsCreditNote = false,
                                            CredNoteTransIds = new List<int>(),
                                            Amount = Amount,
                                            AmountExl = Amount - taxBalance,
                                            TaxAmount = taxBalance,
                                            TaxPerc = Taxes[J].Value,
                                            TaxID = Taxes[J].Key,
                                            IsPaymentMade = true,
                                            IsPayment = true
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    GlCodeList = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int I = 0; I < pReportData.Transactions.Count; I++)
                        {
                            // Same selection as the CloseAndPost branch, but restricted to this
                            // recon's transactions and reversals.
                            if (pReportData.Transactions[I].ReconID == pReconID ||
                                pReportData.Transactions[I].IsReversal)
                            {
                                if (pReportData.Transactions[I].PaymentTypeID == (int)Enums.PaymentTypes.SalesInvoice && //Is a payment made
                                    pReportData.Transactions[I].InvoiceID <= 0 &&
                                    !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                                {
                                    GlCodeList.Add(pReportData.Transactions[I].GLCode);
                                    for (int J = 0; J < Taxes.Count; J++)
                                    {
                                        decimal Amount = new decimal();
                                        decimal taxBalance = new decimal();
                                        // Identical filter values to the CloseAndPost branch.
                                        // getPaymentBalances itself also applies the
                                        // recon/reversal scope for types other than CloseAndPost.
                                        getPaymentBalances(new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[I].GLCode,
                                            IsExpenseType = false,
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            CloseDate = pReportData.Balances.CloseDate,
                                            Tax = Taxes[J],
                                            PaymentsMade = true,
                                            AllTaxes = false,
                                            Invoiced = false
                                        }, out Amount, out taxBalance);
                                        if (Amount != 0)
                                        {
                                            // Amount and tax are both negated, so a payment of 115
                                            // with 15 tax becomes -115, -15 and AmountExl -100.
                                            Amount = -1 * Amount;
                                            taxBalance = -1 * taxBalance;
                                            Balances.Add(new Structs.AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[I].GLCode,
                                                GLDescription = pReportData.Transactions[I].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = false,
                                                IsCreditNote = false,
                                                CredNoteTransIds = new List<int>(),
                                                Amount = Amount,
                                                AmountExl = Amount - taxBalance,
                                                TaxAmount = taxBalance,
                                                TaxPerc = Taxes[J].Value,
                                                TaxID = Taxes[J].Key,
                                                IsPaymentMade = true,
                                                IsPayment = true
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The "others" pass runs only for CloseAndPost. It collects expenses not flagged
                // ExcludeFromOthers, which isExpense rejected earlier, including credit notes and
                // refunds.
                if (pAccountingType == Enums.ReportAccountingType.CloseAndPost)
                {
                    GlCodeList = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int I = 0; I < pReportData.Transactions.Count; I++)
                        {
                            // Always true inside this branch, so every transaction is considered.
                            if (pAccountingType == Enums.ReportAccountingType.CloseAndPost ||
                                pReportData.Transactions[I].ReconID == pReconID ||
                                pReportData.Transactions[I].IsReversal)
                            {
                                // Any positive expense type qualifies here, including the payment
                                // types, type 26 and credit notes. The only conditions are the
                                // ExcludeFromOthers flag and the first-seen GL code.
                                if (pReportData.Transactions[I].ExpenseTypeID > 0 &&
                                    !pReportData.Transactions[I].ExcludeFromOthers &&
                                    !GlCodeList.Contains(pReportData.Transactions[I].GLCode))
                                {
                                    GlCodeList.Add(pReportData.Transactions[I].GLCode);
                                    for (int J = 0; J < Taxes.Count; J++)
                                    {
                                        decimal Amount = new decimal();
                                        decimal taxBalance = new decimal();
                                        // ExcludeOthers is false, the inverse of every earlier
                                        // expense pass, so getBalances totals the transactions
                                        // left for "others". The struct is kept for the
                                        // credit-note lookup below.
                                        BalanceStruct lBalStruct = new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[I].GLCode,
                                            IsExpenseType = pReportData.Transactions[I].ExpenseTypeID > 0,
                                            ExcludeOthers = false,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            Tax = Taxes[J]
                                        };
                                        getBalances(lBalStruct, out Amount, out taxBalance);
                                        if (Amount != 0)
                                        {
                                            // A line counts as a credit note by expense type or
                                            // when its GL code contains " (Credit Note)". This is
                                            // looser than the EndsWith test used in isSales and
                                            // isExpense.
                                            Structs.AccountingLineItem lLineItem = new Structs.AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[I].GLCode,
                                                GLDescription = pReportData.Transactions[I].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = pReportData.Transactions[I].IsReFund,
                                                IsCreditNote = (pReportData.Transactions[I].ExpenseTypeID == (int)Enums.ExpenseTypes.CreditNote || pReportData.Transactions[I].GLCode.Contains(" (Credit Note)")),
                                                CredNoteTransIds = new List<int>(),
                                                Amount = Amount,
                                                AmountExl = Amount - taxBalance,
                                                TaxAmount = taxBalance,
                                                TaxPerc = Taxes[J].Value,
                                                ExpenseTypeID = pReportData.Transactions[I].ExpenseTypeID,
                                                TaxID = Taxes[J].Key,
                                                IsAllocation=false
                                            };
                                            // Transaction IDs are gathered only for credit-note
                                            // lines, using the same GL code and tax pair matching
                                            // as the credit-note pass.
                                            if ((pReportData.Transactions[I].ExpenseTypeID == (int)Enums.ExpenseTypes.CreditNote || pReportData.Transactions[I].GLCode.Contains(" (Credit Note)")))
                                            {
                                                lLineItem.CredNoteTransIds.AddRange(getCreditNoteTransactions(lBalStruct, lLineItem));
                                            }
                                            // adjustAmountNegative returns the item unchanged for
                                            // CloseAndPost. The returned value is stored, so any
                                            // sign change it made would be kept.
                                            lLineItem = adjustAmountNegative(pAccountingType, lLineItem);
                                            // An "others" line is marked as a payment for refunds,
                                            // for expense types 17, 19, 18 and 6, or when
                                            // GarletorCache.IsRefund returns true for its expense
                                            // type.
                                            lLineItem.IsPayment = ((pReportData.Transactions[I].IsReFund) | //Is Payment Made
                                                    (pReportData.Transactions[I].ExpenseTypeID == 17) | //Invoice Payment
                                                    (pReportData.Transactions[I].ExpenseTypeID == 19) | //Apartment Deposit
                                                    (pReportData.Transactions[I].ExpenseTypeID == 18) | //Cash up to Bank Account Deposit
                                                    (pReportData.Transactions[I].ExpenseTypeID == 18) |
                                                    (pReportData.Transactions[I].ExpenseTypeID == 6) //Payment
                                                    ||
                                                    GarletorCache.IsRefund(pReportData.Transactions[I].ExpenseTypeID)
                                                );
                                            Balances.Add(lLineItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in any pass is logged and swallowed. Execution falls through to
                // return whatever lines were added before the failure.
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
            }
            return Balances;
        }

        /// <summary>
        /// Decides whether a transaction belongs on a sales line. The rules are: in scope, not a
        /// payment, no disallowed expense type, and not a levy. pExportID is compared against the
        /// transaction's ReconID, and callers pass the recon ID.
        /// </summary>
        static bool isSales(Structs.AccountingTransStruct pTran,
            Enums.ReportAccountingType pAccountingType, int pExportID)
        {
            // & binds tighter than &&, so this reads (not CloseAndPost and ReconID differs) and
            // not a reversal. Example: a non-CloseAndPost call with ReconID 5 against 7 and
            // IsReversal false returns false, while the same transaction with IsReversal true goes
            // on to the next checks.
            if (pAccountingType != Enums.ReportAccountingType.CloseAndPost &
                            pTran.ReconID != pExportID &&
                            !pTran.IsReversal)
            {
                return false;
            }
            // Payments are summed by the payment passes, never as sales.
            if (pTran.PaymentTypeID > 0)
            {
                return false;
            }
            // Under CloseAndPost a sale may carry expense type 26 but no other positive type, and
            // its GL code must not end with " (Credit Note)".
            if (pAccountingType == Enums.ReportAccountingType.CloseAndPost)
            {
                if ((pTran.ExpenseTypeID > 0 && pTran.ExpenseTypeID != 26) || pTran.GLCode.EndsWith(" (Credit Note)"))
                {
                    return false;
                }
            }
            // For every other type any positive expense type disqualifies the transaction. Those
            // transactions are left to the expense and credit-note passes.
            if (pAccountingType != Enums.ReportAccountingType.CloseAndPost)
            {
                if (pTran.ExpenseTypeID > 0)
                {
                    return false;
                }
            }
            // Levies are excluded so they are totalled only by the levy pass and never counted
            // twice.
            if (pTran.LevyID > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether a transaction belongs on an expense line. It must have a positive
        /// expense type, no payment type, and fall within the same recon/reversal scope as isSales.
        /// </summary>
        static bool isExpense(Structs.AccountingTransStruct pTran,
            Enums.ReportAccountingType pAccountingType, int pExportID)
        {
            if (pAccountingType != Enums.ReportAccountingType.CloseAndPost &
                            pTran.ReconID != pExportID &&
                            !pTran.IsReversal)
            {
                return false;
            }
            // A transaction with both an expense type and a payment type is treated as a payment,
            // not an expense.
            if (pTran.ExpenseTypeID <= 0 || pTran.PaymentTypeID > 0)
            {
                return false;
            }
            // Under CloseAndPost this pass keeps only expenses flagged ExcludeFromOthers that are
            // not credit-note GL codes, type 26, refunds or type 6. Everything else is left to the
            // levy/sales checks or to the "others" pass.
            if (pAccountingType == Enums.ReportAccountingType.CloseAndPost)
            {
                if (pTran.GLCode.EndsWith(" (Credit Note)")
                    || pTran.ExpenseTypeID == 26
                    || !pTran.ExcludeFromOthers
                    || pTran.IsReFund || pTran.ExpenseTypeID==6)
                {
                    return false;
                }
            }
            // Credit notes are never expense lines under any accounting type.
            if (pTran.ExpenseTypeID == (int)Enums.ExpenseTypes.CreditNote)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sums tax-inclusive Amount and TaxAmount over every transaction that isSales accepts, has
        /// no ReturnedDate, and matches the struct's GL code and exact tax pair. The other struct
        /// fields do not affect it.
        /// </summary>
        static void getSalesBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
        {
            // The outs are zeroed first, so a null or empty list yields 0 and 0.
            balance = new decimal();
            taxBalance = new decimal();
            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int I = 0; I < pBalanceStruct.Transactions.Count; I++)
                    {
                        // The tax pair is matched by exact equality on both TaxID and the double
                        // percentage, the same way the Taxes list was built from these fields.
                        if(isSales(pBalanceStruct.Transactions[I], pBalanceStruct.AccountingType, pBalanceStruct.ReconID) &&
                            isDateMinValue(pBalanceStruct.Transactions[I].ReturnedDate) &&
                                pBalanceStruct.GLCode == pBalanceStruct.Transactions[I].GLCode &&
                                pBalanceStruct.Tax.Value == pBalanceStruct.Transactions[I].TaxPercentage &&
                                pBalanceStruct.Tax.Key == pBalanceStruct.Transactions[I].TaxID)
                        {
                            balance = balance + pBalanceStruct.Transactions[I].Amount;
                            taxBalance = taxBalance + pBalanceStruct.Transactions[I].TaxAmount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the error is logged and the outs keep the partial sums reached
                // so far.
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
            }
        }

        /// <summary>
        /// True when the date equals either minimum sentinel.
        /// </summary>
        static bool isDateMinValue(DateTime pDate)
        {
            // Both DateTime.MinValue (year 1) and SqlDateTime.MinValue (1 January 1753) count, so
            // dates loaded from SQL Server and default-initialised dates are treated alike.
            return (pDate == System.Data.SqlTypes.SqlDateTime.MinValue.Value || pDate == DateTime.MinValue);
        }
        
        /// <summary>
        /// Sums Amount and TaxAmount for transactions that isExpense accepts and that match the GL
        /// code and exact tax pair. There is no ReturnedDate filter. Zeroing, empty input and
        /// exception handling behave as in getSalesBalances.
        /// </summary>
        static void getExpenseBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
        {
            balance = new decimal();
            taxBalance = new decimal();
            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int I = 0; I < pBalanceStruct.Transactions.Count; I++)
                    {
                        if (isExpense(pBalanceStruct.Transactions[I], pBalanceStruct.AccountingType, pBalanceStruct.ReconID)
                            && pBalanceStruct.GLCode == pBalanceStruct.Transactions[I].GLCode &&
                                pBalanceStruct.Tax.Value == pBalanceStruct.Transactions[I].TaxPercentage &&
                                pBalanceStruct.Tax.Key == pBalanceStruct.Transactions[I].TaxID)
                        {
                            balance = balance + pBalanceStruct.Transactions[I].Amount;
                            taxBalance = taxBalance + pBalanceStruct.Transactions[I].TaxAmount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
            }
        }

        /// <summary>
        /// Sums payment transactions for one GL code, in one of two modes. With PaymentsMade true
        /// it counts unlinked SalesInvoice payments at any date. Otherwise it counts all other
        /// payments whose effective date is on or before CloseDate.
        /// </summary>
        static void getPaymentBalances(BalanceStruct pBalanceStruct, out decimal balance,
            out decimal taxBalance)
        {
            balance = new decimal();
            taxBalance = new decimal();
            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int I = 0; I < pBalanceStruct.Transactions.Count; I++)
                    {
                        // Scope rule shared with the summary passes: everything under
                        // CloseAndPost, otherwise this recon's transactions and reversals.
                        if (pBalanceStruct.AccountingType == Enums.ReportAccountingType.CloseAndPost ||
                                pBalanceStruct.Transactions[I].ReconID == pBalanceStruct.ReconID ||
                                pBalanceStruct.Transactions[I].IsReversal)
                        {
                            // Only transactions with a payment type and the requested GL code are
                            // considered.
                            if (pBalanceStruct.Transactions[I].PaymentTypeID > 0 &&
                                pBalanceStruct.GLCode == pBalanceStruct.Transactions[I].GLCode)
                            {
                                // AllTaxes skips tax matching, so the totals span every rate for
                                // the GL code. Otherwise TaxID and percentage must both match Tax
                                // exactly.
                                if (pBalanceStruct.AllTaxes ||
                                    (pBalanceStruct.Tax.Value == pBalanceStruct.Transactions[I].TaxPercentage &&
                                        pBalanceStruct.Tax.Key == pBalanceStruct.Transactions[I].TaxID))
                                {
                                    // PaymentsMade keeps only SalesInvoice payments with no
                                    // InvoiceID, and the continue statements skip everything else
                                    // before it is summed.
                                    if (pBalanceStruct.PaymentsMade)
                                    {
                                        if (pBalanceStruct.Transactions[I].InvoiceID > 0)
                                        {
                                            continue;
                                        }
                                        if (pBalanceStruct.Transactions[I].PaymentTypeID != (int)Enums.PaymentTypes.SalesInvoice) //Is not a payment made
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // The inverse mode excludes exactly those unlinked
                                        // SalesInvoice payments, so the two modes never count the
                                        // same transaction.
                                        if (pBalanceStruct.Transactions[I].PaymentTypeID == (int)Enums.PaymentTypes.SalesInvoice &&
                                            pBalanceStruct.Transactions[I].InvoiceID <= 0)
                                        {
                                            continue;
                                        }
                                        // Compares against the date part of EffectiveDate. With
                                        // CloseDate at midnight on the 31st, a payment at 14:00 on
                                        // the 31st is still counted, and one on the 1st of the
                                        // next month is skipped.
                                        if (pBalanceStruct.CloseDate < pBalanceStruct.Transactions[I].EffectiveDate.Date)
                                        {
                                            continue;
                                        }
                                    }
                                    // Amounts add with their stored signs. Callers decide whether
                                    // to negate the total.
                                    balance = balance + pBalanceStruct.Transactions[I].Amount;
                                    taxBalance = taxBalance + pBalanceStruct.Transactions[I].TaxAmount;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
            }
        }

        /// <summary>
        /// Flips the sign of Amount, AmountExl and TaxAmount for payment-like lines. Callers must
        /// use the returned item.
        /// </summary>
        static Structs.AccountingLineItem adjustAmountNegative(Enums.ReportAccountingType pAccountingType, Structs.AccountingLineItem expense)
        {
            // CloseAndPost totals keep the sign they were summed with.
            if (pAccountingType == Enums.ReportAccountingType.CloseAndPost)
            {
                return expense;
            }

            // Refunds are negated first, whatever their expense type. Example: Amount 115,
            // AmountExl 100, TaxAmount 15 becomes -115, -100, -15.
            if (expense.IsRefund)
            {
                expense.Amount = expense.Amount * -1;
                expense.AmountExl = expense.AmountExl * -1;
                expense.TaxAmount = expense.TaxAmount * -1;
                return expense;
            }
            else if (expense.ExpenseTypeID == 6) //Payment
            {
                expense.Amount = expense.Amount*-1;
                expense.AmountExl = expense.AmountExl * -1;
                expense.TaxAmount = expense.TaxAmount * -1;
                return expense;
            }
            else if (expense.ExpenseTypeID == 19) //Apartment Deposit
            {
                expense.Amount = expense.Amount * -1;
                expense.AmountExl = expense.AmountExl * -1;
                expense.TaxAmount = expense.TaxAmount * -1;
                return expense;
            }
            else if (expense.ExpenseTypeID == 17) //Invoice Payment
            {
                expense.Amount = expense.Amount * -1;
                expense.AmountExl = expense.AmountExl * -1;
                expense.TaxAmount = expense.TaxAmount * -1;
                return expense;
            }
            else if (expense.ExpenseTypeID == 18) //Cash up to Bank Account Deposit
            {
                expense.Amount = expense.Amount * -1;
                expense.AmountExl = expense.AmountExl * -1;
                expense.TaxAmount = expense.TaxAmount * -1;
                return expense;
            }
            // Any other expense type is returned with its amounts unchanged.
            return expense;
        }

        /// <summary>
        /// Lists the TransactionID of each in-scope transaction that matches the line item's GL
        /// code, TaxPerc and TaxID. The struct supplies the transactions, scope and accounting
        /// type.
        /// </summary>
        static List<int> getCreditNoteTransactions(BalanceStruct pBalanceStruct, Structs.AccountingLineItem pLineItem)
        {
            List<int> CreditNoteTransactions = new List<int>();
            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int I = 0; I < pBalanceStruct.Transactions.Count; I++)
                    {
                        // Same scope rule as the balance helpers, so the IDs come from the same
                        // set of transactions that could have made up the line's total.
                        if (pBalanceStruct.AccountingType == Enums.ReportAccountingType.CloseAndPost ||
                                pBalanceStruct.Transactions[I].ReconID == pBalanceStruct.ReconID ||
                                pBalanceStruct.Transactions[I].IsReversal)
                        {
                            // Matching uses only the GL code and tax pair, not the expense type.
                            // Any in-scope transaction sharing them is listed, even one that did
                            // not contribute to the credit-note total.
                            if (pLineItem.GLCode == pBalanceStruct.Transactions[I].GLCode &&
                                pLineItem.TaxPerc == pBalanceStruct.Transactions[I].TaxPercentage &&
                                pLineItem.TaxID == pBalanceStruct.Transactions[I].TaxID)
                            {
                                CreditNoteTransactions.Add(pBalanceStruct.Transactions[I].TransactionID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
            }
            // After a logged exception, the IDs collected before the failure are still returned.
            return CreditNoteTransactions;
        }
        
    }
}
