/*
 * Answers a GET on the Version route with the executing assembly's version, turned into its dotted
 * string form by Version.ToString and wrapped in a VersionInfo.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using privoLio.AIIntegration.Shared;

namespace privoLio.AIIntegration.Service.Controllers
{
    /// <inheritdoc cref="ControllerBase" />
    [Route("[controller]")]
    [ApiController]
    public class VersionController : ControllerBase
    {
        [HttpGet]
        public ActionResult<VersionInfo> GetVersions()
        {
            return new VersionInfo
            {
                Version = Assembly.GetExecutingAssembly().GetName().Version!.ToString()
            };
        }
    }
}
