/*
 * Collects exported content into one PDF accumulator with the pdf extension. When finished, it
 * saves the accumulator to the root folder and can embed the gathered attachments into the saved
 * file. Store passes straight to the base class, so only SetExtension and Finish behave
 * differently from BaseSingleRepository.
 */
using System;
using System.IO;
using Zaltenor.SmartFormats;

namespace Zaltenor.Export.Repositories
{
    internal class PdfRepository : BaseSingleRepository
    {
        public PdfRepository(ExportProfile profile, ExportManager exportManager, AccumulatorFilesInfo accumFilesInfo)
            : base(profile, exportManager, accumFilesInfo)
        {
        }

        protected override void SetExtension()
        {
            extension = "pdf";
        }

        public override string Store(string place, IExportData data, bool processAttachment = false, IExporter exporter = null)
        {
            return base.Store(place, data, processAttachment, exporter);
        }

        public override void Finish()
        {
            // Only the file name of SingleFile is kept and placed under rootFolder; for example,
            // C:\tmp\a.pdf with rootFolder D:\out gives D:\out\a.pdf.
            string convertedToFile = Path.Combine(rootFolder, Path.GetFileName(SingleFile));
            accumulator.Save(convertedToFile);

            if (_accumulatorAttList.Count > 0)
            {
                try
                {
                    // Only the Embed and ConvertInclude policies embed attachments; any other
                    // policy leaves the saved PDF unchanged.
                    if (Profile.AttachmentPolicy == ExportAttachmentAction.Embed ||
                        Profile.AttachmentPolicy == ExportAttachmentAction.ConvertInclude )
                    {
                        IConvData convData = Zaltenor.SmartFormats.ConvData.CreateFromFile(convertedToFile, "");

                        new Zaltenor.SmartFormats.Converters.PdfHelper().EmbedAttachmentList(ref convData, _accumulatorAttList, convertedToFile);
                    }
                }
                catch (Exception)
                {
                    // If reading or embedding throws, the saved file is moved to SingleFile, or
                    // copied if the move throws; an exception from the copy is not caught.
                    try
                    {
                        System.IO.File.Move(convertedToFile, SingleFile);
                    }
                    catch
                    {
                        System.IO.File.Copy(convertedToFile, SingleFile);
                    }
                }
            }

            base.Finish();
        }
    }
}
