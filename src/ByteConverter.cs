/*
 * Formats a byte count as a readable size string, either through the Windows StrFormatByteSize
 * function or with its own formatting. Convert is the single entry point. The Shlwapi case falls
 * back to Auto when the native call throws. Auto picks a unit and calls Convert once more. Each
 * unit case divides by its power of 1024 and adds one rounded digit after a comma and a unit name
 * from the project resources.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using CryptoClient.Properties;

namespace CryptoClient
{
    public class ByteConverter
    {
        /// <summary>
        /// Native formatter that writes the size text into the caller's buffer; bufferSize passes
        /// that buffer's capacity.
        /// </summary>
        [DllImport("Shlwapi.dll", EntryPoint = "StrFormatByteSize", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern long StrFormatByteSize(long fileSize, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer, int bufferSize);

        private static ulong MathRound(ulong Value, uint Digits)
        {
            for (long i = Value.ToString().Length; (ulong)i > Digits; i--)
            {
                long remainder;
                Value = (ulong)Math.DivRem((long)Value, 10, out remainder);
                        
                if (remainder > 4)
                    Value++;
            }

            return Value;
        }

        public enum Target
        {
            Shlwapi = -1,
            Auto = 0,
            Byte = 1,
            Kilobyte = 1024,
            Megabyte = 1024 * 1024,
            Gigabyte = 1024 * 1024 * 1024
        };

        public static string Convert(ulong Bytes, Target Target)
        {
            string output = "";

            switch (Target)
            {
                case Target.Shlwapi:
                    {
                        // If the native call throws, for example because the library or entry
                        // point cannot be loaded, the managed Auto path produces the text instead.
                        try
                        {
                            StringBuilder sb = new StringBuilder(100);
                            StrFormatByteSize((long) Bytes, sb, 100);
                            return sb.ToString();
                        }
                        catch
                        {
                            return Convert(Bytes, Target.Auto);
                        }
                    }
                case Target.Auto:
                    {
                        // Each threshold is the next unit's size, so the whole part shown is at
                        // least 1, except below 1024 where plain bytes are shown; 5,000,000 bytes
                        // falls under 1073741824 and goes to Megabyte.
                        if (Bytes < 1024)
                            return Convert(Bytes, Target.Byte);
                        else if (Bytes < 1048576)
                            return Convert(Bytes, Target.Kilobyte);
                        else if (Bytes < 1073741824)
                            return Convert(Bytes, Target.Megabyte);
                        else
                            return Convert(Bytes, Target.Gigabyte);
                    }
                case Target.Byte:
                    {
                        // The "#,#" custom format renders zero as an empty string, so zero is
                        // written out explicitly; larger values get group separators.
                        output = $"{(Bytes > 0 ? Bytes.ToString("#,#") : "0")} {Resources.ByteConverter_Byte}";
                    }
                    break;
                case Target.Kilobyte:
                    {
                        long remainder;
                        long result = Math.DivRem((long)Bytes, 1024, out remainder);
                        // The remainder is scaled to tenths and rounded half away from zero: 1536
                        // bytes gives result 1 and remainder 512, and 512*10/1024 = 5, so the text
                        // is "1,5" and the kilobyte unit.
                        ulong RoundedRemainder = (ulong)Math.Round(remainder * 10.0 / 1024, MidpointRounding.AwayFromZero);

                        // A remainder near a full unit rounds to 10 and is carried into the whole
                        // part: 2047 bytes gives 1023*10/1024 = 9.99, which rounds to 10, so the
                        // text reads "2,0" rather than "1,10".
                        if (RoundedRemainder > 9)
                        {
                            result++;
                            RoundedRemainder = 0;
                        }

                        // The decimal separator is a literal comma whatever the culture, while
                        // "#,#" grouping follows the current culture.
                        output = $"{(result > 0 ? result.ToString("#,#") : "0")},{RoundedRemainder.ToString()} {Resources.ByteConverter_Kilobyte}";
                    }
                    break;
                case Target.Megabyte:
                    {
                        long remainder;
                        long result = Math.DivRem((long)Bytes, 1024*1024, out remainder);
                        // Same tenths rounding and carry as the kilobyte case, with 1024*1024 as
                        // divisor.
                        ulong RoundedRemainder = (ulong)Math.Round(remainder * 10.0 / (1024*1024), MidpointRounding.AwayFromZero);

                        if (RoundedRemainder > 9)
                        {
                            result++;
                            RoundedRemainder = 0;
                        }
                        
                        output = $"{(result > 0 ? result.ToString("#,#") : "0")},{RoundedRemainder.ToString()} {Resources.ByteConverter_Megabyte}";
                    }
                    break;
                case Target.Gigabyte:
                    {
                        long remainder;
                        long result = Math.DivRem((long)Bytes, 1024*1024*1024, out remainder);
                        ulong RoundedRemainder = (ulong)Math.Round(remainder * 10.0 / (1024*1024*1024), MidpointRounding.AwayFromZero);

                        if (RoundedRemainder > 9)
                        {
                            result++;
                            RoundedRemainder = 0;
                        }

                        output = $"{(result > 0 ? result.ToString("#,#") : "0")},{RoundedRemainder.ToString()} {Resources.ByteConverter_Gigabyte}";
                    }
                    break;

                default:
                    // Values not declared in Target, such as an arbitrary integer cast to it, are
                    // rejected.
                    throw new NotSupportedException();
            }

            return output;
        }
    }
}
