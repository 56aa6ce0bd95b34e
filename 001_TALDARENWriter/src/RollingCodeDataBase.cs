/*
 * Holds one rolling-code setting: address list, data bytes, step, position and enable flag. By
 * default it has four zero data bytes and the addresses 3, 2, 1, 0. SetData parses space-separated
 * hex strings and stores both lists in reverse order. Clone gives the copy its own lists.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    [Serializable]
    public class RollingCodeDataBase
    {
        public RollingCodeDataBase()
        {
            _enable = false;
            _length = 4;
            _position = 0;
            _step = 1;

            for (int i = 0; i < _length; i++)
            {
                _datas.Add(0);
            }
            // Addresses are filled in descending order, giving 3, 2, 1, 0 for the default length
            // of 4.
            for (int j = _length - 1; j >= 0; j--)
            {
                _address.Add(j);
            }
        }

        private List<byte> _datas = new List<byte>();
        public List<byte> Datas
        {
            get { return _datas; }
            set { _datas = value; }
        }

        private List<int> _address = new List<int>();
        public List<int> Address
        {
            get { return _address; }
            set { _address = value; }
        }

        private byte _step;
        public byte Step
        {
            get { return _step; }
            set { _step = value; }
        }

        private int _length;
        public int Length
        {
            // Reading Length gives the data count. A value that is set only lands in _length.
            get { return _datas.Count; }
            set { _length = value; }
        }

        private bool _enable;
        public bool Enable
        {
            get { return _enable; }
            set { _enable = value; }
        }

        private byte _position;
        public byte Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public object Clone()
        {
            // The lists are replaced with new copies, so editing the clone's lists leaves this
            // object unchanged.
            RollingCodeDataBase copy = (RollingCodeDataBase)this.MemberwiseClone();
            copy._datas = (_datas == null) ? null : new List<byte>(_datas);
            copy._address = (_address == null) ? null : new List<int>(_address);
            return copy;
        }

        private static readonly int AddressItemSize = 3;

        public void SetData(string addresses, string datas, byte step, byte position, bool enable)
        {
            _step = step;
            _position = position;
            _enable = enable;
            string[] dataItems = null;

            addresses = addresses.Trim();
            // Items are split on single spaces and read as hex. "10 20 30" gives Address 0x30,
            // 0x20, 0x10.
            dataItems = addresses.Split(' ');
            _length = dataItems.Length;
            _address.Clear();

            for (int i = dataItems.Length - 1; i >= 0; i--)
            {
                _address.Add(Convert.ToInt32(dataItems[i], 16));
            }

            dataItems = null;
            datas = datas.Trim();
            dataItems = datas.Split(' ');
            _datas.Clear();

            // Data bytes are also stored reversed. "01 A2" gives 0xA2, 0x01.
            for (int i = dataItems.Length - 1; i >= 0; i--)
            {
                _datas.Add(Convert.ToByte(dataItems[i], 16));
            }
        }
    }
}
