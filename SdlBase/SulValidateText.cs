/*
 * Restricts what can be typed into a TextBox. initialise sets an optional maximum length, expands
 * the allowed-character description into a set, and attaches a KeyPress handler that drops any
 * other printable key. The set is captured by the handler, so it is fixed at the time of the call.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SdlBase
{
    public static class SulValidateText
    {
        // pAllowedChars: ranges ("a-z") and single characters separated by commas (a lone "-" is the minus); 0 for pMaxLength: no limit
        public static void initialise(TextBox pTextBox, int pMaxLength, string pAllowedChars, bool pAllowComma)
        {
            if (pMaxLength > 0)
            {
                // A zero or negative pMaxLength leaves the box's current MaxLength as it is.
                pTextBox.MaxLength = pMaxLength;
            }
            HashSet<char> lAllowed = new HashSet<char>();
            foreach (string lToken in pAllowedChars.Split(','))
            {
                // A three-character token with a dash in the middle is an inclusive range, so
                // "0-9" adds ten digits. A range whose first character is greater than its last
                // adds nothing.
                if (lToken.Length == 3 && lToken[1] == '-')
                {
                    for (char c = lToken[0]; c <= lToken[2]; c++)
                    {
                        lAllowed.Add(c);
                    }
                }
                else
                {
                    // Any other token adds each of its characters, so "-" adds the minus, and an
                    // empty token from ",," adds nothing.
                    lAllowed.UnionWith(lToken);
                }
            }
            if (pAllowComma)
            {
                // A comma cannot be written in pAllowedChars because it separates the tokens,
                // hence this flag.
                lAllowed.Add(',');
            }
            // Control characters such as Backspace always pass. Setting Handled drops the key
            // before it reaches the box.
            pTextBox.KeyPress += (sender, args) => args.Handled = !char.IsControl(args.KeyChar) && !lAllowed.Contains(args.KeyChar);
        }
    }
}
