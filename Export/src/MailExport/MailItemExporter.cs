using System;
using System.IO;

using Zaltenor.Export;
using Zaltenor.Export.Exporters;
using Zaltenor.Mail;
using Zaltenor.Toys;
using App.Text;

namespace MailExport
{
    class MailItemExporter : SimpleExporter
    {
        public MailItemExporter(ExportProfile profile, string baseFolder) :
            base(profile, baseFolder) { }

        public override IExportData ProcessItem(IMailItem item, DateTime maxExportTime)
        {
            // find a temporary file for the export
            string tmpfile = Path.Combine(TempFolder.CreateFolder(), Path.GetFileName(TextResources.CachedString757()));

            // save the export file there
            item.SaveToEML(tmpfile);

            // return as an export data object
            return new EmlExportData(tmpfile, false);
        }
    }
}
