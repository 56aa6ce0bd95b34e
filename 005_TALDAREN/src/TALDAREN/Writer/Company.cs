namespace TALDAREN.Writer
{
    /// <summary>
    /// Values follow declaration order, MCU 0 and LORRIRIA 1.
    /// </summary>
    public enum Company
    {
        MCU,
        LORRIRIA
    }
}
