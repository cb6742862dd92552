/*
 * Exports a mail item as EML. It saves the item into a folder from TempFolder.CreateFolder and
 * returns a holder that uses that file where it is, without moving it.
 */
using Zaltenor.SmartFormats;
using Zaltenor.Mail;
using Zaltenor.Toys;
using System;

namespace Zaltenor.Export.Exporters
{
    class EmlExporter : SimpleExporter
    {
        public EmlExporter(ExportProfile profile, string dateFormat) : base(profile, dateFormat)
        { }
        public override IExportData ProcessItem(IMailItem item, DateTime maxExportTime)
        {
            string path = System.IO.Path.Combine(TempFolder.CreateFolder(), "exported.eml");
            item.SaveToEML(path);

            return new FileHolderExportData(path, false);
        }
    }
}
