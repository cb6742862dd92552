using System.IO;

namespace MessageViewer.Helpers
{
    public static class TempFolder
    {
        /// <summary>Empties the program's temp folder; what is still in use stays.</summary>
        public static void CleanUp()
        {
            foreach (string folder in Directory.GetDirectories(Folder.TempFolder))
                Zaltenor.Toys.TempFolder.CleanUp(folder);
            foreach (string file in Directory.GetFiles(Folder.TempFolder))
                Zaltenor.Toys.TempFolder.CleanUp(file);
        }
    }
}
