namespace MessageViewer.Helpers
{
    public static class Exec
    {
        /// <summary>Opens the file with the desktop's program for it.</summary>
        public static void Open(string path)
        {
            Zaltenor.Toys.ShellExecute.Open(path);
        }
    }
}
