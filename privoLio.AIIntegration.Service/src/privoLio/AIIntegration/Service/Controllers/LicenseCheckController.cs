/*
 * Exposes a POST endpoint that turns a licence check into an API response. A blank licence gives
 * bad parameters and a demo licence passes at once. Otherwise IAuth.IsAllowedAsync decides.
 */
using Microsoft.AspNetCore.Mvc;

namespace privoLio.AIIntegration.Service.Controllers
{
    public class LicenseCheckInput
    {
        public string License { get; set; }
    }

    [Route("[controller]")]
    [ApiController]
    public class LicenseCheckController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        private readonly IAuth _auth;

        public LicenseCheckController(IAuth auth)
        {
            _auth = auth;
        }

        [HttpPost]
        public async Task<ActionResult<bool>> VelmetorServiceAvailable(LicenseCheckInput licenseCheckInput)
        {
            if (string.IsNullOrEmpty(licenseCheckInput.License))
            {
                return ApiResponse.BadParams();
            }

            if (_auth.IsDemo(licenseCheckInput.License))
            {
                return ApiResponse.Success(true);
            }

            RemoteApiResult<bool> result = await _auth.IsAllowedAsync(licenseCheckInput.License);

            // A refused licence still arrives here with Success true and is answered as success
            // carrying false.
            if (result.Success)
            {
                bool value = result.Value;
                return ApiResponse.Success(value);
            }

            // Reached only when the remote call failed, not when the licence was refused.
            return ApiResponse.RemoteOffline();
        }
    }
}
