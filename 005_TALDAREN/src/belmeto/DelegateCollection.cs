/*
 * Static events serve as an application-wide notice board: code raises progress, configuration,
 * ROM-data and display changes through the On… methods, and whatever has subscribed reacts. Each
 * On… method checks for a subscriber first, so raising an event with nobody attached does nothing.
 * Handlers run synchronously on the caller's thread, and because the events are static a
 * subscriber stays attached until it unsubscribes.
 */
using System.Collections.Generic;
namespace belmeto
{
    public class DelegateCollection
    {
        public delegate void SetProcessBarHandler(int value);
        public static event SetProcessBarHandler SetProcessBar;

        public delegate void SetProcessBarMaxHandler(int value);
        public static event SetProcessBarMaxHandler SetProcessBarMax;

        public delegate void ConfigDatasChangedHandler();
        public static event ConfigDatasChangedHandler ConfigDatasChanged;

        public delegate void RomDataChangedHandler();
        public static event RomDataChangedHandler RomDataChanged;

        public delegate void LoadHexByteProviderHandler(DataType dataType);
        public static event LoadHexByteProviderHandler LoadHexByteProvider;

        /// <summary>
        /// Passes a list of positions together with the DataType they refer to, so one handler can
        /// serve several data areas.
        /// </summary>
        public delegate void MarkInvalidDataHandler(List<long> poses, DataType dataType);
        public static event MarkInvalidDataHandler MarkInvalidData;
        public static void OnMarkInvalidData(List<long> poses, DataType dataType)
        {
            if (MarkInvalidData != null)
            {
                MarkInvalidData(poses, dataType);
            }
        }
        public static void OnLoadHexByteProvider(DataType dataType)
        {
            if (LoadHexByteProvider != null)
            {
                LoadHexByteProvider(dataType);
            }
        }

        public static void OnRomDataChanged()
        {
            if (RomDataChanged != null)
            {
                RomDataChanged();
            }
        }


        public static void OnSetProcessBar(int value)
        {
            if (SetProcessBar != null)
            {
                SetProcessBar(value);
            }
        }
        public static void OnSetProcessBarMax(int value)
        {
            if (SetProcessBarMax != null)
            {
                SetProcessBarMax(value);
            }
        }

        public static void OnConfigDatasChanged()
        {
            if (ConfigDatasChanged != null)
            {
                ConfigDatasChanged();
            }
        }
    }
}
