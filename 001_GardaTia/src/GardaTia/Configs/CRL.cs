using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaTia.Configs
{
    public class CRL
    {
        private const RETURN_CODE ConfigCallbackCode = (RETURN_CODE)47;

        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }

        [JsonProperty("number_of_records", NullValueHandling = NullValueHandling.Ignore)]
        public string NumRecords { get; set; }

        [JsonProperty("size_of_records", NullValueHandling = NullValueHandling.Ignore)]
        public string SizeRecords { get; set; }

        [JsonProperty("crl_data", NullValueHandling = NullValueHandling.Ignore)]
        public string CrlData { get; set; }



        public CRL GetCRL(string ident)
        {
            // Attempt to get the communication object; return null if not found
            var comm = Profile.getComm(ident);
            if (comm == null)
                return null;

            var crl = new CRL(); // Create a new CRL instance
            List<string> crlList; // Declare a list to hold the CRL data

            // Check if the device type is VP5300
            if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP5300)
            {
                // Initialize an empty byte array to hold the CRL status
                var crlStatus = Array.Empty<byte>();
                Profile.getComm(ident).bypassCheck = true;

                // Retrieve the CRL status from the device controller
                var status = IDT_Device.SharedController.emv_getCRLStatus(ref crlStatus, ident);

                // Check if the status retrieval was successful
                if (status == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Convert the status byte array to a hex string
                    var hexString = Common.getHexStringFromBytes(crlStatus);

                    // Extract and set the version, number of records, and size of records from the hex string
                    crl.Version = hexString.Substring(0, 8);
                    crl.NumRecords = hexString.Substring(8, 8);
                    crl.SizeRecords = hexString.Substring(16, 8);
                }
                else
                {
                    // Log an error if retrieval failed
                    GardaTia.Error.PrintError(ident, "Get CRL status failed", status);
                }
            }

            // Retrieve the list of CRLs
            crlList = GetCrlList(ident);
            if (crlList != null)
                crl.CrlData = string.Join(",", crlList); // Join the list into a comma-separated string

            return crl; // Return the populated CRL object
        }


        public List<string> GetCrlList(string ident)
        {
            byte[] crlListBytes = null;
            Profile.getComm(ident).bypassCheck = true;
            // Retrieve the CRL list from the device controller
            RETURN_CODE retCode = IDT_Device.SharedController.emv_retrieveCRLList(ref crlListBytes, ident);

            List<string> list = new List<string>();
            // Check if the retrieval was successful
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Check if the byte array is valid
                if (crlListBytes != null && crlListBytes.Length > 0)
                {
                    // Iterate through the byte array in chunks of 9 bytes
                    for (int i = 0; i < crlListBytes.Length; i += 9)
                    {
                        // Convert a 9-byte segment to a hex string and add it to the list
                        string item = Common.getHexStringFromBytes(new byte[]
                        {
                        crlListBytes[i], crlListBytes[i + 1], crlListBytes[i + 2],
                        crlListBytes[i + 3], crlListBytes[i + 4], crlListBytes[i + 5],
                        crlListBytes[i + 6], crlListBytes[i + 7], crlListBytes[i + 8]
                        });
                        list.Add(item);
                    }

                    // Send a success callback with the CRL data
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Get CRL Data", ConfigCallbackCode);

                    // Sort the list in ascending order
                    list.Sort();
                    return list; // Return the list
                }

                // Handle case where no CRLs are found
                Profile.getComm(ident).verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "No CRL found", ConfigCallbackCode);
                return null;
            }

            // Handle specific error code for missing CRLs
            if ((int)retCode == 0x0D60) // NoCrlsFound
            {
                Profile.getComm(ident).verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "No CRL found", ConfigCallbackCode);
                return null;
            }

            // Log a generic error if retrieval failed
            GardaTia.Error.PrintError(ident, "Get CRLs Data failed", retCode);
            return null;
        }

        public void RemoveAllCRLs(string ident)
        {
            Profile.getComm(ident).bypassCheck = true;
            // Attempt to remove all CRLs
            RETURN_CODE retCode = IDT_Device.SharedController.emv_removeAllCRL(ident);

            // Check if the operation succeeded
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Remove all CRLs Successful", ConfigCallbackCode);
                return;
            }

            // Handle specific error code for missing CRLs
            if ((int)retCode == 0x0D60) // NoCrlsFound
            {
                return;
            }

            // Log a generic error if removal failed
            GardaTia.Error.PrintError(ident, "Remove all CRLs failed", retCode);
        }
        public void AddCRLS(CRL crlObj, string ident)
        {
            // Check if CRL data exists and has content
            if (crlObj.CrlData != null && crlObj.CrlData.Length > 0)
            {
                // Split CRL data into a list using ',' as a delimiter
                List<string> crlList = Common.Split(crlObj.CrlData, ',').ToList();
                // Call the function to add CRLs based on the list
                AddCrls(crlList, ident);
            }
        }

        public void AddCrls(List<string> crlList, string ident)
        {

            // Retrieve current CRL list from the device
            byte[] crlListBytes = null;
            Profile.getComm(ident).bypassCheck = true;
            IDT_Device.SharedController.emv_retrieveCRLList(ref crlListBytes, ident);

            // If CRL list exists on device
            if (crlListBytes != null)
            {
                // Convert CRL list to hex string
                string crlListStr = Common.getHexStringFromBytes(crlListBytes);

                // Iterate over the provided CRL list and add CRLs if not already present
                foreach (var crl in crlList)
                {
                    if (!crlListStr.Contains(crl))
                    {
                        // If not found, add it
                        AddCRL(crl, ident);
                    }
                    else
                    {
                        // Log that the CRL already exists and skip adding
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_WARNING}{crl} already exist, skipped", ConfigCallbackCode);
                    }
                }
            }
            else
            {
                // No CRL list found on device, so add all CRLs in the list
                foreach (var crl in crlList)
                {
                    // Call the single CRL add function for each CRL
                    AddCRL(crl, ident);
                }
            }
        }

        public void OverwriteCRLs(CRL crlObj, string ident, bool isVerify = false)
        {
            // Ensure valid CRL data exists and has content
            if (crlObj.CrlData != null && crlObj.CrlData.Length > 0)
            {
                // Split the CRL data by ',' delimiter into a list
                List<string> crlList = Common.Split(crlObj.CrlData, ',').ToList();

                // Call the function to overwrite the CRLs based on the list
                OverwriteCrls(crlList, ident, isVerify);
            }
        }

        public void OverwriteCrls(List<string> crlList, string ident, bool isVerify = false)
        {

            // Iterate through the list of CRLs and overwrite each one
            foreach (var crl in crlList)
            {
                // Call the function to overwrite each CRL, with optional verification
                AddCRL(crl, ident, isVerify);
            }
        }



        public void RemoveCRLs(CRL crlObj, string ident)
        {
            // Check if CRL data is available and not empty
            if (crlObj.CrlData != null && crlObj.CrlData.Length > 0)
            {
                // Split the CRL data into a list of individual CRLs
                List<string> list = Common.Split(crlObj.CrlData, ',').ToList();
                // Call the function to remove the CRLs
                RemoveCrls(list, ident);
            }
        }

        public void RemoveCrls(List<string> crlList, string ident)
        {
            // Iterate through the list of CRLs and remove each one
            foreach (var crl in crlList)
            {
                RemoveCRL(crl, ident);
            }
        }

        public void AddCRL(string crl, string ident, bool isVerify = false)
        {
            // Convert the CRL string into a byte array
            var crlBytes = Common.getByteArray(crl);
            RETURN_CODE errorCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            var comm = Profile.getComm(ident);
            // Write the CRL to the device if verification is not required
            if (!isVerify)
            {
                Profile.getComm(ident).bypassCheck = true;
                errorCode = IDT_Device.SharedController.emv_setCRL(crlBytes, ident);

                // Check if the write operation succeeded
                if (errorCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Log success
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Save CRL Successful: {crl}", ConfigCallbackCode);
                }
                else
                {
                    // Log failure
                    Error.PrintError(ident, $"Save CRL failed for {crl}", errorCode);
                }
            }

            // Verify the CRL by retrieving the current list from the device
            byte[] crlListData = null;
            Profile.getComm(ident).bypassCheck = true;
            errorCode = IDT_Device.SharedController.emv_retrieveCRLList(ref crlListData, ident);

            // If verification succeeded, check if the CRL exists in the list
            if (errorCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (Common.getHexStringFromBytes(crlListData).ToUpper().Contains(crl.ToUpper()))
                {
                    IDT_Device.sendViVOConfigCallback(ident, $"ViVOconfig > Verfied CRL {crl}", ConfigCallbackCode);
                }
                else
                {
                    // Log failure if the CRL was not found in the list
                    comm.verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_WARNING}Verification Failed: Could not find crl {crl}", ConfigCallbackCode);
                }
            }
            else
            {
                // Log a warning if retrieving the CRL list failed
                comm.verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_WARNING}Verification Failed: Missing CRL {crl}", ConfigCallbackCode);
            }
        }

        public void RemoveCRL(string crl, string ident)
        {
            // Convert the CRL string into a byte array
            var hexCrl = Common.getByteArray(crl);

            Profile.getComm(ident).bypassCheck = true;
            // Attempt to remove the CRL from the device
            var retCode = IDT_Device.SharedController.emv_removeCRL(hexCrl, ident);

            // If removal succeeded, send success callback
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Remove {crl} successful", ConfigCallbackCode);
                return;
            }

            // Handle specific error code for missing CRLs
            if ((int)retCode == 0x0D60) // NoCrlsFound
            {
                return;
            }

            // Log a generic error if removal failed
            GardaTia.Error.PrintError(ident, $"Remove Remove CRL failed for {crl}", retCode);
        }
    }
}
