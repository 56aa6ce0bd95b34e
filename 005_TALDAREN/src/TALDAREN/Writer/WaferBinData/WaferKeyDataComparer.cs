/*
 * Orders wafer keys by ascending series ID, then by ascending CRC16 when the IDs match;
 * WaferBinFileLoader uses it to sort its key list.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Writer.WaferBinData
{
    class WaferKeyDataComparer : IComparer<WaferKeyDataBase>
    {
        public int Compare(WaferKeyDataBase x, WaferKeyDataBase y)
        {
            if (x.SeriesId != y.SeriesId)
            {
                return x.SeriesId.CompareTo(y.SeriesId);
            }
            else
            {
                return x.CRC16.CompareTo(y.CRC16);
            }
        }
    }
}
