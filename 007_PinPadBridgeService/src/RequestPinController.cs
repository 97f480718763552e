/*
 * Handles POSTs whose body is a PAN string: each request makes a new PinPad, requests a PIN, logs
 * the message and status, and returns the result.
 */
using System;
using System.Web.Http;
using EFT.PinPad;
using log4net;

namespace PinPadBridgeService
{
    public class RequestPinController : ApiController
    {
        private readonly ILog log;
        
        public RequestPinController()
        {
            log = LogManager.GetLogger(this.GetType());
        }
        [HttpPost]
        public PinPadResult Post([FromBody] string panNumber)
        {
            log.Debug("Requesting PIN");
            try
            {
                PinPad pinPad = new PinPad();
                log.Debug("Created new PinPad Object");
                // Result blocks the request thread until the task ends, and a faulted task throws
                // AggregateException, which is caught below.
                PinPadResult result = pinPad.RequestPIN(panNumber, 30).Result;
                log.Debug(result.Message);
                log.Debug(result.Status);
                return result;
            }
            catch (Exception e)
            {
                // Logs only the outer exception's message, so when the task faults the inner
                // exception's details are not logged.
                log.Error("Error requesting pin. " + e.Message);
                // Any failure still returns a PinPadResult, with Status 1 and a generic message.
                return new PinPadResult { Message="Error with PinPad Operation", Status=1 };
            }
        }
    }
}
