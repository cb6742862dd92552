/*
 * Renders a mail item as an image. It first exports the item to HTML through HtmlExporter, then
 * passes that HTML file to a converter from the SmartFormats factory, chosen by the source "html"
 * and the name of the target image format. The HTML temp data is deleted as soon as the conversion
 * returns, before the result is checked. A single-file result is returned as a file holder;
 * otherwise the converter's data is wrapped with an extension built from the format name. Any
 * failure is rethrown wrapped in ExportItemException.
 */
using System;
using System.Linq;
using System.Text;
using Zaltenor.Toys;
using System.IO;
using Zaltenor.SmartFormats;
using Zaltenor.Mail;
using System.Drawing.Imaging;

namespace Zaltenor.Export.Exporters
{
	class BitmapExporter : SimpleExporter
	{
		Factory fac = new Factory();
		/// <summary>
		/// The only constructor overwrites this default with the format passed in.
		/// </summary>
		System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Jpeg;

		public BitmapExporter(ExportProfile profile, System.Drawing.Imaging.ImageFormat format, string dateFormat)
			: base(profile, dateFormat)
		{
			this.format = format;
		}


        public override IExportData ProcessItem(IMailItem item, DateTime maxExportTime)
        {
			try
			{
                HtmlExporter exp = new HtmlExporter(Profile, DateFormat);
                using (HtmlExportData html = exp.ProcessItemImpl(item, maxExportTime, false))
				{
                    using (IConverter htmlToImgConverter = fac.GetConverter("html", format.ToString()))
                    {

                        htmlToImgConverter.Properties = Profile.FormatProperties;
                        using (IConvData cd = ConvData.CreateFromFile(Path.Combine(html.BaseDir, html.Document)))
                        {
                            IConvData resCd = htmlToImgConverter.Convert(cd, maxExportTime);

                            // The HTML temp data is removed before the null check, so it is also
                            // deleted when conversion fails.
                            html.DeleteTempData();

                            if (resCd == null)
                            {
                                throw new Exception("Cannot convert to bitmap exception");
                            }

                            // Status is a flag set. When the Single bit is on, the result is one
                            // file, returned by its file name.
                            if ((resCd.Status & ConvStatus.Single) != 0)
                            {
                                return new FileHolderExportData(resCd.FileName, true);
                            }
                            else
                            {
                                // The extension is the lower-cased format name; for example,
                                // ImageFormat.Png gives ".png".
                                return new ConvDataExportData(resCd, "." + format.ToString().ToLower());
                            }
                        }
                    }
				}
			}
			catch (Exception e)
			{
                throw new ExportItemException("BitmapExporter.ProcessItem()", e);
			}

        }
    }
}
