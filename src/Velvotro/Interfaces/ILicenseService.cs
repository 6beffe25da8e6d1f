/*
 * Contract for login, registration and logout, exposing the current licence details and hash, and
 * deciding whether a format, size or particular icon may be exported.
 */
namespace Velvotro.Interfaces
{
	public interface ILicenseService
	{
		void Initialize();

		void SendLoginRequest(string email, string password);

		void SendRegisterRequest(string name, string email, string password);
		void Logout();

		UserLicenseInfo UserLicenseInfo { get; }
		string LicenseHash { get; }

		bool CanUseExportType(FormatType exportType, int size);
		bool IsIconExportable(Icon icon, FormatType exportType, int size);
	}
}
