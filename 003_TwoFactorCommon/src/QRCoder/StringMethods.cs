using System;

namespace TwoFactor.Common.QRCoder
{
    internal static class StringMethods
    {
        /// <summary>
        /// Compatibility method to support string.IsNullOrWhiteSpace(), which is only present in net40 or higher.
        /// https://stackoverflow.com/a/17477446
        /// </summary>
        /// <param name="value">Input string</param>
        public static Boolean IsNullOrWhiteSpace(String value)
        {
            if (value == null)
                return true;

            for (Int32 i = 0; i < value.Length; i++)
            {
                if (!Char.IsWhiteSpace(value[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the characters of the input string in reverse order.
        /// https://stackoverflow.com/a/228060
        /// </summary>
        /// <param name="str">Input string</param>
        public static String ReverseString(String str)
        {
            Char[] ch = str.ToCharArray();
            Char[] rh = new Char[ch.Length];
            for (Int32 i = 0, j = str.Length - 1; i < str.Length; i++, j--)
                rh[i] = ch[j];

            return new String(rh);
        }

        /// <summary>
        /// An empty string returns true. Char.IsDigit also accepts non-ASCII Unicode decimal
        /// digits. A null input throws.
        /// </summary>
        public static Boolean IsAllDigit(String str)
        {
            foreach (Char item in str)
            {
                if (!Char.IsDigit(item))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
