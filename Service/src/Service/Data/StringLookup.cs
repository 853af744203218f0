/*
 * Turns a protocol and source number into a readable name from the embedded SAE resource table.
 * The static constructor builds the resource manager once, from this class's own namespace and
 * assembly.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;

namespace Service.Data
{
    public static class StringLookup
    {
        private static ResourceManager _resourceManSAE;

        static StringLookup()
        {
            var applicationNamespace = typeof(StringLookup).Namespace;
            var assembly = typeof(StringLookup).Assembly;
            // The base name is the namespace plus .SAE, so with namespace Service.Data it reads
            // Service.Data.SAE.
            _resourceManSAE = new ResourceManager($"{applicationNamespace}.SAE", assembly);
        }

        /// <summary>
        /// J1939 looks up key SA_n and J1587 looks up MID_n, so J1939 with 0 gives SA_0. Any other
        /// protocol, a missing or empty resource, or an exception yields LOOKUP FAILED.
        /// </summary>
        public static string SourceDescription(MessageType protocol, int midSa)
        {
            try
            {
                string resourceKey = string.Empty;
                if (protocol == MessageType.J1939_MESSAGE)
                {
                    resourceKey = string.Format("SA_{0}", midSa);
                }
                else if (protocol == MessageType.J1587_MESSAGE)
                {
                    resourceKey = string.Format("MID_{0}", midSa);
                }

                if (!string.IsNullOrEmpty(resourceKey))
                {
                    var description = _resourceManSAE.GetString(resourceKey);
                    if (!string.IsNullOrEmpty(description))
                        return description;
                }
            }
            catch (Exception ex) { Trace.WriteLine(ex); }

            return "LOOKUP FAILED";
        }
    }
}
