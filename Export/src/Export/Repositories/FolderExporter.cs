/*
 * Saves the accumulated PDF into the root folder when the export finishes. If the profile asks to
 * embed or convert-and-include attachments and any were collected, it embeds them into that saved
 * file. If embedding throws, the saved file is moved to the repPath location instead, or copied
 * there if the move fails.
 */
using System;
using System.IO;

using Zaltenor.Mail;
using Zaltenor.Export;
using Zaltenor.Export.MailDexExporters;
using Zaltenor.Toys;
using Zaltenor.Export.Exporters;
using Zaltenor.SmartFormats;
using System.Collections.Concurrent;
using App.Text;
using MailExport;

namespace Export.Repositories
{
    class FolderExporter : FileExporterBase
    {
        public FolderExporter(ExportProfile profile, ExportManager manager, AccumulatorFilesInfo acc)
            : base(profile, manager, acc)
        {
        }

        protected override void Initialize()
        {
            repInfo = TextResources.CachedString65();
        }

        public override string Store(string place, IExportData data, bool processAttachment = false, IExporter exporter = null)
        {
            return base.Store(place, data, processAttachment, exporter);
        }

        public override void Finish()
        {
            // Only the file name from repPath is kept, so the output lands directly in rootFolder.
            string outFile = Path.Combine(rootFolder, Path.GetFileName(repPath()));
            PdfEml.Save(outFile);
            if (attachments.Count > 0)
            {
                try
                {
                    if (Profile.AttachmentPolicy == ExportAttachmentAction.Embed ||
                        Profile.AttachmentPolicy == ExportAttachmentAction.ConvertInclude)
                    {

                        IConvData prt = ConvData.CreateFromFile(outFile, TextResources.CachedString1());
                        new Zaltenor.SmartFormats.Converters.PdfHelper().EmbedAttachmentList(ref prt, attachments, outFile);
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        // File.Move throws if the destination already exists, so File.Copy is
                        // tried next.
                        File.Move(outFile, repPath());
                    }
                    catch
                    {
                        File.Copy(outFile, repPath());
                    }
                }
            }

            // Reached once embedding or its fallback has completed.
            base.Finish();
        }
    }
}
