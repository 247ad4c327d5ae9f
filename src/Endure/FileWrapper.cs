/*
 * Forwards text reads and writes to System.IO.File through virtual methods, so another
 * implementation can be substituted.
 */
using System;
using System.IO;

namespace Endure
{
    public class FileWrapper
    {
        public virtual string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public virtual void WriteAllText(String path, String text)
        {
            File.WriteAllText(path, text);
        }
    }
}
