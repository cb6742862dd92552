using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using MessageViewer.License;

namespace MessageViewer.GUI
{
    /// <summary>The product's name and version, and the state of its licence.</summary>
    public class AboutForm : XtraForm
    {
        public AboutForm()
        {
            Text = LiteLocalizer.FormCaptionAbout;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 170);

            Controls.Add(new PictureBox { Image = Properties.Resources.About, Location = new Point(12, 12), Size = new Size(48, 48) });
            Controls.Add(new LabelControl { Name = "product", Location = new Point(72, 12), AutoSize = true, Font = new Font(Font, FontStyle.Bold), Text = Application.ProductName });
            Controls.Add(new LabelControl { Name = "version", Location = new Point(72, 40), AutoSize = true, Text = LiteLocalizer.TextAboutVersion + Application.ProductVersion });
            Controls.Add(new LabelControl { Name = "license", Location = new Point(72, 64), AutoSize = true, Text = LiteLocalizer.TextAboutLicense + LicenseText });
            SimpleButton close = new SimpleButton { Text = LiteLocalizer.CtlTextClose, DialogResult = DialogResult.OK, Location = new Point(308, 126), Size = new Size(100, 30) };
            Controls.Add(close);
            AcceptButton = close;
            CancelButton = close;
        }

        /// <summary>The licence as the user should read it: the key, the days left, or that there is none.</summary>
        public static string LicenseText
        {
            get
            {
                switch (LicManager.License)
                {
                    case LicType.Permanent: return LicManager.SerialKey;
                    case LicType.Evaluation: return LiteLocalizer.TextAboutLicTrial + LicManager.DaysLeft;
                    case LicType.Expired: return LiteLocalizer.TextAboutLicExpired;
                    default: return LiteLocalizer.TextAboutLicNone;
                }
            }
        }
    }
}
