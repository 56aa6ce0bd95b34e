/*
 * Holds the displayed state of each configuration group as ConfigDataProcessor builds it. This
 * covers the radio choices with their current and default selection, the checkbox states, the
 * text-box bytes and, for boot-area groups, the sizes of the chosen option.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TALDAREN.Writer
{
    [Serializable]
    public class CurrentConfigData
    {
        public string CfgId;
        public string Describe;
        public bool ValidBootArea;
        /// <summary>
        /// -1 means no size has been taken or no radio option has been selected yet.
        /// </summary>
        public int RomDifSize = -1;
        public int BootRomSize = -1;
        public int SelRadioAttrIndex = -1;
        public int DefRadioAttrIndex = -1;
        public List<string> RadioAttrList = new List<string>();
        public List<CurrentCheckAttr> CheckAttrList = new List<CurrentCheckAttr>();
        public CurrentTextBox TextBoxData = new CurrentTextBox();
    }

    [Serializable]
    public class CurrentCheckAttr
    {
        public string Name;
        public bool Checked;
        public bool DefChecked;
    }

    [Serializable]
    public class CurrentTextBox
    {
        public int CfgOffset = 0;
        /// <summary>
        /// Bytes are kept in data order; saving writes them last to first as one hex number.
        /// </summary>
        public List<byte> TextBoxDataList = new List<byte>();
    }
}
