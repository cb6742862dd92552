/*
 * Exports a mail item as PDF. HtmlExporter first renders the item to HTML, then the Factory's
 * html-to-pdf converter runs with Author, Subject, Title and Producer metadata. In attachment mode
 * it stops after rendering, returns the HTML data and records the HTML file in the caller's list.
 * maxExportTime is checked between stages. A step counter records the last stage reached so that a
 * failure can be logged with it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HtmlAgilityPack;
using System.IO;

using Zaltenor.Toys;
using Zaltenor.Mail;
using Zaltenor.SmartFormats;
using log4net;

namespace Zaltenor.Export.Exporters
{
	/// <summary>
	/// PDF exporter
	/// </summary>
	internal class PdfExporter : SimpleExporter
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(PdfExporter));
		Factory fac = new Factory();

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="dateFormat"></param>
		public PdfExporter(ExportProfile profile, string dateFormat)
			: base(profile, dateFormat)
		{
		}

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public override IExportData ProcessItem(IMailItem item, DateTime maxExportTime)
		{
			List<FileData> attachmentFiles = null;
			// attachmentFiles can be null here, because it is read only when processAttachment is
			// true.
			return ProcessItem(item, maxExportTime, false, ref attachmentFiles);
		}
		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public override IExportData ProcessItem(IMailItem item, DateTime maxExportTime, bool processAttachment, ref List<FileData> attachmentFiles)
		{
			// Holds the last stage reached (0 to 6), logged on failure to show where processing
			// stopped.
			int step = 0;
			try
			{
				HtmlExporter html_exporter = new HtmlExporter(this.Profile, this.DateFormat);
				// The deadline is compared with local time, so maxExportTime must be in local time
				// too.
				if(DateTime.Now > maxExportTime)
				{
					throw new ExportItemException("Export message timout");
				}
				step = 1;

				HtmlExportData html_data = html_exporter.ProcessItemImpl(item, maxExportTime, processAttachment);
				// In attachment mode, attachmentFiles must be non-null whenever HTML was produced.
				// The HTML data, possibly null, is returned unconverted.
				if(processAttachment)
				{
					if(html_data != null)
					{
						string path = Path.Combine(html_data.BaseDir, html_data.Document);
						attachmentFiles.Add(exportHelper.CreateFileInfoFromName(path, html_data.SourceFileName));
					}
					return html_data;
				}

				step = 2;
				if(DateTime.Now > maxExportTime)
				{
					throw new ExportItemException("Export message timout");
				}

				using(IConverter conv = fac.GetConverter("html", "pdf"))
				{
					// The properties are cloned so that the Add calls below change only this
					// item's copy, not the profile's shared properties.
					conv.Properties = (PropertyStorage)(this.Profile.FormatProperties.Clone());

					step = 3;
					if(DateTime.Now > maxExportTime)
					{
						throw new ExportItemException("Export message timout");
					}

					// set custom properties of PDF file 
					string author = item.Header.From?.Name;
					// The author falls back from the display name to From.ToString(), then to an
					// empty string when there is no From.
					if(string.IsNullOrEmpty(author))
					{
						if(item.Header.From != null)
						{
							author = item.Header.From.ToString();
						}
						else
						{
							author = string.Empty;
						}
					}

					step = 4;
					if(DateTime.Now > maxExportTime)
					{
						throw new ExportItemException("Export message timout");
					}
					conv.Properties.Add("Author", new Property(author));
					// The subject serves as both the Subject and the Title metadata.
					conv.Properties.Add("Subject", new Property(item.Header.Subject));
					conv.Properties.Add("Title", new Property(item.Header.Subject));
					conv.Properties.Add("Producer", new Property("Zaltenor PdfExport"));

					// convert into PDF
					step = 5;
					if(DateTime.Now > maxExportTime)
					{
						throw new ExportItemException("Export message timout");
					}
					string html_filename = Path.Combine(html_data.BaseDir, html_data.Document);
					IConvData result = conv.Convert(ConvData.CreateFromFile(html_filename, ""), maxExportTime);
					if(null == result)
					{
						// Unlike the MHT exporter, a null result here counts as a failure.
						throw new ExportItemException("PDFExporter converted to null");
					}

					step = 6;
					if(DateTime.Now > maxExportTime)
					{
						throw new ExportItemException("Export message timout");
					}
					// As in the MHT exporter, the Exists flag decides between a file holder and
					// in-memory data with a ".pdf" extension.
					if(((result.Status & FormatStatus.Exists) != 0))
					{
						return new FileHolderExportData(result.FileName, true);
					}
					else
					{
						return new ConvDataExportData(result, ".pdf");
					}

				}
			}
			catch(Exception e)
			{
				// Every failure, deadline timeouts included, is logged with its step and wrapped,
				// so a timeout reaches the caller wrapped twice.
				Log.Error($"PdfExporter.ProcessItem(), step={step}", e);
				throw new ExportItemException("PdfExport process item failed.", e);
			}
		}
	}
}
