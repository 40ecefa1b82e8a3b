// Stand-in for SQL Server (part of the SQL Server stand-in in stubs/SqlServer): rewrites the T-SQL that
// Lordalia's statements use into SQLite's dialect.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSqlTranslator
    {
        private const RegexOptions mOptions = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private static readonly Regex mNoLock = new Regex(@"\s*(\bWITH\s*)?\(\s*NOLOCK\s*\)", mOptions);
        private static readonly Regex mIsNull = new Regex(@"\bISNULL\s*\(", mOptions);
        private static readonly Regex mGetDate = new Regex(@"\bGETDATE\s*\(\s*\)", mOptions);
        private static readonly Regex mIdentity = new Regex(@"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", mOptions);
        private static readonly Regex mMaxSize = new Regex(@"\b(N?VARCHAR|VARBINARY)\s*\(\s*MAX\s*\)", mOptions);
        private static readonly Regex mNumberKeyword = new Regex(@"(?<![\w.])(\d+(\.\d+)?)(?=(AND|OR|ORDER|GROUP|UNION|HAVING)\b)", mOptions);
        private static readonly Regex mBatchEnd = new Regex(@"^[ \t]*GO[ \t]*\r?$", mOptions | RegexOptions.Multiline);
        private static readonly Regex mSelectTop = new Regex(@"\bSELECT\s+(DISTINCT\s+)?(TOP\s+(\d+))", mOptions);

        /// <summary>
        /// SQL Server runs T-SQL as written. Here only NOLOCK hints, ISNULL, GETDATE, INT IDENTITY
        /// keys, MAX sizes, numbers touching a keyword, GO lines, '+' beside literals and SELECT
        /// TOP followed by digits are rewritten, and "--" comments are dropped. Any other T-SQL,
        /// such as TOP (n) or TOP n PERCENT, reaches SQLite unchanged.
        /// </summary>
        public static string Translate(string pSql)
        {
            if (string.IsNullOrEmpty(pSql))
            {
                return pSql;
            }
            StringBuilder lResult = new StringBuilder();
            int lStart = 0;
            while (lStart < pSql.Length)
            {
                int lQuote = pSql.IndexOf('\'', lStart);
                int lComment = pSql.IndexOf("--", lStart, StringComparison.Ordinal);
                int lEnd = lQuote < 0 ? pSql.Length : lQuote;
                if (lComment >= 0 && lComment < lEnd)
                {
                    // a comment is dropped up to its line's end
                    lResult.Append(rewritePlain(pSql.Substring(lStart, lComment - lStart)));
                    int lLineEnd = pSql.IndexOf('\n', lComment);
                    lStart = lLineEnd < 0 ? pSql.Length : lLineEnd;
                    continue;
                }
                lResult.Append(rewritePlain(pSql.Substring(lStart, lEnd - lStart)));
                if (lQuote < 0)
                {
                    break;
                }
                int lAfter = skipLiteral(pSql, lQuote);
                lResult.Append(pSql, lQuote, lAfter - lQuote);
                lStart = lAfter;
            }
            return rewriteTop(rewriteConcat(lResult.ToString()));
        }

        private static string rewritePlain(string pText)
        {
            string lText = mNoLock.Replace(pText, " ");
            lText = mIsNull.Replace(lText, "IFNULL(");
            lText = mGetDate.Replace(lText, "datetime('now','localtime')");
            lText = mIdentity.Replace(lText, "INTEGER PRIMARY KEY AUTOINCREMENT");
            lText = mMaxSize.Replace(lText, "$1");
            lText = mNumberKeyword.Replace(lText, "$1 ");
            return mBatchEnd.Replace(lText, "");
        }

        private static int skipLiteral(string pSql, int pStart)
        {
            int i = pStart + 1;
            while (i < pSql.Length)
            {
                if (pSql[i] == '\'')
                {
                    if (i + 1 < pSql.Length && pSql[i + 1] == '\'')
                    {
                        i += 2;
                        continue;
                    }
                    return i + 1;
                }
                i++;
            }
            return pSql.Length;
        }

        // a + beside a string literal (or beside ISNULL(x,'')) joins strings: SQLite's || does that
        private static string rewriteConcat(string pSql)
        {
            StringBuilder lResult = new StringBuilder();
            // When neither side of '+' is a string literal or ends in "')", the '+' stays numeric
            // addition in SQLite, whereas SQL Server concatenates two string columns with '+'.
            for (int i = 0; i < pSql.Length; i++)
            {
                char c = pSql[i];
                if (c == '\'')
                {
                    int lAfter = skipLiteral(pSql, i);
                    lResult.Append(pSql, i, lAfter - i);
                    i = lAfter - 1;
                }
                else if (c == '+' && (endsWithString(lResult.ToString()) || startsWithString(pSql, i + 1)))
                {
                    lResult.Append("||");
                }
                else
                {
                    lResult.Append(c);
                }
            }
            return lResult.ToString();
        }

        private static bool endsWithString(string pBefore)
        {
            string lText = pBefore.TrimEnd();
            return lText.EndsWith("'") || Regex.IsMatch(lText, @"'\s*\)$");
        }

        private static bool startsWithString(string pSql, int pFrom)
        {
            string lText = pSql.Substring(pFrom).TrimStart();
            return lText.StartsWith("'");
        }

        private static string rewriteTop(string pSql)
        {
            string lSql = pSql;
            int lFrom = 0;
            Match lMatch;
            while ((lMatch = mSelectTop.Match(lSql, lFrom)).Success)
            {
                if (insideLiteral(lSql, lMatch.Index))
                {
                    lFrom = lMatch.Index + 1;
                    continue;
                }
                Group lTop = lMatch.Groups[2];
                string lCount = lMatch.Groups[3].Value;
                lSql = lSql.Remove(lTop.Index, lTop.Length);
                int lEnd = scopeEnd(lSql, lMatch.Index);
                lSql = lSql.Substring(0, lEnd).TrimEnd() + " LIMIT " + lCount + lSql.Substring(lEnd);
                lFrom = lMatch.Index;
            }
            return lSql;
        }

        private static int scopeEnd(string pSql, int pSelect)
        {
            int lDepth = 0;
            for (int i = pSelect; i < pSql.Length; i++)
            {
                char c = pSql[i];
                if (c == '\'')
                {
                    i = skipLiteral(pSql, i) - 1;
                }
                else if (c == '(')
                {
                    lDepth++;
                }
                else if (c == ')' && --lDepth < 0)
                {
                    return i;
                }
                else if (c == ';' && lDepth == 0)
                {
                    return i;
                }
            }
            return pSql.Length;
        }

        private static bool insideLiteral(string pSql, int pIndex)
        {
            for (int i = 0; i < pIndex; i++)
            {
                if (pSql[i] == '\'')
                {
                    i = skipLiteral(pSql, i) - 1;
                    if (i >= pIndex)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
