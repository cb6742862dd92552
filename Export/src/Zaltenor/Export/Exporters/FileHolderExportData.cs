/*
 * Export data that holds one file on disk and copies it to each requested path on Save. Its
 * constructor either adopts the given path or first moves the file into a folder from
 * TempFolder.CreateFolder, and FileExtension reads from whichever path was kept.
 */
using Zaltenor.Mail;
using Zaltenor.Toys;
using System;
using System.IO;

namespace Zaltenor.Export.Exporters
{
    class FileHolderExportData : BaseExportData
    {
        private string file;
        
        /// <summary>
        /// The single-argument form always moves the file.
        /// </summary>
        public FileHolderExportData(String filepath) : this (filepath, true)
        {
        }
        /// <summary>
        /// The file keeps its name in the temp folder. If the move fails, the error is traced and
        /// thrown on.
        /// </summary>
        public FileHolderExportData(String filepath, Boolean moveToNewLocation)
        {
            if (moveToNewLocation)
            {
                String newPath = "";
                try
                {
                    newPath = Path.Combine(TempFolder.CreateFolder(), System.IO.Path.GetFileName(filepath));
                    File.Move(filepath, newPath);
                    this.file = newPath;
                }
                catch (Exception exc)
                {
                    var methodParameters = $"FileHolderExportData. filepath={filepath}, new_file={newPath}, Exception:{exc.Message}";
                    Tracer.TraceException(exc, methodParameters, false, ErrorLevel.Error);
                    throw;
                }
            }
            else
            {
                this.file = filepath;
            }
        }
        public override string FileExtension
        {
            get { return System.IO.Path.GetExtension(file); }
        }
        public override void Save(String path)
        {
            EnsureDestinationDirectory(path);
            // Overwrite is true, so an existing target is replaced, and the held file stays in
            // place, so Save can run for several paths.
            File.Copy(file, path, true);
        }
    }}
