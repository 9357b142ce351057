// Stands in for Newtonsoft.Json's internal MathUtils: the larger or smaller of two optional numbers, where a
// missing one yields the other.
using System;

public static class MathUtils
{
    public static int? Min(int? val1, int? val2) => val1 == null ? val2 : val2 == null ? val1 : Math.Min(val1.Value, val2.Value);

    public static int? Max(int? val1, int? val2) => val1 == null ? val2 : val2 == null ? val1 : Math.Max(val1.Value, val2.Value);

    public static double? Max(double? val1, double? val2) => val1 == null ? val2 : val2 == null ? val1 : Math.Max(val1.Value, val2.Value);
}
