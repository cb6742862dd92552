// Stand-in for DevExpress XtraReports and XtraPrinting: a report of bands whose rich-text controls are bound to the
// records of the data source; the document is printed and previewed through a Windows Forms PrintDocument.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPrinting
{
    public enum TextAlignment { TopLeft, MiddleCenter }

    public enum PrintingSystemCommand { EditPageMargins, SendTextFile, SendRtfFile, Print, PrintFile }

    public enum CommandVisibility { None, All }

    public struct PaddingInfo
    {
        /// <summary>
        /// The dpi argument is dropped in this stub, unlike DevExpress, whose PaddingInfo keeps it
        /// as its Dpi.
        /// </summary>
        public PaddingInfo(int left, int right, int top, int bottom, float dpi) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }

    public class MarginsChangeEventArgs : EventArgs { }

    public class XtraPageSettings
    {
        public PaperKind PaperKind { get; set; }
        public string PaperName { get; set; }
        public bool Landscape { get; set; }
    }

    public class Document
    {
        public string Name { get; set; }
    }

    /// <summary>The printed document of a report: its name, page settings and which commands are shown.</summary>
    public class PrintingSystemBase
    {
        private readonly Document _document = new Document();
        private readonly XtraPageSettings _pageSettings = new XtraPageSettings { PaperKind = PaperKind.Letter };
        private readonly Margins _pageMargins = new Margins(100, 50, 50, 50);
        private readonly HashSet<PrintingSystemCommand> _hidden = new HashSet<PrintingSystemCommand>();

        public Document Document { get { return _document; } }
        public XtraPageSettings PageSettings { get { return _pageSettings; } }
        public Margins PageMargins { get { return _pageMargins; } }

        public void SetCommandVisibility(PrintingSystemCommand[] commands, CommandVisibility visibility)
        {
            foreach (PrintingSystemCommand command in commands)
            {
                if (visibility == CommandVisibility.None)
                    _hidden.Add(command);
                else
                    _hidden.Remove(command);
            }
        }

        public bool IsCommandVisible(PrintingSystemCommand command)
        {
            return !_hidden.Contains(command);
        }

        /// <summary>Margins are edited in the page setup of the preview.</summary>
        public void ExecCommand(PrintingSystemCommand command, object[] args) { }

        public event EventHandler PageSettingsChanged;
        public event EventHandler<MarginsChangeEventArgs> AfterMarginsChange;

        internal void RaisePageSettingsChanged()
        {
            if (AfterMarginsChange != null)
                AfterMarginsChange(this, new MarginsChangeEventArgs());
            if (PageSettingsChanged != null)
                PageSettingsChanged(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    public class PrintControl
    {
        /// <summary>
        /// The body is empty in this stub, so no command is carried out, unlike the DevExpress
        /// PrintControl.
        /// </summary>
        public void ExecCommand(PrintingSystemCommand command, object[] args) { }
    }

    /// <summary>
    /// The print preview: each page drawn as a picture, one under the other, with a Print button that is there only
    /// while the printing system shows the print command.
    /// </summary>
    public class PrintPreviewFormEx : Form
    {
        private readonly PrintControl _printControl = new PrintControl();
        private readonly FlowLayoutPanel _pages = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.Gray };
        private readonly ToolStrip _tools = new ToolStrip();

        public PrintPreviewFormEx(XtraReports.UI.IReport report)
        {
            PrintingSystem = report.PrintingSystem;
            Text = PrintingSystem.Document.Name;
            ClientSize = new Size(900, 700);
            StartPosition = FormStartPosition.CenterScreen;
            ToolStripButton print = new ToolStripButton("Print");
            print.Name = "Print";
            print.Visible = PrintingSystem.IsCommandVisible(PrintingSystemCommand.Print);
            print.Click += delegate { XtraReports.UI.ReportPrintToolExtensions.PrintDialog(report); };
            _tools.Items.Add(print);
            foreach (Bitmap page in report.DrawPages())
                _pages.Controls.Add(new PictureBox { Image = page, Size = page.Size, Margin = new Padding(10) });
            Controls.Add(_pages);
            Controls.Add(_tools);
        }

        public PrintingSystemBase PrintingSystem { get; private set; }
        public PrintControl PrintControl { get { return _printControl; } }

        /// <summary>The pictures of the pages, in order.</summary>
        public Image[] PageImages { get { return _pages.Controls.OfType<PictureBox>().Select(p => p.Image).ToArray(); } }
    }
}

namespace DevExpress.XtraReports.UI
{
    public enum PageBreak { None, BeforeBand, AfterBand }

    public enum XRRichTextStreamType { RtfText, PlainText, HtmlText }

    public delegate void BeforePrintEventHandler(object sender, CancelEventArgs e);

    public class XRBinding
    {
        /// <summary>
        /// The dataSource argument is not kept in this stub, unlike DevExpress, where a binding
        /// keeps its own data source.
        /// </summary>
        public XRBinding(string propertyName, object dataSource, string dataMember) { PropertyName = propertyName; DataMember = dataMember; }
        public string PropertyName { get; private set; }
        public string DataMember { get; private set; }
    }

    public class XRBindingCollection : List<XRBinding>
    {
        public void Add(string propertyName, object dataSource, string dataMember)
        {
            Add(new XRBinding(propertyName, dataSource, dataMember));
        }
    }

    public class XRControl : Component
    {
        private readonly XRBindingCollection _dataBindings = new XRBindingCollection();
        private Font _font = new Font(FontFamily.GenericSansSerif, 9.75f);

        public string Name { get; set; }
        public PointF LocationF { get; set; }
        public PointFloat LocationFloat { get; set; }
        public SizeF SizeF { get; set; }
        public bool CanShrink { get; set; }
        public bool CanGrow { get; set; }
        public Font Font { get { return _font; } set { _font = value; } }
        public XtraPrinting.TextAlignment TextAlignment { get; set; }
        public virtual string Text { get; set; }
        public bool Visible { get; set; }
        public XRBindingCollection DataBindings { get { return _dataBindings; } }

        public event BeforePrintEventHandler BeforePrint;

        public XRControl() { Visible = true; }

        internal void RaiseBeforePrint()
        {
            // A handler that sets e.Cancel has no effect in this stub, unlike DevExpress, where
            // cancelling BeforePrint stops the control from printing.
            if (BeforePrint != null)
                BeforePrint(this, new CancelEventArgs());
        }
    }

    /// <summary>Rich text: plain text and HTML files are turned into RTF by a RichTextBox.</summary>
    public class XRRichText : XRControl
    {
        private string _rtf;

        public string Rtf
        {
            get
            {
                if (_rtf == null)
                    _rtf = ToRtf(base.Text ?? string.Empty);
                return _rtf;
            }
            set { _rtf = value; }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; _rtf = null; }
        }

        public void LoadFile(string path, XRRichTextStreamType type)
        {
            string text = File.ReadAllText(path);
            if (type == XRRichTextStreamType.RtfText)
                Rtf = text;
            else
                Text = type == XRRichTextStreamType.HtmlText ? HtmlToText(text) : text;
        }

        internal static string ToRtf(string text)
        {
            using (RichTextBox box = new RichTextBox())
            {
                box.Text = text;
                return box.Rtf;
            }
        }

        internal static string RtfToText(string rtf)
        {
            using (RichTextBox box = new RichTextBox())
            {
                box.Rtf = rtf;
                return box.Text;
            }
        }

        /// <summary>The text of an HTML page: scripts and styles dropped, blocks and line breaks kept as lines.</summary>
        internal static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s*\n\s*", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|/tr|/h\d|/li|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return System.Net.WebUtility.HtmlDecode(text).Trim();
        }
    }

    public class XRPageBreak : XRControl { }

    public class XRControlStyle
    {
        public string Name { get; set; }
        public XtraPrinting.PaddingInfo Padding { get; set; }
    }

    public class XRControlStyleSheet : List<XRControlStyle> { }

    public class XRControlCollection : List<XRControl> { }

    public class GroupField
    {
        public GroupField(string fieldName) { FieldName = fieldName; }
        public string FieldName { get; private set; }
    }

    public class GroupFieldCollection : List<GroupField> { }

    public class Band : Component
    {
        private readonly XRControlCollection _controls = new XRControlCollection();
        public float HeightF { get; set; }
        public string Name { get; set; }
        public XtraPrinting.PaddingInfo Padding { get; set; }
        public XtraPrinting.TextAlignment TextAlignment { get; set; }
        public XRControlCollection Controls { get { return _controls; } }
    }

    public class BandCollection : List<Band> { }

    public class DetailBand : Band { }
    public class TopMarginBand : Band { }
    public class BottomMarginBand : Band { }

    public class GroupHeaderBand : Band
    {
        private readonly GroupFieldCollection _groupFields = new GroupFieldCollection();
        public GroupFieldCollection GroupFields { get { return _groupFields; } }
    }

    public class GroupFooterBand : Band
    {
        public PageBreak PageBreak { get; set; }
    }

    public interface IReport
    {
        PrintingSystemBase PrintingSystem { get; }
        PrintDocument CreatePrintDocument();
        IList<Bitmap> DrawPages();
    }

    /// <summary>
    /// A report whose detail band is printed once for each record of DataSource: each rich-text control bound to a
    /// member of the record prints that member's RTF; a group footer with PageBreak.AfterBand starts a new page after
    /// each group of the grouping field, as do visible page breaks.
    /// </summary>
    public class XtraReport : Component, IReport, ISupportInitialize
    {
        private readonly BandCollection _bands = new BandCollection();
        private readonly XRControlStyleSheet _styleSheet = new XRControlStyleSheet();
        private readonly PrintingSystemBase _printingSystem = new PrintingSystemBase();
        private readonly List<List<string>> _pages = new List<List<string>>();

        public XtraReport()
        {
            Margins = new Margins(100, 100, 100, 100);
            PaperKind = PaperKind.Letter;
        }

        public BandCollection Bands { get { return _bands; } }
        public XRControlStyleSheet StyleSheet { get { return _styleSheet; } }
        public PrintingSystemBase PrintingSystem { get { return _printingSystem; } }
        public object DataSource { get; set; }
        public string Version { get; set; }
        public string PrinterName { get; set; }
        public Margins Margins { get; set; }
        public PaperKind PaperKind { get; set; }
        public string PaperName { get; set; }
        public bool Landscape { get; set; }

        /// <summary>The page size in hundredths of an inch.</summary>
        public Size PageSize
        {
            get
            {
                // This stub knows only A4 and Letter: every other PaperKind, and PaperName, gives
                // the Letter size, unlike DevExpress, which uses the size of the chosen paper.
                Size size = PaperKind == PaperKind.A4 ? new Size(827, 1169) : new Size(850, 1100);
                return Landscape ? new Size(size.Height, size.Width) : size;
            }
        }

        /// <summary>The text of each page, as the document was last built.</summary>
        public IList<List<string>> Pages { get { return _pages; } }

        /// <summary>Builds the pages from the bands and the records of the data source.</summary>
        public void CreateDocument()
        {
            _pages.Clear();
            List<string> page = new List<string>();
            DetailBand detail = _bands.Find(b => b is DetailBand) as DetailBand;
            GroupHeaderBand header = _bands.Find(b => b is GroupHeaderBand) as GroupHeaderBand;
            GroupFooterBand footer = _bands.Find(b => b is GroupFooterBand) as GroupFooterBand;
            string groupField = header != null && header.GroupFields.Count > 0 ? header.GroupFields[0].FieldName : null;
            IEnumerable records = DataSource as IEnumerable;
            object lastGroup = null;
            bool first = true;
            if (detail != null && records != null)
            {
                foreach (object record in records)
                {
                    object group = groupField == null ? null : _Member(record, groupField);
                    if (!first && groupField != null && !Equals(group, lastGroup) && footer != null && footer.PageBreak == PageBreak.AfterBand && page.Count > 0)
                    {
                        _pages.Add(page);
                        page = new List<string>();
                    }
                    first = false;
                    lastGroup = group;
                    // Only the bound members of the detail band's controls reach the page here: a
                    // control's own Text, and the header, footer and margin bands, never print,
                    // unlike DevExpress, which renders every band.
                    foreach (XRControl control in detail.Controls)
                    {
                        control.RaiseBeforePrint();
                        if (control is XRPageBreak && control.Visible && page.Count > 0)
                        {
                            _pages.Add(page);
                            page = new List<string>();
                        }
                        foreach (XRBinding binding in control.DataBindings)
                        {
                            object value = _Member(record, binding.DataMember);
                            string rtf = value == null ? string.Empty : value.ToString();
                            // RTF is reduced to plain text in this stub, so fonts and formatting
                            // are lost, unlike DevExpress, which prints the rich text as
                            // formatted.
                            page.Add(rtf.StartsWith("{\\rtf") ? XRRichText.RtfToText(rtf) : rtf);
                        }
                    }
                }
            }
            if (page.Count > 0 || _pages.Count == 0)
                _pages.Add(page);
        }

        private static object _Member(object record, string member)
        {
            System.Reflection.PropertyInfo property = record.GetType().GetProperty(member);
            return property == null ? null : property.GetValue(record, null);
        }

        /// <summary>A print document that draws the pages' text, flowing text that does not fit onto further sheets.</summary>
        public PrintDocument CreatePrintDocument()
        {
            if (_pages.Count == 0)
                CreateDocument();
            PrintDocument document = new PrintDocument();
            document.DocumentName = _printingSystem.Document.Name ?? string.Empty;
            document.DefaultPageSettings.Margins = Margins;
            document.DefaultPageSettings.Landscape = Landscape;
            if (!string.IsNullOrEmpty(PrinterName))
                document.PrinterSettings.PrinterName = PrinterName;
            int pageIndex = 0;
            string rest = null;
            document.BeginPrint += delegate { pageIndex = 0; rest = null; };
            document.PrintPage += delegate(object sender, PrintPageEventArgs e)
            {
                e.HasMorePages = _DrawSheet(e.Graphics, e.MarginBounds, ref pageIndex, ref rest);
            };
            return document;
        }

        /// <summary>Each sheet drawn as a picture of the page size (hundredths of an inch as pixels), as it would print.</summary>
        public IList<Bitmap> DrawPages()
        {
            if (_pages.Count == 0)
                CreateDocument();
            List<Bitmap> sheets = new List<Bitmap>();
            Rectangle marginBounds = new Rectangle(Margins.Left, Margins.Top, PageSize.Width - Margins.Left - Margins.Right, PageSize.Height - Margins.Top - Margins.Bottom);
            int pageIndex = 0;
            string rest = null;
            bool more = true;
            while (more)
            {
                Bitmap sheet = new Bitmap(PageSize.Width, PageSize.Height);
                using (Graphics graphics = Graphics.FromImage(sheet))
                {
                    graphics.Clear(Color.White);
                    more = _DrawSheet(graphics, marginBounds, ref pageIndex, ref rest);
                }
                sheets.Add(sheet);
            }
            return sheets;
        }

        /// <summary>Draws what fits of the current page; returns whether another sheet follows.</summary>
        private bool _DrawSheet(Graphics graphics, Rectangle marginBounds, ref int pageIndex, ref string rest)
        {
            string text = rest ?? string.Join(Environment.NewLine + Environment.NewLine, _pages[pageIndex].ToArray());
            // Every sheet uses this one fixed font, whatever Font the controls have, unlike
            // DevExpress, which draws each control in its own font.
            using (Font font = new Font(FontFamily.GenericSansSerif, 10f))
            {
                int chars, lines;
                graphics.MeasureString(text, font, marginBounds.Size, StringFormat.GenericTypographic, out chars, out lines);
                graphics.DrawString(text.Substring(0, chars), font, Brushes.Black, marginBounds, StringFormat.GenericTypographic);
                rest = chars < text.Length && chars > 0 ? text.Substring(chars) : null;
            }
            if (rest == null)
                pageIndex++;
            return rest != null || pageIndex < _pages.Count;
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class ReportPrintTool
    {
        public ReportPrintTool(IReport report, bool useAsyncDocumentCreation) { Report = report; }
        public IReport Report { get; private set; }
    }

    public static class ReportPrintToolExtensions
    {
        public static void ShowRibbonPreviewDialog(this IReport report)
        {
            // This stub shows a plain form with a single Print button, not the ribbon preview that
            // DevExpress shows.
            using (XtraPrinting.Preview.PrintPreviewFormEx preview = new XtraPrinting.Preview.PrintPreviewFormEx(report))
                preview.ShowDialog();
        }

        public static DialogResult PrintDialog(this IReport report)
        {
            using (System.Windows.Forms.PrintDialog dialog = new System.Windows.Forms.PrintDialog())
            {
                PrintDocument document = report.CreatePrintDocument();
                dialog.Document = document;
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                    document.Print();
                return result;
            }
        }

        public static void Print(this IReport report, string printerName)
        {
            PrintDocument document = report.CreatePrintDocument();
            if (!string.IsNullOrEmpty(printerName))
                document.PrinterSettings.PrinterName = printerName;
            document.Print();
        }
    }
}
