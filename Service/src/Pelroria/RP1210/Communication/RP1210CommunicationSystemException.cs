using System;

namespace Pelroria.RP1210.Communication
{
    /// <summary>
    /// Represents an exception that occured in the RP1210 Communication system.
    /// </summary>
    public class RP1210CommunicationSystemException : Exception
    {
        /// <summary>
        /// Error codes that this exception is used for.
        /// </summary>
        public enum SystemErrors
        {
            /// <summary>
            /// The RP1210 Comunication system was unable to create the specified directory.
            /// </summary>
            UnableToCreateDirectory,

            /// <summary>
            /// The directory of the specified file does not exist.
            /// </summary>
            RP1210DirectoryNotFound,

            /// <summary>
            /// The specified trace file could not be opened or created.
            /// </summary>
            CannotOpenOrCreateTraceFile
        }

        /// <summary>
        /// The error code for this exception.
        /// </summary>
        public SystemErrors ErrorCode { get; private set; }

        /// <summary>
        /// Constructs a new RP1210CommunicationSystemException.
        /// </summary>
        /// <param name="errorCode">The system error code.</param>
        public RP1210CommunicationSystemException(SystemErrors errorCode)
        {
            // This constructor leaves Message at the base class default.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructs a new RP1210CommunicationSystemException.
        /// </summary>
        /// <param name="errorCode">The system error code.</param>
        /// <param name="message">The error message.</param>
        public RP1210CommunicationSystemException(SystemErrors errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructs a new RP1210CommunicationSystemException.
        /// </summary>
        /// <param name="errorCode">The system error code.</param>
        /// <param name="message">The error message.</param>
        /// <param name="inner">The inner exception.</param>
        public RP1210CommunicationSystemException(SystemErrors errorCode, string message, System.Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }
}
