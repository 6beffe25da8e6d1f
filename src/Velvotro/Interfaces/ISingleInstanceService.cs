/*
 * WCF contract with a single one-way call that signals the first running instance.
 */
using System.ServiceModel;


namespace Velvotro.Interfaces
{
	[ServiceContract]
	public interface ISingleInstanceService
	{
		[OperationContract(IsOneWay = true)]
		void SendSignalToFirstInstance();
	}
}
