using System.Collections.Generic;

namespace HelpTools.Model
{
    /// <summary>
    /// M1卡：16个扇区的密码
    /// </summary>
    public class M1Card
    {
        /// <summary>
        /// 扇区0~15的密码
        /// </summary>
        public List<M1CardKey> secKeyList { get; set; }
    }
}
