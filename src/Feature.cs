/*
 * Describes an app capability by the major.minor.bug version that introduced it, and answers
 * whether a given version string reaches that version. Parse failures are reported to Insights and
 * count as unsupported.
 */
using System;
using Xamarin;

namespace AldeTro
{
    /// <summary>
    ///     A feature which is supported from the given app version onwards.
    /// </summary>
    public class Feature
    {
        public static readonly Feature MareFoaledProcedureComment = new Feature(7, 5, 437);
        public static readonly Feature ProcedurePendingAttachments = new Feature(7, 5, 436);
        public static readonly Feature ProceduresLinking = new Feature(7, 5, 441);

        private readonly int Major;
        private readonly int Minor;
        private readonly int Bug;

        public Feature(int major, int minor, int bug)
        {
            this.Major = major;
            this.Minor = minor;
            this.Bug = bug;
        }

        public bool VersionSupportsFeature(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }

            var parts = version.Split('.');

            // Some builds have a fourth integer due to resource pack servicing.
            // This has no bearing on Semantic Version comparison so we ignore it.
            if (parts.Length != 3 && parts.Length != 4)
            {
                // A version such as "7.5" has only two parts, so it is reported and rejected.
                Insights.Report(
                    new VersionParseError(
                        string.Format(
                            "Unable to parse version string {0}, expected 3-4 elements, found {1}",
                            version,
                            parts.Length)));
                return false;
            }

            try
            {
                int major = int.Parse(parts[0]);
                int minor = int.Parse(parts[1]);
                int bug = int.Parse(parts[2]);

                if (major != this.Major)
                    return major > this.Major;

                if (minor != this.Minor)
                    return minor > this.Minor;

                return bug >= this.Bug;
            }
            catch (FormatException)
            {
                Insights.Report(new VersionParseError("Version string contains non-numeric character: " + version));
                return false;
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return false;
            }
        }
    }
}
