/// <summary>
/// Version, product and company strings held as compile-time constants, so any assembly that
/// references them gets their values copied in when it is compiled.
/// </summary>
public static class Icons8Assembly
{
    public const string Version = "5.5.0.3";
    public const string MajorVersion = "5.5.0.3";
    public const string BuildVersion = "5.5.0.3";
    public const string VersionName = "";
    public const string Product = "Velvotro";
    public const string Copyright = "Copyright © Velvotro 2016";
    public const string Trademark = "Velvotro";
    public const string Company = "Velvotro LLC";
}
