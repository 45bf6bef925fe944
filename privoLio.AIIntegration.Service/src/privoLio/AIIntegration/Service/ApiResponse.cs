/*
 * Builds the MVC action results that endpoints return, pairing each HTTP status with an
 * ApiResultData body. The ResponseStatus in that body names the outcome, so clients can tell apart
 * cases that share a status code. Variants that carry a payload use the generic ApiResultData<T>.
 */
using privoLio.AIIntegration.Shared;

using Microsoft.AspNetCore.Mvc;

namespace privoLio.AIIntegration.Service
{
    public static class ApiResponse
    {
        public static ActionResult Success()
        {
            return new OkObjectResult(new ApiResultData(ResponseStatus.Ok));
        }

        public static ActionResult Success<T>(T returnValue)
        {
            return new OkObjectResult(new ApiResultData<T>(ResponseStatus.Ok, returnValue));
        }

        public static ActionResult NotFound()
        {
            return new NotFoundObjectResult(new ApiResultData(ResponseStatus.NotFound));
        }

        public static ActionResult AlreadyExists<T>(T existentItem)
        {
            // Answers 409 Conflict and returns the existing item in the body.
            return new ConflictObjectResult(new ApiResultData<T>(ResponseStatus.AlreadyExists, existentItem));
        }

        public static ActionResult BadParams()
        {
            return new BadRequestObjectResult(new ApiResultData(ResponseStatus.BadParams));
        }

        /// <summary>
        /// Also a 400 like BadParams; only the body's ResponseStatus separates the two.
        /// </summary>
        public static ActionResult ModelError()
        {
            return new BadRequestObjectResult(new ApiResultData(ResponseStatus.ModelError));
        }

        public static ActionResult Error()
        {
            // A plain ObjectResult with StatusCode set gives a 500. RemoteOffline does the same,
            // so only the body tells them apart.
            return new ObjectResult(new ApiResultData(ResponseStatus.Error))
            {
                StatusCode = 500
            };
        }


        public static ActionResult Unauthorized()
        {
            return new UnauthorizedObjectResult(new ApiResultData(ResponseStatus.Unauthorized));
        }

        public static ActionResult RemoteOffline()
        {
            return new ObjectResult(new ApiResultData(ResponseStatus.RemoteOffline))
            {
                StatusCode = 500
            };
        }
    }
}
