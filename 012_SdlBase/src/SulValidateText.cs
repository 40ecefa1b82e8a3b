using System.Collections.Generic;
using System.Windows.Forms;

namespace SdlBase
{
    /// <summary>Limits what a text box takes.</summary>
    public static class SulValidateText
    {
        /// <summary>Limits the text box to pMaxLength characters (0: no limit) and to the characters of pAllowedChars: a comma-separated list
        /// of ranges ("a-z") and single characters (a lone "-" is the minus). A comma, the list's separator, is allowed when pAllowComma.</summary>
        public static void initialise(TextBox pTextBox, int pMaxLength, string pAllowedChars, bool pAllowComma)
        {
            if (pMaxLength > 0)
            {
                pTextBox.MaxLength = pMaxLength;
            }
            HashSet<char> lAllowed = new HashSet<char>();
            foreach (string lToken in pAllowedChars.Split(','))
            {
                if (lToken.Length == 3 && lToken[1] == '-')
                {
                    for (char c = lToken[0]; c <= lToken[2]; c++)
                    {
                        lAllowed.Add(c);
                    }
                }
                else
                {
                    lAllowed.UnionWith(lToken);
                }
            }
            if (pAllowComma)
            {
                lAllowed.Add(',');
            }
            pTextBox.KeyPress += (sender, args) => args.Handled = !char.IsControl(args.KeyChar) && !lAllowed.Contains(args.KeyChar);
        }
    }
}
