namespace TALDAREN.Writer
{
}
