using System;

namespace MessageViewer.GUI
{
    public class AboutForm : DevExpress.XtraEditors.XtraForm
    {
        public AboutForm()
        {
            throw new NotImplementedException();
        }
    }
}
