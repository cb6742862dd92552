/*
 * Export data wrapping a conversion result: Save prepares the destination folder and then passes
 * the path to the data object, and the extension comes from the constructor.
 */
using Zaltenor.Mail;
using Zaltenor.Toys;
using Zaltenor.SmartFormats;
using System;

namespace Zaltenor.Export.Exporters
{
    class ConvDataExportData : BaseExportData
    {
        private string ext = ".dat";
        public ConvDataExportData(IConvData data, string ext)
        {
            this.data = data;
            this.ext = ext;
        }
        ~ConvDataExportData()
        {
            Dispose();
        }
        public override string FileExtension
        {
            get { return ext; }
        }
        public override void Save(String path)
        {
            EnsureDestinationDirectory(path);
            this.data.Save(path);
        }
    }
}
