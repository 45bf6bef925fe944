/*
 * Configures the ASP.NET Core pipeline for the web host. It registers an EF Core context for
 * tokens backed by an in-memory database named Token, and enables MVC with endpoint routing turned
 * off so the classic UseMvc routing works. It adds HSTS outside Development and installs the JSON
 * error handler ahead of MVC, so exceptions thrown by controllers reach it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WSIG.Models;
using Extensions.GlobalErrorHandling;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace WSIG
{
    public class Startup
    {
        public Startup(IConfiguration configuration, ILogger<Startup> logger)
        {
            _Configuration = configuration;
            _Logger = logger;
        }

        public IConfiguration _Configuration { get; }
        
        public ILogger _Logger { get; set; }

        public void ConfigureServices(IServiceCollection services)
        {
            // In-memory data lives only as long as the process, so stored tokens are lost on each
            // restart.
            services.AddDbContext<TokenContext>(opt => opt.UseInMemoryDatabase("Token"),
                ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            services.AddMvc(options => options.EnableEndpointRouting = false).SetCompatibilityVersion(Microsoft.AspNetCore.Mvc.CompatibilityVersion.Version_2_2);
        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseHsts();
            }
            app.ConfigureExceptionHandler();

            app.UseMvc();
        }
    }
}
