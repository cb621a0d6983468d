/*
 * Builds printer control strings, mostly by joining a fixed escape prefix with parameters that are
 * each cast to a single char. The caller joins these strings into the print content. CmdCutPage is
 * the only method that reads configuration; every other method depends only on its arguments.
 */
using Com.Dalvedex.Common;
namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 打印机命令
    /// </summary>
    public class PrinterCMD
    {

        #region 设置命令
        /// <summary>
        /// 初始化命令
        /// </summary>
        /// <returns></returns>
        public string CmdSetPos()
        {
            return "\x1b@";
        }

        /// <summary>
        /// 进纸器从垂直方向
        /// </summary>
        /// <returns></returns>
        public string CmdNormalLineSpacing()
        {
            return "\u001b2";
        }
        /// <summary>
        /// 设置字符间距
        /// </summary>
        /// <param name="spacing"></param>
        /// <returns></returns>
        public string CmdSetLineSpacing(int spacing)
        {
            // The int becomes a single character through an explicit cast, which keeps only its
            // low 16 bits. No range check is made, so the caller must pass a value the command
            // accepts.
            return "\u001b3" + ((char)spacing).ToString();
        }
        /// <summary>
        /// 换行
        /// </summary>
        /// <returns></returns>
        public string CmdEnter()
        {
            return '\n'.ToString();
        }
        /// <summary>
        /// 设置对齐方式
        /// </summary>
        /// <param name="align"></param>
        /// <returns></returns>
        public string CmdTextAlign(int align)
        {
            // Like the other single-argument commands, the value is appended unchecked as one
            // character.
            return "\u001ba" + ((char)align).ToString();
        }
        /// <summary>
        /// 设置加粗
        /// </summary>
        /// <param name="bold"></param>
        /// <returns></returns>
        public string CmdTextBold(int bold)
        {
            return "\u001bE" + ((char)bold).ToString();
        }
        /// <summary>
        /// 卡纸报警
        /// </summary>
        /// <param name="count"></param>
        /// <param name="leep"></param>
        /// <returns></returns>
        public string CmdBeep(int count, int leep)
        {
            // count and leep are appended as two single characters, in that order.
            return "\u001bB" + ((char)count).ToString() + ((char)leep).ToString();
        }
        /// <summary>
        /// 卡纸报警（一配图）
        /// </summary>
        /// <param name="count"></param>
        /// <param name="leep"></param>
        /// <returns></returns>
        public string CmdBeepForYPT(int count, int leep)
        {
            return "\u001d\u0007" + (char)count + (char)1 + (char)1; //PP-300打印机不会叫
        }

        public string CmdBeepForXBY(int count)
        {
            return "";
        }
        /// <summary>
        /// 打印颜色
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public string CmdColor(int color)
        {
            return "\x1br" + ((char)color).ToString();
        }
        /// <summary>
        /// 打印字符大小
        /// </summary>
        /// <param name="nfontsize"></param>
        /// <returns></returns>
        public string CmdFontSize(int nfontsize)
        {
            string fontsizestr = "";
            switch (nfontsize)
            {
                // -1 and 0 produce the same string. Sizes outside -1 to 12 return an empty string,
                // so nothing is added to the output.
                case -1: fontsizestr = "\x1d!\x00"; break;
                case 0: fontsizestr = "\x1d!\x00"; break;
                case 1: fontsizestr = "\x1d!\x01"; break;
                case 2: fontsizestr = "\x1d!\x10"; break;
                case 3: fontsizestr = "\x1d!\x11"; break;
                case 4: fontsizestr = "\x1d!\x02"; break;
                case 5: fontsizestr = "\x1d! "; break;
                case 6: fontsizestr = "\x1d!\""; break;
                case 7: fontsizestr = "\x1d!\x03"; break;
                case 8: fontsizestr = "\x1d!0"; break;
                case 9: fontsizestr = "\x1d!3"; break;
                case 10: fontsizestr = "\x1d!\x04"; break;
                case 11: fontsizestr = "\x1d!@"; break;
                case 12: fontsizestr = "\x1d!D"; break;
            }
            return fontsizestr;
        }
        /// <summary>
        /// 打印字符大小
        /// </summary>
        /// <param name="size">大小的倍数</param>
        /// <returns></returns>
        public string CmdFontSizeBTPM280(int size)
        {
            string fontsizestr = "";

            switch (size)
            {
                case 1: fontsizestr = "\x1C!\x08"; break;
                case 2: fontsizestr = "\x1C!\x04"; break;
                case 3: fontsizestr = "\x1C!\x0C"; break;
                // Sizes other than 1, 2 and 3 fall back to the default string instead of returning
                // empty.
                default: fontsizestr = "\x1C!\x00"; break;
            }
            return fontsizestr;
        }

        public string CmdFontSizeBTPM2801(int size)
        {
            string fontsizestr = "";

            switch (size)
            {
                case 1: fontsizestr = "\x1b!\x11"; break;
                case 2: fontsizestr = "\x1b!\x21"; break;
                case 3: fontsizestr = "\x1b!\x31"; break;
                // Sizes other than 1, 2 and 3 give the default string.
                default: fontsizestr = "\x1b!\x01"; break;
            }
            return fontsizestr;
        }

        /// <summary>
        /// 切纸跳到指定行数
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public string CmdPageGO(int line)
        {
            return "\u001bd" + ((char)line).ToString();
        }
        /// <summary>
        /// 切纸
        /// </summary>
        /// <returns></returns>
        public string CmdCutPage()
        {
            // The setting is read on every call. The default "0" gives the first form, and any
            // other value, not only "1", gives the second.
            var v = Com.Dalvedex.Common.Settings.GetLocalSetting<string>("IsMeiTuanPrinter", "0");
            if (v == "0")
            {
                return "\x1Bm";
            }

            else
            {
                return "\x1d\x56\x42\x00";
            }
          
        }
        /// <summary>
        /// 切纸 半切方式（用于定额通用命令）
        /// </summary>
        /// <returns></returns>
        public string CmdHalfCutPage()
        {
            return "\x1dV" + (char)1;
        }
        /// <summary>
        /// 查询状态
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string CmdReturnStatus(int num)
        {
            // The num argument is appended as one character after the fixed prefix.
            return "\x10\x04" + ((char)num).ToString();
        }
        public string CmdReturnStatus()
        {
            // This overload returns a fixed string with no parameter.
            return "\x10\t";
        }
        #endregion

        #region 打印条码命令

        /// <summary>
        /// 设置高度
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string CmdTiaoMaHeight(int num)
        {
            return "\x1dh" + ((char)num).ToString();
        }
        /// <summary>
        /// 设置宽度
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string CmdTiaoMaWidth(int num)
        {
            return "\x1dw" + ((char)num).ToString();
        }
        /// <summary>
        /// 设置位置信息打印
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string CmdTiaoMaWeiZi(int num)
        {
            // CmdTiaoMaWeiZi and CmdTiaoMaStringPosition build identical strings.
            return "\x1dH" + ((char)num).ToString();
        }
        /// <summary>
        /// 设置打印位置
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string CmdTiaoMaStringPosition(int num)
        {
            return "\x1dH" + ((char)num).ToString();
        }


        /// <summary>
        /// 打印条码
        /// </summary>
        /// <param name="numstr"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public string CmdTiaoMaPrint(string numstr, E_TIAOMA_CODE code = E_TIAOMA_CODE.Code39)
        {
            if (code == E_TIAOMA_CODE.Code39)
            {
                // numstr is inserted unchanged and followed by a NUL character.
                return "\x1dk\x04" + (numstr) + '\0';
            }
            else if (code == E_TIAOMA_CODE.Code128B)
            {
                // The length character counts the two characters of "{B" plus the data. Example:
                // "12345" gives a length of 7, then "{B12345".
                return "\x1dk" + (char)73 + (char)(numstr.Length + 2) + "{B" + numstr;
            }
            else
            {
                // Any code other than Code39 and Code128B falls back to the Code39 form.
                return "\x1dk\x04" + (numstr) + '\0';
            }
        }
        #endregion

        #region 打开钱箱

        /// <summary>
        /// 打开钱箱
        /// </summary>
        /// <returns></returns>
        public string CmdQianXiang()
        {
            // A fixed four-character sequence with no parameters.
            return "\x1Bp" + '\0' + '<' + '\xFF';
        }

        public string CmdQianXiangForSunMi()
        {
            // A fixed sequence for this printer model; it takes no parameters.
            return "\x10\x14" + "\0" + "\0" + "\0";
        }
        #endregion


    }
}
