using System;
using System.Windows.Forms;

namespace ASCOM.VELBELOR
{
    /// <summary>
    /// Driver settings. Camera.SetupDialog fills the controls from the profile, shows the form
    /// and stores what the user chose.
    /// </summary>
    public partial class SetupDialogForm : Form
    {
        public SetupDialogForm()
        {
            InitializeComponent();
        }

        private void trackBarGain_Scroll(object sender, EventArgs e)
        {
            labelGainNum.Text = trackBarGain.Value.ToString();
        }

        private void trackBarOffset_Scroll(object sender, EventArgs e)
        {
            labelOffsetNum.Text = trackBarOffset.Value.ToString();
        }
    }
}
