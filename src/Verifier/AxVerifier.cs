using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace AX.Verifier
{
    [ExcludeFromCodeCoverage]
    internal static class AxVerifier
    {
        private const int DaysPerWeek = 7;
        private const int UsagePeriodInWeeks = 26;

        public static void RunChecksOnStartup()
        {
            CheckReferencedFilesAreSignedWithCorrectCertificate();
            CheckUsagePeriod();
        }

        /// <summary>
        /// Checks, if all referenced assemblies are signed with the correct key.
        /// </summary>
        /// <param name="assembly">In test context: the assembly to be checked</param>
        public static void CheckReferencedFilesAreSignedWithCorrectCertificate(Assembly assembly = null)
        {
            if (!VerifierConfiguration.CheckPublicKey)
                return;

            var (check, message) =
                VerifierFactory.Create().CheckReferencedAssembliesAreSignedWithCorrectCertificate(assembly);

            if (check) return;

            if (VerifierConfiguration.RuntimeDebugInfo)
            {
                Console.Error.WriteLine("public key check failed");
                Console.Error.WriteLine(message);
            }
            Environment.Exit(-1000);
        }

        /// <summary>
        /// Checks, is the usage period of the current assembly hasn't expired.
        /// </summary>
        public static void CheckUsagePeriod()
        {
            if (!VerifierConfiguration.CheckUsagePeriod) return;

            if (DateTime.UtcNow <=
                DateTime.Parse(VerifierConfiguration.UsagePeriodValidTill, CultureInfo.InvariantCulture)
                    .AddDays(DaysPerWeek * UsagePeriodInWeeks)) return;

            Console.Error.WriteLine("The usage period for this package has expired. Please install a newer version.");
            Environment.Exit(-1001);
        }

        /// <summary>
        /// Checks if this is a public (Siemens Industry Online Support) build or not.
        /// </summary>
        public static bool CheckIsPublicBuild()
        {
            return VerifierConfiguration.IsPublicBuild;
        }
    }
}
