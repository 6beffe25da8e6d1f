using System;

/// <summary>
/// Assembly metadata shared through these constants.
/// </summary>
public static class Icons8Assembly
{
	public const string MajorVersion = "5.7.1.8";

	public const string BuildVersion = "5.7.1.8";

	public const string Product = "Velvotro";

	/// <summary>
	/// Version and its siblings are compile-time constants, so they are baked into any assembly
	/// that references them.
	/// </summary>
	public const string Version = "5.7.1.8";

	public const string VersionName = "";

	public const string Copyright = "Copyright © Velvotro 2017";

	public const string Trademark = "Velvotro";

	public const string Company = "Velvotro LLC";
}
