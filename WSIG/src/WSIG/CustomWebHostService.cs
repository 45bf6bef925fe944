/*
 * Wraps the web host in a Windows service host whose starting, started and stopping callbacks each
 * write an information line to the Serilog logger and then hand over to the base WebHostService,
 * which starts or stops the wrapped host.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Serilog;

namespace WSIG
{
    [DesignerCategory("Code")]
    internal class CustomWebHostService : WebHostService
    {
        public CustomWebHostService(IWebHost host) : base(host)
        {
        }

        protected override void OnStarting(string[] args)
        {
            Log.Logger.Information("OnStarting method called.");
            base.OnStarting(args);
        }

        protected override void OnStarted()
        {
            Log.Logger.Information("OnStarted method called.");
            base.OnStarted();
        }

        protected override void OnStopping()
        {
            Log.Logger.Information("OnStopping method called.");
            base.OnStopping();
        }
    }
}
