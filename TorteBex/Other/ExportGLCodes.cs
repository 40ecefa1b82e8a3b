/*
 * Writes GL code data into a spreadsheet named GlCodes and hands it back as bytes. The constructor
 * does all the work: it resets the row and column cursors, then exportGLCodesToExcel writes a
 * five-column heading row and one row per entry in pData.TableData. Text made only of digits and
 * spaces, as judged by isAllNumbers, is written with a leading apostrophe so the sheet keeps it as
 * text with its leading zeros. GetBytes is called after construction to read the finished sheet.
 */
using SBase;
using BelraBex;
using System;
using System.Windows.Forms;

namespace TorteBex.Other
{
    /// <summary>Utilities to export standing list objects.</summary> 
    public class ExportGLCodes
    {
        public ExcelView mExcelView;
        /// <summary>
        /// These are one-based row and column cursors. Each write uses mCol++, so the cursor sits
        /// on the next column after every cell.
        /// </summary>
        int mRow = 1;
        int mCol = 1;
 

        /// <summary>Exports GL Codes.</summary>
        public ExportGLCodes(GarletorGLCodesWeb pData)
        {
            mExcelView = new ExcelView("GlCodes");
            mRow = 1; mCol = 1;

            exportGLCodesToExcel(pData);
          
        }

        /// <summary>Exports GL Codes.</summary>
        private void exportGLCodesToExcel(GarletorGLCodesWeb pData)
        {
            // Any failure is logged and rethrown unchanged, so the constructor throws instead of
            // finishing with a half-written sheet.
            try
            {
                //Printing the Column Headers
                mExcelView.setCellValue(mRow, mCol, "Lordalia Product Code");
                mExcelView.setColWidth(mCol, 35);
                // After the five headings mCol reaches 6; the data loop resets it to 1 for every
                // row.
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setCellValue(mRow, mCol, "Revenue Centre");
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);

                mExcelView.setCellValue(mRow, mCol, "GL Account Code");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setCellValue(mRow, mCol, "GL Account Description");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);


                mExcelView.setCellValue(mRow, mCol, "GL Account Type");
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);

                int i = 0;
                // Data rows start at row 2, under the headings; an empty TableData leaves only the
                // heading row.
                while (i < pData.TableData.Count)
                {
                    mCol = 1; // Start of a new Line
                    mRow++;

                    //need to handly the leading zeros 
                    //print the Product Name 
                    if (isAllNumbers(pData.TableData[i].Name))
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].Name);
                    else mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].Name);

                    //Revenue Centre
                    if (pData.TableData[i].PosRevenueID > 0)
                    {
                        // The revenue centre name is looked up in the cached POS revenue list by
                        // ID. A missing ID writes an empty cell, and an ID of zero or below skips
                        // the column; both keep the later cells under their headings.
                        BelraBex.GarletorLookupElement lRevenueCentre = BelraBex.GarletorCache.LuLookupPOSRevenueIDs.list.Find(delegate(GarletorLookupElement R) { return R.ID == pData.TableData[i].PosRevenueID; });
                        mExcelView.setCellValue(mRow, mCol++, lRevenueCentre != null ? lRevenueCentre.name : "");
                    }
                    else mCol++;


                    //print the GL Account
                    if (isAllNumbers(pData.TableData[i].GLAccount))
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].GLAccount);
                    else mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLAccount);

                    //print the GL Account Description
                    //need to handle the leading zeros
                    if (isAllNumbers(pData.TableData[i].GLAccountDescription))
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].GLAccountDescription);
                    else mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLAccountDescription);

                    //print the GL Account Type
                    mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLType);

                    i++; //Next Line  
                }
            }
            catch (Exception ex)
            {
                  SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                  throw;
            }
        }

        /// <summary>
        /// Spaces are skipped and every other character must satisfy Char.IsNumber, so "00 12"
        /// gives true and "0A1" gives false. An empty or all-space string also gives true, and a
        /// null value throws.
        /// </summary>
        private bool isAllNumbers(string pValue)
        {
            char[] lCharAry = pValue.ToCharArray();
            bool lIsAllNumbers = true;
            for (int i = 0; i < lCharAry.Length; i++)
            {
                if (!(lCharAry[i] == ' '))
                {
                    if (!Char.IsNumber(lCharAry[i]))
                    {
                        lIsAllNumbers = false;
                        break;
                    }
                }

            }
            return lIsAllNumbers;
        }
        
        /// <summary>
        /// Returns the sheet as it stands, so it is read after the constructor's export has filled
        /// it.
        /// </summary>
        public Byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
