/*
 * Delegate type that maps a name and an integer index to a string.
 */
namespace MessageViewer.Helpers
{
    public delegate string NormalizePathHandler(string name, int index);

}
