using System;
using System.Security.Cryptography;
using System.Text;

namespace Com.Dalvedex.Business.API
{
    /// <summary>
    /// 金桥会员接口的流水号与应答码
    /// </summary>
    public static class State
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// 生成指定位数的随机数字串（流水号用，流水号为数字）
        /// </summary>
        public static string RandomCode(int length)
        {
            StringBuilder sb = new StringBuilder(length);
            lock (random)
            {
                for (int i = 0; i < length; i++)
                {
                    sb.Append(random.Next(0, 10));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 应答码对应的错误信息
        /// </summary>
        public static string backState(string respCode)
        {
            switch (respCode)
            {
                case "02": case "2": return "余额不足";
                case "03": case "3": return "卡号不存在";
                case "04": case "4": return "卡已冻结或挂失";
                case "05": case "5": return "签名错误";
                case "06": case "6": return "流水号重复";
                case "07": case "7": return "原交易不存在";
                case "08": case "8": return "交易已撤销";
                default: return "交易失败，应答码：" + respCode;
            }
        }
    }

    /// <summary>
    /// SHA256 签名
    /// </summary>
    public static class Unit256
    {
        /// <summary>
        /// UTF-8 编码后取 SHA256，返回小写十六进制串
        /// </summary>
        public static string SHA256(string str)
        {
            using (SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(str ?? ""));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
