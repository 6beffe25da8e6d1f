/*
 * Contract for starting the icon service, switching synchronization and reading the last sync
 * time.
 */
using System;

namespace Velvotro.Interfaces
{
	public interface IIconsService
	{
		void Initialize();
		DateTime LastSyncDate { get; }
		void EnableSynchronization(bool on);
	}

}
