/*
 * Pairs an index with a list of byte offsets.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    public class DataPosition
    {
        public int Index { get; set; }
        public List<byte> Offsets = new List<byte>();
    }
}
