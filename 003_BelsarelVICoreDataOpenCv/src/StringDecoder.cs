namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// Stand-in for the obfuscator's string table that OpenCvImage.2.3.cs and OpenCvImage.3.2.cs call.
    /// The encoded table is not part of the source, and no text is decoded: GetString returns the
    /// number it is given, as text.
    /// </summary>
    internal static class StringDecoder
    {
        internal static string GetString(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
