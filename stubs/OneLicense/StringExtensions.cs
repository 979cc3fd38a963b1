// Part of the stand-in for the licensing library of namespace OneLicense (see UnifiedLicense.cs).
namespace OneLicense
{
    public static class StringExtensions
    {
        public static string ReplaceFirst(this string text, string oldValue, string newValue)
        {
            int index = text.IndexOf(oldValue);
            return index < 0 ? text : text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
        }
    }
}
