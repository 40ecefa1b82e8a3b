/*
 * Builds a 40-column plain-text payout slip for a cash payout transaction, then either returns the
 * text to the caller or sends it to the terminal's printer. GetPayOutSlip reads the active venue
 * and the default tax info from SdlCache to build the header. It adds operator, dates, terminal,
 * amount, reason and signature lines. PrintPayOut wraps that builder and chooses the output path
 * with the local-printing flag.
 */
using POSSlipBuilder.Models;
using BelraBex;
using System;
namespace POSSlipBuilder.Unformatted
{
    public class PayoutSlip : UnformattedSlip
    {
        public static bool PrintPayOut(SdhTransaction pTran, SdhTerminal pPosTerminal, String pUserName, bool pUsingLocalPrinting, out String outPrintText)
        {
            // The out text is set before any check, so every false return leaves the caller with
            // an empty string.
            outPrintText = "";

            if (pTran == null || pPosTerminal == null || string.IsNullOrEmpty(pUserName))
                return false;

            SlipData lSlip = GetPayOutSlip(pTran, pPosTerminal, pUserName);
            if (lSlip == null || String.IsNullOrEmpty(lSlip.SlipText))
                return false;

            // For local printing the text goes back to the caller and no printer name is needed.
            // Only the remote path needs the slip to carry a printer.
            if (pUsingLocalPrinting)
            {
                outPrintText = lSlip.SlipText;
            }
            else
            {
                if (String.IsNullOrEmpty(lSlip.PrinterName))
                    return false;

                mPrintingService.Print(lSlip.PrinterName, lSlip.SlipText);
            }

            return true;
        }

        public static SlipData GetPayOutSlip(SdhTransaction pTran, SdhTerminal pPosTerminal, String pUserName)
        {
            if (pTran == null || pPosTerminal == null || String.IsNullOrEmpty(pUserName))
                return null;
            String lSlipText = String.Empty;
            try
            {
                SdlVenueInfo lVenue = SdlCache.ActiveVenue;
                BelraBex.Structs.TaxInfo lTaxRate = SdlCache.GetTaxInfo(SdlCache.GetDefaultTaxID());

                // The venue name has no leading newline because it is the slip's first line.
                // CenterText returns an empty string for a labelled line whose value is empty, so
                // a null phone, fax, email or website line is left out entirely.
                lSlipText = CenterText(lVenue.Name, false);
                lSlipText += CenterText("Reg# : " + lVenue.CompanyRegNumber, true);
                lSlipText += CenterText(lTaxRate.mName + "# : " + lVenue.VATRegNo, true);
                lSlipText += CenterText("Tel : " + (lVenue.TelBusiness != null ? lVenue.TelBusiness : ""), true);
                lSlipText += CenterText("Fax : " + (lVenue.TelFax != null ? lVenue.TelFax : ""), true);
                lSlipText += CenterText("Email : " + (lVenue.EmailManager != null ? lVenue.EmailManager : ""), true);
                lSlipText += CenterText("Website : " + (lVenue.WebSite != null ? lVenue.WebSite : ""), true);

                lSlipText += "\n\nOperator : " + pUserName.Trim();
                lSlipText += "\nPrint Date : " + DateTime.Now.ToString("ddd dd/MM/yyyy HH:mm:ss");
                lSlipText += "\nPayout Date : " + pTran.DateCreated.ToString("ddd dd/MM/yyyy HH:mm:ss");

                // The terminal number is shown once when it equals the name; otherwise it is shown
                // as "number - name".
                lSlipText += "\n\nTerminal : " + (pPosTerminal.TermNo.Equals(pPosTerminal.TermName) ? pPosTerminal.TermNo : pPosTerminal.TermNo + " - " + pPosTerminal.TermName);

                // 6 + 25 + 9 gives a 40-character line with the amount right-aligned. An amount
                // longer than 9 characters makes the line wider than 40.
                lSlipText += "\nPayout" + string.Empty.PadRight(25) + pTran.Amount.ToString("0.00").PadLeft(9);

                lSlipText += "\n" + WordWrap(pTran.PayoutReason);

                // The " 0.00" format has a literal leading space. 4 + 27 + 9 still gives 40
                // columns.
                lSlipText += "\n\nCash" + string.Empty.PadRight(27) + pTran.Amount.ToString(" 0.00").PadLeft(9);

                // Both signature lines fill to 40 columns: 15 + 25 here and 10 + 30 on the next
                // line.
                lSlipText += "\n\nName & Surname " + string.Empty.PadRight(25, '_');
                lSlipText += "\n\n\nSignature " + string.Empty.PadRight(30, '_');
            }
            catch (Exception e)
            {
                // Any failure while building the slip, such as a venue or tax lookup that throws,
                // is logged and turned into a null slip. PrintPayOut then treats that as false.
                SBase.Utils.WriteLog(e);
                return null;
            }

            // The slip is addressed to the terminal's Printer field, which PrintPayOut checks only
            // on the non-local path.
            return new SlipData(pPosTerminal.Printer, lSlipText);
        }
    }
}
