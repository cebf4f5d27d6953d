/*
 * Extension methods convert loosely typed values to nullable DateTime or int, returning null
 * instead of throwing on null or unparseable input.
 */
using System;

namespace Allevik.FrameWorkCore.FileEx
{
    public static class MiniExcelParse
    {
        public static DateTime? TryParseToDatetime(this object value)
        {
            // Parses the trimmed text using the current culture's date formats.
            if (DateTime.TryParse(value?.ToString()?.Trim(), out DateTime dtime))
            {
                return dtime;
            }
            return null;
        }

        public static int? TryParseToInt(this object value)
        {
            // Text such as "3.5", or numbers outside the int range, yields null.
            if (int.TryParse(value?.ToString()?.Trim(), out int intCount))
            {
                return intCount;
            }
            return null;
        }

    }
}
