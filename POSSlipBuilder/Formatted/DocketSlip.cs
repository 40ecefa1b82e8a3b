/*
 * Builds a formatted docket for a POS tab and sends it to the terminal's printer. PrintDocket
 * updates the print counters and asks GetDocketSlipData to gather the tab, delivery, totals and
 * lookup values into one DocketConstructionData. GetPrintDocument then wraps that data in a
 * PrintDocument whose PrintPage handler draws, in order, the header, the item rows, totals, the
 * write-in footer, buyer and invoice details, a QR code and a closing line. getPosTrans merges,
 * orders and groups the transactions into printable lines and sums every total the page uses. The
 * handler keeps per-section printed flags in captured locals, so a docket that spills onto several
 * pages resumes where the last page stopped.
 */
using DatabaseHandlers;
using SBase;
using BelraBex;
using BelraBex.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using POSSlipBuilder.Models;


namespace POSSlipBuilder.Formatted
{
    /// <summary>
    /// Formatted docket printer built on FormattedSlip. It draws with the fonts, string formats,
    /// slip width and PrintLine, PrintTotal, DrawPosImage and MeasureHeight helpers inherited from
    /// that base.
    /// </summary>
    public class DocketSlip : FormattedSlip
    {
        #region Private Structs
        /// <summary>
        /// One column of the item table: the header text, its width in drawing units, the measured
        /// row height and the alignment used for its cells.
        /// </summary>
        private struct Column
        {
            public string Header;
            /// <summary>
            /// Widths are added to a running rectangle offset, so the columns sit side by side from
            /// the left edge.
            /// </summary>
            public int Width;
            public int Height;
            public StringFormat Format;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Adds nothing beyond the base constructor.
        /// </summary>
        public DocketSlip()
            : base()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Prints the docket for one tab's transactions. It returns false only when no docket data
        /// could be built, which happens when pTrans is null or empty. A setup failure that leaves
        /// no print document still returns true, with nothing printed. pPrintToLocal is accepted
        /// but not read here.
        /// </summary>
        public bool PrintDocket(List<SdhTransaction> pTrans, SdhTerminal posTerminal, string tableName, bool showDeleted, string userName, string roomName, int resId, long pSiteID, int pInvoiceID = -1, bool pTranDetail = false, bool pExcludeResSystem = false, int pSupervisorID = -1, int pActiveUserID = -1, bool pPrintToLocal = false)
		{
			// The first pair of counter updates, passed true, runs only for a real invoice (ID
			// above zero) in a non-deleted view whose first transaction belongs to a tab.
			if (pInvoiceID > 0 && !showDeleted && pTrans.Count > 0 && pTrans[0].PosTabID > 0)
			{
				POSSlipBuilder.Unformatted.DocketSlip.UpdateDocketPrintCount(pTrans[0].PosTabID, true);
				SdhInvoice.UpdatePrintCount(pInvoiceID, true);
			}
			// Building the data also logs the docket print, so the log entry is written before
			// anything reaches the printer.
			DocketConstructionData lData = GetDocketSlipData(pTrans, posTerminal, tableName, showDeleted, userName, roomName, resId, pSiteID, pInvoiceID, pTranDetail, pExcludeResSystem, pSupervisorID, pActiveUserID);
			if (lData == null)
				return false;
			PrintDocument pd = GetPrintDocument(lData);
			if (pd != null)
			{
				// The second pair of counter updates, passed false, runs once printing has been
				// requested. Unlike the first pair it is not limited to invoices, so the default
				// invoice ID of -1 is passed through as is.
				FormattedSlip.mPrintingService.Print(pd);
				POSSlipBuilder.Unformatted.DocketSlip.UpdateDocketPrintCount(pTrans[0].PosTabID, false);
				SdhInvoice.UpdatePrintCount(pInvoiceID, false);
			}
			return true;
		}

