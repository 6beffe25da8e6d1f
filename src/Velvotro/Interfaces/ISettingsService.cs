/*
 * Contract for user settings read and written as properties and persisted by Save; recent colors
 * are held as one JSON string.
 */
namespace Velvotro.Interfaces
{
	public interface ISettingsService
	{
		string AppId { get; set; }

		bool AutoRun { get; set; }

		bool ShowInTaskbar { get; set; }

		bool EnableSynchronization { get; set; }

		bool AllwaysOnTop { get; set; }

		bool SimplifiedSvg { get; set; }

		string RecentColorsJson { get; set; }

		string LastChoosenColor { get; set; }

		void Save();
	}
}
