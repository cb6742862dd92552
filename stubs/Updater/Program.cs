// Stand-in for the updater launcher MessageViewer.Updater.exe, a host program that checks for and installs updates:
// it appends the command line it was started with to MessageViewer.Updater.log beside itself and exits.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MessageViewer.Updater.log");
        File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
    }
}
