using System;

namespace MessageViewer.GUI
{
    public class FileAssociationsForm : DevExpress.XtraEditors.XtraForm
    {
        public static bool CheckAssociation()
        {
            throw new NotImplementedException();
        }

        public static void Run()
        {
            throw new NotImplementedException();
        }
    }
}
