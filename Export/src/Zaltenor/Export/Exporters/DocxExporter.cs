/*
 * Converts a mail item to a Word (.docx) or OpenDocument (.odt) file. It exports the item to HTML
 * with HtmlExporter, loads that HTML into a DevExpress RichEditDocumentServer, and saves it in the
 * chosen format in the same base directory as the HTML. Context.Yield is called after the load and
 * after the save. The result is returned as a file holder, and any failure is wrapped in
 * ExportItemException.
 */
using System;
using Zaltenor.SmartFormats;
using System.IO;
using Zaltenor.Toys;
using Zaltenor.Mail;
using System.Windows.Forms;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace Zaltenor.Export.Exporters
{
	class DocxExporter : SimpleExporter
	{
		public enum Format
		{
			Docx,
			Odt
		}

		Format format;

		public DocxExporter(ExportProfile profile, Format format, string dateFormat)
			: base(profile, dateFormat)
		{
			this.format = format;
		}

		Factory fac = new Factory();

		public override IExportData ProcessItem(IMailItem item, DateTime maxExportTime)
		{

			try
			{
				HtmlExporter exp = new HtmlExporter(Profile, DateFormat);

				HtmlExportData html = exp.ProcessItemImpl(item, maxExportTime, false);

				using (RichEditDocumentServer server = new RichEditDocumentServer())
				{
				
					var htmlPath = Path.Combine(html.BaseDir, html.Document);
				
					server.LoadDocument(htmlPath, DevExpress.XtraRichEdit.DocumentFormat.Html);
					Context.Yield();


					string fileName;
					DevExpress.XtraRichEdit.DocumentFormat outputFormat;
					// The output file name is fixed per format, so each item's document is written
					// as exported.docx or exported.odt in its own HTML base directory.
					if (format == Format.Docx)
					{
						fileName = "exported.docx";
						outputFormat = DevExpress.XtraRichEdit.DocumentFormat.OpenXml;
					}
					else if (format == Format.Odt)
					{
						fileName = "exported.odt";
						outputFormat = DevExpress.XtraRichEdit.DocumentFormat.OpenDocument;
					}
					else
					{
						// Reached only when a value outside the two enum members is cast to
						// Format.
						throw new ArgumentOutOfRangeException("Format", "unknown parameter");
					}

					string path = Path.Combine(html.BaseDir, fileName);
					server.SaveDocument(path, outputFormat);
					Context.Yield();
					return new FileHolderExportData(path, true);
				}
			}
			catch (Exception e)
			{
				throw new ExportItemException("DocxExporter.ProcessItem()", e);
			}
		}
	}
}
