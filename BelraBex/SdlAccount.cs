/*
 * Loads a debtor account's details and builds an ageing summary of its transaction amounts. The
 * account constructor reads one row, and the ageing method sorts every transaction of an account
 * into age buckets by days since creation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BelraBex.Structs;
using SBase;

namespace BelraBex
{
    public partial class SdlAccount
    {
        public int accountID { get; set; }
        public string name { get; set; }
        public string AccountNumber { get; set; }
        public bool HasCreditLimit { get; set; }
        public decimal CreditLimit { get; set; }

        public SdlAccount(int pAccountID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT AccountID, Name, AccountNumber, HasCreditLimit, CreditLimit FROM SdAccounts WITH (NOLOCK) WHERE AccountID=" + pAccountID.ToString()));
            // If no account row exists the properties keep their defaults, so accountID stays 0.
            if (lTable.Rows.Count > 0)
            {
                DataRow lRow = lTable.Rows[0];
                accountID = Utils.SQLObjectGetId(lRow[0]);
                name = Utils.SQLObjectGetString(lRow[1]);
                AccountNumber = Utils.SQLObjectGetString(lRow[2]);
                HasCreditLimit = GarletorCache.SQLObjectGetBoolean(lRow[3]);
                CreditLimit = Utils.SQLObjectGetDecimal(lRow[4]);
            }
        }
    }

    public partial class SdhDebtor
    {
        public static List<DebtorAgeing> GetDebtorAgeingDebtor(int pAccountID)
        {
            DebtorAgeing lAgeing = new DebtorAgeing { accountID = pAccountID };
            foreach (DataRow lRow in GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT Amount, DateCreated FROM SdTransactions WITH (NOLOCK) WHERE AccountID=" + pAccountID.ToString())).Rows)
            {
                // Days count calendar dates from creation to today, so a line created yesterday at
                // any hour is 1 day old.
                age(ref lAgeing, Utils.SQLObjectGetDecimal(lRow[0]), (DateTime.Today - Utils.SQLObjectGetDateTime(lRow[1]).Date).Days);
            }
            // Always one entry, with every total zero when the account has no transactions.
            return new List<DebtorAgeing> { lAgeing };
        }

        private static void age(ref DebtorAgeing pAgeing, decimal pAmount, int pDays)
        {
            // Buckets are 120 days and over, 90 to 119, 60 to 89, 30 to 59, and under 30 as
            // current. Within current, days7 also takes lines aged 7 to 29 days, and balance takes
            // every amount. So 50 at 45 days adds to days30 and balance, while 20 at 10 days adds
            // to current, days7 and balance.
            if (pDays >= 120)
            {
                pAgeing.days120 += pAmount;
            }
            else if (pDays >= 90)
            {
                pAgeing.days90 += pAmount;
            }
            else if (pDays >= 60)
            {
                pAgeing.days60 += pAmount;
            }
            else if (pDays >= 30)
            {
                pAgeing.days30 += pAmount;
            }
            else
            {
                pAgeing.current += pAmount;
                if (pDays >= 7)
                {
                    pAgeing.days7 += pAmount;
                }
            }
            pAgeing.balance += pAmount;
        }
    }
}
