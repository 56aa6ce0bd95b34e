using System;
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Links a data source and configuration ID to the byte offsets that the entry occupies.
    /// </summary>
    public class DataPosition
    {
        /// <summary>
        /// 数据源类型
        /// </summary>
        public ConfigDataSourceType source { get; set; }

        /// <summary>
        /// 字节对应的配置ID
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 字节偏移
        /// </summary>
        public List<byte> Offsets = new List<byte>();
    }
}
