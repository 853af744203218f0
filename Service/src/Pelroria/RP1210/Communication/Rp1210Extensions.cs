using System;

namespace Pelroria.RP1210.Communication
{
    /// <summary>
    /// A collection of extension methods useful for dealing with RP1210.
    /// </summary>
    public static class Rp1210Extensions
    {
        /// <summary>
        /// Cached once so that every error message uses the same line break for the platform it
        /// runs on.
        /// </summary>
        private static readonly string nl = System.Environment.NewLine;

        /// <summary>
        /// A connect call returns a client id on success and an error code otherwise. Only 0 to 127
        /// is accepted as an id, so both negative values and values of 128 or more count as errors.
        /// </summary>
        private static bool IsConnectReturnCodeValid(short code)
        {
            return (code >= 0 && code < 128);
        }

        #region IsConnectReturnCodeValid
        /// <summary>
        /// Checks for any known errors in the RP_ClientConnect return code.
        /// Throws an RP1210Exception if it detects an error.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the ClientConnect fn call.</param>
        /// <returns>True if the return code does not contain an error; throws an RP1210Exception otherwise.</returns>
        public static bool IsConnectReturnCodeValid(this IRP1210 rp1210, short code)
        {
            // The error text is fetched only after a failure, so a successful connect makes no
            // extra driver call.
            if (!rp1210.IsConnectReturnCodeValidNoThrow( code))
            {
                string desc = rp1210.GetErrorText(code);

                // The message always says "via USB", whatever link was actually used. For example,
                // code 130 with text "x" produces the message "Failed to connect to the device via
                // USB.", two line breaks, then "Error: (130) x".
                var message = $"Failed to connect to the device via USB.{nl}{nl}Error: ({code}) {desc}";

                throw new RP1210Exception(code, message);
            }
            return true;
        }

        /// <summary>
        /// Checks for any known errors in the RP_ClientConnect return code.
        /// Returns false if an error was found.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the ClientConnect fn call.</param>
        /// <returns>True if the return code does not contain an error; false otherwise.</returns>
        public static bool IsConnectReturnCodeValidNoThrow(this IRP1210 rp1210, short code)
        {
            return IsConnectReturnCodeValid(code);
        }
        #endregion // IsConnectReturnCodeValid

        #region IsSendCommandReturnCodeValid
        /// <summary>
        /// Checks for any known errors in the RP_SendCommand return code.
        /// Throws an RP1210Exception if it detects an error.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="command">The command number from the SendCommand fn call.</param>
        /// <param name="code">The return code from the SendCommand fn call.</param>
        /// <returns>True if the return code does not contain an error; throws an RP1210Exception otherwise.</returns>
        public static bool IsSendCommandReturnCodeValid(this IRP1210 rp1210, RP1210SendCommands command, short code)
        {
            // The enum is cast to short, so its values must equal the command numbers the driver
            // expects.
            return rp1210.IsSendCommandReturnCodeValid((short)command, code);
        }

        /// <summary>
        /// Checks for any known errors in the RP_SendCommand return code.
        /// Throws an RP1210Exception if it detects an error.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="command">The command number from the SendCommand fn call.</param>
        /// <param name="code">The return code from the SendCommand fn call.</param>
        /// <returns>True if the return code does not contain an error; throws an RP1210Exception otherwise.</returns>
        public static bool IsSendCommandReturnCodeValid(this IRP1210 rp1210, short command, short code)
        {
            if (!rp1210.IsSendCommandReturnCodeValidNoThrow(command,code))
            {
                // The text is looked up with the result code, not the command number.
                string desc = rp1210.GetErrorText(code);

                var message = $"RP1210 SendCommand '{command}' failed.{nl}{nl}Error: ({code}) {desc}";

                throw new RP1210Exception(code, message);
            }
            return true;
        }

        /// <summary>
        /// Checks for any known errors in the RP_SendCommand return code.
        /// Returns false if an error was found.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="command">The command number from the SendCommand fn call.</param>
        /// <param name="code">The return code from the SendCommand fn call.</param>
        /// <returns>True if the return code does not contain an error; false otherwise.</returns>
        public static bool IsSendCommandReturnCodeValidNoThrow(this IRP1210 rp1210, RP1210SendCommands command, short code)
        {
            return rp1210.IsSendCommandReturnCodeValidNoThrow((short)command, code);
        }

        /// <summary>
        /// Checks for any known errors in the RP_SendCommand return code.
        /// Returns false if an error was found.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="command">The command number from the SendCommand fn call.</param>
        /// <param name="code">The return code from the SendCommand fn call.</param>
        /// <returns>True if the return code does not contain an error; false otherwise.</returns>
        public static bool IsSendCommandReturnCodeValidNoThrow(this IRP1210 rp1210, short command, short code)
        {
            // command is ignored, so every command uses the same rule: only zero is success.
            return code == 0;
        }
        #endregion // IsSendCommandReturnCodeValid

        #region IsReadDetailedVersionReturnCodeValid
        /// <summary>
        /// Checks for any known errors in the RP_ReadDetailedVersion return code.
        /// Throws an RP1210Exception if it detects an error.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the ReadDetailedVersion fn call.</param>
        /// <returns>True if the return code does not contain an error; throws an RP1210Exception otherwise.</returns>
        public static bool IsReadDetailedVersionReturnCodeValid(this IRP1210 rp1210, short code)
        {
            if (!rp1210.IsReadDetailedVersionReturnCodeValidNoThrow(code))
            {
                string desc = rp1210.GetErrorText(code);

                var message = $"RP1210 ReadDetailedVersion failed.{nl}{nl}Error: ({code}) {desc}";

                throw new RP1210Exception(code, message);
            }
            return true;
        }

