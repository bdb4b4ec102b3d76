using System;
using System.Windows.Forms;

namespace ASCOM.VELBELOR
{
    /// <summary>
    /// Small window shown while connected: the camera state, the readout-speed button and, when
    /// ShowProgressBar is on, the exposure and download progress.
    /// </summary>
    public partial class FastSetting : Form
    {
        public FastSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Switches between normal (0) and high (1) readout speed. The next CCDTemperature poll
        /// stores it in the profile and the next exposure sends it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (Common.C_ReadoutSpeed == 0)
            {
                Common.C_ReadoutSpeed = 1;
                button1.BackColor = System.Drawing.Color.FromArgb(255, 128, 128);
                button1.Text = "High Speed";
            }
            else
            {
                Common.C_ReadoutSpeed = 0;
                button1.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
                button1.Text = "Normal Speed";
            }
            Common.FastSettingChanged = true;
        }
    }
}
