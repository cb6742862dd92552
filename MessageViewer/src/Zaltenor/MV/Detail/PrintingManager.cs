/*
 * Lays out mail as a DevExpress report in which every message becomes two RTF records, a printable
 * HTML header followed by the body. The records are held in a list bound as the report's data
 * source. Begin adds a bound rich-text control and a page break to the detail band and opens the
 * manager for new mail; AddMail or AddMailHeader then append records; End builds the document and
 * empties the list. Print and PrintPreview output the built document. Margin or page changes made
 * in the printing system are copied back onto the report, which resizes the detail controls and
 * rebuilds it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using Zaltenor.Mail;
using Zaltenor.Toys;
using Zaltenor.Export.Exporters;
using System.Drawing.Printing;
using Log = MessageViewer.Helpers.Log;
using Localizer = MessageViewer.LiteLocalizer;
using Context = MessageViewer.Context;

namespace Zaltenor.MV.Detail {
    internal class PrintingManager:XtraReport {
        #region Fields
        private DetailBand Detail;
        private XRControlStyle xrControlStyle1;
        private TopMarginBand topMarginBand1;
        private BottomMarginBand bottomMarginBand1;
        private GroupFooterBand groupFooter;
        private GroupHeaderBand groupHeader;

        public int DefaultEmfWidth = 800;

        private string _tempFolder = TempFolder.CreateFolder();
        private string dateFormat;
        private bool showLocalTime;

        #endregion

        #region Initialization
        /// <summary>
        /// This constructor adds the report to the container and only builds the bands; it binds no
        /// data source and subscribes to no printing-system events.
        /// </summary>
        internal PrintingManager(System.ComponentModel.IContainer container):base() {
            container.Add(this);
            InitializeComponent();                        
        }

        /// <summary>
        /// dateFormat and showLocalTime are used only when rendering each message's header.
        /// </summary>
        internal PrintingManager(string dateFormat, bool showLocalTime):base() {
            this.dateFormat = dateFormat;
            this.showLocalTime = showLocalTime;
            InitializeComponent();
            // The report reads its rows from listDataSource, so records must be added before
            // CreateDocument runs.
            DataSource = listDataSource;
            // Both handlers feed margin and page-setting changes from the preview back into the
            // layout.
            PrintingSystem.AfterMarginsChange += _PrintingSystem_AfterMarginsChange;
            PrintingSystem.PageSettingsChanged += _PrintingSystem_PageSettingsChanged;
        }
        #endregion


        #region Events


        /// <summary>
        /// Runs the margin-editing command on both the preview form's printing system and its print
        /// control, passing true as the argument.
        /// </summary>
        internal void PreviewFormEx_Load(object sender, EventArgs e) {
            using(Log log = new Log("PrintingManager.PreviewFormEx_Load()")) {
                PrintPreviewFormEx previewForm = (PrintPreviewFormEx) sender;
                previewForm.PrintingSystem.ExecCommand(PrintingSystemCommand.EditPageMargins, new object[] { true });
                previewForm.PrintControl.ExecCommand(PrintingSystemCommand.EditPageMargins, new object[] { true });
            }
        }        

        #endregion
     

        #region Methods
        private string DocumentName {
            get {
                return _docName;
            }
            set {
                _docName = value;
            }
        }

        internal void Clear() {
            using(Log log = new Log("PrintingManager.Clear()")) {
                // Removes the bound control and page break added by Begin, then rebuilds the now
                // empty document and resets the message count and the records.
                this.Detail.Controls.Clear();                               
                CreateDocument();
                mailCounter = 0;
                listDataSource.Clear();
            }
        }

        internal void Begin() {
            using (Log log = new Log("PrintingManager.Begin()")) {
                // Until this flag is set, AddMail and AddMailHeader return without adding
                // anything; End clears it again.
                _allowChange = true;
                // Groups rows by the ID field; the group footer's page break after the band starts
                // a new page after each group.
                GroupField gf = new GroupField("ID");
                groupHeader.GroupFields.Add(gf);
                // A single rich-text control bound to the Data member shows every record.
                AddBoundLabel("Data");
                // Placed at the top of the detail band; Label_BeforePrint switches its visibility
                // for each printed record.
                xrPageBreak = new XRPageBreak();
                xrPageBreak.Name = "PageBreak1";
                xrPageBreak.LocationF = new PointF(0, 0);
                Detail.Controls.Add(xrPageBreak);

            }
        }
        internal void End() {
            using (Log log = new Log("PrintingManager.End()")) {
                // The document is built here from the collected records, before the list is
                // emptied and further mail is refused.
                CreateDocument();
                mailCounter = 0;
                listDataSource.Clear();
                _allowChange = false;
            }
        }

        private void AddBoundLabel(string bindingMember) {
            XRRichText bound = new XRRichText();
            bound.CanShrink = true;
            bound.CanGrow = true;
            // Monospaced font at the control's default size; CanGrow and CanShrink let each record
            // take the height its content needs.
            bound.Font = new Font(System.Drawing.FontFamily.GenericMonospace, bound.Font.Size);
            bound.LocationFloat = new DevExpress.Utils.PointFloat(0, 0);
            // Fills the printable width minus 4; for a page 850 wide with a left margin of 100 and
            // a right margin of 50 this gives 850 - 100 - 50 - 4 = 696.
            float width = base.PageSize.Width -  base.Margins.Left - base.Margins.Right -4;
            bound.SizeF = new SizeF(width, 1);
            bound.TextAlignment = TextAlignment.TopLeft;
            bound.BeforePrint+=new BeforePrintEventHandler(Label_BeforePrint);
            Detail.Controls.Add(bound);
            // Binds the control's Rtf to the member without a data source of its own, so values
            // come from the report's data source.
            bound.DataBindings.Add("Rtf", null, bindingMember);
        }

        internal void AddMailHeader(MailHeader header) {
            using (Log log = new Log("PrintingManager.AddMailHeader()")) {
                if (!_allowChange) return;
                // The temporary mail item is disposed once its records are added.
                using (IMailItem mail = new MV.Mail.MessageMailItem(header)) {
                    AddMail(mail);
                }
            }
        }

        /// <summary>
        /// Always adds a header record first and then a body record, so each message yields a pair
        /// of records; when an exception is caught, or the body type is unknown, the body record is
        /// empty.
        /// </summary>
        internal void AddMail(IMailItem mail) {
            using (Log log = new Log("PrintingManager.AddMail()")) {
                if (!_allowChange) return;
                log.Info("Prepare print objects");
                string sBuf="";
                log.Info("Prepare header");
                // The header is rendered as printable HTML into a file whose path is returned and
                // then converted to RTF.
                string temp = MailHTMLHeader.Save(mail, MailHTMLConfiguration.Printable, dateFormat, showLocalTime);

                sBuf = _AddPartHtmlFile(temp);
                listDataSource.Add(new Record(sBuf));
                try {
                    if (mail.AttachmentCount > 0) {
 	              
                    }

                    bool isMht = Helper.IsMHT(mail);
                    // Plain text is used when the setting asks for it or the body is plain text,
                    // but an MHT message always takes the HTML branch.
                    if ((MessageViewer.Context.Settings.UsePlainTextBody || mail.BodyType == BodyType.PlainText) && !isMht) {
                        log.Info("Prepare text body");
                        sBuf = _AddPartTxt(mail.BodyAsPlainText);
                    } else if (mail.BodyType == BodyType.Html || isMht) {
                        log.Info("Prepare html body");
                        string folder = TempFolder.CreateFolder();
                        string filePath = System.IO.Path.Combine(folder, "body.html");
                        // MHT content is converted from the message's source file into body.html,
                        // while other HTML bodies are saved there directly; either way the file is
                        // read back as RTF.
                        if (isMht) {
                            HtmlExporterHelper helper = new HtmlExporterHelper();
                            helper.MHT2HTML(mail.Header.SourcePath, filePath);
                        } else {
                            mail.SaveBody(filePath);
                        }
                        sBuf = _AddPartHtmlFile(filePath);
                    } else if (mail.BodyType == BodyType.Rtf) {
                        log.Info("Prepare rtf body");
                        // RTF bodies are used as they are, with no conversion.
                        sBuf = mail.Body;
                    } else {
                        Tracer.TraceLine("Unknown body type");
                        // On an unknown body type an empty body record still follows the header,
                        // so the page breaks stay on every second record.
                        listDataSource.Add(new Record(_AddPartTxt(string.Empty)));
                        return;
                    }
                    // The first message names the document after its subject for Outlook sources
                    // or after its source file name otherwise; any later message switches to a
                    // fixed title for multiple messages.
                    if (mailCounter == 0) {
                        if (mail.Header.SourceFormat == MailFileFormat.Outlook)
                            _docName = mail.Header.Subject;
                        else
                            _docName = System.IO.Path.GetFileName(mail.Header.SourcePath);
                    } else
                        _docName = "Multiple message printing";
                    mailCounter++;
                   
                }
                catch (Exception e) { Tracer.TraceException(e, true, ErrorLevel.Alert); sBuf = _AddPartTxt(string.Empty); }
                // Also reached after a caught failure, with an empty RTF body, so the header still
                // gets its body record.
                listDataSource.Add(new Record(sBuf));
            }
        }

        internal void Print(bool print_dialog) {
            using (Log log = new Log("PrintingManager.Print()")) {
                PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;
                // With no printer installed the user is warned and nothing is printed.
                if (printers.Count == 0) {
                    NotifyBox.ShowWarning(Localizer.Action_PrintMail_DefaultPrinterIsAbsent);
                    return;
                }
                Context.Yield();

                try {
                    // Without a name set by AddMail, the printed document gets a generic title.
                    if (string.IsNullOrEmpty(_docName))
                        this.PrintingSystem.Document.Name = "Message printing";
                    else
                        this.PrintingSystem.Document.Name = _docName;
                    // PrintDialog lets the user choose the printer; otherwise Print is called with
                    // an empty printer name.
                    if (print_dialog)
                        this.PrintDialog();
                    else
                        this.Print("");
                }
                catch (Exception e) { Tracer.TraceException(e, true, ErrorLevel.Alert); }
            }
        }

        internal void PrintPreview() {
            using (Log log = new Log("PrintingManager.PrintPreview()")) {
                Context.Yield();

                try {
                    if (string.IsNullOrEmpty(_docName))
                        this.PrintingSystem.Document.Name = "Message printing";
                    else
                        this.PrintingSystem.Document.Name = _docName;
                    ReportPrintTool tool = new ReportPrintTool(this, false);
                    PrintingSystemCommand[] commands = {
                                                           PrintingSystemCommand.SendTextFile,
                                                           PrintingSystemCommand.SendRtfFile                                                           
                                                       };
                    // Sending the preview as a text or RTF file is hidden from the preview window.
                    PrintingSystem.SetCommandVisibility(commands,
                            CommandVisibility.None);
                    PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;
                    // The preview still opens when no printer is installed, unlike Print, which
                    // stops; only its printing commands are hidden.
                    if (printers.Count == 0) {
                        commands = new PrintingSystemCommand[]   {
                                                                       PrintingSystemCommand.Print,
                                                                       PrintingSystemCommand.PrintFile
                                                                   };
                       PrintingSystem.SetCommandVisibility(commands,
                               CommandVisibility.None);
                    }
                    this.ShowRibbonPreviewDialog();
                }
                catch (Exception e) { Tracer.TraceException(e, true, ErrorLevel.Alert); }
            }
        }

        private string _AddPartTxt(string text) {
            XRRichText rb = new XRRichText();
            rb.Text = text;
            // An XRRichText control serves as a converter: setting Text and reading Rtf turns
            // plain text into RTF.
            return rb.Rtf;
        }

        private string _AddPartHtmlFile(string htmlPath)
        {
            XRRichText rb = new XRRichText();
            rb.LoadFile(htmlPath, XRRichTextStreamType.HtmlText);
            // Uses the same converter approach for an HTML file loaded from disk.
            return rb.Rtf;
        }

        private void _ChangeReportSettings(DevExpress.XtraPrinting.PrintingSystemBase ps) {
            using (Log log = new Log("PrintingManager._ChangeReportSettings()")) {
                // Copies the margins, paper and orientation chosen in the printing system onto the
                // report itself.
                this.Margins.Top = ps.PageMargins.Top;
                this.Margins.Bottom = ps.PageMargins.Bottom;
                this.Margins.Left = ps.PageMargins.Left;
                this.Margins.Right = ps.PageMargins.Right;
                this.PaperKind = ps.PageSettings.PaperKind;
                this.PaperName = ps.PageSettings.PaperName;
                this.Landscape = ps.PageSettings.Landscape;
                foreach (XRControl c in Detail.Controls) {
                    // Recomputes the printable width the same way as AddBoundLabel and keeps each
                    // control's height.
                    float width = base.PageSize.Width - base.Margins.Left - base.Margins.Right -4;
                    c.SizeF = new SizeF(width, c.SizeF.Height);
                }
                // Rebuilds the document with the new page layout.
                this.CreateDocument();
            }
        }

        private void _PrintingSystem_AfterMarginsChange(object sender, MarginsChangeEventArgs e) {
            _ChangeReportSettings(sender as PrintingSystemBase);
        }

        private void _PrintingSystem_PageSettingsChanged(object sender, EventArgs e) {
            _ChangeReportSettings(sender as PrintingSystemBase);
        }             
        #endregion

        private void Label_BeforePrint(object sender, CancelEventArgs e) {
            // The break flips on every printed record, so it shows on alternate records only,
            // which keeps each header and body pair together.
            this.xrPageBreak.Visible =  !this.xrPageBreak.Visible;
        }        

        private string _docName = null;
        private XRPageBreak xrPageBreak = null;
        /// <summary>
        /// Counts messages with a known body type since the last Clear or End; it decides how the
        /// document is named.
        /// </summary>
        private int mailCounter = 0;
        private System.Collections.ArrayList listDataSource =  new ArrayList() ;
        private bool _allowChange = false;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the bands: a detail band one unit high, top and bottom margin bands of 50, a
        /// zero-height group footer that breaks the page after itself, and report margins of 100 on
        /// the left and 50 on the other sides.
        /// </summary>
        private void InitializeComponent() {
            this.Detail = new DevExpress.XtraReports.UI.DetailBand();
            this.xrControlStyle1 = new DevExpress.XtraReports.UI.XRControlStyle();
            this.topMarginBand1 = new DevExpress.XtraReports.UI.TopMarginBand();
            this.bottomMarginBand1 = new DevExpress.XtraReports.UI.BottomMarginBand();
            this.groupFooter = new DevExpress.XtraReports.UI.GroupFooterBand();
            this.groupHeader = new DevExpress.XtraReports.UI.GroupHeaderBand();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // Detail
            // 
            this.Detail.HeightF = 1F;
            this.Detail.Name = "Detail";
            this.Detail.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.Detail.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            // 
            // xrControlStyle1
            // 
            this.xrControlStyle1.Name = "xrControlStyle1";
            this.xrControlStyle1.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            // 
            // topMarginBand1
            // 
            this.topMarginBand1.HeightF = 50F;
            this.topMarginBand1.Name = "topMarginBand1";
            // 
            // bottomMarginBand1
            // 
            this.bottomMarginBand1.HeightF = 50F;
            this.bottomMarginBand1.Name = "bottomMarginBand1";
            // 
            // groupFooter
            // 
            this.groupFooter.HeightF = 0F;
            this.groupFooter.Name = "groupFooter";
            this.groupFooter.PageBreak = DevExpress.XtraReports.UI.PageBreak.AfterBand;
            // 
            // groupHeader
            // 
            this.groupHeader.HeightF = 1F;
            this.groupHeader.Name = "groupHeader";
            // 
            // PrintingManager
            // 
            this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
            this.topMarginBand1,
            this.Detail,
            this.bottomMarginBand1,
            this.groupFooter,
            this.groupHeader});
            this.Margins = new System.Drawing.Printing.Margins(100, 50, 50, 50);
            this.StyleSheet.AddRange(new DevExpress.XtraReports.UI.XRControlStyle[] {
            this.xrControlStyle1});
            this.Version = "12.2";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

        }
    }

}
