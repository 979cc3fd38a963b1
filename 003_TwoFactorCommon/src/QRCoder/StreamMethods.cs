using System;
using System.IO;

namespace TwoFactor.Common.QRCoder
{
    internal class StreamMethods
    {
        /// <summary>
        /// Compatibility method to replace stream.CopyTo(), which is not present in .NET3.5.
        /// </summary>
        /// <param name="input">Input stream to copy from</param>
        /// <param name="output">Output stream to copy to</param>
        public static void CopyTo(Stream input, Stream output)
        {
            // Copies in 16 KB chunks until Read returns 0. It starts at each stream's current
            // position and closes neither stream.
            var buffer = new byte[16 * 1024]; // 16 KB
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }
    }
}
