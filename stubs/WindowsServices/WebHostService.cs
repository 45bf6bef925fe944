// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices, which is not served: a ServiceBase that
// starts the web host when the Windows service starts and stops it when the service stops, with the
// members WSIG's CustomWebHostService overrides. Service mode is Windows-only; --console does not use it.
using System.ServiceProcess;

namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public class WebHostService : ServiceBase
    {
        private readonly IWebHost _host;

        public WebHostService(IWebHost host)
        {
            _host = host;
        }

        protected sealed override void OnStart(string[] args)
        {
            OnStarting(args);
            _host.Start();
            OnStarted();
        }

        protected sealed override void OnStop()
        {
            OnStopping();
            _host.StopAsync().GetAwaiter().GetResult();
            _host.Dispose();
            OnStopped();
        }

        protected virtual void OnStarting(string[] args) { }

        protected virtual void OnStarted() { }

        protected virtual void OnStopping() { }

        protected virtual void OnStopped() { }
    }
}
