/*
 * Converts each mail item to MHT in two stages. HtmlExporter first renders the item to an HTML
 * file in a temp folder. That file then goes through the Factory's html-to-mht converter, and the
 * HTML temp data is deleted once conversion returns. The result comes back as a file holder when
 * the converter reports an existing file, otherwise as in-memory data with a ".mht" extension.
 */
using System;
using System.Text;
using System.IO;

using Zaltenor.Toys;
using Zaltenor.Mail;
using Zaltenor.SmartFormats;

namespace Zaltenor.Export.Exporters
{
	/// <summary>
	/// MHT exporter
	/// </summary>
	internal class MhtExporter : SimpleExporter
	{
		Factory fac = new Factory();

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="dateFormat"></param>
		public MhtExporter(ExportProfile profile, string dateFormat)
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
			try
			{
				// A fresh HtmlExporter is built per item from the same profile and date format.
				// Attachments are not processed.
				HtmlExporter html_exporter = new HtmlExporter(this.Profile, this.DateFormat);
				HtmlExportData html_data = html_exporter.ProcessItemImpl(item, maxExportTime, false);
				// With no HTML document there is nothing to convert, so no export data is
				// returned.
				if (html_data == null || (html_data != null && null == html_data.Document))
				{
					return null;
				}

				using (IConverter conv = fac.GetConverter("html", "mht"))
				{
					conv.Properties = this.Profile.FormatProperties;
					// The source is the main HTML document inside the HTML data's base directory.
					using (IConvData cdata = ConvData.CreateFromFile(Path.Combine(html_data.BaseDir, html_data.Document), ""))
					{
						try
						{
							using (IConvData result = conv.Convert(cdata, maxExportTime))
							{
								// The HTML temp files are deleted as soon as conversion returns.
								html_data.DeleteTempData();
								// A null conversion result yields null.
								if (null == result) { return null; }

								// The Exists flag means the converter left its output in a file.
								if (((result.Status & FormatStatus.Exists) != 0))
								{
									try
									{
										return new FileHolderExportData(result.FileName, true);
									}
									catch (Exception e)
									{
										throw new ExportItemException("MhtExporter.ProcessItem() FileHolderExportData", e);
									}
								}
								else
								{
									try
									{
										return new ConvDataExportData(result, ".mht");
									}
									catch (Exception e)
									{
										throw new ExportItemException("MhtExporter.ProcessItem() ConvDataExportData", e);
									}
								}
							}
						}
						catch (Exception e)
						{
							// An exception from the inner try blocks is wrapped again by each
							// enclosing catch, so callers see a chain of ExportItemExceptions.
							throw new ExportItemException("MhtExporter.ProcessItem() Convert", e);
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new ExportItemException("MhtExporter.ProcessItem()", e);
			}
		}
	}
}
