using System;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Comparison of versions on their first fields only.
    /// </summary>
    public static class VersionExtensions
    {
        /// <summary>
        /// Compares the first pnFields fields (major, minor, build, revision; a missing field counts as 0):
        /// below 0 when pVersion is older, 0 when equal, above 0 when newer or when pOther is null.
        /// </summary>
        public static int CompareTo(this Version pVersion, Version pOther, int pnFields)
        {
            if (pOther == null)
            {
                return 1;
            }
            int[] nFields = { pVersion.Major, pVersion.Minor, pVersion.Build, pVersion.Revision };
            int[] nOtherFields = { pOther.Major, pOther.Minor, pOther.Build, pOther.Revision };
            for (int i = 0; i < pnFields && i < nFields.Length; i++)
            {
                int nCompare = Math.Max(nFields[i], 0).CompareTo(Math.Max(nOtherFields[i], 0));
                if (nCompare != 0)
                {
                    return nCompare;
                }
            }
            return 0;
        }
    }
}