		/// <summary>
		/// Collects everything the page handler needs, so drawing needs no further lookups. That
		/// covers the tab loaded from the first transaction, return details, delivery and contact,
		/// totals from getPosTrans, room name, closing user and date, online-order payment option,
		/// foreign-currency total, supervisor and tax names. It returns null for a null or empty
		/// list. It logs the print before returning, so calling it alone also records a print.
		/// </summary>
		public DocketConstructionData GetDocketSlipData(List<SdhTransaction> pTrans, SdhTerminal posTerminal, string tableName, bool showDeleted, string userName, string roomName, int resId, long pSiteID, int pInvoiceID = -1, bool pTranDetail = false, bool pExcludeResSystem = false, int pSupervisorID = -1, int pActiveUserID = -1)
		{
			DocketConstructionData lData = new DocketConstructionData();
			if (pTrans == null || pTrans.Count <= 0)
			{
				return null;
			}

			// Every transaction is treated as part of the same tab; only the first one's PosTabID
			// is loaded.
			SdhPosTab posTab = new SdhPosTab();
			posTab.Load(pTrans[0].PosTabID);

			string invCode = string.Empty;
			string invNumber = string.Empty;
			string reason = string.Empty;
			// Original invoice code, number and reason are fetched only when the interface device
			// ID is 2. Otherwise they stay empty, and at print time the return-details section is
			// skipped, because it tests the same ID.
			if (SdlCache.Interfaces.ESDDeviceID == 2)
            {
				SdhPosTab.GetPosReturnDetails(posTab.PosTabID,out invCode,out invNumber,out reason);
			}
			PosDelivery posDelivery = null;
			SdlContact posContact = null;
			// Table type 4 is the one case that loads a delivery record and its contact. For other
			// types both stay null and the delivery address is empty.
			if (posTab.TableTypeID == 4)
			{
				posDelivery = PosDelivery.Load(posTab.PosTabID, posTab.ContactID);
				posContact = SdlContact.getContact(posDelivery.ContactID);
			}
			lData = new DocketConstructionData {
				Transactions = pTrans,
				POSTerminal = posTerminal,
				TableName = tableName,
				ShowDeleted = showDeleted,
				UserName = userName,
				RoomName = roomName,
				ReservationID = resId,
				SiteID = pSiteID,
				InvoiceID = pInvoiceID,
				TranDetail = pTranDetail,
				ExcludeResSystem = pExcludeResSystem,
				SupervisorID = pSupervisorID,
				ActiveUserID = pActiveUserID,
				PosTab = posTab,
				PosDelivery = posDelivery,
				PosDeliveryContact = posContact,
				PosDeliveryContactAddress = posContact != null ? posContact.GetFullHomeAddress() : String.Empty,
				PosTrans = new List<PosTrans>(),
				TranTotals = new TranTotals(),
				ReturnDetails = new ReturnDetailsStruct {
					OrigInvCode = invCode,
					OrigInvNumber = invNumber,
					Reason = reason
				},
				ActiveVenue = SdlCache.ActiveVenue,
				PaymentTypes = SdlCache.PaymentTypes.Where(PT => PT.IsActive).ToList(),
				DefaultTaxName = SdlCache.GetDefaultTaxName()
			};

			// The list is copied with ToList, but the transaction objects inside are the same ones
			// getPosTrans adjusts when it folds levy amounts into their source rows.
			List<SdhTransaction> trans = lData.Transactions.ToList();
			TranTotals totals;
			List<PosTrans> posTrans = getPosTrans(trans, lData.TranDetail, out totals);

			// Balance due is charges, minus the size of the discount, plus gratuity. Math.Abs
			// makes the discount subtract whatever its sign. Example: InvChg 200, Discount -20 and
			// Gratuity 15 give 200 - 20 + 15 = 195.
			lData.BalanceDue = totals.InvChg - Math.Abs(totals.Discount) + totals.Gratuity;
			// Change is taken away from the payment total. Example: InvPay -200 and InvChange 5
			// give TotalPay -205. The totals block prints the payment breakdown only when this is
			// negative.
			lData.TotalPay = totals.InvPay - totals.InvChange;
			// Footer balance is what remains after payments. The absolute value of TotalPay is
			// subtracted, so BalanceDue 195 and TotalPay -150 give 45. A negative result prints as
			// 0 in the footer.
			lData.FooterBalDue = lData.BalanceDue - Math.Abs(lData.TotalPay);

			// A QR code is made only when a site ID is given and something is still owed. It is
			// stored here as bytes and turned back into an Image when the page is drawn.
			if (pSiteID > 0 && lData.FooterBalDue > 0)
			{
				lData.ZapperQRCode = (byte[])new ImageConverter().ConvertTo(BelraBex.SdlImage.GetZapperQRCode(pTrans, lData.FooterBalDue, pSiteID), typeof(byte[]));
			}

			lData.PosTrans = posTrans;
			lData.TranTotals = totals;

			// The room name is looked up from the reservation's product only when the caller gave
			// none, a reservation exists and the reservation system is not excluded. The product
			// name and description are joined with ' - '; the result is empty when no row comes
			// back.
			if (string.IsNullOrEmpty(lData.RoomName) && lData.ReservationID > 0 && !lData.ExcludeResSystem)
			{
				DataTable tmpRes = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT (ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')) FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId = (SELECT R.ProductId FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationId=" + (lData.ReservationID).ToString() + ")"));
				lData.RoomName =  tmpRes.Rows.Count > 0 ? tmpRes.Rows[0].ItemArray[0].ToString() : "";
			}

			// The closing user and date are loaded for invoices and deleted views, which the
			// header prints as Operator and Closed On. The first row is read directly, so the tab
			// row is expected to exist.
			if (lData.ShowDeleted || lData.InvoiceID > 0)
			{
				DataTable pos_results = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT Closed_UserID, Closed_Date FROM SdPosTabs WHERE PosTabID = " + (lData.Transactions[0].PosTabID).ToString()));

				if (!string.IsNullOrEmpty(pos_results.Rows[0][0].ToString()))
				{
					lData.Closed_UserName = SdlUsers.getUserFirstLastName(Convert.ToInt32(pos_results.Rows[0][0]));
				}
				if (!string.IsNullOrEmpty(pos_results.Rows[0][1].ToString()))
				{
					// If parsing fails, TryParse sets dtCloseDate to DateTime.MinValue. The header
					// treats that value as "no close date". The initial DateTime.Now is
					// overwritten either way.
					DateTime dtCloseDate = DateTime.Now;
					DateTime.TryParse(pos_results.Rows[0][1].ToString(), out dtCloseDate);
					lData.Closed_Date = dtCloseDate;
				}				
			}

			// For online orders the stored payment option is cast straight to the enum. An empty
			// value keeps CashOnCollection, which the header prints as Payment On Collection.
			if (posTab.OnlineOrderID > 0)
			{
				string query = "SELECT PaymentOption FROM OnlineOrders WHERE OrderID= " + posTab.OnlineOrderID.ToString();
				OnlineOrder.OnlineOrderPaymentOption paymentOption = OnlineOrder.OnlineOrderPaymentOption.CashOnCollection;
				DataTable onlineOrder_results = SdlCache.GetDataTable(SdlCache.GetDataSet(query));
				if (!string.IsNullOrEmpty(onlineOrder_results.Rows[0][0].ToString()))
				{
					paymentOption = (OnlineOrder.OnlineOrderPaymentOption)Convert.ToInt32(onlineOrder_results.Rows[0][0]);
				}
				lData.OnlineOrderPaymentOption = paymentOption;
			}

			// The alternate-currency text is built only for a non-zero balance when the venue
			// enables foreign currency. The totals block prints it under the main total on the
			// same venue setting.
			if (lData.BalanceDue != 0 && lData.ActiveVenue.ActivateForeignCurrency)
			{
				lData.AltCurrency = SdhCurrencies.GetAltCurr(lData.BalanceDue, true);
			}

			// Looked up even when SupervisorID is the default -1. The header prints it only on
			// reprints where a supervisor was given.
			lData.SupervisorName = SdlUsers.getUserFirstLastName(lData.SupervisorID);

			lData.ESDDeviceID = SdlCache.Interfaces.ESDDeviceID;
			// TaxName, read from the default tax ID, labels the registration line in the header.
			// DefaultTaxName, set earlier, labels the tax line in the totals block.
			BelraBex.Structs.TaxInfo taxInfo = SdlCache.GetTaxInfo(SdlCache.GetDefaultTaxID());
			lData.TaxName = taxInfo.mName;
			POSSlipBuilder.Unformatted.DocketSlip.LogDocketPrint(lData.PosTab, lData.FooterBalDue, lData.ActiveUserID, lData.SupervisorID);
			
			return lData;
		}

		/// <summary>
		/// Creates a PrintDocument for the terminal's printer and attaches the PrintPage handler
		/// that draws the docket. State that carries from page to page lives in locals captured by
		/// the handler: printed-section flags, item rows and payment types already drawn, and a
		/// payment count. Each section follows one pattern: skip if its flag is set, draw, set the
		/// flag, then if y is past the bottom margin set HasMorePages and return, so the next page
		/// continues after it. Returns null if setup throws.
		/// </summary>
		public PrintDocument GetPrintDocument(DocketConstructionData pData)
		{
			// Excluding the reservation system blanks the room and resets the reservation ID on
			// the shared data object itself, so the header prints neither Room nor Folio.
			if (pData.ExcludeResSystem)
			{
				pData.RoomName = String.Empty;
				pData.ReservationID = -1;
			}

			PrintDocument lReturnDoc = new PrintDocument();

			try
			{
				int pageCount = 0;
				int paymentsPrintedCount = 0;
				PrintedLinesStruct printedLines = new PrintedLinesStruct();
				List<PosTrans> printedTrans = new List<PosTrans>();
				List<SdlPaymentType> printedPaymentTypes = new List<SdlPaymentType>();

				// The printer comes from the terminal; nothing here checks that the name is set.
				lReturnDoc.PrinterSettings.PrinterName = pData.POSTerminal.Printer;
				lReturnDoc.DocumentName = "POS Docket";
				lReturnDoc.PrintPage += new PrintPageEventHandler(delegate (object sender,PrintPageEventArgs args)
				{
					pageCount++;
					System.Drawing.Graphics g = args.Graphics;
					g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
					// Each page starts drawing at the top (y = 0). lBottom is the page's bottom
					// margin converted to points, and every overflow check compares y against it.
					float y = 0f;
					int lineSpace = GetNewLineSpace(g);
					int lBottom = (int)PrintingService.SlipPrinters.PointUnitPrintController.InPoints(args.MarginBounds).Bottom;

					// The logo and venue header are drawn on the first page only; later pages
					// start straight with the item table.
					if (!printedLines.Header)
					{
						getHeaderImage(g, ref y);
						y += lineSpace;
						printHeader(g, ref y, pData);
						y += lineSpace;
						printedLines.Header = true;
					}

					Font lDetailFont = mDetailsFont;
					// Every item row is given the height of a single 'O' in the detail font. Each
					// row therefore advances by exactly this amount, however long the item name
					// is.
					int columnHeight = (int)MeasureHeight("O", lDetailFont, g);
					List<Column> columns = new List<Column>();
					// Widths 50 + 150 + 70 end at x 270, the same right edge as the 130 + 140
					// value boxes used in the buyer and return sections.
					columns.Add(new Column { Header = "QTY", Width = 50, Height = columnHeight, Format = mFormatNear });
					columns.Add(new Column { Header = "ITEM", Width = 150, Height = columnHeight, Format = mFormatNear });
					columns.Add(new Column { Header = "TOTAL", Width = 70, Height = columnHeight, Format = mFormatFar });

					Rectangle lRect = new Rectangle(0, (int)y, columns[0].Width, columnHeight);
					Rectangle rRect = lRect;
					int ctr = 0;

					// Header
					foreach (Column col in columns)
					{
						// Column headers are drawn once. On later pages the loop still moves rRect
						// across but draws nothing.
						if (!printedLines.Columns)
						{
							rRect.Width = columns[ctr].Width;
							g.DrawString(col.Header, lDetailFont, Brushes.Black, rRect, columns[ctr].Format);
						}
						// rRect advances by each column's width whether or not the header was
						// drawn, so it ends at the far right of the header row.
						rRect.Offset(columns[ctr].Width, 0);
						ctr++;
					}

					if (!printedLines.Columns)
					{
						y += columnHeight;
						// The rule under the headers spans the full slip width and sits one row
						// below where the headers started.
						g.DrawLine(Pens.Black, new Point(0, (int)y), new Point(mSlipWidth, (int)y));
					}
					printedLines.Columns = true;

					// If the headers alone filled the page, the item rows start on the next one.
					if (y > lBottom)
					{
						args.HasMorePages = true;
						return;
					}

					// Trans
					int handledItems = 1;
					// Item rows are placed from lRect, not from y. Row n is drawn at lRect.Y +
					// handledItems * columnHeight, and handledItems is bumped before use, so the
					// first row sits two row heights below the header top. Example: header at y
					// 100 with row height 14 puts rows at 128, 142 and so on.
					for (int i = 0; i < pData.PosTrans.Count; i++)
					{
						PosTrans trans = pData.PosTrans[i];
						// printedTrans remembers rows already drawn, so a continued page skips
						// them and resumes with the next row.
						if (!printedTrans.Contains(trans))
						{
							rRect = lRect;
							handledItems++;
							rRect.Offset(0, handledItems * columnHeight);
							rRect.Width = columns[0].Width;
							g.DrawString(trans.Qty.ToString(), mDetailsFont, Brushes.Black, rRect, columns[0].Format);
							rRect.Offset(columns[0].Width, 0);
							rRect.Width = columns[1].Width;
							g.DrawString(trans.Name, mDetailsFont, Brushes.Black, rRect, columns[1].Format);
							rRect.Offset(columns[1].Width, 0);
							rRect.Width = columns[2].Width;
							g.DrawString(trans.TotalPrice.ToString("0.00"), mDetailsFont, Brushes.Black, rRect, mFormatFar);
							// y here only feeds the overflow check; the row position itself comes
							// from handledItems.
							y += columnHeight;
							printedTrans.Add(trans);
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
					}

					// After the rows, y moves one blank row below the last row rectangle. If every
					// row was drawn on an earlier page, rRect is still the header rectangle
					// shifted sideways, so y lands one row below the header rule.
					y = rRect.Bottom + columnHeight;

					if (y > lBottom)
					{
						args.HasMorePages = true;
						return;
					}

					// Footer
					rRect = lRect;

					// Total Charges always prints. The following totals print only when they
					// apply: gratuity when non-zero, discount when negative, the inclusive total
					// when the balance is non-zero, payouts when positive.
					if (!printedLines.TotalSection.TotCharges)
					{
						PrintTotal("Total Charges", pData.TranTotals.InvChg.ToString("0.00"), g, ref y, 1);
						printedLines.TotalSection.TotCharges = true;
						if (y > lBottom)
						{
							args.HasMorePages = true;
							return;
						}
					}

					if (pData.TranTotals.Gratuity != 0 && !printedLines.TotalSection.TotGratuity)
					{
						PrintTotal("Total Gratuity", pData.TranTotals.Gratuity.ToString("0.00"), g, ref y, 1);
						printedLines.TotalSection.TotGratuity = true;
						if (y > lBottom)
						{
							args.HasMorePages = true;
							return;
						}
					}

					// Discounts are stored negative, so only a negative sum produces this line,
					// and it prints with its minus sign.
					if (pData.TranTotals.Discount < 0 && !printedLines.TotalSection.TotDiscount)
					{
						PrintTotal("Total Discount", pData.TranTotals.Discount.ToString("0.00"), g, ref y, 1);
						printedLines.TotalSection.TotDiscount = true;
						if (y > lBottom)
						{
							args.HasMorePages = true;
							return;
						}
					}

					if (pData.BalanceDue != 0 && !printedLines.TotalSection.TotIncl)
					{
						// The currency symbol is a literal prefix inside the numeric format
						// string. For example, symbol '$' and 195 give '$ 195.00'.
						PrintTotal("Total (Incl.)", pData.BalanceDue.ToString(pData.ActiveVenue.CurrencySymbol + " 0.00"), g, ref y, 1);
						if (pData.ActiveVenue.ActivateForeignCurrency)
						{
							// The alternate-currency line reuses the same label and prints the
							// text prepared by GetDocketSlipData.
							PrintTotal("Total (Incl.)", pData.AltCurrency, g, ref y, 1);
						}
						printedLines.TotalSection.TotIncl = true;
						if (y > lBottom)
						{
							args.HasMorePages = true;
							return;
						}
					}

					// Payouts come from payment type 20 rows, which getPosTrans keeps out of the
					// payment total and the payment dictionary.
					if (pData.TranTotals.InvPayOuts > 0 && !printedLines.TotalSection.TotInvPayOuts)
					{
						PrintTotal("Total Payouts", pData.TranTotals.InvPayOuts.ToString("0.00"), g, ref y, 1);
						printedLines.TotalSection.TotInvPayOuts = true;
						if (y > lBottom)
						{
							args.HasMorePages = true;
							return;
						}
					}

					// The payment breakdown appears only when TotalPay is negative. Each active
					// payment type with an entry in PaymentsDictionary gets its own line, listed
					// in PaymentTypes order. printedPaymentTypes lets a continued page resume from
					// the next type.
					if (pData.TotalPay < 0 && !printedLines.TotalSection.TotPayments)
					{
						y += GetNewLineSpace(g) / 2;


						foreach (var currentPaymentType in pData.PaymentTypes.Where(PT => PT.IsActive).ToList())
						{
							if (!printedPaymentTypes.Contains(currentPaymentType) && pData.TranTotals.PaymentsDictionary.ContainsKey(currentPaymentType.PaymentTypeID))
							{
								PrintTotal("* " + currentPaymentType.Name, pData.TranTotals.PaymentsDictionary[currentPaymentType.PaymentTypeID].ToString("0.00"), g, ref y, 1);

								paymentsPrintedCount++;
								printedPaymentTypes.Add(currentPaymentType);

								if (y > lBottom)
								{
									args.HasMorePages = true;
									return;
								}
							}
						}

						// The Total Payments line is added only when more than one payment type
						// was listed, counting across pages.
						if (paymentsPrintedCount > 1)
						{
							y += GetNewLineSpace(g) / 2;
							PrintTotal("Total Payments", pData.TotalPay.ToString("0.00"), g, ref y, 1);
						}
						printedLines.TotalSection.TotPayments = true;
					}

					// Balance Due is drawn between two full-width rules. An overpaid (negative)
					// footer balance is printed as zero, so -105 shows as the currency symbol and
					// 0.00.
					if (!printedLines.TotalSection.BalanceDue)
					{
						y += GetNewLineSpace(g);
						g.DrawLine(Pens.Black, new Point(0, (int)y), new Point(mSlipWidth, (int)y));
						y += GetNewLineSpace(g) / 2;
						PrintTotal("Balance Due", (pData.FooterBalDue > 0 ? pData.FooterBalDue : 0).ToString(pData.ActiveVenue.CurrencySymbol + " 0.00"), g, ref y, 1);
						y += GetNewLineSpace(g) / 2;
						g.DrawLine(Pens.Black, new Point(0, (int)y), new Point(mSlipWidth, (int)y));
						printedLines.TotalSection.BalanceDue = true;
					}

					// The 'This amount includes' block appears when there is any tax or at least
					// one summarised levy. It restates amounts already inside the totals above.
					if (pData.TranTotals.InvTax != 0 || (pData.TranTotals.SummarisedLevyList != null && pData.TranTotals.SummarisedLevyList.Count > 0))
					{
						if (!printedLines.TotalSection.AmountIncludes)
						{
							PrintLine("This amount includes", mFormatNear, g, ref y, 0, 1);
							printedLines.TotalSection.AmountIncludes = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}

						if (pData.TranTotals.InvTax != 0 && !printedLines.TotalSection.TotInvTax)
						{
							// The tax amount goes in brackets inside the label, with a blank value
							// column. For example, a default tax name VAT and 12.5 give 'VAT
							// (12.50)'.
							PrintTotal(pData.DefaultTaxName + " (" + pData.TranTotals.InvTax.ToString("0.00") + ")", " ", g, ref y, 1);
							printedLines.TotalSection.TotInvTax = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (pData.TranTotals.SummarisedLevyList != null && pData.TranTotals.SummarisedLevyList.Count > 0)
						{
							// The levy list is created on first use, so the levy loop can resume
							// by LevyID after a page break.
							if (printedLines.TotalSection.PrintedLevies == null)
							{
								printedLines.TotalSection.PrintedLevies = new List<int>();
							}

							foreach (var levyTrans in pData.TranTotals.SummarisedLevyList)
							{
								// Levies are tracked by LevyID, so two summarised entries sharing
								// an ID print only once.
								if (!printedLines.TotalSection.PrintedLevies.Contains(levyTrans.LevyID))
								{
									PrintTotal(levyTrans.Comments, levyTrans.Amount.ToString("0.00"),g,ref y,1);
									printedLines.TotalSection.PrintedLevies.Add(levyTrans.LevyID);
									if (y > lBottom)
									{
										args.HasMorePages = true;
										return;
									}
								}
							}
						}
					}

					if (y > lBottom)
					{
						args.HasMorePages = true;
						return;
					}

					// Change is the sum of cash change on payment rows and prints only when
					// positive.
					if (pData.TranTotals.InvChange > 0 && !printedLines.TotalSection.Change)
					{
						PrintTotal("Change", pData.TranTotals.InvChange.ToString("0.00"), g, ref y, 1);
						printedLines.TotalSection.Change = true;
						if (y > lBottom)
						{
							args.HasMorePages = true;
							return;
						}
					}

					// One blank line separates the totals from the write-in footer.
					y += lineSpace;

					if (y > lBottom)
					{
						args.HasMorePages = true;
						return;
					}

					// The write-in footer is skipped entirely for transaction-detail dockets, but
					// its flag is still set. Blank fields are labels followed by underscores whose
					// count is set per label, for example 'Gratuity ' with 27 and 'Total ' with
					// 29.
					if (!printedLines.FooterSection.Footer)
					{
						if (!pData.TranDetail)
						{
							// ShouldBeOnDocket with true decides the gratuity and total write-in
							// lines. With false, further down, it decides the signature line. Both
							// calls take the invoice ID and the terminal.
							if (POSSlipBuilder.Unformatted.DocketSlip.ShouldBeOnDocket(pData.InvoiceID, pData.POSTerminal, true))
							{
								// This venue ID gets separate waiter and kitchen gratuity lines
								// instead of a single gratuity line.
								if (pData.ActiveVenue.VenueID == 15693)
								{
									if (!printedLines.FooterSection.GratuityWaiter)
									{
										PrintTotal("Gratuity Waiter ", String.Empty.PadRight(21, '_'), g, ref y, 2);
										printedLines.FooterSection.GratuityWaiter = true;
										if (y > lBottom)
										{
											args.HasMorePages = true;
											return;
										}
									}
									if (!printedLines.FooterSection.GratuityKitchen)
									{
										PrintTotal("Gratuity Kitchen ", String.Empty.PadRight(20, '_'), g, ref y, 2);
										printedLines.FooterSection.GratuityKitchen = true;
										if (y > lBottom)
										{
											args.HasMorePages = true;
											return;
										}
									}
								}
								else
								{
									if (!printedLines.FooterSection.Gratuity)
									{
										PrintTotal("Gratuity ", String.Empty.PadRight(27, '_'), g, ref y, 2);
										printedLines.FooterSection.Gratuity = true;
										if (y > lBottom)
										{
											args.HasMorePages = true;
											return;
										}
									}
								}
								if (!printedLines.FooterSection.Total)
								{
									PrintTotal("Total ", String.Empty.PadRight(29, '_'), g, ref y, 2);
									printedLines.FooterSection.Total = true;
									if (y > lBottom)
									{
										args.HasMorePages = true;
										return;
									}
								}
							}
							// The name-and-surname and guest-name lines are each tied to one venue
							// ID.
							if (pData.ActiveVenue.VenueID == 15799)
							{
								if (!printedLines.FooterSection.NameAndSurname)
								{
									PrintTotal("Name & Surname ", String.Empty.PadRight(19, '_'), g, ref y, 2);
									printedLines.FooterSection.NameAndSurname = true;
									if (y > lBottom)
									{
										args.HasMorePages = true;
										return;
									}
								}
							}
							if (pData.ActiveVenue.VenueID == 17900)
							{
								if (!printedLines.FooterSection.GuestName)
								{
									PrintTotal("Guest Name ", String.Empty.PadRight(23, '_'), g, ref y, 2);
									printedLines.FooterSection.GuestName = true;
									if (y > lBottom)
									{
										args.HasMorePages = true;
										return;
									}
								}
							}
							// The room number line is written whenever the reservation system is
							// not excluded, even if a room was already printed in the header.
							if (!pData.ExcludeResSystem)
							{
								if (!printedLines.FooterSection.RoomNumber)
								{
									PrintTotal("Room Number ", String.Empty.PadRight(21, '_'), g, ref y, 2);
									printedLines.FooterSection.RoomNumber = true;
									if (y > lBottom)
									{
										args.HasMorePages = true;
										return;
									}
								}
							}
							if (POSSlipBuilder.Unformatted.DocketSlip.ShouldBeOnDocket(pData.InvoiceID, pData.POSTerminal, false))
							{
								if (!printedLines.FooterSection.Signature)
								{
									PrintTotal("Signature ", String.Empty.PadRight(25, '_'), g, ref y, 2);
									printedLines.FooterSection.Signature = true;
									if (y > lBottom)
									{
										args.HasMorePages = true;
										return;
									}
								}
							}
							// An invoice with invoice footer text shows that text. Otherwise a
							// non-empty pro-forma footer is shown, and that includes invoices
							// whose invoice footer is empty.
							if (pData.InvoiceID > 0 && !String.IsNullOrEmpty(pData.POSTerminal.FooterInvoice))
							{
								if (!printedLines.FooterSection.InvoiceMsg)
								{
									PrintLine(pData.POSTerminal.FooterInvoice, mFormatCenter, g, ref y, 0);
									printedLines.FooterSection.InvoiceMsg = true;
									if (y > lBottom)
									{
										args.HasMorePages = true;
										return;
									}
								}
							}
							else if (!String.IsNullOrEmpty(pData.POSTerminal.FooterProForma))
							{
								if (!printedLines.FooterSection.ProFormaMsg)
								{
									PrintLine(pData.POSTerminal.FooterProForma, mFormatCenter, g, ref y, 0);
									printedLines.FooterSection.ProFormaMsg = true;
									if (y > lBottom)
									{
										args.HasMorePages = true;
										return;
									}
								}
							}
							// Special requirements print only for delivery tabs (type 4) with a
							// loaded delivery record. The flag is set either way, so this is not
							// checked again on later pages.
							if (!printedLines.FooterSection.DeliverySpecialRequirements)
							{
								PosDelivery PD = pData.PosDelivery;
								if (pData.PosTab.TableTypeID == 4 && PD != null)
								{
									PrintLine(PD.SpecialRequirements, mFormatNear, g, ref y, 2);
								}
								printedLines.FooterSection.DeliverySpecialRequirements = true;
								if (y > lBottom)
								{
									args.HasMorePages = true;
									return;
								}
							}
						}
						printedLines.FooterSection.Footer = true;
					}

					if (y > lBottom)
					{
						args.HasMorePages = true;
						return;
					}
					
					// Buyer Details
					if (!String.IsNullOrEmpty(pData.PosTab.BuyerRegName))
					{
						// Buyer details print only when a registered buyer name exists. Each row
						// draws its label on the left across the full slip width and the value
						// right-aligned on the same row. Longer values go in a 140-wide box
						// starting at x 130, with a height measured from the value plus 20 leading
						// spaces, so they can take several lines under the right side.
						if (!printedLines.BuyerDetailsSection.BuyerDetails)
						{
							// The section title uses the general font rather than the detail font
							// used by the item table.
							int height = (int)MeasureHeight("BUYER DETAILS",mFont,g);
							Rectangle rect = new Rectangle(0, (int)y, mSlipWidth, height);
							g.DrawString("BUYER DETAILS", mFont, Brushes.Black, rect, mFormatNear);
							y = rect.Bottom;
							printedLines.BuyerDetailsSection.BuyerDetails = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (!printedLines.BuyerDetailsSection.BuyerTPIN)
						{
							int height2 = (int)MeasureHeight("TPIN", mFont, g);
							Rectangle rect2 = new Rectangle(0, (int)y, mSlipWidth, height2);
							g.DrawString("TPIN", mFont, Brushes.Black, rect2, mFormatNear);
							if (!String.IsNullOrEmpty(pData.PosTab.BuyerTPIN))
							{
								height2 = (int)MeasureHeight(pData.PosTab.BuyerTPIN, mFont, g);
								rect2 = new Rectangle(0, (int)y, mSlipWidth, height2);
								g.DrawString(pData.PosTab.BuyerTPIN, mFont, Brushes.Black, rect2, mFormatFar);
							}
							// y moves by the value's rectangle when a value is present, otherwise
							// by the label's.
							y = rect2.Bottom;
							printedLines.BuyerDetailsSection.BuyerTPIN = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (!printedLines.BuyerDetailsSection.BuyerLPONumber)
						{
							int height3 = (int)MeasureHeight("LPO Number", mFont, g);
							Rectangle rect3 = new Rectangle(0, (int)y, mSlipWidth, height3);
							g.DrawString("LPO Number", mFont, Brushes.Black, rect3, mFormatNear);
							if (!String.IsNullOrEmpty(pData.PosTab.BuyerLPONumber))
							{
								height3 = (int)MeasureHeight(pData.PosTab.BuyerLPONumber, mFont, g);
								rect3 = new Rectangle(0, (int)y, mSlipWidth, height3);
								g.DrawString(pData.PosTab.BuyerLPONumber, mFont, Brushes.Black, rect3, mFormatFar);
							}
							y = rect3.Bottom;
							printedLines.BuyerDetailsSection.BuyerLPONumber = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (!printedLines.BuyerDetailsSection.BuyerRegName)
						{
							int height4 = (int)MeasureHeight("Registered Name",mFont,g);
							Rectangle rect4 = new Rectangle(0, (int)y, mSlipWidth, height4);
							g.DrawString("Registered Name", mFont, Brushes.Black, rect4, mFormatNear);
							if (!String.IsNullOrEmpty(pData.PosTab.BuyerRegName))
							{
								height4 = (int)MeasureHeight(String.Empty.PadRight(20) + pData.PosTab.BuyerRegName, mFont, g);
								rect4 = new Rectangle(130, (int)y, 140, height4);
								g.DrawString(pData.PosTab.BuyerRegName, mFont, Brushes.Black, rect4, mFormatFar);
							}
							y = rect4.Bottom;
							printedLines.BuyerDetailsSection.BuyerRegName = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (!printedLines.BuyerDetailsSection.BuyerTaxAccName)
						{
							int height5 = (int)MeasureHeight("Tax Account Name", mFont, g);
							Rectangle rect5 = new Rectangle(0, (int)y, mSlipWidth, height5);
							// Tax account name and address look ahead: if the label row plus one
							// more row would pass the bottom, the whole row moves to the next page
							// before anything is drawn.
							if (rect5.Bottom + height5 > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
							g.DrawString("Tax Account Name", mFont, Brushes.Black, rect5, mFormatNear);
							if (!String.IsNullOrEmpty(pData.PosTab.BuyerTaxAccName))
							{
								height5 = (int)MeasureHeight(String.Empty.PadRight(20) + pData.PosTab.BuyerTaxAccName, mFont, g);
								rect5 = new Rectangle(130, (int)y, 140, height5);
								g.DrawString(pData.PosTab.BuyerTaxAccName, mFont, Brushes.Black, rect5, mFormatFar);
							}
							y = rect5.Bottom;
							printedLines.BuyerDetailsSection.BuyerTaxAccName = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (!printedLines.BuyerDetailsSection.BuyerAddress)
						{
							int height6 = (int)MeasureHeight("Buyer Address", mFont, g);
							Rectangle rect6 = new Rectangle(0, (int)y, mSlipWidth, height6);
							if (rect6.Bottom + height6 > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
							g.DrawString("Buyer Address", mFont, Brushes.Black, rect6, mFormatNear);
							if (!String.IsNullOrEmpty(pData.PosTab.BuyerAddress))
							{
								height6 = (int)MeasureHeight(String.Empty.PadRight(20) + pData.PosTab.BuyerAddress, mFont, g);
								rect6 = new Rectangle(130, (int)y, 140, height6);
								g.DrawString(pData.PosTab.BuyerAddress, mFont, Brushes.Black, rect6, mFormatFar);
							}
							// The address row adds one extra row of its own height as spacing
							// after the value box.
							y = rect6.Bottom + height6;
							printedLines.BuyerDetailsSection.BuyerAddress = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
					}

					// Return Details
					if (pData.ESDDeviceID == 2 && pData.InvoiceID > 0)
					{
                        // Return or invoice details print only for invoices under device ID 2, the
                        // same condition under which GetDocketSlipData loaded them. A tab with a
                        // credit-note origin (CNOrigPosTabID above zero) is titled Return Details
                        // and also shows the reason. Other tabs are titled Invoice Details.
                        if (!printedLines.ReturnDetailsSection.ReturnDetails)
                        {
							string section = pData.PosTab.CNOrigPosTabID > 0 ? "Return Details" : "Invoice Details";
							int height = (int)MeasureHeight(section, mFont, g);
							Rectangle rect = new Rectangle(0, (int)y, mSlipWidth, height);
							g.DrawString(section, mFont, Brushes.Black, rect, mFormatNear);
							y = rect.Bottom;
							printedLines.ReturnDetailsSection.ReturnDetails = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (!printedLines.ReturnDetailsSection.OrigInvCode)
						{
							int height = (int)MeasureHeight("Original Invoice Code", mFont, g);
							Rectangle rect = new Rectangle(0, (int)y, mSlipWidth, height);
							g.DrawString("Original Invoice Code", mFont, Brushes.Black, rect, mFormatNear);
							if (!String.IsNullOrEmpty(pData.ReturnDetails.OrigInvCode))
							{
								height = (int)MeasureHeight(pData.ReturnDetails.OrigInvCode, mFont, g);
								rect = new Rectangle(0, (int)y, mSlipWidth, height);
								g.DrawString(pData.ReturnDetails.OrigInvCode, mFont, Brushes.Black, rect, mFormatFar);
							}
							y = rect.Bottom;
							printedLines.ReturnDetailsSection.OrigInvCode = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (!printedLines.ReturnDetailsSection.OrigInvNumber)
						{
							int height = (int)MeasureHeight("Original Invoice Number", mFont, g);
							Rectangle rect = new Rectangle(0, (int)y, mSlipWidth, height);
							g.DrawString("Original Invoice Number", mFont, Brushes.Black, rect, mFormatNear);
							if (!String.IsNullOrEmpty(pData.ReturnDetails.OrigInvNumber))
							{
								height = (int)MeasureHeight(pData.ReturnDetails.OrigInvNumber, mFont, g);
								rect = new Rectangle(0, (int)y, mSlipWidth, height);
								g.DrawString(pData.ReturnDetails.OrigInvNumber, mFont, Brushes.Black, rect, mFormatFar);
							}
							y = rect.Bottom;
							printedLines.ReturnDetailsSection.OrigInvNumber = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
						if (!printedLines.ReturnDetailsSection.Reason && pData.PosTab.CNOrigPosTabID > 0)
						{
							int height = (int)MeasureHeight("Return Reason", mFont, g);
							Rectangle rect = new Rectangle(0, (int)y, mSlipWidth, height);
							g.DrawString("Return Reason", mFont, Brushes.Black, rect, mFormatNear);
							if (!String.IsNullOrEmpty(pData.ReturnDetails.Reason))
							{
								// The reason box's height is measured with 60 leading spaces, and
								// like the address, the row is followed by an extra row of its own
								// height.
								height = (int)MeasureHeight(String.Empty.PadRight(60) + pData.ReturnDetails.Reason, mFont, g);
								rect = new Rectangle(130, (int)y, 140, height);
								g.DrawString(pData.ReturnDetails.Reason, mFont, Brushes.Black, rect, mFormatFar);
							}
							y = rect.Bottom + height;
							printedLines.ReturnDetailsSection.Reason = true;
							if (y > lBottom)
							{
								args.HasMorePages = true;
								return;
							}
						}
					}
					
					if (y > lBottom)
					{
						args.HasMorePages = true;
						return;
					}

					// QR Code
					if (!printedLines.QRCode)
					{
						// The QR code is drawn under the same site-ID and balance condition used
						// to create it. A failure while decoding or drawing it is logged and the
						// docket carries on without it.
						if (pData.SiteID > 0 && pData.FooterBalDue > 0)
						{
							try
							{
								Image lQRCode = pData.ZapperQRCode != null ? (Image)new ImageConverter().ConvertFrom(pData.ZapperQRCode) : null;
								if (lQRCode != null)
								{
									DrawPosImage(g, lQRCode, ref y);
									lQRCode.Dispose();
									y += lineSpace;
								}
							}
							catch (Exception e)
							{
								Utils.WriteLog(e, Utils.LogType.Error);
							}
						}
						// The flag is set even when no code was drawn, which also unlocks the
						// banner check below.
						printedLines.QRCode = true;
					}
					
					if (y > lBottom)
					{
						args.HasMorePages = true;
						return;
					}
					
					if (printedLines.QRCode && pData.SiteID > 0 && pData.FooterBalDue > 0 && !printedLines.ZapperBanner)
					{
						// The banner image is read from the application folder, resized with 100
						// and 100, and drawn below the QR code. This happens only when the QR
						// condition holds and the file exists; both images are disposed once
						// drawn.
						string lZapperBannerFile = AppDomain.CurrentDomain.BaseDirectory + "\\ZapperBanner.bmp";
						if (System.IO.File.Exists(lZapperBannerFile))
						{
							Image lBannerImage = Image.FromFile(lZapperBannerFile);
							if (lBannerImage != null)
							{
								Image lBanner = SdlCache.ResizeImage(lBannerImage, 100, 100);
								DrawPosImage(g, lBanner, ref y);
								lBanner.Dispose();
								lBannerImage.Dispose();
								y += lineSpace;
							}
						}
						printedLines.ZapperBanner = true;
					}

					if (y > lBottom)
					{
						args.HasMorePages = true;
						return;
					}

					// Signature
					y += lineSpace * 5;
					// Five blank lines, then a centred closing line. HasMorePages false marks this
					// page as the last.
					string footer = "-- Powered by Lordalia --";
					PrintLine(footer, mFormatCenter, g, ref y);
					args.HasMorePages = false;
				});

			}
			catch (Exception e)
			{
				// Only errors while setting up the document are caught here. The handler itself
				// runs later during printing, outside this try block.
				Utils.WriteLog(e, Utils.LogType.Error);
				return null;
			}

			return lReturnDoc;
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Turns raw transactions into printable item lines and running totals. It sums cash
		/// change, orders the rows, and folds each linked levy's amounts into its source row. It
		/// then rebuilds the list by kind and, unless pTranDetail asks for one line per
		/// transaction, merges rows that share a product, expense type, payment type or levy at the
		/// same unit price. Discount rows, expense type 26 rows and payments are summed into the
		/// totals but not listed as items.
		/// </summary>
		private List<PosTrans> getPosTrans(List<SdhTransaction> pInTran, bool pTranDetail, out TranTotals pOutTranTotals)
		{
			List<PosTrans> lPosTransList = new List<PosTrans>();
			pOutTranTotals = new TranTotals();

			decimal invChg = 0, inv = 0, invTax = 0, invPay = 0, invChange = 0, totGratuity = 0, totDiscount = 0, invPayouts = 0;
			List<int> lIDsDone = new List<int>();
			for (int i = 0; i < pInTran.Count; i++)
			{
				// Change is summed before any reordering, from payment rows that carry a positive
				// CashChangeAmount.
				if (pInTran[i].PaymentTypeID > 0 && pInTran[i].CashChangeAmount > 0)
					invChange += pInTran[i].CashChangeAmount;
			}
			try
			{
				// The order is creation time, then expense type, then payment type. Any exception
				// from ordering is swallowed and the original order is kept.
				pInTran = pInTran.OrderBy(T => T.DateCreated).ThenBy(T => T.ExpenseTypeID).ThenBy(T => T.PaymentTypeID).ToList();
			}
			catch
			{ }

			bool lIsSummarise = false;
			List<SdhTransaction> lLevyList = new List<SdhTransaction>();
			// SummariseLevyTrans fills lLevyList, which is handed back as SummarisedLevyList for
			// the 'This amount includes' block.
			SdhPosTab.SummariseLevyTrans(pInTran, ref lLevyList);

			#region LevyPackage Fix
			// Each levy row linked to a source transaction adds its amount and tax to that source,
			// plus a per-unit share of its price, truncated to two decimals. Example: a source of
			// quantity 2 at 50.00 and a levy unit price of 3.00 give 50 + 3 / 2 = 51.50.
			foreach (SdhTransaction L in pInTran.Where(T => T.LevyID > 0).ToList())
            {
				if (L.LevySource_TransactionID > 0)
				{
					SdhTransaction SourceTran = pInTran.FirstOrDefault(ST => ST.TransactionID == L.LevySource_TransactionID);
					if (SourceTran != null && SourceTran.TransactionID > 0)
					{
						SourceTran.UnitPrice += L.UnitPrice / SourceTran.Quantity;
						SourceTran.UnitPrice = SdlCache.TruncateDecimals(SourceTran.UnitPrice, 2);
						SourceTran.Tax1 += L.Tax1;
						SourceTran.Amount += L.Amount;
					}
				}
            }
			#endregion

			List<SdhTransaction> lSortedInTran = new List<SdhTransaction>();
			// The list is rebuilt in a fixed order: products other than 2 and packages first, then
			// expense rows, then product 2 rows, then payment rows. A row matching more than one
			// test is added more than once. In grouped mode the ID checks below skip those
			// repeats.
			for (int j = 0; j < 5; j++)
			{
				foreach (SdhTransaction LTran in pInTran)
				{
					if ((!lIsSummarise && j == 1))
					{
						break;
					}
					switch (j)
					{
						case 0:
							if ((LTran.ProductID > 0 && LTran.ProductID != 2) || LTran.PackageID > 0)
								lSortedInTran.Add(LTran);
							break;
						case 1:
							if (lIsSummarise)
							{
								foreach (var LSummarisedLevyTran in lLevyList)
								{
									lSortedInTran.Add(LSummarisedLevyTran);
								}
								lIsSummarise = false;
							}
							break;
						case 2:
							if (LTran.ExpenseTypeID > 0)
								lSortedInTran.Add(LTran);
							break;
						case 3:
							if (LTran.ProductID == 2)
								lSortedInTran.Add(LTran);
							break;
						case 4:
							if (LTran.PaymentTypeID > 0)
								lSortedInTran.Add(LTran);
							break;
					}
				}
			}
			pInTran = lSortedInTran;
			Dictionary<int, decimal> paymentsDictionary = new Dictionary<int, decimal>();
			// Rows already merged into an earlier group are skipped: ordinary rows by their
			// transaction ID, levy rows by their LevyID checked against the same list.
			foreach (SdhTransaction T in pInTran)
			{
				if (T.LevyID <= 0 && lIDsDone.Contains(T.TransactionID))
				{
					continue;
				}
				if (T.LevyID > 0 && lIDsDone.Contains(T.LevyID))
				{
					continue;
				}

				int lQty = 0;
				decimal lAmount = 0, lTax = 0;
				// Grouped mode merges every row, T included, that shares T's product, expense
				// type, payment type or levy at the same unit price. Example: three rows of one
				// product at 25.00 with quantities 1, 2 and 1 and amounts 25, 50 and 25 become one
				// line of quantity 4 and amount 100. Each test needs the other row's ID to be
				// positive, so rows of different kinds never merge.
				if (!pTranDetail)
				{
					foreach (SdhTransaction TT in pInTran)
					{
						if ((TT.ProductID > 0 && T.ProductID == TT.ProductID && T.UnitPrice == TT.UnitPrice) ||
							(TT.ExpenseTypeID > 0 && T.ExpenseTypeID == TT.ExpenseTypeID && T.UnitPrice == TT.UnitPrice) ||
							(TT.PaymentTypeID > 0 && T.PaymentTypeID == TT.PaymentTypeID && T.UnitPrice == TT.UnitPrice) ||
							(TT.LevyID > 0 && T.LevyID == TT.LevyID && T.UnitPrice == TT.UnitPrice)
							)
						{
							lQty += TT.Quantity;
							lAmount += TT.Amount;
							lTax += TT.Tax1;
							lIDsDone.Add(TT.TransactionID);
						}
					}
				}
				else
				{
					lQty += T.Quantity;
					lAmount += T.Amount;
					lTax += T.Tax1;
				}

				// The comments text becomes the line name. ' (Dbl)' is removed from rows flagged
				// IsPOSDouble. A name starting with '*' loses everything from its last '(', so
				// '*Extra cheese (2.00)' becomes '*Extra cheese '.
				string tranComments = T.Comments.Trim();
				if (T.IsPOSDouble)
				{
					tranComments = T.Comments.Replace(" (Dbl)", "").Trim();
				}
				if (tranComments.StartsWith("*") && tranComments.Contains('('))
				{
					tranComments = tranComments.Substring(0, tranComments.LastIndexOf('('));
				}

				// Discount rows, expense type 26 rows and payment rows are left off the item list.
				// A non-empty TaxLabel is appended in brackets, for example 'Burger (A)'.
				if (!((T.ExpenseTypeID > 0 && (T.ExpenseTypeID == (int)ExpenseTypes.Discount || T.ExpenseTypeID == 26)) || T.PaymentTypeID > 0))
				{
					lPosTransList.Add(new PosTrans { Qty = lQty, Name = tranComments + (!String.IsNullOrEmpty(T.TaxLabel) ? " (" + T.TaxLabel + ")" : ""), UnitPrice = T.UnitPrice, TotalPrice = lAmount });
				}


				// Charges include products, levies and packages, plus rows with no product, levy,
				// expense or payment set. Product 2 rows pass the first test, so they count in
				// charges as well as in gratuity below.
				if (T.ProductID > 0 || T.LevyID > 0 || T.PackageID > 0)
				{
					invChg += lAmount;
				}
				else if (!(T.ProductID > 0 || T.LevyID > 0 || T.ExpenseTypeID > 0 || T.PaymentTypeID > 0))
				{
					invChg += lAmount;
				}

				// Inv and InvTax add up every processed line, whatever its kind.
				inv += lAmount;
				invTax += lTax;
				// Payments, and expense rows that are not product 2, expense type 26 or a
				// discount, go into the tender totals. Payment type 20 goes to payouts only. Every
				// other row adds to invPay and to the dictionary entry keyed by its PaymentTypeID,
				// which the payment breakdown reads.
				if (T.PaymentTypeID > 0 || (T.ExpenseTypeID > 0 && T.ProductID != 2 && T.ExpenseTypeID != 26 && T.ExpenseTypeID != (int)ExpenseTypes.Discount))
				{
					if (T.PaymentTypeID == 20)
						invPayouts += lAmount;
					else
                    {
						if (paymentsDictionary.ContainsKey(T.PaymentTypeID))
						{
							paymentsDictionary[T.PaymentTypeID] += lAmount;
						}
						else
						{								
							paymentsDictionary.Add(T.PaymentTypeID, lAmount);
						}
						invPay += lAmount;
					}
				}
				// Discounts are summed as stored. BalanceDue takes the absolute value, and the
				// totals block prints the line only when the sum is negative.
				if (T.ExpenseTypeID == (int)ExpenseTypes.Discount)
				{
					totDiscount += lAmount;//Already stored as -ve
				}
				// Gratuity covers product 2 rows and expense type 26 rows.
				if (T.ProductID == 2 || T.ExpenseTypeID == 26)
				{
					totGratuity += lAmount;
				}
			}
			pOutTranTotals = new TranTotals {
				InvChg = invChg,
				Inv = inv,
				InvTax = invTax,
				InvPay = invPay,
				InvPayOuts = invPayouts,
				InvChange = invChange,
				Gratuity = totGratuity,
				Discount = totDiscount,
				PaymentsDictionary = paymentsDictionary,
				SummarisedLevyList = lLevyList
			};

			return lPosTransList;
		}

		/// <summary>
		/// Draws POSImg.png from the application folder at the top of the slip when it exists. A
		/// missing or unreadable file leaves the logo null, and that null is still passed to
		/// DrawPosImage.
		/// </summary>
		private void getHeaderImage(Graphics pCanvas, ref float pNextLineStart)
		{
			Image lCompLogo = null;
			try
			{
				string lPOSLogoFile = AppDomain.CurrentDomain.BaseDirectory + "\\POSImg.png";
				if (System.IO.File.Exists(lPOSLogoFile))
				{
					lCompLogo = Image.FromFile(lPOSLogoFile);
				}
			}
			catch (Exception) { }
			DrawPosImage(pCanvas, lCompLogo, ref pNextLineStart);
			if (lCompLogo != null)
				lCompLogo.Dispose();
		}

		/// <summary>
		/// Draws the venue block, print date, reprint marker and document title, then the table or
		/// order line, room, folio, operator, and open and close times, plus the customer for
		/// delivery tabs. It also edits pData. It may set InvoiceID from the transactions, which
		/// the footer and return-details checks then see. It also rewrites TableName in place.
		/// </summary>
		private void printHeader(Graphics pCanvas, ref float pNextLineStart, DocketConstructionData pData)
		{
			SdlVenueInfo lActiveVenue = pData.ActiveVenue;
			SdhPosTab lPosTab = pData.PosTab;

			string lString = lActiveVenue.Name;
			PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);

			lString = "Reg# : " + lActiveVenue.CompanyRegNumber;
			PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);

			lString = pData.TaxName + "# : " + lActiveVenue.VATRegNo;
			PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);

			if (!String.IsNullOrEmpty(lActiveVenue.TelBusiness))
			{
				lString = "Tel : " + lActiveVenue.TelBusiness;
				PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);
			}

			if (!String.IsNullOrEmpty(lActiveVenue.TelFax))
			{
				lString = "Fax : " + lActiveVenue.TelFax;
				PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);
			}

			lString = "Email : " + lActiveVenue.EmailManager;
			PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);

			lString =  "Website : " + lActiveVenue.WebSite;
			PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart, 1);

			// The date printed is the time of printing, not the tab's time.
			lString =  "Date : " + DateTime.Now.ToString("dddd dd MMMM yyyy HH:mm:ss");
			PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart, 1);

			// For a deleted view with no invoice ID given, the first transaction that carries an
			// invoice ID supplies it.
			if (pData.InvoiceID <= 0 && pData.ShowDeleted)
			{
				foreach (BelraBex.SdhTransaction T in pData.Transactions)
				{
					if (T.InvoiceID > 0)
					{
						pData.InvoiceID = T.InvoiceID;
						break;
					}
				}
			}

			// REPRINT shows for pro-forma dockets or deleted views when the tab has been printed
			// before. The count is appended from the second print onwards, so a count of 1 prints
			// 'REPRINT' and a count of 3 prints 'REPRINT # 3'.
			if (pData.InvoiceID <= 0 || (pData.InvoiceID > 0 && pData.ShowDeleted))
			{
				if (lPosTab != null && lPosTab.DocketPrintCount > 0)
				{
					PrintLine("REPRINT" + (lPosTab.DocketPrintCount > 1 ? " # " + lPosTab.DocketPrintCount.ToString() : ""), mFormatCenter, pCanvas, ref pNextLineStart);
					if (pData.SupervisorID != -1)
						PrintLine("Supervisor : " + pData.SupervisorName, mFormatNear, pCanvas, ref pNextLineStart);
				}
			}

			// A tab name ending in '(CN)' is titled Credit Note, and that check comes before any
			// invoice title.
			if (lPosTab.Name.EndsWith("(CN)"))
			{
				PrintLine("Credit Note", mFormatNear, pCanvas, ref pNextLineStart, 1);
			}
			else if (pData.InvoiceID > 0)
			{
				PrintLine(lActiveVenue.InvoiceHeader, mFormatNear, pCanvas, ref pNextLineStart);
				PrintLine("Invoice# : " + pData.InvoiceID.ToString(), mFormatNear, pCanvas, ref pNextLineStart, 1);
			}
			else
			{
				if (!pData.ShowDeleted)
				{
					PrintLine("Pro-Forma Invoice", mFormatNear, pCanvas, ref pNextLineStart, 1);
				}
				else
				{
					PrintLine(lActiveVenue.InvoiceHeader, mFormatNear, pCanvas, ref pNextLineStart, 1);
				}
			}

			// The table name is rewritten per order kind. For example, 'Table : Take Out 12 Covers
			// 2' loses 'Table :', gains 'Take Out :', is trimmed, and is then cut before its last
			// 'Covers', giving 'Take Out : 12 '.
			if (pData.TableName.IndexOf("Take Out", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				pData.TableName = pData.TableName.Replace("Table :", "").Replace("Take Out", "Take Out :").Trim();
				if (pData.TableName.Contains("Covers"))
				{
					pData.TableName = pData.TableName.Substring(0, pData.TableName.LastIndexOf("Covers"));
				}
			}
			else if (pData.TableName.IndexOf("Sale", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				pData.TableName = pData.TableName.Replace("Table :", "").Replace("Sale", "Sale :").Trim();
				if (pData.TableName.Contains("Covers"))
				{
					pData.TableName = pData.TableName.Substring(0, pData.TableName.LastIndexOf("Covers"));
				}
			}
			else if (lPosTab.TableTypeID == 4)
			{
				// Delivery names are cut at the first comma if there is one, otherwise before the
				// last 'Covers'.
				pData.TableName = pData.TableName.Replace("Table :", "").Replace("Delivery", "Delivery :").Trim();
				if (pData.TableName.Contains(","))
				{
					pData.TableName = pData.TableName.Substring(0, pData.TableName.IndexOf(","));
				}
				else if (pData.TableName.Contains("Covers"))
				{
					pData.TableName = pData.TableName.Substring(0, pData.TableName.LastIndexOf("Covers"));
				}
			}
			else
			{
				// Any other table keeps its covers and only has 'Table' renamed. The next step
				// moves 'Covers' onto its own line, so 'Table 5 Covers 4' prints as 'Sit Down 5 '
				// and 'Covers 4'.
				pData.TableName = pData.TableName.Replace("Table", "Sit Down").Trim();
			}

			lString = pData.TableName.Replace("Covers", "\nCovers");
			PrintLine(lString, mFormatNear, pCanvas, ref pNextLineStart);

			if (!String.IsNullOrEmpty(pData.RoomName) && !pData.ExcludeResSystem)
			{
				PrintLine("Room : " + pData.RoomName, mFormatNear, pCanvas, ref pNextLineStart);
			}

			if (pData.ReservationID > 0)
			{
				PrintLine("Folio : " + pData.ReservationID.ToString(), mFormatNear, pCanvas, ref pNextLineStart);
			}

			// Invoices and deleted views show the closing user loaded in GetDocketSlipData; open
			// dockets show the caller's user name.
			if (pData.ShowDeleted || pData.InvoiceID > 0)
			{
				lString = "Operator : " + pData.Closed_UserName;
				PrintLine(lString, mFormatNear, pCanvas, ref pNextLineStart);
			}
			else if (!pData.ShowDeleted)
			{
				lString = "Operator : " + pData.UserName;
				PrintLine(lString, mFormatNear, pCanvas, ref pNextLineStart);
			}

			lString = "Opened On : " + lPosTab.DateCreated.ToString("ddd dd/MM/yyyy HH:mm:ss");
			PrintLine(lString, mFormatNear, pCanvas, ref pNextLineStart);

			// Closed_Date stays at MinValue unless a close date was loaded and parsed, so open
			// tabs have no Closed On line.
			if (!pData.Closed_Date.Equals(DateTime.MinValue))
			{
				lString = "Closed On : " + pData.Closed_Date.ToString("ddd dd/MM/yyyy HH:mm:ss");
				PrintLine(lString, mFormatNear, pCanvas, ref pNextLineStart);
			}

			// Delivery tabs print the contact's name as 'First, Last', or only the last name when
			// the first is empty, then the cell number and the cleaned address. This relies on the
			// contact loaded in GetDocketSlipData.
			if (lPosTab.TableTypeID == 4)
			{
				PosDelivery lPosDelivery = pData.PosDelivery;
				SdlContact lPosContact = pData.PosDeliveryContact;

				lString = (String.IsNullOrEmpty(lPosContact.Firstname) ? "" : lPosContact.Firstname + ", ") + lPosContact.Lastname;
				PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart, 1, 1);

				lString = lPosContact.TelNumberCell;
				PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);

				lString = CleanString(pData.PosDeliveryContactAddress);
				PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);

				if (lPosTab.OnlineOrderID > 0)
				{
					OnlineOrder.OnlineOrderPaymentOption paymentOption = pData.OnlineOrderPaymentOption;

					lString = "Payment : ";
					switch (paymentOption)
					{
						case OnlineOrder.OnlineOrderPaymentOption.OnlinePayment:
							lString += "Online Payment";
							break;
						case OnlineOrder.OnlineOrderPaymentOption.CardOnDelivery:
							lString += "Card On Delivery";
							break;
						case OnlineOrder.OnlineOrderPaymentOption.CashOnDelivery:
							lString += "Cash On Delivery";
							break;
						case OnlineOrder.OnlineOrderPaymentOption.CashOnCollection:
							lString += "Payment On Collection";
							break;
						default:
							break;
					}
					PrintLine(lString, mFormatCenter, pCanvas, ref pNextLineStart);
				}
			}
		}

		/// <summary>
		/// Joins the non-empty home address parts with ', ' in a fixed order: street, city,
		/// province, country name and postal code. The country name is looked up by ID and added
		/// only when the ID is above zero and a name is found. Line breaks are then turned into
		/// spaces. Example: street A, city B, no province or country, and code C give 'A, B, C'.
		/// </summary>
		public String GetFullHomeAddress(SdlContact pContact)
        {
			string lFullAddress = String.Empty;

			if (!String.IsNullOrEmpty(pContact.AddressHomeAddress))
			{
				lFullAddress = pContact.AddressHomeAddress;
			}

			if (!String.IsNullOrEmpty(pContact.AddressHomeCity))
			{
				if (lFullAddress.Length > 0)
				{
					lFullAddress += ", ";
				}
				lFullAddress += pContact.AddressHomeCity;
			}

			if (!String.IsNullOrEmpty(pContact.AddressHomeProv))
			{
				if (lFullAddress.Length > 0)
				{
					lFullAddress += ", ";
				}
				lFullAddress += pContact.AddressHomeProv;
			}

			if (pContact.AddressHomeCntryID > 0)
			{
				string lCountryName = SdlCache.GetCountryString(pContact.AddressHomeCntryID);
				if (!String.IsNullOrEmpty(lCountryName))
				{
					if (lFullAddress.Length > 0)
					{
						lFullAddress += ", ";
					}
					lFullAddress += lCountryName;
				}
			}

			if (!String.IsNullOrEmpty(pContact.AddressHomeCode))
			{
				if (lFullAddress.Length > 0)
				{
					lFullAddress += ", ";
				}
				lFullAddress += pContact.AddressHomeCode;
			}

			if (String.IsNullOrEmpty(lFullAddress))
			{
				return lFullAddress.Trim();
			}
			else
			{
				return lFullAddress.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Trim();
			}
		}

		/// <summary>
		/// Draws the same write-in footer lines as the page handler's footer section, all at once,
		/// with no page-break checks and no per-line flags.
		/// </summary>
		private void printFooter(Graphics pCanvas, ref float pNextLineStart, DocketConstructionData pData)
		{
			if (!pData.TranDetail)
			{
				if (POSSlipBuilder.Unformatted.DocketSlip.ShouldBeOnDocket(pData.InvoiceID, pData.POSTerminal, true))
				{
						if (pData.ActiveVenue.VenueID == 15693)
						{
							PrintTotal("Gratuity Waiter ", String.Empty.PadRight(21, '_'), pCanvas, ref pNextLineStart, 2);
							PrintTotal("Gratuity Kitchen ", String.Empty.PadRight(20, '_'), pCanvas, ref pNextLineStart, 2);
						}
						else
						{
							PrintTotal("Gratuity ", String.Empty.PadRight(27, '_'), pCanvas, ref pNextLineStart, 2);
						}
						PrintTotal("Total ", String.Empty.PadRight(29, '_'), pCanvas, ref pNextLineStart, 2);
				}
				if (pData.ActiveVenue.VenueID == 15799)
				{
					PrintTotal("Name & Surname ", String.Empty.PadRight(19, '_'), pCanvas, ref pNextLineStart, 2);
				}
				if (pData.ActiveVenue.VenueID == 17900)
				{
					PrintTotal("Guest Name ", String.Empty.PadRight(23, '_'), pCanvas, ref pNextLineStart, 2);
				}
				if (!pData.ExcludeResSystem)
				{
					PrintTotal("Room Number ", String.Empty.PadRight(21, '_'), pCanvas, ref pNextLineStart, 2);
				}
				if (POSSlipBuilder.Unformatted.DocketSlip.ShouldBeOnDocket(pData.InvoiceID, pData.POSTerminal, false))
				{
					PrintTotal("Signature ", String.Empty.PadRight(25, '_'), pCanvas, ref pNextLineStart, 2);
				}
				if (pData.InvoiceID > 0 && !String.IsNullOrEmpty(pData.POSTerminal.FooterInvoice))
				{
					PrintLine(pData.POSTerminal.FooterInvoice, mFormatCenter, pCanvas, ref pNextLineStart);
				}
				else if (!String.IsNullOrEmpty(pData.POSTerminal.FooterProForma))
				{
					PrintLine(pData.POSTerminal.FooterProForma, mFormatCenter, pCanvas, ref pNextLineStart);
				}
				SdhPosTab PT = pData.PosTab;
				PosDelivery PD = new PosDelivery();
				if (PT.TableTypeID == 4)
				{
					PD = pData.PosDelivery;
					if (PD != null)
						PrintLine(PD.SpecialRequirements, mFormatNear, pCanvas, ref pNextLineStart, 2);
				}
			}
		}
		#endregion
	}
}
