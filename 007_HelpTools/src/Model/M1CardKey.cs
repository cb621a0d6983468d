namespace HelpTools.Model
{
    /// <summary>
    /// M1卡扇区密码
    /// </summary>
    public class M1CardKey
    {
        /// <summary>
        /// 密码（12位）
        /// </summary>
        public string key { get; set; }

        /// <summary>
        /// 是否为十六进制
        /// </summary>
        public bool IsHex { get; set; }
    }
}
