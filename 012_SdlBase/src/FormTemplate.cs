using System.Windows.Forms;

namespace SdlBase
{
    /// <summary>The form that Lordalia's dialogs and report forms derive from.</summary>
    public class FormTemplate : Form
    {
    }
}