        /// <summary>
        /// Checks for any known errors in the RP_ReadDetailedVersion return code.
        /// Returns false if an error was found.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the ReadDetailedVersion fn call.</param>
        /// <returns>True if the return code does not contain an error; false otherwise.</returns>
        public static bool IsReadDetailedVersionReturnCodeValidNoThrow(this IRP1210 rp1210, short code)
        {
            // Only zero is success. Any other value, positive or negative, is treated as an error.
            return code == 0;
        }
        #endregion // IsReadDetailedVersionReturnCodeValid

        #region IsReadSerialNumberReturnCodeValid
        /// <summary>
        /// Checks for any known errors in the RP_ReadSerialNumber return code.
        /// Throws an RP1210Exception if it detects an error.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the ReadSerialNumber fn call.</param>
        /// <returns>True if the return code does not contain an error; throws an RP1210Exception otherwise.</returns>
        public static bool IsReadSerialNumberReturnCodeValid(this IRP1210 rp1210, short code)
        {
            if (!rp1210.IsReadSerialNumberReturnCodeValidNoThrow(code))
            {
                string desc = rp1210.GetErrorText(code);

                var message = $"RP1210 ReadSerialNumber failed.{nl}{nl}Error: ({code}) {desc}";

                throw new RP1210Exception(code, message);
            }
            return true;
        }

        /// <summary>
        /// Checks for any known errors in the RP_ReadSerialNumber return code.
        /// Returns false if an error was found.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the ReadSerialNumber fn call.</param>
        /// <returns>True if the return code does not contain an error; false otherwise.</returns>
        public static bool IsReadSerialNumberReturnCodeValidNoThrow(this IRP1210 rp1210, short code)
        {
            // Only zero is success.
            return code == 0;
        }
        #endregion

        #region IsIoctlReturnCodeValid
        /// <summary>
        /// Checks for any known errors in the RP_Ioctl return code.
        /// Throws an RP1210Exception if it detects an error.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the Ioctl fn call.</param>
        /// <returns>True if the return code does not contain an error; throws an RP1210Exception otherwise.</returns>
        public static bool IsIoctlReturnCodeValid(this IRP1210 rp1210, short code)
        {
            if (!rp1210.IsIoctlReturnCodeValidNoThrow(code))
            {
                string desc = rp1210.GetErrorText(code);

                var message = $"RP1210 Ioctl failed.{nl}{nl}Error: ({code}) {desc}";

                throw new RP1210Exception(code, message);
            }
            return true;
        }

        /// <summary>
        /// Checks for any known errors in the RP_Ioctl return code.
        /// Returns false if an error was found.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the Ioctl fn call.</param>
        /// <returns>True if the return code does not contain an error; false otherwise.</returns>
        public static bool IsIoctlReturnCodeValidNoThrow(this IRP1210 rp1210, short code)
        {
            // Only zero is success.
            return code == 0;
        }
        #endregion // IsIoctlReturnCodeValid

        #region IsReadMessageReturnCodeValid
        /// <summary>
        /// Checks for any known errors in the RP_ReadMessage return code.
        /// Throws an RP1210Exception if it detects an error.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the ReadMessage fn call.</param>
        /// <returns>True if the return code does not contain an error; throws an RP1210Exception otherwise.</returns>
        public static bool IsReadMessageReturnCodeValid(this IRP1210 rp1210, short code)
        {
            if (!rp1210.IsReadMessageReturnCodeValidNoThrow(code))
            {
                string desc = rp1210.GetErrorText(code);

                var message = $"RP1210 ReadMessage failed.{nl}{nl}Error: ({code}) {desc}";

                throw new RP1210Exception(code, message);
            }
            return true;
        }

        /// <summary>
        /// Checks for any known errors in the RP_ReadMessage return code.
        /// Returns false if an error was found.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="code">The return code from the ReadMessage fn call.</param>
        /// <returns>True if the return code does not contain an error; false otherwise.</returns>
        public static bool IsReadMessageReturnCodeValidNoThrow(this IRP1210 rp1210, short code)
        {
            // Unlike the other checks, any non-negative value passes here, because a read returns
            // its byte count on success and zero means nothing was read.
            return code >= 0;
        }
        #endregion // IsReadMessageReturnCodeValid
        #region GetErrorText

        /// <summary>
        /// Calls RP_GetErrorMsg on the given IRP1210 object and returns the error message.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="nErrCode">The error numer from the RP1210 error.</param>
        /// <returns>The error message describing the given error number.</returns>
        public static string GetErrorText(this IRP1210 rp1210, short nErrCode)
        {
            // The out value is returned exactly as the implementation sets it, and no null check
            // is made on it.
            rp1210.GetErrorMsg(nErrCode, out string errStr);
            return errStr;
        }
        #endregion // GetErrorText

        #region GetLastErrorText

        /// <summary>
        /// Calls RP_GetLastErrorMsg on the given IRP1210 object and returns the error message.
        /// </summary>
        /// <param name="rp1210">The RP1210 Object on which this method is being called.</param>
        /// <param name="nErrCode">The error numer from the RP1210 error.</param>
        /// <param name="subErrorCode">The sub error code to be gotten from the DLL; returned to caller.</param>
        /// <returns>The error message describing the given error number.</returns>
        public static string GetLastErrorText(this IRP1210 rp1210, short nErrCode, ref int subErrorCode)
        {
            // subErrorCode is passed by ref, so its value after the call is whatever
            // GetLastErrorMsg wrote to it.
            rp1210.GetLastErrorMsg(nErrCode, ref subErrorCode, out string errStr);
            return errStr;
        }
        #endregion // GetLastErrorText
    }
}
