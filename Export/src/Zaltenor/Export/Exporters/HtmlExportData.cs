using System;
using System.Collections.Generic;
using Zaltenor.Forms;
using System.IO;

namespace Zaltenor.Export.Exporters
{
    /// <summary>
    /// Export data class for HTML format exporter. Needed for method for saving export data in complex 
    /// (folders) or simple (one file) cases
    /// </summary>
    internal class HtmlExportData : BaseExportData
    {
        /// <summary>
        /// Paths queued by AddFile; each may be absolute or relative to base_dir, and is copied
        /// beside the document on Save.
        /// </summary>
        private List<string> files = new List<string>();
        private string doc;
        // base directory of data, all files are from this directory
        string base_dir;
        /// <summary>
        /// Stored only; nothing in this class reads it, so DeleteTempData must be called explicitly
        /// to remove base_dir.
        /// </summary>
        bool clearOnExit;

		/// <summary>
		/// Gets the base directory (where generated files are).
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is for internal use in Zaltenor.Export namespace.
		/// </para>
		/// </remarks>
		public string BaseDir { get { return base_dir; } }

        /// <summary>
        /// Name of the document, associated with data.
        /// </summary>
        public string Document { get { return doc; } set { doc = value; } }

        /// <summary>
        /// Gets / sets the source file name.
        /// </summary>
        public string SourceFileName { get; set; }

		/// <summary>
		/// File extension (including .) of the file or files exported to.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is for internal use in Zaltenor.Export namespace.
		/// </para>
		/// </remarks>
		public override string FileExtension { get { return ".html"; } }

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="base_dir"></param>
        public HtmlExportData(string base_dir, bool clearOnExit = false)
        {
            this.base_dir = base_dir;
            this.clearOnExit = clearOnExit;
        }

		/// <summary>
		/// Saves the data to specified file path.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method is a part of internal mechanism of export; you should never call it directly.
		/// </para>
		/// </remarks>
		/// <param name="path">Full file path to save data to.</param>
		public override void Save(string path)
        {
            Save(path, null);
        }

		/// <summary>
		/// Saves the data to specified file path.
		/// If provided, returns the paths of all saved files in <paramref name="outSavedFiles"/> list.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method is a part of internal mechanism of export; you should never call it directly.
		/// </para>
		/// </remarks>
		/// <param name="path">Full file path to save data to.</param>
		public override void Save(string path, List<string> outSavedFiles)
        {
            EnsureDestinationDirectory(path);
            // src is reused below as the per-file destination path; here it is the generated
            // document inside base_dir.
            string src = Path.Combine(this.BaseDir, this.Document);
            // Overwrites an existing target file, so exporting twice to the same path replaces the
            // earlier result.
            File.Copy(src, path, true);

            if(outSavedFiles != null)
            {
                outSavedFiles.Add(path);
            }

            string destination_dir = Path.GetDirectoryName(path);

            foreach(string tmp_path in files)
            {
                string abs_path = Path.IsPathRooted(tmp_path) ? tmp_path : Path.Combine(this.BaseDir, tmp_path);

                string destSubdir = string.Empty;
                // Only files under base_dir keep a subfolder; the trailing backslash stops a
                // sibling such as "C:\tmp2" matching base_dir "C:\tmp".
                if(abs_path.StartsWith(this.BaseDir + "\\", StringComparison.InvariantCultureIgnoreCase))
                {
                    destSubdir = abs_path.Substring(this.BaseDir.Length + 1, abs_path.Length - this.BaseDir.Length - 1);
                    destSubdir = Path.GetDirectoryName(destSubdir);
                    // Keeps only the last folder name, e.g. base_dir "C:\t" and file
                    // "C:\t\a\b\img.png" give subdir "b", copied to "dest\b\img.png".
                    destSubdir = Path.GetFileName(destSubdir);
                    if(!string.IsNullOrEmpty(destSubdir))
                    {
                        src = Path.Combine(destination_dir, destSubdir);
                        if(!Directory.Exists(src))
                        {
                            Directory.CreateDirectory(src);
                        }

                        src = Path.Combine(src, Path.GetFileName(tmp_path));
                    }
                    else
                    {
                        src = Path.Combine(destination_dir, Path.GetFileName(tmp_path));
                    }
                }
                else
                {
                    // Files outside base_dir are flattened into the destination folder, so two
                    // with the same file name overwrite each other.
                    src = Path.Combine(destination_dir, Path.GetFileName(tmp_path));
                }

                File.Copy(abs_path, src, true);
                // Contains check keeps the list free of duplicates when several queued files map
                // to the same destination.
                if(outSavedFiles != null && !outSavedFiles.Contains(src))
                {
                    outSavedFiles.Add(src);
                }
            }
        }

		/// <summary>
		/// for internal use
		/// </summary>
        public void DeleteTempData()
        {
            if(Directory.Exists(this.BaseDir))
            {
                // Recursive delete removes every generated file and subfolder under base_dir.
                Directory.Delete(this.BaseDir, true);
            }
        }

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="tmp_path"></param>
        public void AddFile(string tmp_path)
        {
            files.Add(tmp_path);
        }
    }
}
