/*
 * Answers GET on this controller's route with a fixed version string.
 */
using System.Web.Http;

namespace PinPadBridgeService
{
    public class PinTestController : ApiController
    {
        [HttpGet]
        public string Get()
        {
            return "Running Service 1.0.1.0";
        }
    }
}
