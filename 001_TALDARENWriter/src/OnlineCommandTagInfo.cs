/*
 * Tag passed to CommandFactory: its command type picks the online read or verify class, and
 * Invalids is handed to the verify command.
 */
namespace TALDAREN.Writer
{
    public class OnlineCommandTagInfo
    {
        public OnlineCommandType CommandType
        {
            get;
            private set;
        }

        public OnlineCommandTagInfo(OnlineCommandType commandType, McuSeriesType mcuSeriesType)
        {
            this.CommandType = commandType;
            Invalids = new InvalidData(mcuSeriesType, DataType.Rom);
        }
        public InvalidData Invalids;
    }
}
