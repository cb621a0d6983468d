using System;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public static class StringTool
    {
        /// <summary>
        /// 是否全角（非 ASCII）字符串：含任一宽字符即为真
        /// </summary>
        public static bool IsQuanJiao(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char c in text)
            {
                if (c > 0x7F)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 按 GB18030 方式计显示宽度：ASCII 计 1，其余字符计 2
        /// </summary>
        public static int CountBytesLikeGB18030(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    i++;
                }
                count += text[i] > 0x7F ? 2 : 1;
            }
            return count;
        }

        /// <summary>
        /// Base64 解码（UTF-8），不是 Base64 时原样返回
        /// </summary>
        public static string DecodeBase64(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return "";
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(code));
            }
            catch (FormatException)
            {
                return code;
            }
        }
    }
}
