using System;
using System.IO;

namespace Zaltenor.Toys
{
    /// <summary>New, empty folders under the program's temp folder, each removed when no longer needed.</summary>
    public static class TempFolder
    {
        public static string CreateFolder()
        {
            string folder = Path.Combine(MessageViewer.Helpers.Folder.TempFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Removes the folder or file; what is still in use stays.</summary>
        public static void CleanUp(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                else if (File.Exists(path))
                    File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
