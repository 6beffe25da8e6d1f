/*
 * RunAsync queues Run on the thread pool and returns at once.
 */
using System.Threading;


namespace Velvotro
{
	public abstract class Job
	{
		public abstract void Run();


		public void RunAsync()
		{
			ThreadPool.QueueUserWorkItem((job) => { Run(); }, this);
		}
	}
}
