/*
 * Keeps only one copy of the program running, using a named mutex and a WCF named-pipe service.
 * The first process takes the mutex and hosts a service whose call shows that process's main
 * window. Later processes connect as clients, send that call, and report that they should not
 * continue. Init returns true only for the first instance. Dispose releases the mutex and closes
 * the host or client.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Velvotro.Interfaces;
using NLog;

namespace Velvotro
{
    internal sealed class SingleInstanceHelper : IDisposable
    {
        #region Private

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private Mutex _instanceMutex;
        private bool _isSingleInstance;
        private SingleInstanceService _singleInstanceService;
        private SingleInstanceServiceClient _singleInstanceServiceClient;

        #endregion

        public bool Init()
        {
            // _isSingleInstance is true only when this call created the mutex. In that case this
            // thread also owns it, because initiallyOwned is true.
            _instanceMutex = new Mutex(true, "Velvotro.Mutex", out _isSingleInstance);
            if (_isSingleInstance)
            {
                try
                {
                    _singleInstanceService = new SingleInstanceService();
                    return true;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to start single instance service");
                    // Still returns true because the mutex alone makes this the first instance.
                    // Later copies then fail to signal, log the failure, and return false.
                    return true;
                }
            }
            try
            {
                _singleInstanceServiceClient = new SingleInstanceServiceClient();
                _singleInstanceServiceClient.SendSignalToFirstInstance();
                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to send signal to the first instance");
                return false;
            }
        }

        public void Dispose()
        {
            try
            {
                // Only the first instance owns the mutex. ReleaseMutex must run on the same thread
                // that called Init.
                if (_isSingleInstance)
                    _instanceMutex.ReleaseMutex();
                _instanceMutex.Dispose();
                _singleInstanceService?.Dispose();
                _singleInstanceServiceClient?.Abort();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to dispose single instance helper");
            }
        }

        /// <summary>
        /// Single instance mode is required because the host is given this already-built object as
        /// its service instance.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private sealed class SingleInstanceService : ISingleInstanceService, IDisposable
        {
            private readonly System.ServiceModel.ServiceHost _host;

            public SingleInstanceService()
            {
                _host = new System.ServiceModel.ServiceHost(
                    this, new Uri("net.pipe://localhost/Velvotro.SingleInstanceService"));
                _host.Open();
            }

            public void SendSignalToFirstInstance()
            {
                // Does nothing when Application.Current or its MainWindow is still null.
                System.Windows.Application.Current?.MainWindow?.Show();
            }

            public void Dispose()
            {
                _host.Abort();
            }
        }

        /// <summary>
        /// Uses the same pipe address as the host. The connection to the first instance is made
        /// when SendSignalToFirstInstance calls through Channel.
        /// </summary>
        private sealed class SingleInstanceServiceClient : ClientBase<ISingleInstanceService>
        {
            public SingleInstanceServiceClient()
                : base(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/Velvotro.SingleInstanceService"))
            {
            }

            public void SendSignalToFirstInstance()
            {
                Channel.SendSignalToFirstInstance();
            }
        }
    }
}
