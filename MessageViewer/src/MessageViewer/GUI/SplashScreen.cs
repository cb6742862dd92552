using System.Drawing;
using System.Windows.Forms;

namespace MessageViewer.GUI
{
    /// <summary>The window with the product's name and version shown while the program starts.</summary>
    public class SplashScreen : Form
    {
        private static SplashScreen _splash;

        private SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.White;
            ClientSize = new Size(420, 180);
            BackgroundImage = Properties.Resources.Splash;
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold),
                Text = Application.ProductName + System.Environment.NewLine + LiteLocalizer.TextAboutVersion + Application.ProductVersion
            });
        }

        public static void ShowIt()
        {
            if (_splash == null)
                _splash = new SplashScreen();
            _splash.Show();
            _splash.Refresh();
        }

        public static void HideIt()
        {
            if (_splash == null)
                return;
            _splash.Close();
            _splash.Dispose();
            _splash = null;
        }
    }
}
