using System;

namespace TALDAREN.Writer
{
    /// <summary>
    /// form data struct 表单控件属性及相关值
    /// </summary>
    public struct QureyResult
    {
        /// <summary>
        /// Row and column locate the control property in the form grid.
        /// </summary>
        public int nRow; //控件属性所在行 
        public int nColumn;//控件属性所在列
        public int nIndex;//行列值
        /// <summary>
        /// Points to the result value; its type depends on the queried property.
        /// </summary>
        public IntPtr pResult; //具体结果值
    }
}
