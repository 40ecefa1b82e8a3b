/*
 * Base class that holds the fonts, alignment formats and one static print service that the
 * formatted slip builders draw with. Its helpers lay text out on a Graphics surface in a fixed
 * column 270 units wide. They move a vertical cursor y that the caller owns and passes by ref, so
 * each call starts where the previous one ended. Callers therefore draw from top to bottom and
 * keep one y value per page. SetFontBold replaces mFont, and every helper that uses mFont picks up
 * the new font from then on.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using POSSlipBuilder.Models;
using POSSlipBuilder.Unformatted;
using PrintingService.SlipPrinters;
using BelraBex.Structs;

namespace POSSlipBuilder.Formatted
{
    public class FormattedSlip
    {
        /// <summary>
        /// Width of the drawing column, used as the wrap width when measuring and as the rectangle
        /// width when drawing, so measured heights match the drawn text.
        /// </summary>
        public const int mSlipWidth=270;
        public Font mFont;
        public Font mDetailsFont;
        public StringFormat mFormatNear;
        public StringFormat mFormatCenter;
        public StringFormat mFormatFar;
        public SmoothingMode mSmoothingMode;

        /// <summary>
        /// Static, so every slip builder that derives from this class shares one instance.
        /// </summary>
        public static FormattedPrinting mPrintingService = new FormattedPrinting();

        public FormattedSlip()
        {
            var fontFamily = new FontFamily("Arial");
            mFont = new Font(fontFamily, 10, FontStyle.Regular, GraphicsUnit.Point);
            mDetailsFont = new Font(fontFamily, 10, FontStyle.Regular, GraphicsUnit.Point);
            mSmoothingMode = SmoothingMode.HighSpeed;

            // LineLimit shows only whole lines inside the layout rectangle, and EllipsisWord cuts
            // overflowing text at a word and adds an ellipsis. The three formats differ only in
            // horizontal alignment.
            mFormatNear = new StringFormat
            {
                FormatFlags = StringFormatFlags.LineLimit,
                Trimming = StringTrimming.EllipsisWord,
                Alignment = StringAlignment.Near
            };

            mFormatCenter = new StringFormat
            {
                FormatFlags = StringFormatFlags.LineLimit,
                Trimming = StringTrimming.EllipsisWord,
                Alignment = StringAlignment.Center
            };

            mFormatFar = new StringFormat
            {
                FormatFlags = StringFormatFlags.LineLimit,
                Trimming = StringTrimming.EllipsisWord,
                Alignment = StringAlignment.Far
            };
        }

        public void SetFontBold()
        {
            // Disposes the current font before replacing it. Each call builds a new 18-pixel bold
            // monospace font.
            mFont.Dispose();
            mFont = new Font(FontFamily.GenericMonospace, 18, FontStyle.Bold, GraphicsUnit.Pixel);
        }

        public static string CleanString(string pString)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(pString))
            {
                return pString;
            }
            // CRLF is replaced first so a Windows line break becomes one space, not two. For
            // example, "a\r\nb\n" becomes "a b " and then "a b" after Trim.
            return pString.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Trim();
        }

        public int GetNewLineSpace(Graphics pGraphic)
        {
            // The font height is truncated to int and padded by 5, so a height of 16.4 gives 21.
            return (int) mFont.GetHeight(pGraphic) + 5;
        }

        public void PrintLine(string pText, StringFormat pFormat, Graphics g, ref float y, int pAddLines = 0, int pPrependLine = 0)
        {
            // Height is measured with wrapping at the slip width, so text that wraps gets a taller
            // rectangle.
            var lStrHeight = MeasureHeight(pText, mFont, g);
            // Blank lines before the text use the padded line spacing. With pPrependLine 2 and a
            // spacing of 21, y moves down 42 before drawing.
            if (pPrependLine > 0)
            {
                var lNewLine = GetNewLineSpace(g);
                y = y + (lNewLine*pPrependLine);
            }
            var lRect = new Rectangle
            {
                Height = (int) lStrHeight,
                Width = mSlipWidth,
                Location = new Point(0, (int) y)
            };

            g.DrawString(pText, mFont, Brushes.Black, lRect, pFormat);
            // The cursor lands on the rectangle bottom plus pAddLines extra text heights,
            // truncated to int. For y 100, height 16 and pAddLines 2, that is 116 + 32 = 148.
            y = (int) (lRect.Bottom + (pAddLines > 0 ? lStrHeight*pAddLines : 0f));
        }

        public void PrintBlankLine(Graphics g, ref float y)
        {
            var lStrBlankLine = "`";

            // The backtick is measured and drawn right-aligned. Then y moves down two measured
            // heights: the rectangle bottom plus one more.
            var lStrHeight = MeasureHeight(lStrBlankLine, mFont, g);
            
            var lRectBlankLine = new Rectangle
            {
                Height = (int) lStrHeight,
                Width = mSlipWidth,
                Location = new Point(0, (int) y)
            };

            g.DrawString(lStrBlankLine, mFont, Brushes.Black, lRectBlankLine, mFormatFar);
            y = lRectBlankLine.Bottom + lStrHeight;
        }

        public void PrintTotal(string pStrName, string pStrTotal, Graphics g, ref float y, int pAddLines = 1)
        {
            var lStrHeight = (int) MeasureHeight(pStrName, mFont, g);

            // Name and total share the same top y, with the name left-aligned and the total
            // right-aligned in one full-width row.
            var rectQty = new Rectangle(0, (int) y, mSlipWidth, lStrHeight);
            g.DrawString(pStrName, mFont, Brushes.Black, rectQty, mFormatNear);

            // The row height is the taller of the two measured texts, so a total that wraps is not
            // cut to the name's height.
            lStrHeight = Math.Max(lStrHeight, (int) MeasureHeight(pStrTotal, mFont, g));
            rectQty = new Rectangle(0, (int) y, mSlipWidth, lStrHeight);
            g.DrawString(pStrTotal, mFont, Brushes.Black, rectQty, mFormatFar);

            // y advances by the row height times pAddLines. A value of 0 leaves y unchanged, so
            // the next draw overlaps this row.
            y = y + (rectQty.Height*pAddLines);
        }

        public float MeasureHeight(string pText, Font pFont, Graphics g)
        {
            return g.MeasureString(pText, pFont, mSlipWidth).Height;
        }

        public float MeasureWidth(string pText, Font pFont, Graphics g)
        {
            return g.MeasureString(pText, pFont, mSlipWidth).Width;
        }

        public void DrawPosImage(Graphics g, Image pImage, ref float y)
        {
            // Null images and images wider than 300 are skipped and y does not move. The x offset
            // centres the image by integer division: a width of 200 gives (270 - 200) / 2 = 35,
            // and widths from 271 to 300 clamp to x 0.
            if (pImage != null && pImage.Width <= 300)
            {
                g.DrawImage(pImage, (float) (Math.Max(0, mSlipWidth - pImage.Width)/2), y, pImage.Width, pImage.Height);
                y = y + pImage.Height;
            }
        }
    }
}
