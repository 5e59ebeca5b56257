using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace System;

public static class StringExtensionMethods
{
    /// <summary>
    /// Removes count characters from the end. For example, "hello" cut by 2 gives "hel". A count
    /// larger than the length gives an empty string, but a negative count throws.
    /// </summary>
    public static string CutEnd(this string self, int count)
    {
        return self.Substring(0, Math.Max(0, self.Length - count));
    }
    
    /// <summary>
    /// The comparison ignores case, so "File.TXT" cut by ".txt" gives "File". A null end throws.
    /// </summary>
    public static string CutWhenEndsWith(this string self, string end)
    {
        if (self.EndsWith(end, StringComparison.OrdinalIgnoreCase))
            return self.Substring(0, self.Length - end.Length);

        return self;
    }

    public static bool FastIgnoreCaseContains(this string self, string value)
    {
        // Uses an ordinal comparison that ignores case, with no culture rules. An empty value
        // always matches.
        return !(self.IndexOf(value, StringComparison.OrdinalIgnoreCase) == -1);
    }

    public static byte[] ToByteArray(this string self)
    {
        // Encodes as UTF-16 little-endian, two bytes per char, not as UTF-8.
        return Encoding.Unicode.GetBytes(self);
    }

    public static int ParseToInt(this string self)
    {
        // These Parse wrappers use the current culture and throw on null or invalid input. Use the
        // OrDefault or OrNull variants for lenient parsing.
        return int.Parse(self);
    }

    public static float ParseToFloat(this string self)
    {
        return float.Parse(self);
    }

    public static long ParseTolong(this string self)
    {
        return long.Parse(self);
    }

    public static ulong ParseToUlong(this string self)
    {
        return ulong.Parse(self);
    }
    
