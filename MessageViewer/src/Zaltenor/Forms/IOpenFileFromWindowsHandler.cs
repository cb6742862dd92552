using System.Collections.Generic;

namespace Zaltenor.Forms
{
    /// <summary>Receives the container files opened from the desktop or the command line.</summary>
    public interface IOpenFileFromWindowsHandler
    {
        void HandleOpeningFilesFromWindows(ICollection<string> paths);
    }
}
