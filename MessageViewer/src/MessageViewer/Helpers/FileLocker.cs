namespace MessageViewer.Helpers
{
    /// <summary>Keeps the program's copies from reading and writing the user's data files at once.</summary>
    public sealed class FileLocker : Zaltenor.Toys.GlobalLocker
    {
        public FileLocker()
            : base("MessageViewer.FileLocker")
        {
        }
    }
}
