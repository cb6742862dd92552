/*
 * Base for export data that writes an item's content to a target path. Subclasses override
 * Save(string) and FileExtension, and Save(string, List) checks the path with the helper, calls
 * Save(string), then records the path. EnsureDestinationDirectory is the shared step subclasses
 * call before writing, and Dispose releases the held conversion data.
 */
using Zaltenor.Mail;
using Zaltenor.Toys;
using Zaltenor.SmartFormats;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zaltenor.Export.Exporters
{
    abstract class BaseExportData : IExportData, IDisposable
    {
        private IMailItem item;
        private bool disposedValue;

        /// <summary>
        /// Static, so directory creation and the existing-file check run one thread at a time
        /// across all instances.
        /// </summary>
        private static object lockerEnsureDestinationDirectory = new object();
        public IConvData data { get; set; }
        internal static bool EnsureDestinationDirectory(string filepath)
        {
            lock(lockerEnsureDestinationDirectory)
            {
                var helper = new SimpleExporterHelper();
                helper.assertLongPath(filepath);

                var folder = Path.GetDirectoryName(filepath);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // An existing file, not a directory, is opened and closed at once. File.Open with
                // only a mode asks for read-write access with no sharing, so a file that is locked
                // or read-only throws here before any write begins.
                if (File.Exists(filepath) && (File.GetAttributes(filepath) & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    using (var stream = File.Open(filepath, FileMode.Open))
                    {
                    }
                }

                return true;
            }
        }

        public virtual IMailItem Item
        {
            get { return item; }
            set { item = value; }
        }
        public virtual string FileExtension
        {
            get { return string.Empty; }
        }
        public virtual void Save(String path)
        { }

        public virtual void Save(String path, List<String> outSavedFiles)
        {
            var helper = new SimpleExporterHelper();
            // The path is checked before the subclass writes anything. It is recorded only if Save
            // returns without throwing, and a null list skips recording.
            helper.assertLongPath(path);
            this.Save(path);
            if (outSavedFiles != null)
            {
                outSavedFiles.Add(path);
            }
        }
            
        public virtual bool SaveFileManually
        {
            get { return false; }
            set { }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (data!=null)
                    {
                        data.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
