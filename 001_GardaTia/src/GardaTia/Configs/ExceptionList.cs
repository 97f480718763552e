using Newtonsoft.Json;
using System.Collections.Generic;

namespace GardaTia.Configs
{
    public class ExceptionList
    {
        private const RETURN_CODE ConfigCallbackCode = (RETURN_CODE)47;

        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }

        [JsonProperty("number_of_records", NullValueHandling = NullValueHandling.Ignore)]
        public string NumberOfRecords { get; set; }

        [JsonProperty("record_size", NullValueHandling = NullValueHandling.Ignore)]
        public string RecordSize { get; set; }

        [JsonProperty("exception_data", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> ExceptionData { get; set; }

        public ExceptionList GetExceptionList(string ident)
        {
            // Create a new ExceptionList instance
            ExceptionList exceptionList = new ExceptionList();

            // Retrieve the exemption log status
            var exemptionLogStatus = exceptionList.GetExemptionLogStatus(ident);

            // Parse the exemption log status if available
            if (exemptionLogStatus != null && exemptionLogStatus.Length > 0)
            {
                exceptionList.Version = exemptionLogStatus.Substring(0, 8);
                exceptionList.NumberOfRecords = exemptionLogStatus.Substring(8, 8);
                exceptionList.RecordSize = exemptionLogStatus.Substring(16, 8);
            }

            // Retrieve the exception list and assign it
            exceptionList.ExceptionData = exceptionList.RetrieveExceptionList(ident);

            // Return the populated ExceptionList object
            return exceptionList;
        }


        public string GetExemptionLogStatus(string ident)
        {
            // Create a byte array to hold the exemption log status
            var exemptionLogStatus = new byte[0];
            // Call the device function to get the exemption log status
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE returnCode = IDT_Device.SharedController.emv_getExemptionLogStatus(ref exemptionLogStatus, ident);

            if (returnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Convert the byte array to a hexadecimal string

                string exemptionLogStatusHex = Common.getHexStringFromBytes(exemptionLogStatus);
                // Log the success message
                IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Get Exemption Log Status", ConfigCallbackCode);
                // Return the exemption log status as a hexadecimal string
                return exemptionLogStatusHex;
            }

            // Log an error if the operation fails
            Error.PrintError(ident, "Get Exemption Log Status", returnCode);
            return null;
        }


        public List<string> RetrieveExceptionList(string ident)
        {
            // Initialize a list to hold the exceptions
            List<string> exceptions = new List<string>();

            // Create a byte array to hold the raw exception list
            byte[] exceptionListBytes = null;
            Profile.getComm(ident).bypassCheck = true;
            // Retrieve the exception list from the device
            RETURN_CODE returnCode = IDT_Device.SharedController.emv_retrieveExceptionList(ref exceptionListBytes, ident);

            if (returnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Check if the byte array has content
                if (exceptionListBytes != null && exceptionListBytes.Length > 0)
                {
                    // Parse and convert each 12-byte chunk into a hexadecimal string
                    for (int i = 0; i < exceptionListBytes.Length; i += 12)
                    {
                        byte[] chunk = new byte[]
                        {
                        exceptionListBytes[i], exceptionListBytes[i + 1], exceptionListBytes[i + 2],
                        exceptionListBytes[i + 3], exceptionListBytes[i + 4], exceptionListBytes[i + 5],
                        exceptionListBytes[i + 6], exceptionListBytes[i + 7], exceptionListBytes[i + 8],
                        exceptionListBytes[i + 9], exceptionListBytes[i + 10], exceptionListBytes[i + 11]
                        };

                        // Convert the chunk to a hexadecimal string and add to the list
                        string hexExceptionLog = Common.getHexStringFromBytes(chunk);
                        exceptions.Add(hexExceptionLog);
                    }


                    // Log the success message
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Get Exception List", ConfigCallbackCode);
                }
            }
            else
            {
                // Log an error if the operation fails
                Error.PrintError(ident, "Get Exception List", returnCode);
            }

            // Return the list of exceptions
            return exceptions;
        }


    }
}
