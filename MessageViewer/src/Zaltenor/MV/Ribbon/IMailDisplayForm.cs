/*
 * Members a mail display form exposes: the mail item it shows, its component container, and its
 * WebView2 control.
 */
using DevExpress.XtraEditors;
using Zaltenor.Mail;
using Microsoft.Web.WebView2.WinForms;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zaltenor.MV.Ribbon
{
    public interface IMailDisplayForm
    {
        IMailItem MailItem { get; }
        IContainer Components { get; }
        WebView2 WebView2 { get; }
    }
}
