/*
 * Reads and writes values in a Windows ini file through the kernel32 private profile functions,
 * using the path given to the constructor. GetString is the base of the typed readers: it asks for
 * up to 255 characters with an empty default, so a missing key and an empty value both read as an
 * empty string. The numeric readers take decimal text, or hexadecimal when the text ends in a
 * lowercase h, and the array readers split on commas first.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MptoolAddon
{
    public class IniFileReader
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFileReader(string INIPath)
        {
            path = INIPath;
        }

        public void SetString(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        public string GetString(string Section, string Key)
        {
            StringBuilder sb = new StringBuilder(255);
            // The size passed matches the builder's capacity; the function copies at most 254
            // characters plus the terminator, so a longer value comes back cut off.
            GetPrivateProfileString(Section, Key, "", sb, 255, path);
            return sb.ToString();
        }

        public bool GetBool(string Section, string Key)
        {
            bool ret = true;
            StringBuilder sb = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", sb, 255, path);
            String retStr = sb.ToString();
            // Only 1, true, TRUE and True give true; any other text, a missing key and forms such
            // as yes or tRUE included, gives false.
            if (retStr == "1")
            {
                ret = true;
            }
            else if (retStr == "true")
            {
                ret = true;
            }
            else if (retStr == "TRUE")
            {
                ret = true;
            }
            else if (retStr == "True")
            {
                ret = true;
            }
            else
                ret = false;
            return ret;
        }

        public byte GetUInt8(string Section, string Key)
        {
            byte ret = 0x00;
            string valStr = GetString(Section, Key);
            // A trailing lowercase h marks hexadecimal: 1Fh gives 31, while 1FH is parsed as
            // decimal and throws a FormatException. Text outside the byte range, such as 300,
            // throws an OverflowException; an empty or missing value gives 0.
            if (valStr.EndsWith("h"))
            {
                ret = byte.Parse(valStr.Substring(0, valStr.Length - 1), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else if (valStr != "")
            {
                ret = byte.Parse(valStr);
            }
            else
            {
                ret = 0x00;
            }
            return ret;
        }

        public uint GetUInt32(string Section, string Key)
        {
            uint ret = 0x00;
            string valStr = GetString(Section, Key);
            // Same rules as GetUInt8 over the uint range; FFFFFFFFh gives 4294967295.
            if (valStr.EndsWith("h"))
            {
                ret = uint.Parse(valStr.Substring(0, valStr.Length - 1), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else if (valStr != "")
            {
                ret = uint.Parse(valStr);
            }
            else
            {
                ret = 0x00;
            }
            return ret;
        }

        public uint[] GetUInt32Array(string Section, string Key)
        {
            uint[] ret = null;
            string valStr = GetString(Section, Key);
            // A missing or empty value returns null rather than an empty array; otherwise each
            // comma-separated field is read like GetUInt32, and an empty field becomes 0, so
            // 10h,,5 gives 16, 0, 5.
            if (valStr != "")
            {
                string[] valArray = valStr.Split(',');
                ret = new uint[valArray.Length];
                for (int i = 0; i < valArray.Length; i++)
                {
                    if (valArray[i].EndsWith("h"))
                    {
                        ret[i] = uint.Parse(valArray[i].Substring(0, valArray[i].Length - 1), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    else if (valArray[i] != "")
                    {
                        ret[i] = uint.Parse(valArray[i]);
                    }
                    else
                    {
                        ret[i] = 0x00;
                    }
                }
            }
            return ret;
        }

        public byte[] GetUInt8Array(string Section, string Key)
        {
            byte[] ret = null;
            string valStr = GetString(Section, Key);
            // Same splitting as GetUInt32Array with byte fields, each of which must fit 0 to 255.
            if (valStr != "")
            {
                string[] valArray = valStr.Split(',');
                ret = new byte[valArray.Length];
                for (int i = 0; i < valArray.Length; i++)
                {
                    if (valArray[i].EndsWith("h"))
                    {
                        ret[i] = byte.Parse(valArray[i].Substring(0, valArray[i].Length - 1), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    else if (valArray[i] != "")
                    {
                        ret[i] = byte.Parse(valArray[i]);
                    }
                    else
                    {
                        ret[i] = 0x00;
                    }
                }
            }
            return ret;
        }

        public int GetInt32(string Section, string Key)
        {
            int ret = 0x00;
            string valStr = GetString(Section, Key);
            if (valStr.EndsWith("h"))
            {
                // Hex text is read as the raw 32-bit pattern, so FFFFFFFFh gives -1 and 80000000h
                // gives int.MinValue.
                ret = int.Parse(valStr.Substring(0, valStr.Length - 1), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else if (valStr != "")
            {
                ret = int.Parse(valStr);
            }
            else
            {
                // Unlike the unsigned readers, a missing or empty value gives -1 here rather than
                // 0.
                ret = -1;
            }
            return ret;
        }
    }
}
