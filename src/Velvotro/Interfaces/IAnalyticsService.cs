/*
 * Contract for reporting usage: sessions, logins, downloads, searches, recoloring, pricing clicks
 * and attempts to use paid features. It is IDisposable, so whoever owns it disposes it when done.
 * Two overloads build an analytics parameter string, one from an AnalyticsEventType and one from a
 * free operation name.
 */
using System;

namespace Velvotro.Interfaces {
	public interface IAnalyticsService : IDisposable
	{
		void SendIdentity();
		void SessionStarted();
		void SessionEnded();
		void UserLoggedIn();
		void UserLoggedOut();
		void DownloadedIcon (string format, int size, PlatformType platform, string downloadType);
		void DownloadedCollection (string format, int size, int iconsCount, string downloadType);
		void AttemptedToUsePaidFeature (string function, string message);
		void ClickedCheckPricing();
		void Recolored (string color);
		void Searched (string query, int resultsCount);
		void ViewedProductCategory (PlatformType platform, string category);
		string GetAnalyticsParameters (AnalyticsEventType type);
		string GetAnalyticsParameters (string operation);
	}
}
