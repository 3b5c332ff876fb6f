using System.Windows.Forms;

namespace PstMailboxConverter
{
    /// <summary>
    /// The dialog that the forms' lnkCheckQuery link opens.
    /// </summary>
    public class CheckQuery : Form
    {
    }
}
