/*
 * Writes each mail item as a small CSV text: a header row, then one data row of quoted and escaped
 * fields. The row can be extended with the body text, a larger set of header and item properties,
 * and attachment details. Init reads the encoding, separator and body options from the profile's
 * format properties. ProcessItem then builds the text into a TextExportData held in a field,
 * SaveAttachmentsInfo appends the stored-file columns to that same object, and Commit writes it to
 * disk and optionally zips it beside the target. Commit and SaveAttachmentsInfo therefore act on
 * whatever ProcessItem last produced, so ProcessItem must run first for each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Zaltenor.Toys;
using Zaltenor.SmartFormats;
using Zaltenor.Mail;
using System.Collections;

namespace Zaltenor.Export.Exporters
{
	class CsvExporter : SimpleExporter
	{
		protected bool export_body = false;
		protected char separator = ',';
		protected Encoding encoding = Encoding.Default;

		/// <summary>
		/// Holds the current item's text between ProcessItem, SaveAttachmentsInfo and Commit. Each
		/// ProcessItem call replaces it.
		/// </summary>
		TextExportData exportData;

		public CsvExporter(ExportProfile profile, string dateFormat)
			: base(profile, dateFormat)
		{
		}

		public override bool Init(IRepository irep)
		{
			GetProfileSettings();

			return true;
		}

		public override IExportData ProcessItem(IMailItem item, DateTime maxExportTime)
		{
			string txt = CreateHeaderLine();
            exportData = new TextExportData(txt, ".csv", encoding);
			// The flag is set on the returned data; Commit below writes the file itself.
			exportData.SaveFileManually = true;

			// The data row ends without a newline, so SaveAttachmentsInfo can still append its
			// columns to the same row.
			txt = CreateCsvLine(item);
			exportData.Append(txt);

			return exportData;
		}

		public override void Commit(string path, IMailItem item, List<FileData> storedFiles)
		{
			string lastMessage = "Begin saving item";
			try
			{
                exportData.Save(path);

				bool zipTarget = Profile.ZipTarget;
				List<string> savedPaths = null;
				if (zipTarget)
				{
					savedPaths = new List<string>();
				}
				string pathToZip = string.Empty;
				// When zipping, savedPaths collects the full paths of saved files so they can be turned
				// into entry names relative to the target folder.
				exportData.Save(path, savedPaths);
				// The target file's directory is both the base for the relative entry names and
				// the folder handed to the zip step.
				pathToZip = System.IO.Path.GetDirectoryName(path);

				if (savedPaths != null)
				{
					// Each saved path under that directory becomes a relative entry name; any
					// other path keeps only its file name. For example, pathToZip C:\out and a
					// saved path C:\out\sub\a.csv pass the prefix test, and Substring(7, ...)
					// leaves sub\a.csv.
					for (int j = 0; j < savedPaths.Count; j++)
					{
						string relativePath = string.Empty;
						if (savedPaths[j].StartsWith(pathToZip + "\\", StringComparison.InvariantCultureIgnoreCase))
						{
							relativePath = savedPaths[j].Substring(pathToZip.Length + 1, savedPaths[j].Length - pathToZip.Length - 1);
							if (!string.IsNullOrEmpty(relativePath))
							{
								savedPaths[j] = relativePath;
							}
							else
							{
								savedPaths[j] = System.IO.Path.GetFileName(savedPaths[j]);
							}
						}
						else
						{
							savedPaths[j] = System.IO.Path.GetFileName(savedPaths[j]);
						}
					}
				}

				if (zipTarget)
				{
					// The archive takes the target's name with the extension swapped:
					// C:\out\mail.csv becomes C:\out\mail.zip. The result of CheckFileSystemObject
					// then replaces that candidate path.
					string zipPath = System.IO.Path.ChangeExtension(path, ".zip");
					zipPath = exportHelper.CheckFileSystemObject(zipPath, true, ExportHelper.TargetType.File);
                    
                    exportHelper.ZipTarget(Profile, zipPath, pathToZip, savedPaths.ToArray());
				}
			}
			catch (ExportItemException ei)
			{
				// Errors already wrapped as ExportItemException pass through unchanged; all others
				// are wrapped together with the target path and the last progress message.
				throw ei;
			}
			catch (Exception e)
			{
				StringBuilder sb = new StringBuilder(Localizer.Folder_ErrorCantCommitFile + path);
				sb.AppendLine();
				sb.AppendFormat("Last message: {0}", lastMessage);
				sb.AppendLine();
				throw new ExportItemException(sb.ToString(), e);
			}
		}


		public override void SaveAttachmentsInfo(List<FileData> storedFiles, IMailItem item)
		{
			String attId = CreateStoredFilesInfo(item, encoding, storedFiles);

			exportData.Append(attId);
		}

		protected virtual string CreateStoredFilesInfo(IMailItem item, Encoding encoding, List<FileData> storedFiles)
		{
			String txt = String.Empty;
			// These columns are written only when the item has attachments and attachment saving
			// is on. This matches the header, which adds the attachment columns only when
			// SaveAttachments is set.
			if (item.AttachmentCount > 0 & SaveAttachments)
			{
				string savedNames = "";
				// Names are joined with CRLF, which CsvEscape reduces to LF so the whole list
				// stays in one quoted cell. For example, a.pdf and b.png give a.pdf, LF, b.png.
				for (int k = 0; k < storedFiles.Count; k++)
				{
					savedNames += storedFiles[k].name;
					if (k != (storedFiles.Count - 1))
					{
						savedNames += "\r\n";
					}
				}

				// Every column here starts with the separator because it is appended after the
				// existing last cell of the row.
				txt += separator + "\"" + CsvEscape(savedNames) + "\"";

				string attachmentSizes = "";
				for (int k = 0; k < storedFiles.Count; k++)
				{
					attachmentSizes += storedFiles[k].size;
					if (k != (storedFiles.Count - 1))
					{
						attachmentSizes += "\r\n";
					}
				}

			    txt += separator + "\"" + CsvEscape(attachmentSizes) + "\"";

				txt += separator + "\"" + CsvEscape(storedFiles.Count.ToString()) + "\"";
			}
			return txt;
		}

		protected void GetProfileSettings()
		{
			PropertyStorage props = Profile.FormatProperties;

			Property p = props["Encoding"];
			// An unknown encoding name makes GetEncoding throw. The empty catch then keeps the
			// previous value, Encoding.Default.
			if (p != null && !string.IsNullOrEmpty(p.Value))
			{
				try
				{
					if (p.Value.ToLower() == "ansi")
					{
						encoding = Encoding.Default;
					}
					else
					{
						encoding = Encoding.GetEncoding(p.Value);
					}
				}
				catch { }
			}

			p = props["Separator"];
			if (p != null && !string.IsNullOrEmpty(p.Value))
			{
				// Only the first character is used, so a value such as ";;" gives ';'.
				separator = p.Value[0];
			}

			p = props["ExportBody"];
			if (p != null && !string.IsNullOrEmpty(p.Value))
			{
				// A value that does not parse makes TryParse set export_body to false.
				Boolean.TryParse(p.Value, out export_body);
			}
		}

		protected string CreateHeaderLine()
		{
			string txt = string.Empty;

			// The sep= line tells spreadsheet programs such as Excel which separator to use. It is
			// written only when the encoding is the default one.
			if (encoding == Encoding.Default)
			{
				txt += "sep=" + separator.ToString() + Environment.NewLine;
			}

			txt += "File name" + separator.ToString() +
				"From name" + separator.ToString() +
				"From address" + separator.ToString() +
				"Subject" + separator.ToString() +
				"Submit date" + separator.ToString() +
				"Submit time" + separator.ToString() +
				"To name" + separator.ToString() +
				"To address" + separator.ToString() +
				"CC name" + separator.ToString() +
				"CC address";

            if (export_body)
            {
                txt += separator.ToString() + "Body";
            }

			bool export_all = false;
			// ExportAll is read from the profile again here and in CreateCsvLine, with no caching.
			// A missing property yields null, which TryParse reports as false, so the extra
			// columns are left out.
			if (Boolean.TryParse(Profile.FormatProperties["ExportAll"]?.Value, out export_all) & export_all)
			{
				txt += separator.ToString() +
					"BCC" + separator.ToString() +
					"Cache Id" + separator.ToString() +
					"Has Delivery Time" + separator.ToString() +
					"Delivery Time" + separator.ToString() +
					"Delivery Time (UTC)" + separator.ToString() +
					"Extra Properties" + separator.ToString() +
					"Has Attachments" + separator.ToString() +
					"Has Submit Time" + separator.ToString() +
					"Internal Path" + separator.ToString() +
					"Size" + separator.ToString() +
					"Size (KB)" + separator.ToString() +
					"Submit Time (UTC)" + separator.ToString();

				txt += "Attachment Count" + separator.ToString() +
					"Body Type" + separator.ToString() +
					"Is Unread" + separator.ToString() +
					"Item Properties" + separator.ToString() +
					"Transport Header";
			}

            // Of these four columns, CreateCsvLine fills the original-name column and
            // CreateStoredFilesInfo fills the other three.
            if (SaveAttachments)
                txt += separator.ToString() +
                    "Original attachment name" + separator.ToString() +
                    "Saved attachment name" + separator.ToString() +
                    "Attachment size" + separator.ToString() +
                    "Attachments count";

            txt += Environment.NewLine;

			return txt;
		}

		protected virtual string CreateCsvLine(IMailItem item)
		{
			MailHeader header = item.Header;

			string fileName = item.GetFileName();
			string subject = header.Subject ?? string.Empty;
			// DateFormat is split at its first space into a date pattern and a time pattern, one
			// per column. For example, "dd.MM.yyyy HH:mm" gives "dd.MM.yyyy" and "HH:mm".
			string dStr = GetDateFormatPart(DateFormat);
			string tStr = GetTimeFormatPart(DateFormat);

			String fromName = header.From != null ? header.From.Name : String.Empty;
			String fromAddr = (header.From != null && header.From.Address != null) ? header.From.Address : String.Empty;
			String toName = header.To != null ? header.To.PackNamesToString("; ") : String.Empty;
			String toAddr = header.To != null ? header.To.PackAddressesToString("; ") : String.Empty;
			String ccName = header.CC != null ? header.CC.PackNamesToString("; ") : String.Empty;
            String ccAddr = header.CC != null ? header.CC.PackAddressesToString("; ") : String.Empty;
            String date = item.Header.HasSubmitTime ? item.Header.SubmitTime.ToString(dStr) : String.Empty;
            String time = item.Header.HasSubmitTime ? item.Header.SubmitTime.ToString(tStr) : String.Empty;

			string txt = String.Empty;

			// Every field is wrapped in quotes, so separators and line breaks inside values do not
			// split cells.
			txt += "\"" + CsvEscape(fileName) + "\"" + separator.ToString() +
				"\"" + CsvEscape(fromName) + "\"" + separator.ToString() +
				"\"" + CsvEscape(fromAddr) + "\"" + separator.ToString() +
				"\"" + CsvEscape(subject) + "\"" + separator.ToString() +
				"\"" + CsvEscape(date) + "\"" + separator.ToString() +
				"\"" + CsvEscape(time) + "\"" + separator.ToString() +
				"\"" + CsvEscape(toName) + "\"" + separator.ToString() +
				"\"" + CsvEscape(toAddr) + "\"" + separator.ToString() +
			    "\"" + CsvEscape(ccName) + "\"" + separator.ToString() +
                "\"" + CsvEscape(ccAddr) + "\"";

            if (export_body)
            {
                txt += separator.ToString() + "\"" + CsvEscape(item.BodyAsPlainText) + "\"";
            }

			bool export_all = false;
			if (Boolean.TryParse(Profile.FormatProperties["ExportAll"]?.Value, out export_all) & export_all)
			{
				txt += separator.ToString() +
					"\"" + CsvEscape(header.BCC != null ? header.BCC.PackAddressesToString("; ") : String.Empty) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.CacheId.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.HasDeliveryTime.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.DeliveryTime.ToString(this.DateFormat)) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.DeliveryTimeUTC.ToString(this.DateFormat)) + "\"" + separator.ToString() +
					"\"" + CsvEscape(this.DictToArr(header.ExtraProperties)) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.HasAttachments.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.HasSubmitTime.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.InternalPath) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.Size.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.SizeKB.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(header.SubmitTimeUTC.ToString(this.DateFormat)) + "\"" + separator.ToString();

				txt += "\"" + CsvEscape(item.AttachmentCount.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(item.BodyType.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(item.IsUnread.ToString()) + "\"" + separator.ToString() +
					"\"" + CsvEscape(this.ArrToCsvValue<MailProperty>(item.Properties)) + "\"" + separator.ToString() +
					"\"" + CsvEscape(item.TransportHeader) + "\"";
			}

            if (item.AttachmentCount > 0 && SaveAttachments)
			{
				string srcAttachList = string.Empty;
				for (int i = 0; i < item.AttachmentCount; i++)
				{
					AttachmentType atype = item.GetAttachmentType(i);
					bool saveAttachment = false;
					if (atype != AttachmentType.Invalid)
					{
						saveAttachment = true;
						// Attachments of messages whose source is HTML mail or MHTML are left out
						// of the list.
						if (header.SourceSubFormat == MailFileFormat.HTMLMail || header.SourceSubFormat == MailFileFormat.MHTML)
						{
							saveAttachment = false;
						}
						else if (atype == AttachmentType.Embedded && item.BodyType == BodyType.HTML)
						{
							string cid = item.GetAttachmentCID(i);
							if (!String.IsNullOrEmpty(cid) && item.Body.Contains(cid))
							{
								saveAttachment = false;
							}
						}
					}

					if (saveAttachment)
					{
						// Names are joined with CRLF, which CsvEscape later turns into LF.
						srcAttachList += item.GetAttachmentFileName(i);
						if (i != (item.AttachmentCount - 1))
						{
							srcAttachList += "\r\n";
						}
					}
				}

				txt += separator.ToString() + "\"" + CsvEscape(srcAttachList) + "\"";
			}

			return txt;
		}

		private String DictToArr(IDictionary<String, String> dict)
		{
			// Writes one key=value line per entry, each ending with a newline, so the cell holds
			// several lines.
			StringBuilder sb = new StringBuilder();
			foreach (String key in dict.Keys)
			{
				sb.AppendLine(key + "=" + dict[key]);
			}

			return sb.ToString();
		}

		private String ArrToCsvValue<T>(IEnumerable<T> arr)
		{
			StringBuilder sb = new StringBuilder();
			foreach (var item in arr)
			{
				// MailProperty items become Name=Value lines; any other item is written in its
				// string form.
				if (item is MailProperty)
				{
					var prop = item as MailProperty;
					sb.AppendLine(prop.Name + "=" + prop.Value);
				}
				else
				{
					sb.AppendLine(String.Format("{0}", item));
				}
			}

			return sb.ToString();
		}

		string GetDateFormatPart(string dateTimeFormat)
		{
			string res = String.Empty;

			// With no space, both helpers return an empty pattern, and DateTime.ToString("") falls
			// back to the general format. The date and time columns then both hold the full date
			// and time.
			int spaceCharPos = dateTimeFormat.IndexOf(' ');
			if (spaceCharPos > -1)
			{
				res = dateTimeFormat.Substring(0, spaceCharPos);
			}

			return res;
		}

		string GetTimeFormatPart(string dateTimeFormat)
		{
			string res = String.Empty;

			int spaceCharPos = dateTimeFormat.IndexOf(' ');
			if (spaceCharPos > -1)
			{
				// Takes everything after the first space; "yyyy-MM-dd HH:mm:ss" gives "HH:mm:ss".
				res = dateTimeFormat.Substring(spaceCharPos + 1, dateTimeFormat.Length - spaceCharPos - 1);
			}

			return res;
		}

		protected string CsvEscape(string input)
		{
			// Only space characters are trimmed, not tabs or line breaks.
			input = input.TrimStart(new Char[] { ' ' });
			input = input.TrimEnd(new Char[] { ' ' });
			// Embedded quotes are doubled as CSV requires: say "hi" becomes say ""hi"".
			input = input.Replace("\"", "\"\"");
			input = input.Replace("\r\n", "\n");
			// 32767 matches Excel's per-cell character limit; longer text is cut to its first
			// 32760 characters.
			if (input.Length > 32767)
			{
				input = input.Substring(0, 32760);
			}

			return input;
		}
	}
}
