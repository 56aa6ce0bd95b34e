using System;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Event arguments pairing a file name with an IFileDataProcessor.
    /// </summary>
    public class FileEventArgs : EventArgs
    {
        public String FileName { get; set;}
        public IFileDataProcessor FileDataProcessor { get; set; }
    }
}
