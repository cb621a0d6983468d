using System.Text;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 汉字转拼音首字母（按GB2312一级汉字的拼音区位）
    /// </summary>
    public static class Spell
    {
        private static readonly int[] AreaCodes = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52698, 52698, 52980, 53689, 54481, 55290 };
        private const string Letters = "ABCDEFGHJJKLMNOPQRSTWWWXYZ";

        /// <summary>
        /// 返回字符串中各字的拼音首字母；字母与数字原样保留（大写），其他字符忽略
        /// </summary>
        public static string Convert(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c))
                    {
                        sb.Append(char.ToUpper(c));
                    }
                    continue;
                }
                byte[] bytes = gb2312.GetBytes(c.ToString());
                if (bytes.Length != 2)
                {
                    continue;
                }
                int code = bytes[0] * 256 + bytes[1];
                for (int i = Letters.Length - 1; i >= 0; i--)
                {
                    if (code >= AreaCodes[i] && code < AreaCodes[i + 1])
                    {
                        sb.Append(Letters[i]);
                        break;
                    }
                }
            }
            return sb.ToString();
        }
    }
}
