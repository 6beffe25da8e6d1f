#pragma warning disable 1587
/// <summary>
/// this file contains export types used by any other prog
/// </summary>
#pragma warning restore 1587


namespace Velvotro.Interfaces
{
    public enum ExportType
    {
        Png,
        Svg,
        Eps,
        Pdf,
        Ico
    }
}
