/*
 * Runs a built web host as a Windows service wrapped in CustomWebHostService; ServiceBase.Run
 * blocks until the service stops.
 */
using System.ServiceProcess;
using Microsoft.AspNetCore.Hosting;

namespace Extensions.WebHostService
{
    public static class WebHostServiceExtensions
    {
        public static void RunAsCustomService(this IWebHost host)
        {
            var webHostService = new WSIG.CustomWebHostService(host);
            ServiceBase.Run(webHostService);
        }
    }
}
