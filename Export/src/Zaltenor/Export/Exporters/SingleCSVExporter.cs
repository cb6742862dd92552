using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zaltenor.Export.Exporters
{
   /// <summary>
	/// Exporter for CSV file
	/// </summary>
	internal class SingleCSVExporter : CsvExporter, IFinishableDocumentExporter
    {
        private FileStream fstream_to = null;
        private StreamWriter stream_writer = null;

        private CSVExportData _exportData;

        private string file_name = string.Empty;


        /// <summary>
        /// Static, so rows from all instances are serialized into their writers one whole line at a
        /// time.
        /// </summary>
        static object processItemLocker = new object();

        /// <summary>
        /// Attachment text set by SaveAttachmentsInfo for the current message and appended to its
        /// row in Commit.
        /// </summary>
        private string storedFilesText = string.Empty;

        /// <summary>
        /// for internal use
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="dateFormat"></param>
        public SingleCSVExporter(ExportProfile profile, string dateFormat)
            : base(profile, dateFormat)
        {
        }

        /// <summary>
        /// Creates a shallow copy of this exporter.
        /// </summary>
        /// <remarks>
        /// This method is an override of object.Clone() method,
        /// and as such should be used with caution.
        /// </remarks>
        /// <returns>SingleCSVExporter created from this object.
        /// </returns>
        public override object Clone()
        {
            // Shallow copy: clones share the same writer and stream, so all of them write to one
            // CSV file.
            return MemberwiseClone();
        }

        /// <summary>
        /// for internal use
        /// </summary>
        /// <param name="irep"></param>
        /// <returns></returns>
        public override bool Init(IRepository irep)
        {
            bool ret = true;

            string path = irep.Store(null, null, false, null);
            if (path == null)
            {
                ret = false;
            }
            else
            {
                ret = EnsureDestinationDirectory(path);
                if (ret)
                {
                    // Profile settings must load first because they supply the encoding used to
                    // open the writer and the header layout.
                    GetProfileSettings();
                    _CreateWriter(path);
                    _CreateStream(encoding);
                    file_name = path;

                    //write the header line
                    string headerLine = CreateHeaderLine();
                    stream_writer.Write(headerLine);
                }
            }

            return ret;
        }

        /// <summary>
        /// for internal use
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override IExportData ProcessItem(Mail.IMailItem item, DateTime maxExportTime)
        {
            // Resets attachment text so a message without attachments does not inherit the
            // previous message's info.
            storedFilesText = string.Empty;
            _exportData = new CSVExportData(".csv");
            return _exportData;
        }

        /// <inheritdoc />
        public override void SaveAttachmentsInfo(List<FileData> storedFiles, Mail.IMailItem item)
        {
            storedFilesText = CreateStoredFilesInfo(item, encoding, storedFiles);
        }

        /// <inheritdoc />
        public override void Commit(string path, Mail.IMailItem item, List<FileData> storedFiles)
        {
            try
            {
                string csvLine = CreateCsvLine(item);
                // One row per message: message fields, then attachment info, then the line break.
                string result = csvLine + storedFilesText + Environment.NewLine;

                lock (processItemLocker)
                {
                    stream_writer.Write(result);
                }
            }
            catch (Exception ex)
            {
                // Write errors are printed to the console and thrown on, so the caller learns
                // that the row is missing.
                Console.WriteLine(ex.Message);
                throw new ExportItemException("SingleCSVExporter.Commit()", ex);
            }
        }

        /// <inheritdoc />
        public void FinishDocument()
        {
            // Must be called once after the last Commit; until then rows may sit in the writer
            // buffer.
            _DestroyOutput();
        }

        private void _CreateWriter(string path)
        {
            fstream_to = File.Create(path);
        }

        private void _CreateStream(Encoding encoding)
        {
            if (fstream_to != null)
            {
                stream_writer = new StreamWriter(fstream_to, encoding);
            }
        }

        private void _DestroyOutput()
        {
            if (stream_writer != null)
            {
                stream_writer.Flush();
                stream_writer.Close();
                stream_writer.Dispose();
                stream_writer = null;
            }
            if (fstream_to != null)
            {
                fstream_to.Dispose();
                fstream_to = null;
            }
        }
    }
}
