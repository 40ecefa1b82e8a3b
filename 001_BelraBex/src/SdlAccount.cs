using System;
using System.Collections.Generic;
using System.Data;
using BelraBex.Structs;
using SBase;

namespace BelraBex
{
	/// <summary>A debtor account (SdAccounts).</summary>
	public partial class SdlAccount
	{
		public int accountID { get; set; }
		public string name { get; set; }
		public string AccountNumber { get; set; }
		public bool HasCreditLimit { get; set; }
		public decimal CreditLimit { get; set; }

		public SdlAccount()
		{
		}

		/// <summary>Loads the account; accountID stays 0 when there is none.</summary>
		public SdlAccount(int pAccountID)
		{
			DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT AccountID, Name, AccountNumber, HasCreditLimit, CreditLimit FROM SdAccounts WITH (NOLOCK) WHERE AccountID=" + pAccountID.ToString()));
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

	public static partial class SdhDebtor
	{
		/// <summary>The account's balance (its transactions' amounts), aged by their dates into current (under 30 days), 30, 60, 90 and 120 days and more.</summary>
		public static List<DebtorAgeing> GetDebtorAgeingDebtor(int pAccountID)
		{
			DebtorAgeing lAgeing = new DebtorAgeing { accountID = pAccountID };
			foreach (DataRow lRow in GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT Amount, DateCreated FROM SdTransactions WITH (NOLOCK) WHERE AccountID=" + pAccountID.ToString())).Rows)
			{
				decimal lAmount = Utils.SQLObjectGetDecimal(lRow[0]);
				int lDays = (DateTime.Today - Utils.SQLObjectGetDateTime(lRow[1]).Date).Days;
				if (lDays >= 120)
				{
					lAgeing.days120 += lAmount;
				}
				else if (lDays >= 90)
				{
					lAgeing.days90 += lAmount;
				}
				else if (lDays >= 60)
				{
					lAgeing.days60 += lAmount;
				}
				else if (lDays >= 30)
				{
					lAgeing.days30 += lAmount;
				}
				else
				{
					lAgeing.current += lAmount;
				}
				lAgeing.balance += lAmount;
			}
			return new List<DebtorAgeing> { lAgeing };
		}
	}
}
