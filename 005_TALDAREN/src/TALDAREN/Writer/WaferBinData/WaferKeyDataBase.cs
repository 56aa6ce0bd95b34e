/*
 * Holds the sort key for one wafer record: its series ID, its CRC16 and the record's position in
 * the file.
 */
namespace TALDAREN.Writer.WaferBinData
{
    public class WaferKeyDataBase
    {
        public ushort SeriesId
        {
            get;
            set;
        }
        public ushort CRC16
        {
            get;
            set;
        }
        public byte FileIndex
        {
            get;
            set;
        }

        public WaferKeyDataBase()
        {
        }
    }
}
