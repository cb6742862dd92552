/*
 * Keeps the recently opened file paths in memory, newest first, and stores them one per line in a
 * file in the data folder. Its size limit is read from Context.Settings when the type is first
 * used, so InitSettings must have run by then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MessageViewer.Helpers;

namespace MessageViewer
{
    public static class NavigateHistory
    {
        private static List<string> _list = new List<string>();
        private static int          _max  = Context.Settings.NavigateHistoryLength;

        public static int Maximum
        {
            set { _max = value; }
            get { return _max; }
        }

        /// <summary>
        /// Moves a path to the front without duplicating it, dropping the oldest entries while the
        /// list is at Maximum. With Maximum 3 and [a,b,c], Add(d) gives [d,a,b], and Add(b) gives
        /// [b,a,c]. With Maximum 0 or less, the list still keeps the single newest path.
        /// </summary>
        public static void Add(string path)
        {
            int index = _list.IndexOf(path);
            if (index >= 0)
                _list.RemoveAt( index );

            while((0 != _list.Count) && (_list.Count >= Maximum))
            {
                _list.RemoveAt( _list.Count - 1 );
            }

            _list.Insert(0, path);
        }

        /// <summary>
        /// Appends the paths in newest-first order to the caller's list, without clearing that list
        /// first.
        /// </summary>
        public static void Fill(IList list)
        {
            foreach(string path in _list)
            {
                list.Add(path);
            }
        }
        
        /// <summary>
        /// Appends the file's lines in order to the current list, without removing duplicates or
        /// trimming to Maximum. A missing or unreadable file is silently ignored.
        /// </summary>
        public static void Load()
        {
            string file = Path.Combine(Folder.DataFolder, Properties.Resources.HistoryFile);

            try
            {
                using(TextReader reader = new StreamReader(file))
                {
                    while(reader.Peek() >= 0)
                    {
                        string path = reader.ReadLine();
                        _list.Add(path);
                    }

                    reader.Close();
                }
            }
            catch(Exception)
            {
            }
        }
        
        /// <summary>
        /// Overwrites the file. Write errors are swallowed, so Done goes on to save the settings.
        /// </summary>
        public static void Save()
        {
            string file = Path.Combine(Folder.DataFolder, Properties.Resources.HistoryFile);

            try
            {
                using(TextWriter writer = new StreamWriter(file, false))
                {
                    foreach(string path in _list)
                    {
                        writer.WriteLine(path);
                    }

                    writer.Close();
                }
            }
            catch(Exception)
            {
            }
        }
    }
}
