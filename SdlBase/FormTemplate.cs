/*
 * A Windows Forms form type that adds nothing to Form.
 */
using System.Windows.Forms;

namespace SdlBase
{
    public class FormTemplate : Form
    {
    }
}
