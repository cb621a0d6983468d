// Part of the stand-in for the vendor's product server: sign-in against the store's users, and the machine-authorisation check (always refused).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    static partial class Handlers
    {
        /// <summary>
        /// 登录：basedata\SysGroupUser.json 里 UserID 相同（不分大小写）且 Password 与所传的相同（与客户端比较的一样，不分大小写）的用户；
        /// 刷卡登录（shouQuanCode）找授权码相同的用户；只认启用（IsEnable）的用户，与客户端一样。找到则 Data 为该用户（不含密码），否则拒绝
        /// </summary>
        public static string SysGroupUserLogin(Call call)
        {
            string card = call["shouQuanCode"];
            JObject user = Store.Read("basedata/SysGroupUser.json").OfType<JObject>().FirstOrDefault(u => (bool?)u["IsEnable"] == true && (string.IsNullOrEmpty(card)
                ? string.Equals((string)u["UserID"], call["userID"], StringComparison.OrdinalIgnoreCase) && string.Equals((string)u["Password"] ?? "", call["password"] ?? "", StringComparison.OrdinalIgnoreCase)
                : string.Equals((string)u["ShouQuanCode"], card, StringComparison.OrdinalIgnoreCase)));
            if (user == null)
            {
                return Call.Result(1, string.IsNullOrEmpty(card) ? "用户名或密码错误" : "授权卡无效", null);
            }
            user.Remove("Password");
            return Call.Result(0, "", user);
        }

        /// <summary>
        /// 机器授权检查：本替身不授权任何机器，总是拒绝
        /// </summary>
        public static string MachineControlAuthHandler(Call call)
        {
            return Call.Result(1, "机器 " + call["MachineName"] + "（" + call["HardwareID"] + "）未获授权使用模块 " + call["ModuleID"], null);
        }
    }
}
