/*
 * Polls a directory tree on a timer and raises FileChanged when the list of file paths under it
 * differs from the last scan. Each tick walks the tree with GetFiles, joins the paths with commas,
 * hashes them and compares with the stored hash; Dispose stops the timer. Only paths feed the
 * hash, so editing a file's content without adding, removing or renaming files goes unseen.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace wpfcoretest
{
    public class FileMonitor : IDisposable
    {
        System.Threading.Timer Timer;
        private string _currentHash;

        public event EventHandler<EventArgs> FileChanged;

        public FileMonitor(string path, int intervalSecond = 30)
        {
            // The first scan runs 3 seconds after construction, then every intervalSecond seconds
            // (30 by default); callbacks, and so FileChanged handlers, run on thread pool threads,
            // and scan exceptions are swallowed.
            this.Timer = new System.Threading.Timer(c =>
            {
                try
                {
                    var files = GetFiles(path);
                    var filesHash = string.Join(',', files).GetStringStableHashCode().ToString();
                    if (filesHash != _currentHash)
                    {
                        // The event fires only when the previous hash passes IsNotEmptyItems;
                        // otherwise the new hash is just stored without notifying.
                        if (_currentHash.IsNotEmptyItems())
                        {
                            this._currentHash = filesHash;
                            FileChanged?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            this._currentHash = filesHash;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(intervalSecond));
        }

        public void Dispose()
        {
            try
            {
                Timer?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Breadth-first walk with a queue, yielding lazily; a directory whose listing fails is
        /// written to the error output and skipped instead of ending the walk. The path parameter
        /// is reused for the directory being visited.
        /// </summary>
        public IEnumerable<string> GetFiles(string path)
        {
            Queue<string> queue = new Queue<string>();
            queue.Enqueue(path);
            while (queue.Count > 0)
            {
                path = queue.Dequeue();
                try
                {
                    foreach (string subDir in Directory.GetDirectories(path))
                    {
                        queue.Enqueue(subDir);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                string[] files = null;
                try
                {
                    files = Directory.GetFiles(path);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        yield return files[i];
                    }
                }
            }
        }
    }
}
