/*
 * Immutable event data holding a copied file's name and its path, set once in the constructor and
 * exposed through read-only properties.
 */
using System;

namespace Com.HP.App.Preload
{
    public class FileCopiedEventArgs : EventArgs
    {
        private string _file;
        private string _path;

        public FileCopiedEventArgs(string file, string path)
        {
            _file = file; _path = path;
        }

        public string File
        {
            get { return _file; }
        }

        public string Path
        {
            get { return _path; }
        }

    }
}
