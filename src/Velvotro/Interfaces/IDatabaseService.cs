/*
 * WCF contract: a one-way notice that a database sync finished, and Ping returning a DateTime.
 */
using System.ServiceModel;
using System;

namespace Velvotro.Interfaces
{
	[ServiceContract]
	public interface IDatabaseService
	{
		[OperationContract(IsOneWay = true)]
		void HandleDatabaseSynced(DateTime syncDate, int completedChangesCount);

		[OperationContract]
		DateTime Ping ();
	}

}