    public static string OfBase64ToString(this string self)
    {
        // Null input gives an empty string. Input that is not valid Base64 still throws
        // FormatException.
        if (self == null)
            return "";
        var bytes = Convert.FromBase64String(self);
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Decodes Base64, reads the bytes as UTF-8 text, then parses an int. Null gives 0, and bad
    /// text throws.
    /// </summary>
    public static int OfBase64ToInt(this string self)
    {
        if (self == null)
            return 0;
        var bytes = Convert.FromBase64String(self);
        var value = Encoding.UTF8.GetString(bytes);
        return value.ParseToInt();
    }

    /// <summary>
    /// Null gives 0. The decoded text is parsed with the current culture and throws on bad input.
    /// </summary>
    public static ulong OfBase64ToUlong(this string self)
    {
        if (self == null)
            return 0;
        var bytes = Convert.FromBase64String(self);
        var value = Encoding.UTF8.GetString(bytes);
        return value.ParseToUlong();
    }

    /// <summary>
    /// Null returns null rather than an empty array, so callers must check for null.
    /// </summary>
    public static byte[] OfBase64(this string self)
    {
        if (self == null)
            return null;

        return Convert.FromBase64String(self);
    }

    public static byte[] ToByteArray(this string self, Encoding encoding)
    {
        return encoding.GetBytes(self);
    }

    public static string TrySubstring(this string self, int startIndex)
    {
        // Returns null, not an empty string, when startIndex is at or past the end. For example,
        // "abc" from index 3 gives null.
        if (self.Length > startIndex)
            return self.Substring(startIndex);
        return null;
    }

    /// <summary>
    /// Clips a string to a maximum length, appending '...' if needed.
    /// </summary>
    /// <param name="str">String to be processed.</param>
    /// <returns>Clipped string.</returns>
    public static string ClipString(this string str, int maxLength)
    {
        // The "..." is added on top of maxLength. For example, "abcdef" clipped to 3 gives
        // "abc...", which is 6 characters. A negative maxLength throws.
        if (str != null && str.Length > maxLength)
            return str.Remove(maxLength, str.Length - maxLength) + "...";
        else
            return str;
    }

    /// <summary>
    /// Formats the specified string using <see cref="CultureInfo.CurrentCulture" />.
    /// </summary>
    /// <param name="str">String to be formatted.</param>
    /// <param name="args">An <see cref="T:System.Object" /> array that contains zero or more objects to format.</param>
    /// <returns>
    /// The formatted string.
    /// </returns>
    public static string FormatWith(this string str, params object[] args)
    {
        // Uses the current culture, so the decimal separator and date format in the output depend
        // on the thread culture.
        return string.Format(CultureInfo.CurrentCulture, str, args);
    }

    /// <summary>
    /// Checks whether the string is null or empty. 
    /// </summary>
    /// <param name="str">String to check.</param>
    /// <returns>Returns true if string is null or empty.</returns>
    public static bool IsNullOrEmpty(this string str)
    {
        return string.IsNullOrEmpty(str);
    }

    /// <summary>
    /// Checks whether the string is null, empty or composed of whitespace characters.
    /// </summary>
    /// <param name="str">String to check.</param>
    /// <returns>
    /// Returns true if the string is <see langword="null" />, empty or composed of whitespace characters.
    /// </returns>
    public static bool IsNullOrWhiteSpace(this string str)
    {
        return string.IsNullOrWhiteSpace(str); 
    }

    /// <summary>
    /// Tries to convert the specified string representation of a date and time equivalent to the current string value.
    /// A return value indicates whether the conversion succeeded.
    /// </summary>
    /// <param name="str">A string containing a date and time to convert.</param>
    /// <param name="styles">A bitwise combination of enumeration values that indicates the permitted format of
    /// s. A typical value to specify is <see langword="DateTimeStyles.None" />. 
    /// See <see cref="T:System.Globalization.DateTimeStyles" /> for other options.</param>
    /// <param name="culture"> An object that supplies culture-specific format information about s. 
    /// See <see cref="T:System.Globalization.CultureInfo" />. 
    /// Set <paramref name="culture" /> to <see langword="null" /> to use the invariant culture.
    /// </param>
    /// <returns>
    /// DateTime value equivalent to the str if conversion succeeded, or to <see cref="F:System.DateTime.MinValue" /> if the conversion failed.
    /// </returns>
    public static DateTime ParseToDateOrDefault(this string str, DateTimeStyles styles = DateTimeStyles.AssumeUniversal, 
                                                CultureInfo culture = null)
    {
        // The default AssumeUniversal style treats input without a zone as UTC, and the result is
        // then converted to local time. A null or unparsable string gives MinValue.
        return DateTime.TryParse(str, culture ?? CultureInfo.InvariantCulture, styles, out var result)
                ? result
                : DateTime.MinValue;
    }

    /// <summary>
    /// Tries to convert the specified string representation of a date and time equivalent to the current string value.
    /// A return value indicates whether the conversion succeeded.
    /// </summary>
    /// <param name="str">A string containing a date and time to convert.</param>
    /// <param name="styles">A bitwise combination of enumeration values that indicates the permitted format of
    /// s. A typical value to specify is <see langword="DateTimeStyles.None" />. 
    /// See <see cref="T:System.Globalization.DateTimeStyles" /> for other options.</param>
    /// <param name="culture"> An object that supplies culture-specific format information about s. 
    /// See <see cref="T:System.Globalization.CultureInfo" />. 
    /// Set <paramref name="culture" /> to <see langword="null" /> to use the invariant culture.
    /// </param>
    /// <returns>
    /// DateTime value equivalent to the str if conversion succeeded, or to <see langword="null" /> if the conversion failed.
    /// </returns>
    public static DateTime? ParseToDateOrNull(this string str, DateTimeStyles styles = DateTimeStyles.AssumeUniversal, 
                                              CultureInfo culture = null)
    {
        // Same parsing as ParseToDateOrDefault, but failure gives null, so callers can tell a
        // failed parse from a real MinValue.
        return DateTime.TryParse(str, culture ?? CultureInfo.InvariantCulture, styles, out var result)
                ? result
                : null;
    }

    /// <summary>
    /// Tries to convert the specified string representation of number in the specified style and culture-specific
    /// format to its 64-bit signed integer equivalent. 
    /// A return value indicates whether the conversion succeeded.
    /// </summary>
    /// <param name="str">The string representation of the number to convert.</param>
    /// <param name="styles"> A bitwise combination of enumeration values that indicates the permitted format of s. 
    /// A typical value to specify is <see cref="F:System.Globalization.NumberStyles.Integer" />.
    /// See <see cref="T:System.Globalization.NumberStyles" /> for other options.
    /// </param>
    /// <param name="culture">An object that supplies culture-specific formatting information about s. 
    /// If culture is null, the invariant culture will be used.
    /// </param>
    /// <returns>A 64-bit signed integer equivalent to the number contained in s when the conversion has succeeded,
    /// or zero if the conversion has failed.
    /// </returns>
    public static long ParseToLongOrDefault(this string str, NumberStyles styles = NumberStyles.Any, 
                                            CultureInfo culture = null)
    {
        // With NumberStyles.Any, currency symbols, thousands separators, parentheses and
        // whitespace are accepted. Failure and real zero both give 0L.
        return long.TryParse(str, styles, culture ?? CultureInfo.InvariantCulture, out var result) 
                ? result 
                : 0L;
    }

    /// <summary>
    /// Tries to convert the specified string representation of a number in the specified style and culture-specific
    /// format to its 64-bit signed integer equivalent. 
    /// A return value indicates whether the conversion succeeded.
    /// </summary>
    /// <param name="str">The string representation of the number to convert.</param>
    /// <param name="styles"> A bitwise combination of enumeration values that indicates the permitted format of s. 
    /// A typical value to specify is <see cref="F:System.Globalization.NumberStyles.Integer" />.
    /// See <see cref="T:System.Globalization.NumberStyles" /> for other options.
    /// </param>
    /// <param name="culture">An object that supplies culture-specific formatting information about s. 
    /// If culture is null, the invariant culture will be used.
    /// </param>
    /// <returns>A 64-bit signed integer equivalent to the number contained in s when the conversion has succeeded,
    /// or <see langword="null" /> if the conversion has failed.
    /// </returns>
    public static long? ParseToLongOrNull(this string str, NumberStyles styles = NumberStyles.Any, 
                                          CultureInfo culture = null)
    {
        // Null input and overflow both give null.
        return long.TryParse(str, styles, culture ?? CultureInfo.InvariantCulture, out var result) 
                ? result 
                : null;
    }

    /// <summary>
    /// Tries to convert the specified string representation of number in the specified style and culture-specific
    /// format to its 32-bit signed integer equivalent. 
    /// A return value indicates whether the conversion succeeded.
    /// </summary>
    /// <param name="str">The string representation of the number to convert.</param>
    /// <param name="styles"> A bitwise combination of enumeration values that indicates the permitted format of s. 
    /// A typical value to specify is <see cref="F:System.Globalization.NumberStyles.Integer" />.
    /// See <see cref="T:System.Globalization.NumberStyles" /> for other options.
    /// </param>
    /// <param name="culture">An object that supplies culture-specific formatting information about s. 
    /// If culture is null, the invariant culture will be used.
    /// </param>
    /// <returns>A 32-bit signed integer equivalent to the number contained in s when the conversion has succeeded,
    /// or zero if the conversion has failed.
    /// </returns>
    public static int ParseToIntOrDefault(this string str,  NumberStyles styles = NumberStyles.Any, 
                                          CultureInfo culture = null)
    {
        // A value beyond the Int32 range fails and gives 0, so it cannot be told apart from a
        // parsed "0".
        return int.TryParse(str, styles, culture ?? CultureInfo.InvariantCulture, out var result) 
                ? result 
                : 0;
    }

    /// <summary>
    /// Tries to convert the specified string representation of number in the specified style and culture-specific
    /// format to its 32-bit signed integer equivalent. 
    /// A return value indicates whether the conversion succeeded.
    /// </summary>
    /// <param name="str">The string representation of the number to convert.</param>
    /// <param name="styles"> A bitwise combination of enumeration values that indicates the permitted format of s. 
    /// A typical value to specify is <see cref="F:System.Globalization.NumberStyles.Integer" />.
    /// See <see cref="T:System.Globalization.NumberStyles" /> for other options.
    /// </param>
    /// <param name="culture">An object that supplies culture-specific formatting information about s. 
    /// If culture is null, the invariant culture will be used.
    /// </param>
    /// <returns>A 32-bit signed integer equivalent to the number contained in s when the conversion has succeeded,
    /// or <see langword="null" /> if the conversion has failed.
    /// </returns>
    public static int? ParseToIntOrNull(this string str, NumberStyles styles = NumberStyles.Any,
                                        CultureInfo culture = null)
    {
        return int.TryParse(str, styles, culture ?? CultureInfo.InvariantCulture, out var result) 
                ? result 
                : null;
    }

    /// <summary>
    /// Converts the string representation of a number in a specified style and culture-specific format to its
    /// <see cref="T:System.Decimal" /> number equivalent. 
    /// A return value indicates whether the conversion succeeded or failed.
    /// </summary>
    /// <param name="str">The string representation of the number to convert.</param>
    /// <param name="styles">A bitwise combination of enumeration values that indicate the style elements that can
    /// be present in str for the parse operation to succeed and that defines the style elements that are allowed
    /// to be present. A typical value to specify is <see cref="F:System.Globalization.NumberStyles.Float" /> combined
    /// with <see cref="F:System.Globalization.NumberStyles.AllowThousands" />.
    /// </param>
    /// <param name="culture">An object that provides culture-specific formatting information about str. 
    /// If culture is null, the invariant culture will be used.</param>
    /// <returns>A <see cref="T:System.Decimal" /> equivalent to the string representation of a number contained in
    /// str when parse operation succeeded, otherwise zero if the conversion has failed.
    /// </returns>
    /// <remarks>The string argument must be in the form dddd.dddd, where d represents one or more digits.
    /// The string can represent a very small number that is close to zero, if the value of the string is too small
    /// to be represented as a <see cref="T:System.Decimal" /> number then zero will be returned.
    /// </remarks>
    public static decimal ParseToDecimalOrDefault(this string str, NumberStyles styles = NumberStyles.Any, 
                                                  CultureInfo culture = null)
    {
        // The explicit null check matches the OrNull variant, although TryParse also returns false
        // for null.
        if(str == null)
            return decimal.Zero;
                
        return decimal.TryParse(str, styles, culture ?? CultureInfo.InvariantCulture, out var result) 
                ? result 
                : decimal.Zero;
    }

    /// <summary>
    /// Converts the string representation of a number in a specified style and culture-specific format to its
    /// <see cref="T:System.Decimal" /> number equivalent. 
    /// A return value indicates whether the conversion succeeded or failed.
    /// </summary>
    /// <param name="str">The string representation of the number to convert.</param>
    /// <param name="styles">A bitwise combination of enumeration values that indicate the style elements that can
    /// be present in str for the parse operation to succeed and that defines the style elements that are allowed
    /// to be present. A typical value to specify is <see cref="F:System.Globalization.NumberStyles.Float" /> combined
    /// with <see cref="F:System.Globalization.NumberStyles.AllowThousands" />.
    /// </param>
    /// <param name="culture">An object that provides culture-specific formatting information about str. 
    /// If culture is null, the invariant culture will be used.</param>
    /// <returns>A <see cref="T:System.Decimal" /> equivalent to the string representation of a number contained in
    /// str when parse operation succeeded, otherwise <see langword="null" /> if the conversion has failed.
    /// </returns>
    /// <remarks>The string argument must be in the form dddd.dddd, where d represents one or more digits.
    /// The string can represent a very small number that is close to zero, if the value of the string is too small
    /// to be represented as a <see cref="T:System.Decimal" /> number then zero will be returned.
    /// </remarks>
    public static decimal? ParseToDecimalOrNull(this string str, NumberStyles styles = NumberStyles.Any, 
                                               CultureInfo culture = null)
    {
        if(str == null)
            return null;

        // Uses the invariant culture unless one is given, so "1,5" does not parse as 1.5 there.
        return decimal.TryParse(str, styles, culture ?? CultureInfo.InvariantCulture, out var result) 
                ? result 
                : null;
    }

    /// <summary>
    /// Converts the string representation of a number in a specified style and culture-specific format to its
    /// <see cref="T:System.Double" /> number equivalent. 
    /// A return value indicates whether the conversion succeeded or failed.
    /// </summary>
    /// <param name="str">The string representation of the number to convert.</param>
    /// <param name="styles">A bitwise combination of enumeration values that indicate the style elements that can
    /// be present in str for the parse operation to succeed and that defines the style elements that are allowed
    /// to be present. A typical value to specify is <see cref="F:System.Globalization.NumberStyles.Float" /> combined
    /// with <see cref="F:System.Globalization.NumberStyles.AllowThousands" />.
    /// </param>
    /// <param name="culture">An object that provides culture-specific formatting information about str. 
    /// If culture is null, the invariant culture will be used.</param>
    /// <returns>A <see cref="T:System.Double" /> equivalent to the string representation of a number contained in
    /// str when parse operation succeeded, otherwise zero if the conversion has failed.
    /// </returns>
    /// <remarks>The string argument must be in the form dddd.dddd, where d represents one or more digits.
    /// </remarks>
    public static double ParseToDoubleOrDefault(this string str, NumberStyles styles = NumberStyles.Any, 
                                                CultureInfo culture = null)
    {
        if(str == null)
            return 0.0d;

        // Any includes AllowExponent, so "1e3" gives 1000. Failure gives 0.0.
        return double.TryParse(str, styles, culture ?? CultureInfo.InvariantCulture, out var result) 
                ? result 
                : 0.0d;
    }

    /// <summary>
    /// Converts the string representation of a number in a specified style and culture-specific format to its
    /// <see cref="T:System.Double" /> number equivalent. 
    /// A return value indicates whether the conversion succeeded or failed.
    /// </summary>
    /// <param name="str">The string representation of the number to convert.</param>
    /// <param name="styles">A bitwise combination of enumeration values that indicate the style elements that can
    /// be present in str for the parse operation to succeed and that defines the style elements that are allowed
    /// to be present. A typical value to specify is <see cref="F:System.Globalization.NumberStyles.Float" /> combined
    /// with <see cref="F:System.Globalization.NumberStyles.AllowThousands" />.
    /// </param>
    /// <param name="culture">An object that provides culture-specific formatting information about str. 
    /// If culture is null, the invariant culture will be used.</param>
    /// <returns>A <see cref="T:System.Double" /> equivalent to the string representation of a number contained in
    /// str when parse operation succeeded, otherwise <see langword="null" /> if the conversion has failed.
    /// </returns>
    /// <remarks>The string argument must be in the form dddd.dddd, where d represents one or more digits.
    /// </remarks>
    public static double? ParseToDoubleOrNull(this string str, NumberStyles styles = NumberStyles.Any, 
                                              CultureInfo culture = null)
    {
        if(str == null)
            return null;

        // Null is returned both for null input and for an unparsable string.
        return double.TryParse(str, styles, culture ?? CultureInfo.InvariantCulture, out var result) 
            ? result 
            : null;
    }
}
