using Pelroria.RP1210.Communication;
using Service.Properties;

namespace SharedUI
{
    internal static class ErrorCodeToUserString
    {
        /// <summary>
        /// Interpret the error code from a system call.
        /// </summary>
        /// <param name="error">Error code to interpret.</param>
        /// <param name="filePath">File path.</param>
        /// <returns>A human readable string containing the error condition.</returns>
        public static string FromRP1210SystemExceptionError(this RP1210CommunicationSystemException.SystemErrors error, string? filePath = null)
        {
            // Add the most common errors as they are discovered.

            switch (error)
            {
                // Only the missing-directory error gets a message. filePath fills the resource
                // placeholder, and a null path formats as empty text.
                case RP1210CommunicationSystemException.SystemErrors.RP1210DirectoryNotFound:
                    return string.Format(Resources.DirectoryErrorMessage, filePath);

                // Any other error gives an empty string, so callers must check for it before
                // showing the text.
                default:
                    return string.Empty;
            }
        }
    }
}
