/*
 * Installs a handler for unhandled request exceptions. The ASP.NET Core exception handler
 * middleware re-runs the failed request through a terminal delegate that sets status 500 and a
 * JSON content type, logs the caught exception through Serilog, and writes an ErrorDetails object
 * serialized as JSON with a fixed message, so the exception text is not sent to the client.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Diagnostics;
using Serilog;
using WSIG.Models;

namespace Extensions.GlobalErrorHandling
{
    public static class ExceptionMiddlewareExtensions
    {
        public static void ConfigureExceptionHandler(this IApplicationBuilder app)
        {
            app.UseExceptionHandler(appError =>
            {
                appError.Run(async context =>
                {
                    context.Response.StatusCode = 500;
                    context.Response.ContentType = "application/json";
                    var contextFeature = context.Features.Get<IExceptionHandlerFeature>();
                    // Without the feature the response is a 500 with an empty body.
                    if(contextFeature != null)
                    {
                        Log.Logger.Error(String.Format("{0}", contextFeature.Error));
                        await context.Response.WriteAsync(new ErrorDetails
                        {
                            StatusCode = context.Response.StatusCode,
                            Message = "Internal Server Error."
                        }.ToString());
                    }
                });
            });
        }
    }
}
