// Stand-in for the DigitalPersona U.are.U SDK (DPUruNet.dll): only ReaderCollection.GetReaders.
// The fingerprint readers attached are listed in DPUruNetReaders.txt beside the program
// (one reader name a line); no file means no readers.
using System.Collections.Generic;
using System.IO;

namespace DPUruNet
{
    public class Reader
    {
        public string Name;
    }

    public class ReaderCollection : List<Reader>
    {
        public static ReaderCollection GetReaders()
        {
            ReaderCollection readers = new ReaderCollection();
            if (File.Exists("DPUruNetReaders.txt"))
                foreach (string line in File.ReadAllLines("DPUruNetReaders.txt"))
                    if (line.Trim().Length > 0) readers.Add(new Reader { Name = line.Trim() });
            return readers;
        }
    }
}
