/*
 * Builds a plain-text credit limit slip for a debtor account and either hands it back to the
 * caller or sends it to a terminal's printer. PrintCreditLimitSlip validates its ids, asks
 * GetCreditLimitSlip for the text and treats an empty result as failure. GetCreditLimitSlip loads
 * the account, reads the balance from debtor ageing, and assembles a venue header, operator and
 * date, and the limit, balance and available figures. It then records the print in the activity
 * log.
 */
using System;
using System.Collections.Generic;
using BelraBex;
using BelraBex.Enums;
using SBase;

namespace POSSlipBuilder.Unformatted
{
    public class CreditLimitSlip : UnformattedSlip
    {

        /// <summary>
        /// Returns true once text is produced and either returned or passed to the printing
        /// service; ids of zero or less, an empty slip or an unknown terminal give false with
        /// outPrintText left empty.
        /// </summary>
        public static bool PrintCreditLimitSlip(int pAccID, int pTerminalID, int pActiveUserID, bool pUsingLocalPrinting, out string outPrintText)
        {
            outPrintText = "";
            if (pAccID <= 0 || pTerminalID <= 0 || pActiveUserID <= 0)
            {
                return false;
            }

            string printText = GetCreditLimitSlip(pAccID, pActiveUserID);
            if (string.IsNullOrEmpty(printText))
            {
                return false;
            }

            // With local printing the terminal is never loaded, so pTerminalID only has to be
            // positive.
            if (pUsingLocalPrinting)
            {
                outPrintText = printText;
            }
            else
            {
                BelraBex.SdhTerminal thisTerminal = SdhTerminals.Load(pTerminalID);
                if (thisTerminal == null)
                {
                    return false;
                }

                mPrintingService.Print(thisTerminal.Printer, printText);
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string on invalid ids, a missing account or any exception, which
        /// PrintCreditLimitSlip reports as false.
        /// </summary>
        public static string GetCreditLimitSlip(int pAccID, int pActiveUserID)
        {
            if (pAccID <= 0 || pActiveUserID <= 0)
            {
                return string.Empty;
            }

            string returnVal = string.Empty;
            try
            {
                BelraBex.SdlAccount thisAccount = new SdlAccount(pAccID);
                if (thisAccount == null || thisAccount.accountID <= 0)
                {
                    return string.Empty;
                }

                decimal balance = 0;
                // Only the first ageing entry's balance is used; with no entries the balance stays
                // 0.
                List<BelraBex.Structs.DebtorAgeing> debtorAgelst = BelraBex.SdhDebtor.GetDebtorAgeingDebtor(pAccID);
                if (debtorAgelst != null && debtorAgelst.Count > 0)
                {
                    balance = debtorAgelst[0].balance;
                }

                BelraBex.SdlVenueInfo thisVenue = SdlCache.ActiveVenue;
                returnVal = CenterText(thisVenue.Name, false);
                returnVal += CenterText("Tel : " + (thisVenue.TelBusiness != null ? thisVenue.TelBusiness : ""), true);
                returnVal += CenterText("Email : " + (thisVenue.EmailManager != null ? thisVenue.EmailManager : ""), true);
                returnVal += CenterText("Website : " + (thisVenue.WebSite != null ? thisVenue.WebSite : ""), true);
                returnVal += "\n\nOperator : " + BelraBex.SdlUsers.getUserFirstLastName(pActiveUserID).Trim();
                returnVal += "\nPrint Date : " + DateTime.Now.ToString("ddd dd/MM/yyyy HH:mm:ss");
                returnVal += "\n\nAccount Name : " + thisAccount.name;
                returnVal += "\nAccount Number : " + thisAccount.AccountNumber;
                // The " 0.00" format keeps a leading space, so a limit of 1500 prints as "
                // 1500.00".
                returnVal += "\n\nCredit Limit : " + (thisAccount.HasCreditLimit ? thisAccount.CreditLimit.ToString(" 0.00") : "n/a");
                returnVal += "\nBalance : " + balance.ToString(" 0.00");
                returnVal += "\nTotal Available : ";
                
                if (thisAccount.HasCreditLimit)
                {
                    // For example, a limit of 500 and a balance of 120.50 give " 379.50"; a
                    // balance above the limit prints a negative figure.
                    returnVal += (thisAccount.CreditLimit - balance).ToString(" 0.00");
                }
                else
                {
                    returnVal += "n/a";
                }

                // Reached only after the whole slip is built, so failed builds are not logged.
                SdlActivityLog.AddActivity("User printed credit limit slip for account " + thisAccount.name, ActivityCategory.DebtorManagement, -1, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // Clears any partly built text so callers never receive a truncated slip.
                returnVal = string.Empty;
            }

            return returnVal;
        }
    }
}
