namespace Zaltenor.Forms
{
    /// <summary>The base of the program's windows.</summary>
    public class BaseForm : DevExpress.XtraEditors.XtraForm
    {
    }
}
