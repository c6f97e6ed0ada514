using System.ComponentModel;
using System.Windows.Forms;
using AxMSTSCLib;

namespace Zendedex.ConnectionManager.WinForms
{
    /// <summary>
    /// Hosts the Remote Desktop ActiveX client, filling the control. RdpControl (WPF) places it in a
    /// WindowsFormsHost and recreates it for every reconnect.
    /// </summary>
    public class RdpWfmControl : UserControl
    {
        public RdpWfmControl()
        {
            RdpClient = new AxMsRdpClient6NotSafeForScripting();
            ((ISupportInitialize)RdpClient).BeginInit();
            SuspendLayout();

            RdpClient.Dock = DockStyle.Fill;
            RdpClient.Enabled = true;
            RdpClient.Name = "RdpClient";
            Controls.Add(RdpClient);
            Name = "RdpWfmControl";

            ((ISupportInitialize)RdpClient).EndInit();
            ResumeLayout(false);
        }

        public AxMsRdpClient6NotSafeForScripting RdpClient { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && RdpClient != null)
            {
                RdpClient.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
