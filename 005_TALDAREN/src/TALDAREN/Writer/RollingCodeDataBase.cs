/*
 * Holds the rolling code settings: byte addresses, one list of bytes per round, and a step,
 * position and enable flag. The default constructor creates DataCapability rounds of four zero
 * bytes, plus addresses 3, 2, 1, 0. SetData replaces addresses and rounds from space-separated hex
 * text, reversing the order so that the last text item (the LSB) comes first in each list. Clone
 * deep-copies both lists.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    [Serializable]
    public class RollingCodeDataBase
    {
        #region 变量
        private byte _step;//步长
        private int _length;//地址长度
        private bool _enable;//使能
        private byte _position;//位置,16bit rolling code && 1st byte
        private List<List<byte>> _datas = new List<List<byte>>();//x轮数据
        private List<int> _address = new List<int>(); 
        private static readonly int AddressItemSize = 3;
        #endregion

        #region 构造函数
        public RollingCodeDataBase()
        {
            _enable = false;
            _length = 4;
            _position = 0;
            _step = 1;
            // Fixed at construction from the global flag. SetData does not update it, so
            // Datas.Count can differ from it afterwards.
            this.DataCapability = 1;
            if (Global.IsEnable4RollData)
            {
                this.DataCapability = 4;
            }
            for (int i = 0; i < DataCapability; i++)
            {
                List<byte> datas=new List<byte>();
                for (int j = 0; j < _length; j++)
                {
                    datas.Add(0x00);
                }
                _datas.Add(datas);
            }
            // Descending order matches the reversed order that SetData produces: with length 4 the
            // result is [3, 2, 1, 0].
            for (int i = _length - 1; i >= 0; i--)
            {
                _address.Add(i);
            }

        }
        #endregion

        #region 属性
        /// <summary>
        /// 获取轮数
        /// </summary>
        public byte DataCapability { get; private set; }
        /// <summary>
        /// 获取或设置数据
        /// </summary>
        public List<List<byte>> Datas
        {
            get { return _datas; }
            // Stores the caller's list reference, so later changes to it by the caller show up
            // here.
            set { _datas = value; }
        }
        /// <summary>
        /// 获取或设置数据地址(地址顺序按写入ISP的排列方式写)
        /// </summary>
        public List<int> Address
        {
            get { return _address; }
            set { _address = value; }
        }
        /// <summary>
        /// 获取或设置步长
        /// </summary>
        public byte Step
        {
            get { return _step; }
            set { _step = value; }
        }
        /// <summary>
        /// 获取或设置地址长度
        /// </summary>
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }
        /// <summary>
        /// 获取或设置是否使能
        /// </summary>
        public bool Enable
        {
            get { return _enable; }
            set { _enable = value; }
        }
        /// <summary>
        /// 获取或设置16bit rolling code
        /// </summary>
        public byte Position
        {
            get { return _position; }
            set { _position = value; }
        }
        #endregion

        #region 方法
        /// <summary>
        /// MemberwiseClone copies the scalar fields; both lists are rebuilt so that edits on the
        /// clone leave the original unchanged. Null inner rounds stay null.
        /// </summary>
        public object Clone()
        {
            RollingCodeDataBase clone = (RollingCodeDataBase)this.MemberwiseClone();
            if (_datas != null)
            {
                clone._datas = new List<List<byte>>();
                foreach (List<byte> roundData in _datas)
                {
                    clone._datas.Add(roundData == null ? null : new List<byte>(roundData));
                }
            }
            if (_address != null)
            {
                clone._address = new List<int>(_address);
            }
            return clone;
        }
        /// <summary>
        /// 设置数据(地址顺序同ISP工具，最后一个地址为LSB)
        /// </summary>
        /// <param name="addresses"></param>
        /// <param name="datas"></param>
        /// <param name="step"></param>
        /// <param name="position"></param>
        /// <param name="enable"></param>
        public void SetData(string addresses,List<string> datas,byte step,byte position,bool enable)
        {
            _step = step;
            _position = position;
            _enable = enable;
            string[] addrArray = null;
            // Trim removes only the outer spaces. A double space inside the text yields an empty
            // item, and hex conversion of an empty item throws.
            addresses = addresses.Trim();
            addrArray = addresses.Split(' ');
            // The length comes from the address count; the rounds are not checked against it.
            _length = addrArray.Length;
            _address.Clear();
            for (int i = addrArray.Length - 1; i >= 0; i--)
            {
                // For example, "0010 0011" becomes [0x11, 0x10] with length 2.
                _address.Add(Convert.ToInt32(addrArray[i],16));
            }

            _datas.Clear();
            for (int j = 0; j < datas.Count; j++)
            {
                addrArray = null;
                // Data strings are not trimmed, so a trailing space also produces an empty item
                // that fails to parse. For example, "12 34" becomes [0x34, 0x12].
                addrArray = datas[j].Split(' ');
                List<byte> list4RoundData = new List<byte>();
                for (int i = addrArray.Length - 1; i >= 0; i--)
                {
                    list4RoundData.Add(Convert.ToByte(addrArray[i], 16));
                }
                _datas.Add(list4RoundData);
            }
            
        }
   
        #endregion
    }
}
