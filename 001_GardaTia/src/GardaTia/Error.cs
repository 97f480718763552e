namespace GardaTia
{
    /// <summary>
    /// This class reports the return value of an executed command
    /// </summary>
    public static class Error
    {
        /// <summary>
        /// Prints a log warning in the log console when a command fails to execute. 
        /// </summary>
        /// <param name="ident"></param>
        /// <param name="info"></param>
        /// <param name="rt"></param>
        public static void PrintError(string ident, string info, RETURN_CODE rt)
        {
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return;
            }
            var comm = Profile.getComm(ident);
            if (comm != null)
            {
                comm.verifyWarning = true;
            }
            string text = Error.GetErrorString(info, rt);
            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + text, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
        }
        /// <summary>
        /// Returns an error description of a command given its command name and return code, 
        /// including the last extended status code when one is set.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="rt"></param>
        /// <returns></returns>
        public static string GetErrorString(string info, RETURN_CODE rt)
        {
            string text = string.Format("{0}: 0x{1:X} {2}", info, (ushort)rt, errorCode.getErrorString(rt));
            if (MilaRexComm.lastExtendedErrorCode != 0)
            {
                string extendedStatusCode = errorCode.getExtendedStatusCode((EXTENDED_STATUS_CODES)MilaRexComm.lastExtendedErrorCode);
                text += string.Format(", 0x{0:X8} {1}", MilaRexComm.lastExtendedErrorCode, extendedStatusCode);
            }
            return text;
        }


    }
}
