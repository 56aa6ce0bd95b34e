namespace TALDAREN.Writer
{
    /// <summary>
    /// 配置表列表显示datagridview可写列数据枚举类型
    /// </summary>
    public enum ConfigAttrDispType
    {
        /// <summary>
        /// <input type="checkbox" name="Checkbox Name" value="Checkbox Value" />
        /// </summary>
        CheckBox,

        /// <summary>
        /// <input type="radio" name="Radio Button Name" Value="Radio.Value1" />
        /// </summary>
        RadioButton,

        /// <summary>
        /// <input type="text" name="Text Name" Value="Text Value1" />
        /// </summary>
        TextBox,

        /// <summary>
        /// 未定义
        /// </summary>
        UnknownDispType
    }
}
