/*
 * WCF contract with one-way Sync and Exit commands; the caller waits for no reply.
 */
using System.ServiceModel;

namespace Velvotro.Interfaces
{
	[ServiceContract]
	public interface IDatabaseSyncService
	{
		[OperationContract(IsOneWay = true)]
		void Sync();
		[OperationContract(IsOneWay = true)]
		void Exit();
	}
}
