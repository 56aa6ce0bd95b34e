namespace TALDAREN.Writer
{
    /// <summary>
    /// 使能状态的显示文字
    /// </summary>
    public static class State
    {
        public const string Enabled = "使能", Disabled = "禁止";
    }
}
