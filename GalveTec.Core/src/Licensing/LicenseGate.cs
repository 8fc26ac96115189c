/*
 * Decides which commands may run without a license. Only the three listed ids are exempt, and any
 * other id, including unknown or empty ones, needs a license. Matching is ordinal, so case
 * differences count.
 */
using System;
using System.Collections.Generic;
namespace GalveTec.Core.Licensing
{
    public static class LicenseGate
    {
        public const string LicenseCommandId = "galvetec.license";
        private static readonly HashSet<string> Exempt = new HashSet<string>(StringComparer.Ordinal)
        {
            LicenseCommandId,
            "galvetec.about",
            "galvetec.interface-language",
        };
        public static bool RequiresLicense(string commandId) => !Exempt.Contains(commandId);
    }
}
