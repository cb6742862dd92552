/*
 * Shows a mail item's header as HTML in an embedded HTMLViewer: subject, sender, sent date, To and
 * CC, and optionally links to the attachments. It also lets the user open, open with, save or drag
 * out those attachments. Deploy fills a resource template through the static _PrepareHtml helpers
 * and remembers the mail. Clicks, context menus and drags then hit-test the rendered page and
 * parse the attachment index from the link into _active_attachment. The action handlers save that
 * attachment from the remembered mail to a temp or chosen folder, so Deploy must run before any
 * attachment action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using Zaltenor.Mail;
using MessageViewer.Helpers;
using MessageViewer.Properties;
using System.Text.RegularExpressions;
using System.IO;
using Zaltenor.MailDex.Lib;

namespace MessageViewer.GUI
{
	public partial class MessageHeaderControl : DevExpress.XtraEditors.XtraUserControl
	{
		public MessageHeaderControl()
		{
			InitializeComponent();
			// The handlers are attached only after InitializeComponent, because htmlViewer is
			// created there.
			htmlViewer.ContextMenuShowing += new EventHandler<HtmlElementEventArgs>(htmlViewer_ContextMenuShowing);
			htmlViewer.Click += new EventHandler<HtmlElementEventArgs>(htmlViewer_Click);
			htmlViewer.DragAndDropBegin += new HTMLViewerDragAndDropHandler(htmlViewer_DragAndDropBegin);
		}

		/// <summary>
		/// Builds the header HTML and shows it; the attachment row is added only when
		/// IncludedAttachments is true. The mail is stored after rendering so that later attachment
		/// actions read the item now on screen.
		/// </summary>
		public void Deploy(IMailItem mail)
		{
			string att = "";

			if (IncludedAttachments)
				att = _PrepareAttachmentsHtml(mail);

			string to = _PrepareRecipientsList(mail.Header.To);
			string cc = _PrepareRecipientsList(mail.Header.CC);
			string html = _PrepareHtml(mail.Header.Subject, mail.Header.From, mail.Header.SubmitTime , to, cc, att);

			htmlViewer.Deploy(html);
			_mail = mail;
		}

        static void ReleaseComObjectAllRef(object o)
        {
            int cnt;
            do
            {
                cnt = System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
            }
            while (cnt > 0);
        }

		private string GetFrom(IMailItem mail)
		{
			return mail.Header.From.PackToString();
		}

		internal static string _PrepareHtml(IMailItem mail)
		{
			string att = "";

			if (mail.AttachmentCount > 0)
			{
				int wr = 0;
				att = "<tr><td valign=\"top\"><h2>Attachments:</h2></td><td valign=\"top\"><h3>";
				for (var i = 0; i != mail.AttachmentCount; ++i)
				{
					if (i != 0)
						att += " ";

					string nm = mail.GetAttachmentName(i);
					try
					{
						AttachmentType tp = mail.GetAttachmentType(i);
						if (tp == AttachmentType.DataObject)
						{
							string ext = Path.GetExtension(nm).ToLower();
							if (!string.IsNullOrEmpty(ext))
							{
								if (_embedded_extensions.Contains(ext))
									continue;
							}
						}
					}
					catch 
					{ }
				}
				att += "</h3></td></tr>";

				if (wr == 0)
					att = "";
			}

			string to = _PrepareRecipientsList(mail.Header.To);
			string cc = _PrepareRecipientsList(mail.Header.CC);
			string html = _PrepareHtml(mail.Header.Subject, mail.Header.From, mail.Header.SubmitTime, to, cc, att);
			return html;
		}

		/// <summary>
		/// Empties the viewer and forgets the mail, so MailItem returns null until the next Deploy.
		/// </summary>
		public void Clear()
		{
			htmlViewer.Clear();
			_mail = null;
		}

		public HTMLViewer HTMLViewer
		{
			get
			{
				return htmlViewer;
			}
		}

		public IMailItem MailItem
		{
			get
			{
				return _mail;
			}
		}

		/// <summary>
		/// Defaults to true; Deploy reads it on each call, so a change shows only after the next
		/// Deploy.
		/// </summary>
		public bool IncludedAttachments
		{
			get
			{
				return _with_attachments;
			}
			set
			{ 
				_with_attachments = value; 
			}
		}

		static string _HtmlTemplate
		{
			get
			{
				return Resources.MailHeadTemplate;
			}
		}

		/// <summary>
		/// Escapes the text so that subject, sender, recipient and attachment names render as
		/// literal text instead of markup.
		/// </summary>
		static string _PrepareToHtmlTags(string src)
		{
			// The ampersand must be escaped first; doing it after the other replacements would
			// turn "&lt;" into "&amp;lt;".
			src = src.Replace("&", "&amp;");
			src = src.Replace("<", "&lt;");
			src = src.Replace(">", "&gt;");
			return src;
		}

		/// <summary>
		/// Returns an empty string for a null or empty list, so the template placeholder disappears
		/// and no empty To or CC row is drawn. Only the recipient text is escaped; the field label
		/// is inserted as given.
		/// </summary>
		internal static string _WrapRecipientRow(string field, string recip)
		{
			if (string.IsNullOrEmpty(recip))
				return string.Empty;
			else
			{
				string row = "<tr><td valign=\"top\"><h2>" + field + "</h2></td><td valign=\"top\"><h3>" + _PrepareToHtmlTags(recip) + "</h3></td></tr>";
				return row;
			}
		}

		internal static string _PrepareHtml(string subject, MailAddress from, DateTime time, string to, string cc, string att)
		{
			string html = _HtmlTemplate;
			string subj = "";
			// A missing subject is shown as the localized no-subject text in red, not as a blank.
			if (!string.IsNullOrEmpty(subject))
				subj = _PrepareToHtmlTags(subject);
			else
			{
				subj += "<font color=\"Red\">";
				subj += _PrepareToHtmlTags(LiteLocalizer.TextMailNoSubject);
				subj += "</font>";
			}
			html = html.Replace("@@@subject@@@", subj);
			html = html.Replace("@@@from@@@", _PrepareToHtmlTags(from.PackToString()));
			html = html.Replace("@@@sent_time@@@", Helpers.Mail.LocalDateTime(time.ToLongDateString()));
			html = html.Replace("@@@to@@@", _WrapRecipientRow("To:", to));
			html = html.Replace("@@@cc@@@", _WrapRecipientRow("CC:", cc));
            html = html.Replace("@@@att@@@", att);
            return html;
		}

		/// <summary>
		/// Builds one table row with an anchor per listed attachment, whose href and id carry the
		/// attachment index. For example, with three attachments where index 1 is an inline image,
		/// the links are href "0" and href "2". If no link is written, wr stays 0 and the whole
		/// row, headings included, is dropped.
		/// </summary>
		private string _PrepareAttachmentsHtml(IMailItem mail)
		{
			string att = "";
			int wr = 0;
			if (IncludedAttachments)
			{
				att = "<tr><td valign=\"top\"><h2>Attachments:</h2></td><td valign=\"top\"><h3>";
				for (var i = 0; i != mail.AttachmentCount; ++i)
				{
					if (i != 0)
						att += " ";

                    BodyType bt = mail.BodyType;
                    string nm = mail.GetAttachmentFileName(i);
                    AttachmentType tp = mail.GetAttachmentType(i);
                    try 
                    {
                        // Data-object or MAPI attachments whose content ID occurs in an HTML body
                        // are treated as inline content and left out of the list. If this check
                        // throws, the attachment is still listed.
                        if ((tp == AttachmentType.DataObject || tp == AttachmentType.MapiAttachment))
                        {
                            if (bt == BodyType.Html)
                            {
                                string body = mail.Body;
                                string cid = mail.GetAttachmentCID(i);
                                if (!string.IsNullOrEmpty(cid) && body.Contains(cid))
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

					string iconfile = _GetAssocIconFile(Helpers.Mail.GetAttachmentFileName(mail, i));
					// Unknown-type attachments get no link and do not count toward wr.
					if (tp != AttachmentType.Unknown)
					{
						att += "<a ";
						att += "id=\"Attachment" + i.ToString() + "\"";
						att += " href=\"" + i.ToString() + "\">";
						// The img tag is written only when an icon file could be produced.
						if (null != iconfile)
							att += "<img src=\"" + iconfile + "\" border=\"0\">";
						att += _PrepareToHtmlTags(nm);
						att += "</a>";
						++wr;
					}
				}
				att += "</h3></td></tr>";
			}
			if (wr == 0)
				att = "";

			return att;
		}

		/// <summary>
		/// Joins the addresses with "; ". For example, two recipients give "a; b", and an empty
		/// list gives "".
		/// </summary>
		static string _PrepareRecipientsList(MailAddresses recs)
		{
			string res = "";

            foreach (MailAddress mailbox in (List<MailAddress>)recs)
			{
				if (res.Length != 0)
					res += "; ";
				res += mailbox.ToString();
			}

			return res;
		}

		bool _DetermineAttIndexByPoint(System.Drawing.Point p)
		{
			HtmlElement he = htmlViewer.GetHtmlElementByPoint(p);
			return _SetActiveAttachment(he);
		}

		/// <summary>
		/// Resets the active index to -1 first, so a failed hit leaves no stale selection. The
		/// element id only needs to contain "Attachment" followed by digits. The index is then read
		/// from the href="n" in the element's outer HTML: id "Attachment2" with href "2" gives 2.
		/// </summary>
		bool _SetActiveAttachment(HtmlElement element)
		{
			_active_attachment = -1;
			bool result = false;
			if (null != element && null != element.Id)
			{
				Regex re = new Regex(@"Attachment\d+");
				if (re.Match(element.Id).Success)
				{
					Regex re2 = new Regex(@"href=""(\d+)""");
					string out_html = element.OuterHtml;
					Match m = re2.Match(out_html);
					if (m.Success)
					{
						_active_attachment = int.Parse(m.Groups[1].Value);
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Saves the attachment to the temp folder and starts a copy drag carrying that file path,
		/// so it can be dropped onto a folder or another program.
		/// </summary>
		void htmlViewer_DragAndDropBegin(object sender, HtmlElement activeelement)
		{
			if (null != activeelement && _SetActiveAttachment(activeelement))
			{
				if (_CheckAttachmentOpen())
				{
					string path = TempFolder.GetTempFolder();
					string fn = Helpers.Mail.SaveAttachment(MailItem, _active_attachment, path);
					string[] files = new string[] { fn };

					DoDragDrop(new DataObject(DataFormats.FileDrop, files), DragDropEffects.Copy);
				}
			}
		}

		/// <summary>
		/// The menu shows only over an attachment link. Open With is disabled for file names that
		/// Exec reports as executable. When the index is not below AttachmentCount, the item keeps
		/// its earlier enabled state.
		/// </summary>
		void htmlViewer_ContextMenuShowing(object sender, HtmlElementEventArgs e)
		{
			if (_DetermineAttIndexByPoint(e.MousePosition))
			{
				if (_active_attachment < MailItem.AttachmentCount)
				{
					string fn = MailItem.GetAttachmentFileName(_active_attachment);
					openWithToolStripMenuItem.Enabled = !Exec.IsExecFileName(fn);
				}
                contextMenuStrip1.Show(htmlViewer.WebBrowser, e.MousePosition);
			}
		}

		/// <summary>
		/// Saves the attachment to the temp folder and opens it with its associated program. When
		/// Windows reports no association, control falls through to the Open With path; other Win32
		/// errors are shown as a cannot-open message.
		/// </summary>
		void _Open()
		{
            try
            {
			    if (_CheckAttachmentOpen())
			    {
				    string path = TempFolder.GetTempFolder();
				    string fn = Helpers.Mail.SaveAttachment(MailItem, _active_attachment, path);
				    Exec.Open(fn);
			    }
            }
            catch (Win32Exception w32e)
            {
                if (1155 == w32e.NativeErrorCode) // ERROR_NO_ASSOCIATION
                    _OpenWith();
                else
                    Watcher.ShowError(LiteLocalizer.ErrCantOpenAttachment, w32e.Message);
            }
            catch (EnvironmentException ee)
            {
                ee.Show();
            }
            catch (Exception ex)
            {
                Watcher.ShowCrash(ex);
            }
		}

		/// <summary>
		/// Same save-to-temp step as _Open, but lets the user choose the program; errors are
		/// reported, not rethrown.
		/// </summary>
		void _OpenWith()
		{
            try
            {
			    if (_CheckAttachmentOpen())
			    {
				    string path = TempFolder.GetTempFolder();
				    string fn = Helpers.Mail.SaveAttachment(MailItem, _active_attachment, path);
				    Exec.OpenWith(fn);
			    }
            }
            catch (Win32Exception w32e)
            {
                Watcher.ShowError(LiteLocalizer.ErrCantOpenAttachment, w32e.Message);
            }
            catch (EnvironmentException ee)
            {
                ee.Show();
            }
            catch (Exception ex)
            {
                Watcher.ShowCrash(ex);
            }
		}

		bool _CheckAttachmentOpen()
		{
			return true;
		}

		/// <summary>
		/// A plain click on an attachment link opens it directly; clicks elsewhere do nothing.
		/// </summary>
		void htmlViewer_Click(object sender, HtmlElementEventArgs e)
		{
			if (_DetermineAttIndexByPoint(e.MousePosition))
				_Open();
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_Open();
		}

		private void openWithToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_OpenWith();
		}

		/// <summary>
		/// The folder the user picks is stored in Context.LastFolderToSave before saving, so the
		/// next dialog starts there even if the save then fails.
		/// </summary>
		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
            try
            {
			    if (_CheckAttachmentOpen())
			    {
					using (FolderBrowserDialog fbd = new FolderBrowserDialog())
					{
						fbd.SelectedPath = Context.LastFolderToSave;
						if (DialogResult.OK == fbd.ShowDialog())
						{
							Context.LastFolderToSave = fbd.SelectedPath;
							Helpers.Mail.SaveAttachment(MailItem, _active_attachment, fbd.SelectedPath);
						}
					}
                }
            }
            catch (EnvironmentException ee)
            {
                ee.Show();
            }
            catch (Exception ex)
            {
                Watcher.ShowCrash(ex);
            }
		}

		/// <summary>
		/// The dialog is prefilled with the attachment's own file name; the chosen file's directory
		/// becomes the next starting folder.
		/// </summary>
		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
            {
			    if (_CheckAttachmentOpen())
			    {
					using (SaveFileDialog fd = new SaveFileDialog())
					{
						fd.InitialDirectory = Context.LastFolderToSave;
						fd.FileName = MailItem.GetAttachmentFileName(_active_attachment);
						if (DialogResult.OK == fd.ShowDialog(this))
						{
							Context.LastFolderToSave = System.IO.Path.GetDirectoryName(fd.FileName);
							Helpers.Mail.SaveAttachmentWithPath(MailItem, _active_attachment, fd.FileName, false);
						}
					}
				}
            }
            catch (EnvironmentException ee)
            {
                ee.Show();
            }
            catch (Exception ex)
            {
                Watcher.ShowCrash(ex);
            }
		}

        /// <summary>
        /// Fetched lazily once. If fetching fails, the crash is shown and the value stays null, so
        /// the next access tries again.
        /// </summary>
        string _IconFolder
        {
            get
            {
                if (null == _iconfolder)
                {
                    try
                    {
                        _iconfolder = TempFolder.GetTempFolder();
                    }
                    catch (Exception ex)
                    {
                        Watcher.ShowCrash(ex);
                    }
                }
                return _iconfolder;
            }
        }

        /// <summary>
        /// Caches one PNG per extension in the icon folder, so "report.pdf" maps to "pdf.png" and
        /// later PDFs reuse that file. Any failure, including a null icon folder making
        /// Path.Combine throw, yields null and the link is shown without an icon.
        /// </summary>
        string _GetAssocIconFile(string filename)
        {
            string iconfile = null;
            try
            {
                string ext = Path.GetExtension(filename);
                iconfile = Path.Combine(_IconFolder, ext.TrimStart(new char[] { '.' }) + ".png");
                if (!File.Exists(iconfile))
                {
                    FileIcon.Save(ext, iconfile, Resources.DefaultAttachmentIcon);
                }
            }
            catch
            {
                iconfile = null;
            }

            return iconfile;
        }

        static string[] _embedded_extensions_reg = new string[] { ".png", ".bmp", ".jpg", ".tiff", ".gif" };
        /// <summary>
        /// Extensions are compared after lowercasing, so the list holds lowercase entries with
        /// their leading dot.
        /// </summary>
        static List<string> _embedded_extensions = new List<string>(_embedded_extensions_reg);
        
        bool _with_attachments = true;
        IMailItem _mail = null;
        /// <summary>
        /// Index of the attachment the current action works on; it is set by the hit test and holds
        /// -1 after a miss.
        /// </summary>
        int _active_attachment = 0;
        string _iconfolder = null;
    }
}
