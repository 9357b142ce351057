/*
 * Gives the display culture as the provider used to format numbers.
 */
using System;

internal static partial class DisplayInfo
{
    internal static IFormatProvider NumberFormat => Culture;
}
