/*
 * The expression picker of the property panel. This part holds the auto-size state that the add-in
 * hands the panel through its probes; the dialog itself is the panel's.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PropertyTools.UI
{
    internal sealed partial class ExpressionPickerDialog : Form
    {
        /// <summary>
        /// What an auto-size capable module reports for the panel's current document: whether
        /// auto-size is configured for it, whether it is active, and the small icon shown when
        /// configured (null otherwise).
        /// </summary>
        internal readonly struct AutoSizeInfo
        {
            public AutoSizeInfo(bool configured, bool isActive, Bitmap smallIcon)
            {
                Configured = configured;
                Active = isActive;
                SmallIcon = smallIcon;
            }

            public bool Configured { get; }
            public bool Active { get; }
            public Bitmap SmallIcon { get; }
        }
    }
}
