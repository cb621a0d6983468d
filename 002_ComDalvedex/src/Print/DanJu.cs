/*
 * Turns order data into the line-based text that the print layer sends to receipt printers. Each
 * text line is encoded as "align=…&size=…&text=…" and ends in CRLF, and bracketed markers stand
 * for blank lines, paper cuts, the cash drawer, pictures and QR codes. The abstract DanJu class
 * holds the helpers that every receipt kind shares: width measuring, padding and truncating for
 * fixed columns, separator lines, splitting dishes into main dishes and their side dishes, and
 * masking card numbers. It also carries an optional IDbCommand, and every query, batch and scalar
 * call here goes through it once it is set. Otherwise those calls fall back to DataManager's own
 * methods. The static GetDanJu overloads map an E_DANJU value to the factory of a concrete receipt
 * class, for a paper width and optionally a shared command.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System;
using System.Linq;
using System.Text;
using Com.Dalvedex.Print;
using ThoughtWorks.QRCode.Codec;
using System.Drawing;
using System.Drawing.Imaging;
using static Com.Dalvedex.Common.CommonTool;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Base for every receipt kind created by GetDanJu. Derived classes build their text with the
    /// protected helpers and share the database command and paper width held here.
    /// </summary>
    public abstract class DanJu
    {
        /// <summary>
        /// Stays null until the IDbCommand constructor, SetDataCommand or GetCommand sets it.
        /// ExecuteQuery, ExecuteBatch and ExecuteScalar choose their DataManager path by whether it
        /// is null.
        /// </summary>
        protected IDbCommand cmd; //数据库连接命令
        /// <summary>
        /// Read once, when the type is first used, so a later change to the local setting has no
        /// effect until restart. When it is true, GetPrintLine, PrintPic and GetAnotherPrintCmd
        /// force align and size to 0, and the shortest separator lines are used.
        /// </summary>
        public static bool isAiBaoPrinter = Settings.GetLocalSetting("aiBaoPrinter", "0").Equals("1"); //是否为爱宝打印机,0表示非爱宝打印机,1表示爱宝打印机

        /// <summary>
        /// 对齐方式、字号（同 E_DANJU_ALIGN、E_DANJU_FONT_SIZE 的取值）与 80 毫米单据的类别行宽
        /// </summary>
        public const int ALIGN_CENTER = 1;
        public const int ALIGN_RIGHT = 2;
        public const int SIZE_BIG_HEIHT = 1;
        public const int SIZE_NORMAL_BIG = 3;
        public const int WORD_WIDTH = 32;

        /// <summary>
        /// 爱宝打印机的打印纸宽度,仅限爱宝打印机使用
        /// </summary>
        public E_PAPER_TYPE paperType { get; set; }
        /// <summary>
        /// Leaves cmd null and paperType at the enum's default value, so separator lines follow
        /// whichever branch that default falls into.
        /// </summary>
        public DanJu() { }
        /// <summary>
        /// Lets several receipt objects reuse one command, and through it one connection. Queries
        /// then run through DataManager's overloads that take a command.
        /// </summary>
        public DanJu(IDbCommand cmd)//构造以供重用数据库连接
        {
            SetDataCommand(cmd);
        }

        /// <summary>
        /// Sets only the paper width, so cmd stays null and database calls use DataManager's own
        /// methods until a command is set.
        /// </summary>
        public DanJu(E_PAPER_TYPE type)
        {
            this.paperType = type;
        }

        #region 获取数据库操作命令

        /// <summary>
        /// Creates the command lazily from a DataManager connection and caches it in cmd. After the
        /// first call, ExecuteQuery, ExecuteBatch and ExecuteScalar also switch to this cached
        /// command, so calling it changes how later queries run.
        /// </summary>
        public IDbCommand GetCommand()
        {
            if (object.Equals(cmd, null))
            {
                IDbConnection conn = DataManager.Instance.GetConnection();
                cmd = conn.CreateCommand();
            }
            return cmd;
        }
        #endregion

        #region 单据输出相关方法

        /// <summary>
        /// 获得一行打印内容,可定义打印的类型
        /// </summary>
        /// <param name="pszString">文本内容</param>
        /// <param name="align">文本的位置</param>
        /// <param name="size">文本的大小</param>
        /// <returns>格式化后的字符串</returns>
        public static string GetPrintLine(string pszString, E_DANJU_ALIGN align, E_DANJU_FONT_SIZE size)
        {
            return GetPrintLine(pszString, (int)align, (int)size);
        }

        /// <summary>
        /// 获得一行打印内容,可定义打印的类型
        /// </summary>
        /// <param name="pszString">文本内容</param>
        /// <param name="nFontAlign">文本的位置</param>
        /// <param name="nFontSize">文本的大小</param>
        /// <returns>格式化后的字符串</returns>
        public static string GetPrintLine(string pszString, int nFontAlign, int nFontSize)
        {
            //获得内容的时候就从内容里面去除回车,防止因回车导致文本串成单号的问题
            pszString = pszString.Replace(Environment.NewLine, "").Replace("\r", "").Replace("\n", "");
            // The AiBao printer always gets align 0 and size 0 whatever the caller asks for. For
            // example, ("合计", 1, 3) becomes "align=0&size=0&text=合计\r\n" there and
            // "align=1&size=3&text=合计\r\n" elsewhere.
            if (isAiBaoPrinter)
            {
                return string.Format("align={0}&size={1}&text={2}\r\n", 0, 0, pszString);
            }
            else
            {
                return string.Format("align={0}&size={1}&text={2}\r\n", nFontAlign, nFontSize, pszString);
            }
        }

        /// <summary>
        /// 获得一行正常大小的打印内容
        /// </summary>
        public static string GetPrintLine(string pszString, int nFontAlign)
        {
            return GetPrintLine(pszString, nFontAlign, 0);
        }

        /// <summary>
        /// Uses a second record layout that places text by x and y position instead of by
        /// alignment, with bold given as 1 or 0. For example, ("A", 10, 20, 0, true) yields
        /// "x=10&amp;y=20&amp;size=0&amp;bold=1&amp;text=A\r\n". The AiBao setting is not applied
        /// here.
        /// </summary>
        public static string GetPrintLine(string pszString, int x, int y, int size, bool isBold)
        {
            //获得内容的时候就从内容里面去除回车,防止因回车导致文本串成单号的问题
            pszString = pszString.Replace(Environment.NewLine, "").Replace("\r", "").Replace("\n", "");
            return string.Format("x={0}&y={1}&size={2}&bold={3}&text={4}\r\n", x, y, size, isBold ? 1 : 0, pszString);
        }

        /// <summary>
        /// 获得一行正常大小、居左的打印内容
        /// </summary>
        public static string GetPrintLine(string line)
        {
            // Align 0 and size 0 are the values the AiBao branch also forces, so this line prints
            // the same on both printer types.
            return GetPrintLine(line, 0, 0);
        }

        /// <summary>
        /// 打印虚线
        /// </summary>
        protected string PrintSeparatedLine(E_PAPER_TYPE paperType)
        {
            // Each paper width has its own fixed separator length. The DanJuLineStyle setting "0"
            // gives a solid line, and any other value gives a spaced dash line. Widths other than
            // 80 mm and 76 mm use the shorter line, which is shortened again for the AiBao
            // printer.
            if (paperType == E_PAPER_TYPE.八十毫米)
            {
                // The DanJuLineStyle system setting is read again on every call, so a change to it
                // applies to the next separator without a restart.
                if (Settings.GetSystemConfig("DanJuLineStyle", "0").Equals("0"))
                {
                    return GetPrintLine("------------------------------------------", 0, 0);
                }
                else
                {
                    return GetPrintLine("- - - - - - - - - - - - - - - - - - - - - ", 0, 0);
                }
            }
            else if (paperType == E_PAPER_TYPE.七十六毫米)
            {
                if (Settings.GetSystemConfig("DanJuLineStyle", "0").Equals("0"))
                {
                    return GetPrintLine("----------------------------------------", 0, 0);
                }
                else
                {
                    return GetPrintLine("- - - - - - - - - - - - - - - - - - - - ", 0, 0);
                }
            }
            else
            {
            
                if (Settings.GetSystemConfig("DanJuLineStyle", "0").Equals("0"))
                {
					if (!isAiBaoPrinter)
					{
						return GetPrintLine("--------------------------------", 0, 0);
					}
					else
					{
						return GetPrintLine("-----------------------------", 0, 0);
					}
                }
                else
                {
					if (!isAiBaoPrinter)
					{
						return GetPrintLine("- - - - - - - - - - - - - - - - ", 0, 0);
					}
					else
					{
						return GetPrintLine("- - - - - - - - - - - - - - -", 0, 0);
					}
                }
            }
        }

        /// <summary>
        /// 打印虚线
        /// </summary>
        protected string PrintSeparatedLine()
        {
            // Uses the paper width stored on this instance, as set by the E_PAPER_TYPE constructor
            // or the property.
            return PrintSeparatedLine(paperType);
        }

        /// <summary>
        /// 打印虚线
        /// </summary>
        protected string PrintSeparatedLineNew(string printOption)
        {
            // This matches PrintSeparatedLine, except that on 80 mm paper a printOption of exactly
            // "1" selects a longer line. Other paper widths ignore printOption.
            if (paperType == E_PAPER_TYPE.八十毫米)
            {
                if (Settings.GetSystemConfig("DanJuLineStyle", "0").Equals("0"))
                {
                    // An exact string comparison, so a null or any other value, such as " 1",
                    // keeps the normal 80 mm length.
                    if(printOption == "1")
                    {
                        return GetPrintLine("------------------------------------------------", 0, 0);
                    }
                    else
                    {
                        return GetPrintLine("------------------------------------------", 0, 0);
                    }
                }
                else
                {
                    if (printOption == "1")
                    {
                        return GetPrintLine("- - - - - - - - - - - - - - - - - - - - - - - - ", 0, 0);
                    }
                    else
                    {
                        return GetPrintLine("- - - - - - - - - - - - - - - - - - - - - ", 0, 0);
                    }
                }
            }
            else if (paperType == E_PAPER_TYPE.七十六毫米)
            {
                if (Settings.GetSystemConfig("DanJuLineStyle", "0").Equals("0"))
                {
                    return GetPrintLine("----------------------------------------", 0, 0);
                }
                else
                {
                    return GetPrintLine("- - - - - - - - - - - - - - - - - - - - ", 0, 0);
                }
            }
            else
            {

                if (Settings.GetSystemConfig("DanJuLineStyle", "0").Equals("0"))
                {
                    if (!isAiBaoPrinter)
                    {
                        return GetPrintLine("--------------------------------", 0, 0);
                    }
                    else
                    {
                        return GetPrintLine("-----------------------------", 0, 0);
                    }
                }
                else
                {
                    if (!isAiBaoPrinter)
                    {
                        return GetPrintLine("- - - - - - - - - - - - - - - - ", 0, 0);
                    }
                    else
                    {
                        return GetPrintLine("- - - - - - - - - - - - - - -", 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// 是否处理单据菜肴数据
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsHandleDishData()
        {
            // Only the exact value "1" turns on dish memos. The method is virtual, so a derived
            // receipt can decide this in its own way.
            return string.Equals(Settings.GetSystemConfig("IsShowIntroductionOfDishes", "0"), "1");
        }

        /// <summary>
        /// 处理菜肴数据
        /// </summary>
        /// <param name="orderDishList"></param>
        /// <returns></returns>
        protected List<Dictionary<string, object>> GetHandledOrderDishList(List<Dictionary<string, object>> orderDishList)
        {
            // Returns the same list object untouched when the feature is off or the list is empty.
            // A null list would throw at Count.
            if (!IsHandleDishData() || orderDishList.Count <= 0)
            {
                return orderDishList;
            }
            // The base dish list is loaded once per call and reused for every order dish below.
            List<BaseDish> baseDishList = BaseDataHandler.Instance.GetBaseDishList();
            foreach (Dictionary<string, object> orderDish in orderDishList)
            {
                // Without base data, every dish still gets an empty Memo, so later code can read
                // the key without checking for it.
                if (baseDishList == null || baseDishList.Count <= 0)
                {
                    orderDish.Add("Memo", "");
                    continue;
                }
                // Matches by comparing each base dish UID with the order dish's DishID as strings.
                // Each dictionary must have a DishID key, or the indexer throws.
                var query = baseDishList.Where(o => string.Equals(o.UID, orderDish["DishID"].ToString()));
                if (query.Count() > 0)
                {
                    // Changes the caller's dictionaries in place. Dictionary.Add throws if a dish
                    // already has a Memo key, so the same list must not be passed through this
                    // method twice.
                    orderDish.Add("Memo", query.First().Memo);
                }
                else
                {
                    orderDish.Add("Memo", "");
                }
            }
            return orderDishList;
        }

        /// <summary>
        /// 打印空行
        /// </summary>
        /// <returns></returns>
        protected string PrintBlank()
        {
            // A marker line for a blank line, not an align/size record. It ends in CRLF like the
            // text records.
            return "[blank]\r\n";
        }

        /// <summary>
        /// 打印走纸命令
        /// </summary>
        /// <returns></returns>
        protected string PrintCutPage()
        {
              // A marker for the paper cut, on its own CRLF-terminated line.
              return "[cutpage]\r\n";

        }

        /// <summary>
        /// 打印钱箱命令
        /// </summary>
        /// <returns></returns>
        protected string PrintQianXiang()
        {
            // The cash drawer marker is returned without a trailing CRLF, so anything appended
            // after it continues on the same record.
            return "[openqianxiang]";
        }
        /// <summary>
        /// The picture record names a file, such as the name returned by GenerateFPImage. Alignment
        /// defaults to 1 and is forced to 0 for the AiBao printer.
        /// </summary>
        protected string PrintPic(string fileName,int nFontAlign = 1)
        {
            if (isAiBaoPrinter)
            {
               return "[pic]align=0&name=" + fileName + "\r\n";
            }
            else
            {
                return "[pic]align=" + nFontAlign.ToString() + "&name=" + fileName + "\r\n";
            }
        }

        /// <summary>
        /// Gives a segment that starts with "&amp;&amp;&amp;" and has no CRLF. Newlines in
        /// pszString are not stripped here, unlike in GetPrintLine.
        /// </summary>
        protected string GetAnotherPrintCmd(string pszString, int nFontAlign, int nFontSize)
        {
            if(isAiBaoPrinter)
            {
                return "&&&align=0&size=0&text=" + pszString;
            }
            else
            {
                return "&&&align=" + nFontAlign.ToString() + "&size=" + nFontSize.ToString() + "&text=" + pszString;
            }
        }

        /// <summary>
        /// Builds a QR record from the given text with no size field. The text is joined as is, so
        /// line breaks or '&amp;' in it go into the record unchanged.
        /// </summary>
        protected string PrintQrCode(string url, int nFontAlign = 1)
        {
            return "[qr]align=" + nFontAlign.ToString() + "&text=" + url + "\r\n";
        }

        /// <summary>
        /// The same record as PrintQrCode, with "&amp;size=" added at the end. For example, ("abc",
        /// 1, 6) gives "[qr]align=1&amp;text=abc&amp;size=6\r\n".
        /// </summary>
        protected string PrintQrCodeSize(string url, int nFontAlign, int size)
        {
            return "[qr]align=" + nFontAlign.ToString() + "&text=" + url + "&size=" + size.ToString() + "\r\n";
        }

        /// <summary>
        /// 格式化字符串(用于固定字符串的长度,不足部分用空格补足,该方式是为优先初步实现功能而用)
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len">需要固定的字符长度,对于汉字是1个字符串占两个字母的长度</param>
        /// <param name="size">字体的大小</param>
        /// <returns></returns>
        protected string FixStringLength(string str, int len)
        {
            // Size 0 gives a font factor of 1, so the padding is simply len minus the measured
            // width.
            return FixStringLength(str, len,0);
        }

        /// <summary>
        /// 格式化字符串(用于固定字符串的长度,不足部分用空格补足,该方式是为优先初步实现功能而用)
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len">需要固定的字符长度,对于汉字是1个字符串占两个字母的长度</param>
        /// <param name="size">字体的大小</param>
        /// <returns></returns>
        protected string FixStringLength(string str, int len,int size)
        {
            // The measured width already includes the font factor, so an enlarged string counts as
            // wider.
            int strLen = GetStrLength(str,size);
            //是否放大，正常大小情况下为1，放大2倍为2，3倍为3，以此类推
            int sizeFlag = GetFontTimes(size);
            // Each padding space is also counted at the font factor. For example, len 32 with "ab"
            // at size 3 (factor 2) gives strLen 4 and (32-4)/2 = 14 spaces. Text wider than len is
            // not cut, and gets no padding.
            int plus_count = (len - strLen) / sizeFlag;
            if (plus_count > 0)
            {
                for (int i = 0; i < plus_count; i++)
                {
                    str += " ";
                }
            }
            return str;
        }

        /// <summary>
        /// 格式化菜品类别单据格式
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len">需要固定的字符长度,对于汉字是1个字符串占两个字母的长度</param>
        /// <param name="size">字体的大小</param>
        /// <returns></returns>
        protected string DishTypePrintToZhangDanText(string str, int len, int size, string sumMoney)
        {
            int strLen = GetStrLength(str, size);
            // The integer division runs before Math.Floor, so a negative remainder rounds toward
            // zero. For len 32 and a width-4 type name, 28 is split as 14 dashes before and 14
            // after. For 27 it is 13 before and 14 after.
            int plus_count = Convert.ToInt32(Math.Floor((decimal)((len - strLen) / 2)));
            // The right side takes whatever the left side did not. When the name is wider than
            // len, both counts come out zero or negative, so no dashes are added.
            int temp = (len - strLen) - plus_count;
            string zf = "";
            //菜品类别前补充'-'
            for (int i = 0; i < plus_count; i++)
            {
                zf += "-";
            }

            zf += str;

            for (int i = 0; i < temp; i++)
            {
                zf += "-";
            }
            // sumMoney is appended after the right-hand dashes. It is not part of len, so the full
            // line is len plus the amount's own width.
            zf += sumMoney;
            return zf;
        }

        /// <summary>
        /// 格式化字符串(用于固定字符串的长度,不足部分用空格补足在字符串的前面,该方式是为优先初步实现功能而用)
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len">需要固定的字符长度,对于汉字是1个字符串占两个字母的长度</param>
        /// <param name="size">字体的大小</param>
        /// <returns></returns>
        protected string FixLeftStringLength(string str, int len, E_DANJU_FONT_SIZE? size = E_DANJU_FONT_SIZE.正常大小)
        {
            // A null size is treated as normal size.
            return FixLeftStringLength(str, len, (int)(size ?? E_DANJU_FONT_SIZE.正常大小));
        }

        /// <summary>
        ///  格式化字符串(用于固定字符串的长度,不足部分用空格补足在字符串的前面,该方式是为优先初步实现功能而用)
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len">需要固定的字符长度,对于汉字是1个字符串占两个字母的长度</param>
        /// <param name="size">字体的大小</param>
        /// <returns></returns>
        protected string FixLeftStringLength(string str, int len, int size)
        {
            List<string> listStr = new List<string>();
            int strLength = 0;
            // Every character counts as fixLen columns, or twice that for full-width characters.
            // The same factor divides the spare width into padding spaces.
            int fixLen = GetFontTimes(size);
            //为解决华文仿宋显示问题，对于部分文本将按两个汉字来处理
            foreach (char c in str)
            {
                string s = c.ToString();
                int qjCount = 0;
                // These three symbols are counted as two columns even when StringTool.IsQuanJiao
                // would treat them as narrow, so that they are measured the way they print.
                if (s == "↓" || s == "°" || s == "·")
                {
                    qjCount = 2 * fixLen;
                }
                else if (StringTool.IsQuanJiao(s))
                {
                    qjCount = 2 * fixLen;
                }
                else
                {
                    qjCount = fixLen;
                }
                // Cuts the string at the first character that would go past len, so the result is
                // never wider than len. For example, len 5 with "1234567" keeps "12345".
                if (strLength + qjCount > len)
                {
                    break;
                }
                else
                {
                    strLength += qjCount;
                    listStr.Add(s);
                }
            }
            str = string.Join("", listStr.ToArray());
            // Spaces are added on the left, which right-aligns the text. For example, len 10, size
            // 0 and "abc" give 7 leading spaces.
            int plus_count = (len - strLength) / fixLen;
            if (plus_count > 0)
            {
                for (int i = 0; i < plus_count; i++)
                {
                    str = " " + str;
                }
            }
            return str;
        }

        /// <summary>
        ///  格式化字符串(用于固定字符串的长度,不足部分用空格补足在右边,该方式是为优先初步实现功能而用)
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len">需要固定的字符长度,对于汉字是1个字符串占两个字母的长度</param>
        /// <param name="size">字体的大小</param>
        /// <returns></returns>
        protected string FixRightStringLength(string str, int len, int size)
        {
            List<string> listStr = new List<string>();
            int strLength = 0;
            int fixLen = GetFontTimes(size);
            //为解决华文仿宋显示问题，对于部分文本将按两个汉字来处理
            foreach (char c in str)
            {
                string s = c.ToString();
                int qjCount = 0;
                if (s == "↓" || s == "°" || s == "·")
                {
                    qjCount = 2 * fixLen;
                }
                else if (StringTool.IsQuanJiao(s))
                {
                    qjCount = 2 * fixLen;
                }
                else
                {
                    qjCount = fixLen;
                }
                if (strLength + qjCount > len)
                {
                    break;
                }
                else
                {
                    strLength += qjCount;
                    listStr.Add(s);
                }
            }
            str = string.Join("", listStr.ToArray());

            // The division is done in doubles, and the loop runs while i is below the quotient, so
            // a fractional remainder rounds up. For example, 3 spare columns with factor 2 give
            // 1.5, and the loop adds 2 spaces. FixLeftStringLength would add 1.
            double plus_count = (double)(len - strLength) / fixLen;
            if (plus_count > 0)
            {
                for (int i = 0; i < plus_count; i++)
                {
                    str += " ";
                }
            }
            return str;
        }

        /// <summary>
        ///  获取字符串在打印时的长度
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected int GetStrLength(string str)
        {
            return GetStrLength(str, 0);
        }

        /// <summary>
        /// 获取字符串在打印时的长度
        /// </summary>
        /// <param name="str"></param>
        /// <param name="size">字体的大小</param>
        /// <returns></returns>
        protected int GetStrLength(string str, int size)
        {
            // The width is the count from StringTool.CountBytesLikeGB18030 multiplied by the font
            // factor. The column limits in the other helpers are expressed in these units.
            return StringTool.CountBytesLikeGB18030(str) * GetFontTimes(size);
        }

        /// <summary>
        /// 获取打印字符串的字体时的大小
        /// </summary>
        /// <param name="size">字体的大小</param>
        /// <returns></returns>
        protected int GetFontTimes(int size)
        {
            // Maps the size codes to a width factor: 2 and 3 give 2, 5 and 6 give 3, 8 and 9 give
            // 4, and 11 and 12 give 5. Every other value, including 0, 1, 4, 7 and 10, gives 1.
            int fontSizeTimes = 1;
            //d是否放大，正常大小情况下为1，放大2倍为2，3倍为3，以此类推
            if (size == 2 || size == 3)
            {
                fontSizeTimes = 2;
            }
            else if (size == 5 || size == 6)
            {
                fontSizeTimes = 3;
            }
            else if (size == 8 || size == 9)
            {
                fontSizeTimes = 4;
            }
            else if (size == 11 || size == 12)
            {
                fontSizeTimes = 5;
            }

            return fontSizeTimes;
        }


        /// <summary>
        /// 设置数据命令行
        /// </summary>
        /// <param name="cmd"></param>
        public void SetDataCommand(IDbCommand cmd)
        {
            // Passing null switches the query methods back to DataManager's own methods. A later
            // GetCommand call will then create a new command.
            this.cmd = cmd;
        }

        /// <summary>
        /// 打印机
        /// </summary>
        public Dictionary<string, object> Printer { get; set; }
        /// <summary>
        /// Takes the last four characters of the order code as a number, so "…0042" prints as 42 in
        /// four-times-size text. A code shorter than four characters makes Substring throw. A
        /// non-numeric tail makes TryParse leave 0.
        /// </summary>
        protected string GetOrderIndex(string orderCode)
        {
            int floatOrderCode;
            int.TryParse(orderCode.Substring(orderCode.Length - 4), out floatOrderCode);
            return GetPrintLine("流水号：" + floatOrderCode.ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.四倍大小);
        }

        /// <summary>
        /// 是否设置称重菜品的重量精度
        /// </summary>
        /// <param name="unitName">计量单位</param>
        /// <returns></returns>
        protected bool IsSetWeightPrecision(string unitName)
        {
            return CommonTool.IsSetWeightPrecision(unitName);
        }

        /// <summary>
        /// 获取带格式化的菜品份数
        /// </summary>
        /// <param name="value">菜品份数</param>
        /// <param name="unitName">计量单位</param>
        /// <returns></returns>
        protected string GetUnitFormatter(decimal value, string unitName)
        {
            return Formatter.GetUnitFormatter(value, unitName);
        }

        /// <summary>
        /// 获取带单重的菜品份数
        /// </summary>
        /// <param name="value">菜品份数</param>
        /// <returns></returns>
        protected string GetSpecialUnitFormatter(decimal value)
        {
            return Formatter.GetSpecialUnitFormatter(value);
        }

        #endregion
        /// <summary>
        /// 获取打印机名
        /// </summary>
        public string GetPrinterName
        {
            get
            {
                // Expects the Printer dictionary to hold a "Name" entry. The indexer throws if it
                // is missing, and a null Printer gives an empty string.
                if (!object.Equals(Printer, null))
                {
                    return Printer["Name"].ToString();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 是否为特定结帐方式
        /// </summary>
        /// <param name="cwkuid">财务科目ID</param>
        /// <param name="specialName">判定名称</param>
        /// <returns></returns>
        public bool IsSpecialPayManner(string cwkuid, string specialName)
        {
            // A null result from GetBaseCaiWuKeMu is not checked here, unlike in
            // IsSpecialPayMannerInclude.
            BaseCaiWuKeMu caiwu = BaseDataHandler.Instance.GetBaseCaiWuKeMu(cwkuid, false);
            // A subject without a type is matched by its own trimmed name. A typed subject is
            // matched by its type name. Both are exact, case-sensitive comparisons.
            if (string.IsNullOrEmpty(caiwu.CWKMTypeID))
            {
                return string.Equals(caiwu.CWKMName.Trim(), specialName);
            }
            else
            {
                return string.Equals(caiwu.CWKMTypeName, specialName);
            }
        }


        /// <summary>
        /// 是否为特定结帐方式包含
        /// </summary>
        /// <param name="cwkuid">财务科目ID</param>
        /// <param name="specialName">判定名称</param>
        /// <returns></returns>
        public bool IsSpecialPayMannerInclude(string cwkuid, string specialName)
        {
            BaseCaiWuKeMu caiwu = BaseDataHandler.Instance.GetBaseCaiWuKeMu(cwkuid, false);
            // An unknown subject counts as not matching, so it is not treated as the special
            // payment method.
            if (object.Equals(caiwu, null))
            {
                return false;
            }
            if (string.IsNullOrEmpty(caiwu.CWKMTypeID))
            {
                // A subject without a type matches when specialName appears anywhere in its
                // trimmed name. The type-name branch below still needs an exact match.
                return caiwu.CWKMName.Trim().Contains(specialName);
            }
            else
            {
                return string.Equals(caiwu.CWKMTypeName, specialName);
            }
        }
        /// <summary>
        /// Both paths go through DataManager. The one taking cmd reuses the shared command, and
        /// args is passed on unchanged in either case.
        /// </summary>
        public DataTable ExecuteQuery(string strSql, dynamic args = null)
        {
            if (object.Equals(cmd, null))
            {
                return DataManager.Instance.ExecuteQueryReturnTable(strSql, args);
            }
            else
            {
                return DataManager.Instance.ExecuteQuery(cmd, strSql, args);
            }
        }


        /// <summary>
        /// 批量插入
        /// </summary>
        /// <param name="strSqls">插入语句的集合</param>
        /// <returns></returns>
        public bool ExecuteBatch(dynamic strSqls)
        {
            // strSqls is dynamic and is passed on without checks. RememberPrintCount passes a
            // string array.
            if (object.Equals(cmd, null))
            {
                return DataManager.Instance.ExecuteBatch(strSqls);
            }
            else
            {
                return DataManager.Instance.ExecuteBatch(cmd, strSqls);
            }
        }

        /// <summary>
        /// 判定结果
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public object ExecuteScalar(string strSql)
        {
            // Chooses the same way as ExecuteQuery, but takes no parameters.
            if (cmd == null)
            {
                return DataManager.Instance.ExecuteScalar(strSql);
            }
            else
            {
                return DataManager.Instance.ExecuteScalar(cmd, strSql);
            }

        }

        #region 单例数据获取

        /// <summary>
        /// 获取默认的单据对象
        /// </summary>
        /// <param name="danju"></param>
        /// <returns></returns>
        public static DanJu GetDanJu(E_DANJU danju)
        {
            // This overload always uses 80 mm paper and a null command. It covers eight receipt
            // kinds. The three label and WeChat kinds fall to default and return null.
            DanJu result = null;
            switch (danju)
            {
                case E_DANJU.制作总单:
                    result = ZhiZuoZongDan.GetZhiZuoZongDan(E_PAPER_TYPE.八十毫米);
                    break;
                case E_DANJU.制作单:
                    result = ZhiZuoDan.GetZhiZuoDan(E_PAPER_TYPE.八十毫米);
                    break;
                case E_DANJU.结账单:
                    result = JieZhangDan.GetJieZhangDan(E_PAPER_TYPE.八十毫米);
                    break;
                case E_DANJU.客用单:
                    result = KeYongDan.GetKeYongDan(E_PAPER_TYPE.八十毫米);
                    break;
                case E_DANJU.加菜单:
                    result = JiaCaiDan.GetJiaCaiDan(E_PAPER_TYPE.八十毫米);
                    break;
                case E_DANJU.对账单:
                    result = DuiZhangDan.GetDuiZhangDan(E_PAPER_TYPE.八十毫米);
                    break;
                case E_DANJU.通知单:
                    result = TongZhiDan.GetTongZhiDan(E_PAPER_TYPE.八十毫米);
                    break;
                case E_DANJU.押金单:
                    result = DepositDanJu.GetDepositDanJu(E_PAPER_TYPE.八十毫米);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取指定数据连接的单据类
        /// </summary>
        /// <param name="danju"></param>
        /// <returns></returns>
        public static DanJu GetDanJu(E_DANJU danju, IDbCommand cmd)
        {
            // Uses 80 mm paper. Unlike the overload above, it covers all eleven kinds.
            return GetDanJu(danju, cmd, E_PAPER_TYPE.八十毫米);
        }

        /// <summary>
        /// 获得指定打印纸大小的单据类
        /// </summary>
        public static DanJu GetDanJu(E_DANJU danju, E_PAPER_TYPE type)
        {
            // Any E_DANJU value without a case returns null, so callers must check the result.
            DanJu result = null;
            switch (danju)
            {
                case E_DANJU.制作总单:
                    result = ZhiZuoZongDan.GetZhiZuoZongDan(type);
                    break;
                case E_DANJU.制作单:
                    result = ZhiZuoDan.GetZhiZuoDan(type);
                    break;
                case E_DANJU.结账单:
                    result = JieZhangDan.GetJieZhangDan(type);
                    break;
                case E_DANJU.客用单:
                    result = KeYongDan.GetKeYongDan(type);
                    break;
                case E_DANJU.加菜单:
                    result = JiaCaiDan.GetJiaCaiDan(type);
                    break;
                case E_DANJU.对账单:
                    result = DuiZhangDan.GetDuiZhangDan(type);
                    break;
                case E_DANJU.通知单:
                    result = TongZhiDan.GetTongZhiDan(type);
                    break;
                case E_DANJU.标签制作单:
                    result = BiaoQianZhiZuoDan.GetBiaoQianZhiZuoDan(type);
                    break;
                case E_DANJU.微信待确认账单:
                    result = ConfirmWXOrderDan.GetConfirmWXOrderDan(type);
                    break;
                case E_DANJU.标签通知单:
                    result = BiaoQianTongZhiDan.getBiaoQianTongZhiDan(type);
                    break;
                case E_DANJU.押金单:
                    result = DepositDanJu.GetDepositDanJu(type);
                    break;
                default:
                    break;
            }
            return result;
        }


        /// <summary>
        /// 获得指定打印纸大小的单据类
        /// </summary>
        public static DanJu GetDanJu(E_DANJU danju, IDbCommand cmd, E_PAPER_TYPE type)
        {
            // Like the paper-only overload, but each factory also gets the shared command.
            DanJu result = null;
            switch (danju)
            {
                case E_DANJU.制作总单:
                    result = ZhiZuoZongDan.GetZhiZuoZongDan(cmd, type);
                    break;
                case E_DANJU.制作单:
                    result = ZhiZuoDan.GetZhiZuoDan(cmd, type);
                    break;
                case E_DANJU.结账单:
                    result = JieZhangDan.GetJieZhangDan(cmd, type);
                    break;
                case E_DANJU.客用单:
                    result = KeYongDan.GetKeYongDan(cmd, type);
                    break;
                case E_DANJU.加菜单:
                    result = JiaCaiDan.GetJiaCaiDan(cmd, type);
                    break;
                case E_DANJU.对账单:
                    result = DuiZhangDan.GetDuiZhangDan(cmd, type);
                    break;
                case E_DANJU.通知单:
                    result = TongZhiDan.GetTongZhiDan(cmd, type);
                    break;
                case E_DANJU.标签制作单:
                    result = BiaoQianZhiZuoDan.GetBiaoQianZhiZuoDan(cmd, type);
                    break;
                case E_DANJU.微信待确认账单:
                    result = ConfirmWXOrderDan.GetConfirmWXOrderDan(cmd, type);
                    break;
                case E_DANJU.标签通知单:
                    result = BiaoQianTongZhiDan.getBiaoQianTongZhiDan(cmd, type);
                    break;
                case E_DANJU.押金单:
                    result = DepositDanJu.GetDepositDanJu(cmd, type);
                    break;
                default:
                    break;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// 获取配菜集合
        /// </summary>
        /// <param name="orderDishList"></param>
        /// <returns></returns>
        protected Dictionary<string, List<Dictionary<string, object>>> GetPeiCaiList(List<Dictionary<string, object>> orderDishList)
        {
            // Groups side dishes by their trimmed ParentID, keeping the input order inside each
            // group. Dishes without a ParentID are skipped, and GetMainDishList picks them up
            // instead.
            Dictionary<string, List<Dictionary<string, object>>> result = new Dictionary<string, List<Dictionary<string, object>>>();
            foreach (Dictionary<string, object> dish in orderDishList)
            {
                //       只处理配菜
                if (dish.ContainsKey("ParentID") && !object.Equals(dish["ParentID"], null) && !string.IsNullOrEmpty(dish["ParentID"].ToString().Trim()))
                {
                    // ParentIDs that differ only in surrounding spaces end up in the same group.
                    if (!result.ContainsKey(dish["ParentID"].ToString().Trim()))
                    {
                        List<Dictionary<string, object>> peicai = new List<Dictionary<string, object>>();
                        peicai.Add(dish);
                        result.Add(dish["ParentID"].ToString().Trim(), peicai);
                    }
                    else
                    {
                        result[dish["ParentID"].ToString().Trim()].Add(dish);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Trims ParentID before comparing it with mainDishID, but mainDishID itself is not
        /// trimmed, so it must be given without spaces to match.
        /// </summary>
        protected List<Dictionary<string, object>> GetPeiCaiList(List<Dictionary<string, object>> orderDishList, string mainDishID)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> dish in orderDishList)
            {
                //       只处理配菜
                if (dish.ContainsKey("ParentID") && !object.Equals(dish["ParentID"], null) && object.Equals(dish["ParentID"].ToString().Trim(), mainDishID))
                {
                    result.Add(dish);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取主菜集合
        /// </summary>
        /// <param name="orderDishList"></param>
        /// <returns></returns>
        protected List<Dictionary<string, object>> GetMainDishList(List<Dictionary<string, object>> orderDishList)
        {
            // Its test is the exact opposite of the one in the grouping GetPeiCaiList. Each dish
            // therefore lands either here or in exactly one side-dish group.
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> dish in orderDishList)
            {
                //       只处理主菜
                if (!dish.ContainsKey("ParentID") || object.Equals(dish["ParentID"], null) || string.IsNullOrEmpty(dish["ParentID"].ToString().Trim()))
                {
                    result.Add(dish);
                }
            }
            return result;
        }


        /// <summary>
        /// 产生味觉发票支付二维码
        /// </summary>
        public static string GenerateFPImage(string orderid, string ordercode, string price, int groupid, int storeid)
        {
            string imgName = "";
            try
            {
                //创建image主目录
                string tpath = System.IO.Path.GetDirectoryName(Settings.ApplicationRootPath) + "\\image";
                // Everything is kept under an "image" folder next to the folder part of
                // ApplicationRootPath, and the folder is created on first use.
                if (!Directory.Exists(tpath))
                {
                    Directory.CreateDirectory(tpath);
                }
                // Deletes, with their contents, dated subfolders created more than seven days ago.
                // This runs on every call, even when the invoice setting turns the feature off
                // below.
                DirectoryInfo info = new DirectoryInfo(System.IO.Path.GetDirectoryName(Settings.ApplicationRootPath) + "\\image\\");
                foreach (FileSystemInfo fsinfo in info.GetFileSystemInfos())
                {
                    //判断Fsinfo是文件还是文件夹信息对象
                    if (fsinfo is DirectoryInfo)
                    {
                        DirectoryInfo dInfo = (DirectoryInfo)fsinfo;
                        //判断时间，是否存在7天以上的删除
                        if (dInfo.CreationTime.Ticks < DateTime.Now.AddDays(-7).Ticks)
                        {
                            //Fsinfo是文件夹信息对象
                            DirectoryInfo di = new DirectoryInfo(fsinfo.FullName);
                            //删除文件夹
                            di.Delete(true);
                        }
                    }
                }

                // Each day's images go in a folder named like 20240131, so the cleanup above can
                // drop whole days at once.
                string dir = DateTime.Now.ToString("yyyyMMdd");
                //按照日期创建目录，操作方便点
                string pathDir = System.IO.Path.GetDirectoryName(Settings.ApplicationRootPath) + "\\image\\" + dir;
                if (!Directory.Exists(pathDir))
                {
                    Directory.CreateDirectory(pathDir);
                }
                //文件全路径
                string filePath2 = System.IO.Path.GetDirectoryName(Settings.ApplicationRootPath) + Path.DirectorySeparatorChar + "image" + Path.DirectorySeparatorChar + dir + Path.DirectorySeparatorChar + orderid + ".png";
                // A WXInvoiceParameter of "-1", which is also the default, turns the feature off.
                // The method then returns an empty name, and no image is written.
                string invoicetype = Settings.GetSystemConfig("WXInvoiceParameter", "-1");
                if (invoicetype.Equals("-1"))
                {
                    return imgName;
                }
                // An existing image for this order is deleted first, so the QR code is always made
                // fresh from the current price and settings.
                if (File.Exists(filePath2))
                {
                    File.Delete(filePath2);
                }
                if (!File.Exists(filePath2))
                {
                    //生成二维码
                    QRCodeEncoder qrCodeEncoder = new QRCodeEncoder();
                    // The scale sets how many pixels each QR module takes in the saved bitmap.
                    qrCodeEncoder.QRCodeScale = 5;
                    qrCodeEncoder.QRCodeVersion = 0;
                    // The default target is the WeChat invoice page, with group, store, invoice
                    // type, order code and price as query values. Types "1" and "2" may replace it
                    // below.
                    string url = Settings.WeiXinUrl + "/Stage/InvoiceMake.html?GroupID=" + groupid + "&StoreID=" + storeid + "&invoicetype=" + invoicetype + "&orderid=" + ordercode + "&orderprice=" + price;

                    //2.0开具发票
                    if (invoicetype.Equals("1") || invoicetype.Equals("2"))
                    {
                        try
                        {
                            // Asks the invoice service for a ready-made invoice link for this
                            // store, order and amount. Note that it sends orderid here, while the
                            // default URL uses ordercode.
                            string param = Settings.DefaultUrl + "/invoiceapi/AjaxHandler.ashx?methodName=QueryInvoiceIssueQrcode&Type=" + invoicetype + "&StoreID=" + storeid +
                           "&orderPrice=" + price + "&orderNo=" + orderid;
                            ResponsedResult responsedResult = null;
                            responsedResult = WebTool.PostHttp(param, "", true, "", "application/x-www-form-urlencoded");
                            if (responsedResult.Result)
                            {
                                JObject jsonJObject = (JObject)JToken.Parse((string)responsedResult.Value);
                                // The default URL is replaced only when the call succeeds, the
                                // body parses, and ResultCode is "0". Any exception in this step
                                // is swallowed and the default URL is used.
                                if (jsonJObject["ResultCode"].ToString() == "0")
                                {
                                    url = jsonJObject["Data"]["invoiceUrl"].ToString();
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // Encodes the URL as UTF-8. The bitmap is disposed in finally whether saving
                    // works or not.
                    if (!string.IsNullOrEmpty(url))
                    {
                        Bitmap bt = qrCodeEncoder.Encode(url, System.Text.Encoding.UTF8);
                        try
                        {
                            //保存二维码图片到本地
                            bt.Save(filePath2);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("generateFPImage生成发票二维码图片失败,失败原因:" + ex.ToString());
                        }
                        finally
                        {
                            bt.Dispose();
                        }
                        // Returns only the file name, not the path. The caller passes it on, for
                        // example to PrintPic.
                        imgName = orderid + ".png";
                    }
                }
                else
                {
                    imgName = orderid + ".png";
                }
            }
            catch (Exception ex)
            {
                // Any file system or encoding error is logged, and the name built so far is
                // returned, which is usually empty.
                Log.WriteLog("generateFPImage 系统错误:" + ex.ToString());

            }
            return imgName;
        }

        /// <summary>
        ///  记录已经打印次数
        /// </summary>
        /// <param name="danjutype">打印类型（区码前打印：1;区码后打印：2;班次打印:3）</param>
        /// <param name="orderid">订单ID</param>
        /// <param name="zhuotaiid">桌台ID</param>
        /// <param name="banciid">班次ID</param>
        public int RememberPrintCount(int danjutype, string orderid, string zhuotaiid, string banciid, string starttime, string endtime)
        {
            // Starts at 1, so a first print reports 1. When a row exists, its stored Count is
            // added.
            int result = 1;
            try
            {
                string existData = "";
                // Types 1 and 2 are looked up by order ID and type 3 by shift ID. Any other type
                // leaves the query text empty.
                if (danjutype == 1)
                {
                    existData = "select * from PrintHistoryCount with(nolock) where OrderID='" + EscapeSqlValue(orderid) + "' and DanJuType=1";
                }
                else if (danjutype == 2)
                {
                    existData = "select * from PrintHistoryCount with(nolock)  where OrderID='" + EscapeSqlValue(orderid) + "' and DanJuType=2";
                }
                else if (danjutype == 3)
                {
                    existData = "select * from PrintHistoryCount with(nolock)  where BanCiID='" + EscapeSqlValue(banciid) + "' and DanJuType=3";
                }
                // Uses the shared command when one is set, so the read and the write below run on
                // the same command.
                DataTable existDt = ExecuteQuery(existData, null);
                // Timestamps are written as ISO-style text so they compare in order inside the SQL
                // below.
                string strDateT = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                string userID = UserManager.CurrentUserID;
                string sqlCount = "";
                //不存在则直接添加，存在则更新
                if (object.Equals(existDt, null) || existDt != null && existDt.Rows.Count <= 0)
                {
                    //新增
                    sqlCount = " INSERT INTO PrintHistoryCount(UID,GroupID,StoreID,DanJuType,OrderID,ZhuoTaiID,StartTime  ,EndTime,BanCiID,Count,AddTime,AddUser,UpdateTime,UpdateUser)" +
                        "  VALUES('" + Guid.NewGuid().ToString("N") + "'," + UserManager.CurrentGroupID + "," + UserManager.CurrentStoreID + "," + danjutype + ",'" + EscapeSqlValue(orderid) + "','" + EscapeSqlValue(zhuotaiid) + "'" +
                        "  ,'" + (string.IsNullOrEmpty(starttime) ? strDateT : EscapeSqlValue(starttime)) + "','" + (string.IsNullOrEmpty(endtime) ? strDateT : EscapeSqlValue(endtime)) + "'" +
                        "  ,'" + EscapeSqlValue(banciid) + "',1,'" + strDateT + "','" + EscapeSqlValue(userID) + "','" + strDateT + "','" + EscapeSqlValue(userID) + "')";
                }
                else
                {
                    //更新
                    sqlCount = "update PrintHistoryCount set Count=Count+1,UpdateTime='" + strDateT + "',UpdateUser='" + EscapeSqlValue(userID) + "' where UID='" + EscapeSqlValue(existDt.Rows[0]["UID"].ToString()) + "'";
                    // Returns the count after this print. For example, a stored Count of 2 gives
                    // 3, which matches the Count+1 in the update.
                    result += Convert.ToInt32(existDt.Rows[0]["Count"].ToString());
                }
                // Rows whose last update is eight or more days old are deleted. The row just
                // inserted or updated carries the current time, so it is kept.
                string sevendays = DateTime.Now.AddDays(-8).ToString("yyyy-MM-ddTHH:mm:ss");

                //删除8天的记录  
                string sevendaysSql = "delete from PrintHistoryCount where UpdateTime<='" + sevendays + "'";
                // The insert or update and the cleanup go in one batch. The bool returned by
                // ExecuteBatch is not checked, so the count is returned either way.
                string[] batchExcuteList = new string[] { sqlCount, sevendaysSql };
                ExecuteBatch(batchExcuteList);
            }
            catch (Exception ex)
            {
                Log.WriteLog("RememberPrint 错误信息:" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 转义拼入语句的文本值中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubling single quotes keeps a value inside its SQL quotes, so "a'b" becomes "a''b".
            // A null stays null, and joining it into a string adds nothing.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the gift records for the given dishes, joined with the dish name and unit. It
        /// returns an empty table when there are no dishes, no rows in either table set, or an
        /// exception.
        /// </summary>
        protected DataTable GetDishZengSongReson(List<Dictionary<string, object>> orderDishList)
        {
            try
            {
                string uids = string.Empty;
                // Builds a quoted, comma-separated list with no trailing comma. For example,
                // dishes A and B give "'A','B'". Each dish needs a UID key.
                for (int i = 0; i < orderDishList.Count; i++)
                {
                    if (i == (orderDishList.Count - 1))
                    {
                        uids += "'" + EscapeSqlValue(orderDishList[i]["UID"].ToString()) + "'";
                    }
                    else
                    {
                        uids += "'" + EscapeSqlValue(orderDishList[i]["UID"].ToString()) + "',";
                    }
                }

                // An empty dish list gives an empty string here, so no query runs with an empty IN
                // list.
                if (!string.IsNullOrEmpty(uids))
                {
                    string sqlStr1 = " select  OrderZengSongDish.*,OrderZhuoTaiDish.DishName,OrderZhuoTaiDish.UnitName from OrderZengSongDish with(nolock) inner join OrderZhuoTaiDish with(nolock) on OrderZhuoTaiDish.UID=OrderZengSongDish.OrderZhuoTaiDishID  where OrderZengSongDish.OrderZhuoTaiDishID in (" + uids + ")  " +
                                   " order by OrderZengSongDish.AddTime asc ";

                    DataTable dtZengSongDishResonSource = ExecuteQuery(sqlStr1, null);
                    // Falls back to the history tables, which have the same columns, when the
                    // current tables have no rows for these dishes.
                    if (object.Equals(dtZengSongDishResonSource, null) || dtZengSongDishResonSource != null && dtZengSongDishResonSource.Rows.Count <= 0)
                    {
                        sqlStr1 = " select  HisOrderZengSongDish.*,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.UnitName from HisOrderZengSongDish with(nolock) inner join HisOrderZhuoTaiDish with(nolock) on HisOrderZhuoTaiDish.UID=HisOrderZengSongDish.OrderZhuoTaiDishID  where HisOrderZengSongDish.OrderZhuoTaiDishID in (" + uids + ")  " +
                                       " order by HisOrderZengSongDish.AddTime asc ";
                        dtZengSongDishResonSource = ExecuteQuery(sqlStr1, null);
                    }

                    if (!object.Equals(dtZengSongDishResonSource, null) && dtZengSongDishResonSource.Rows.Count > 0)
                    {
                        return dtZengSongDishResonSource;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Callers always get a table, never null, so they can check Rows.Count directly.
            return new DataTable();
        }

        /// <summary>
        /// Appends one line per gift record of the given dish to printText, in the table's order.
        /// Nothing is added when the flag is off or the table is empty. Errors are swallowed.
        /// </summary>
        protected void GetZhiZuoDanDishZengSongResonPrintText(StringBuilder printText, DataTable dtZengSongDishResonSource, string orderzhuotaidishid, int fontSize, bool isprintZSReson)
        {
            try
            {
                //打印赠送原因
                if (dtZengSongDishResonSource.Rows.Count > 0 & isprintZSReson)
                {
                    // DataTable.Select filter expressions also use doubled single quotes, so the
                    // same escaping keeps an ID that contains a quote from breaking the filter.
                    DataRow[] foundRows = dtZengSongDishResonSource.Select("OrderZhuoTaiDishID='" + EscapeSqlValue(orderzhuotaidishid) + "'");
                    //遍历
                    foreach (DataRow row in foundRows)
                    {
                        // Builds lines such as "赠因(1份):reason". DishNum is formatted for the unit,
                        // and then the unit name and the gift description are added.
                        printText.Append(GetPrintLine("赠因(" + GetUnitFormatter(decimal.Parse(row["DishNum"].ToString()), row["unitname"].ToString()) + row["unitname"] + "):" + row["ZengSongDesc"], 0, fontSize));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Masks the middle of a card number. Lengths 1 and 2 become all stars, as in "12" → "**".
        /// Lengths 3 to 5 keep the first and last character, as in "12345" → "1***5". Longer
        /// numbers keep two at each end, as in "12345678" → "12****78". Null or empty is returned
        /// unchanged.
        /// </summary>
        protected string HYCardIsEncryptForRMReport(String cardno)
        {
            string result = "";
            if (!string.IsNullOrEmpty(cardno))
            {
                if (cardno.Length >= 0 && cardno.Length <= 2)
                {
                    for (int i = 0; i < cardno.Length; i++)
                    {
                        result += "*";
                    }
                    return result;
                }
                else if (cardno.Length > 2 && cardno.Length <= 5)
                {
                    for (int i = 0; i < cardno.Length - 2; i++)
                    {
                        result += "*";
                    }
                    return cardno.Substring(0, 1) + result + cardno.Substring(cardno.Length - 1, 1);
                }
                else
                {
                    for (int i = 0; i < cardno.Length - 4; i++)
                    {
                        result += "*";
                    }
                    return cardno.Substring(0, 1) + cardno.Substring(1, 1) + result + cardno.Substring(cardno.Length - 2, 1) + cardno.Substring(cardno.Length - 1, 1);
                }
            }
            return cardno;
        }

        protected string RemovePoit(string value)
        {
            try
            {
                decimal a = Convert.ToDecimal(value);
                // Drops trailing zeros and rounds to at most three decimals, so "12.500" gives
                // "12.5" and "3.14159" gives "3.142". Text that isn't a number is returned
                // unchanged.
                return a.ToString("#.###");
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// 去掉文字打印后的回车符
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string RemoveNewlineSymbol(string content)
        {
            // Each line break becomes a space, so words stay apart, whereas GetPrintLine simply
            // deletes breaks. For example, "a\r\nb" becomes "a b".
            return content.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
        }
    }
}
