/*
 * Holds the IsDelAll flag, a configuration index that starts at -1, and a list of per-attribute
 * state values.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    [Serializable]
    public class InheritChangeInfo
    {
        public bool IsDelAll;
        public int CfgIndex;
        public List<int> AttrStateList;

        #region Constructor

        /// <summary>
        /// AttrStateList stays null with this constructor.
        /// </summary>
        public InheritChangeInfo()
        {
            IsDelAll = true;
            CfgIndex = -1;
        }

        public InheritChangeInfo(int attrSize)
        {

            IsDelAll = true;
            CfgIndex = -1;
            AttrStateList = new List<int>(attrSize);
            // Each of the attrSize entries starts as 1.
            for (int i = 0; i < attrSize; i++)
            {
                AttrStateList.Add(1);
            }
        }

        #endregion

    }
}
