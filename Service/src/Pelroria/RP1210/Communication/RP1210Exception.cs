using System;

namespace Pelroria.RP1210.Communication
{
    /// <summary>
    /// Represents an exception that occured within the RP1210 DLL.
    /// </summary>
    [Serializable]
    public class RP1210Exception : Exception
    {
        /// <summary>
        /// The error code from RP1210.
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Constructs an RP1210Exception.
        /// </summary>
        /// <param name="errorCode">The error code from RP1210.</param>
        /// <param name="message">The error message from RP1210.</param>
        public RP1210Exception(int errorCode, string message) : base(message)
        {
            // RP1210Exception carries the code supplied by the caller, usually the driver's raw
            // return code.
            ErrorCode = errorCode;
        }
    }
}
