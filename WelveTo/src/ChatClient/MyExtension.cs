/*
 * Formats a byte count as a two-decimal figure in a chosen 1024-based unit.
 */
using System;

namespace ChatClient
{
    public static class MyExtension
    {
        public enum SizeUnits
        {
            Byte, KB, MB, GB, TB, PB, EB, ZB, YB
        }

        public static String ToSize(this Int64 value, SizeUnits unit)
        {
            // The unit's enum position is the power of 1024: 1536 with KB gives 1536 / 1024 =
            // 1.50.
            return (value / Math.Pow(1024, (Int64)unit)).ToString("0.00");
        }
    }
}
