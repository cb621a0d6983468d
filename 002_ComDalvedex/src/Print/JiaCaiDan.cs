/*
 * Provides the shared base for add-dish tickets. A static factory picks the 80 mm class for the 80
 * mm paper type and the 58 mm class for any other. Both constructors run Init, which builds param
 * from the JSON that the subclass returns through GetDanJuParam. When that JSON is empty or fails
 * to parse, Init builds param from individual system settings instead. The 80 mm Generate then
 * appends lines to one StringBuilder using param, setTitle, SetPositionWelcome, addDishBlank and
 * addDishBottomLine, and SetPositionWelcome calls WriteGreeting for each greeting slot whose
 * position matches. The instance keeps param and the list of random greeting UIDs between calls,
 * so one object carries that state across every Generate it runs.
 */
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 加菜单的一个抽象类
    /// </summary>
    public abstract class JiaCaiDan : DanJu
    {
        /// <summary>
        /// Holds the layout options for this instance. Init sets it during construction, and the
        /// subclass's Generate and the helpers below read it; SetPositionWelcome also writes
        /// default positions back into it.
        /// </summary>
        protected Param param;
        /// <summary>
        /// Read once when the instance is created and passed to every random greeting lookup, so a
        /// later change of DataManager.UsingSqlServer does not reach an existing instance.
        /// </summary>
        private bool useSqlServer = DataManager.UsingSqlServer;
        /// <summary>
        /// Collects the UID of each random greeting row this instance has printed. The whole list
        /// is handed to every later GetWelcome.QueryWelCome call and is never cleared, so it grows
        /// across Generate calls on the same object.
        /// </summary>
        List<string> list = new List<string>();

        /// <summary>
        /// 生成加菜单打印内容
        /// </summary>
        /// <param name="orderzhuotaiid">订单桌台ID</param>
        /// <param name="orderDishList">菜品列表</param>
        /// <param name="orderPackageDishList">套餐菜品列表</param>
        /// <returns></returns>
        public abstract string Generate(string orderzhuotaiid, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList);

        /// <summary>
        /// 设置菜品的打印文本
        /// </summary>
        protected abstract void addDishPrintText(StringBuilder zongDanText, Dictionary<string, object> orderZhuoTaiDishRow);

        /// <summary>
        /// 添加套餐菜品文本
        /// </summary>
        protected abstract void addPackageDishPrintText(StringBuilder zongDanText, Dictionary<string, object> orderPackageDishRow);

        /// <summary>
        /// 连台人数
        /// </summary>
        public int LianTaiNum { get; set; }

        /// <summary>
        /// Init runs here, before any subclass constructor body, so a GetDanJuParam override must
        /// not rely on values the subclass sets in its constructor body.
        /// </summary>
        public JiaCaiDan()
        {
            Init();
        }

        /// <summary>
        /// Passes the command to DanJu, then loads param the same way as the parameterless
        /// constructor.
        /// </summary>
        public JiaCaiDan(IDbCommand cmd) : base(cmd)
        {
            Init();
        }

        /// <summary>
        /// 获取加菜单对象
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="type">加菜单的类型</param>
        /// <returns></returns>
        public static JiaCaiDan GetJiaCaiDan(IDbCommand cmd, E_PAPER_TYPE type)
        {
            // Only the 80 mm value selects JiaCaiDan80; every other paper type falls through to
            // the 58 mm class.
            if (type == E_PAPER_TYPE.八十毫米)
            {
                return new JiaCaiDan80(cmd);
            }
            return new JiaCaiDan58(cmd);
        }

        /// <summary>
        /// 获取加菜单对象
        /// </summary>
        /// <param name="type">加菜单的类型</param>
        /// <returns></returns>
        public static JiaCaiDan GetJiaCaiDan(E_PAPER_TYPE type)
        {
            // Same choice as the overload above, for instances built without a command.
            if (type == E_PAPER_TYPE.八十毫米)
            {
                return new JiaCaiDan80();
            }
            return new JiaCaiDan58();
        }

        /// <summary>
        /// 获取加菜单的参数
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDanJuParam()
        {
            // An empty string makes Init skip JSON parsing and build param from system settings
            // instead.
            return "";
        }

        /// <summary>
        /// 初始化参数
        /// </summary>
        protected void Init()
        {
            // Subclasses return their stored parameter JSON here; the 80 mm class reads it from
            // the JiaCaiDan80 system setting.
            string json = GetDanJuParam();
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // The stored JSON uses '^' in place of double quotes, so each '^' is turned
                    // back into '"' before deserializing. Any exception during parsing drops to
                    // InitParam, leaving param built from settings.
                    param = (Param)JsonTool.Deserialize(json.Replace('^', '"'), typeof(Param));
                }
                catch
                {
                    InitParam();
                }
            }
            else
            {
                InitParam();
            }
            // Reset to 1 on every Init; callers set LianTaiNum afterwards, and the 80 mm Generate
            // prints the joined-table line only for values above 1.
            LianTaiNum = 1;
        }

        /// <summary>
        /// Builds param from Param's field defaults and overrides only the title mode and five
        /// flags from system settings. Every other option, such as the greeting flags and totals,
        /// keeps its default.
        /// </summary>
        public void InitParam()
        {
            param = new Param();

            // 解析 系统设置 中 单据标题显示方式 的参数
            string DanJuTitleMode = Settings.GetSystemConfig("DanJuTitleMode", "0");
            // The setting and titleShowMode use opposite codes for the two store-name modes:
            // setting "1" becomes "2" (store name then title) and "2" becomes "1" (store name
            // only). Anything else, including the default "0", gives "0".
            if (DanJuTitleMode.Equals("1"))
            {
                param.titleShowMode = "2";
            }
            else if (DanJuTitleMode == "2")
            {
                param.titleShowMode = "1";
            }
            else
            {
                param.titleShowMode = "0";
            }

            // 解析 系统设置 中 菜品大字号打印 的参数
            param.showBigFontPrint = Equals(Settings.GetSystemConfig("UseBigFontForZongDan", "0"), "1");

            // 解析 系统设置 中 点菜前选服务员 的参数
            param.showSelectWaiterBeforeDiancai = Equals(Settings.GetSystemConfig("selectwaiterbeforediancai", "0"), "1");

            // 解析 系统设置 中 只做总单打印套餐菜品合计数量 的参数
            param.showTaoCanDishTotalNum = Equals(Settings.GetSystemConfig("ShowSumPackageDishForZhiZuoZongDan", "0"), "1");

            // 解析 系统设置 中 菜品介绍 的参数
            param.showIntroductionOfDishes = Equals(Settings.GetSystemConfig("IsShowIntroductionOfDishes", "0"), "1");

            // 解析 系统设置 中 加菜单显示价格 的参数
            param.showPrice = Equals(Settings.GetSystemConfig("JiaCaiDanIsShowPrice", "0"), "1");
        }

        /// <summary>
        /// 设置单据标题
        /// </summary>
        /// <param name="jiaCaiDanText">加菜单打印内容</param>
        /// <param name="param">加菜单参数</param>
        protected void setTitle(StringBuilder jiaCaiDanText, Param param)
        {
            string title = "加菜单";
            string storeName;
            // A titleShowMode outside "0", "1" and "2" matches no case, so no title line is
            // written. Every branch passes alignment 1 and the size parsed from titleFont, which
            // must hold an integer string.
            switch (param.titleShowMode)
            {
                case "0":
                    jiaCaiDanText.Append(GetPrintLine(title, 1, Convert.ToInt32(param.titleFont))); ;
                    break;

                case "1":
                    // When the store name trims to empty, mode 1 falls back to the plain title.
                    storeName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storeName))
                    {
                        jiaCaiDanText.Append(GetPrintLine(storeName, 1, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        jiaCaiDanText.Append(GetPrintLine(title, 1, Convert.ToInt32(param.titleFont)));
                    }
                    break;

                case "2":
                    // Mode 2 prints two lines, store name then title; without a store name it
                    // prints only the title.
                    storeName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storeName))
                    {
                        jiaCaiDanText.Append(GetPrintLine(storeName, 1, Convert.ToInt32(param.titleFont)));
                        jiaCaiDanText.Append(GetPrintLine(title, 1, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        jiaCaiDanText.Append(GetPrintLine(title, 1, Convert.ToInt32(param.titleFont)));
                    }
                    break;
            }
        }

        /// <summary>
        /// 获取菜品交叉空行的字符串
        /// </summary>
        /// <param name="jiaCaiDanText"></param>
        /// <param name="showCaiPinKongHang">是否添加菜品易辨空行</param>
        protected void addDishBlank(StringBuilder jiaCaiDanText, bool showCaiPinKongHang)
        {
            // Nothing is appended when the flag is off or when PrintBlank returns only whitespace,
            // because the trimmed check then sees an empty string.
            string dishBlank = showCaiPinKongHang ? PrintBlank() : "";
            if (!string.IsNullOrEmpty(dishBlank.Trim()))
            {
                jiaCaiDanText.Append(dishBlank);
            }
        }

        /// <summary>
        /// 获取单个菜品底线的字符串
        /// </summary>
        /// <param name="jiaCaiDanText"></param>
        /// <param name="showDishBottomLine">是否添加单菜品底线</param>
        protected void addDishBottomLine(StringBuilder jiaCaiDanText, bool showDishBottomLine)
        {
            // Called after every dish and every package child. Generate also reads the same flag
            // to decide whether a separator is still needed before the money totals.
            if (showDishBottomLine)
            {
                jiaCaiDanText.Append(PrintSeparatedLine());
            }
        }

        protected void SetPositionWelcome(StringBuilder jiaCaiDanText, string welposition)
        {
            // The positions are written back into param, so a null coming from the JSON becomes
            // "2" for the rest of this instance's life. Generate passes "0", "1" and "2".
            param.welposition1 = param.welposition1 == null ? "2" : param.welposition1;
            param.welposition2 = param.welposition2 == null ? "2" : param.welposition2;
            param.welposition3 = param.welposition3 == null ? "2" : param.welposition3;
            // Each of the three slots prints only when its show flag is on and its stored position
            // equals the position being rendered. With all three at "2", all of them appear at the
            // bottom in slot order.
            if (param.showWelcome && param.welposition1.Equals(welposition))
            {
                string welcome = string.Empty;
                if (param.showRandomWelcome)
                {
                    // A random greeting is fetched with the list of UIDs already printed by this
                    // instance, and the new row's UID is added to that list. When the query
                    // returns no row, the greeting stays empty.
                    DataRow randomrow = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (randomrow != null)
                    {
                        if (randomrow["UID"] != null) 
                        {
                            list.Add(randomrow["UID"].ToString());
                        }                        
                        welcome = randomrow["Welcome"] == null ? string.Empty : randomrow["Welcome"].ToString();
                    }
                }
                else
                {
                    // Without random mode, the slot's text comes straight from the Greeting
                    // setting, with an empty default.
                    welcome = Settings.GetSystemConfig("Greeting", "");
                }
                WriteGreeting(jiaCaiDanText, "Greeting", param.showWelcome, welcome, welposition);
                // At the top positions, a blank line separates the greeting from what follows. It
                // is appended even when WriteGreeting wrote nothing because the text was empty.
                if (welposition.Equals("0") || welposition.Equals("1"))
                {
                    jiaCaiDanText.Append(PrintBlank());
                }
            }
            if (param.showWelcome2 && param.welposition2.Equals(welposition))
            {
                string welcome2 = string.Empty;
                if (param.showRandomWelcome2)
                {
                    // Same lookup as slot 1, sharing the same UID list, so a row printed in slot 1
                    // is already in the list here.
                    DataRow randomrow = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (randomrow != null)
                    {
                        if (randomrow["UID"] != null)
                        {
                            list.Add(randomrow["UID"].ToString());
                        }
                        welcome2 = randomrow["Welcome"] == null ? string.Empty : randomrow["Welcome"].ToString();
                    }
                }
                else
                {
                    welcome2 = Settings.GetSystemConfig("Greeting2", "");
                }
                WriteGreeting(jiaCaiDanText, "Greeting2", param.showWelcome2, welcome2, welposition);
                if (welposition.Equals("0") || welposition.Equals("1"))
                {
                    jiaCaiDanText.Append(PrintBlank());
                }
            }
            if (param.showWelcome3 && param.welposition3.Equals(welposition))
            {
                string welcome3 = string.Empty;
                if (param.showRandomWelcome3)
                {
                    DataRow randomrow = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (randomrow != null)
                    {
                        if (randomrow["UID"] != null)
                        {
                            list.Add(randomrow["UID"].ToString());
                        }
                        welcome3 = randomrow["Welcome"] == null ? string.Empty : randomrow["Welcome"].ToString();
                    }
                }
                else
                {
                    welcome3 = Settings.GetSystemConfig("Greeting3", "");
                }
                WriteGreeting(jiaCaiDanText, "Greeting3", param.showWelcome3, welcome3, welposition);
                if (welposition.Equals("0") || welposition.Equals("1"))
                {
                    jiaCaiDanText.Append(PrintBlank());
                }
            }
        }

        protected void WriteGreeting(StringBuilder jiaCaiDanText, string paramGreet, bool paramisprintgreeting, string welcome, string welposition)
        {
            // A false flag falls back to the IfPrintGreeting setting. SetPositionWelcome only
            // calls this with a true flag, so that fallback is not reached from there.
            bool isprintgreeting = paramisprintgreeting == false ? Settings.GetSystemConfig("IfPrintGreeting", "0").Equals("1") : paramisprintgreeting;
            if (isprintgreeting)
            {
                string greeting = welcome;
                int align = 0;
                int size = 1;
                // The slot name picks the alignment and size fields, and any name other than
                // "Greeting" or "Greeting2" reads the third slot's fields. A null field gives 0; a
                // non-numeric one cannot be converted.
                if (paramGreet.Equals("Greeting"))
                {
                    align = ReferenceEquals(param.ShowWelcomeAlign1, null) ? 0 : Convert.ToInt32(param.ShowWelcomeAlign1);
                    size = ReferenceEquals(param.ShowWelcomeFont1, null) ? 0 : Convert.ToInt32(param.ShowWelcomeFont1);
                }
                else if (paramGreet.Equals("Greeting2"))
                {
                    align = ReferenceEquals(param.ShowWelcomeAlign2, null) ? 0 : Convert.ToInt32(param.ShowWelcomeAlign2);
                    size = ReferenceEquals(param.ShowWelcomeFont2, null) ? 0 : Convert.ToInt32(param.ShowWelcomeFont2);
                }
                else
                {
                    align = ReferenceEquals(param.ShowWelcomeAlign3, null) ? 0 : Convert.ToInt32(param.ShowWelcomeAlign3);
                    size = ReferenceEquals(param.ShowWelcomeFont3, null) ? 0 : Convert.ToInt32(param.ShowWelcomeFont3);
                }
                if (!string.IsNullOrEmpty(greeting))
                {
                    // At the bottom position, a blank line goes before the greeting instead of
                    // after it.
                    if (welposition.Equals("2"))
                    {
                        jiaCaiDanText.Append(PrintBlank());
                    }
                    // '^' separates lines: a greeting such as "A^B" prints as two lines, each with
                    // the same alignment and size.
                    string[] greetings = greeting.Split('^');
                    for (int i = 0; i < greetings.Count(); i++)
                    {
                        jiaCaiDanText.Append(GetPrintLine(greetings[i], align, size));
                    }
                }
            }
        }

        /// <summary>
        /// 加菜单参数这个类是模拟js参数格式的一个类
        /// </summary>
        protected class Param
        {
            /// <summary>
            /// 菜品是否使用大字号打印
            /// </summary>
            public bool showBigFontPrint;
            /// <summary>
            /// 下单前是否需要选择服务员
            /// </summary>
            public bool showSelectWaiterBeforeDiancai;
            /// <summary>
            /// 套餐菜品总数量（仅适用于只做总单打印），如果为true，总单打印的时候，套餐菜品数量为一个套餐的总数量，否则为单份用量
            /// </summary>
            public bool showTaoCanDishTotalNum;
            /// <summary>
            /// 是否显示菜品介绍
            /// </summary>
            public bool showIntroductionOfDishes;
            /// <summary>
            /// 是否显示价格
            /// </summary>
            public bool showPrice;
            /// <summary>
            /// 是否显示整单备注
            /// </summary>
            public bool showRemark;
            /// <summary>
            /// 是否添加菜品易辨空行
            /// </summary>
            public bool showCaiPinKongHang;
            /// <summary>
            /// 是否显示底补空，默认不显示
            /// </summary>
            public bool showBottomBlankLine;
            /// <summary>
            /// 是否显示单个菜品底线，如果为true，则在单个菜品打印结束的下方打印一条分隔线
            /// </summary>
            public bool showDishBottomLine;
            /// <summary>
            /// 是否显示欢迎语，设置true将打印欢迎语
            /// </summary>
            public bool showWelcome;
            /// <summary>
            /// 是否打印第二个欢迎语
            /// </summary>
            public bool showWelcome2;
            /// <summary>
            /// 是否打印第三个欢迎语
            /// </summary>
            public bool showWelcome3;
            /// <summary>
            /// 是否打印随机欢迎语,如果为true,不用设置中的欢迎语而随机打印一条
            /// </summary>
            public bool showRandomWelcome;
            /// <summary>
            /// 是否打印第二个欢迎语随机欢迎语
            /// </summary>
            public bool showRandomWelcome2;
            /// <summary>
            /// 是否打印第三个欢迎语随机欢迎语
            /// </summary>
            public bool showRandomWelcome3;
            /// <summary>
            /// 账单号，默认显示
            /// </summary>
            public bool showZhangDanHao = true;
            /// <summary>
            /// 人数
            /// </summary>
            public bool showPeople = true;
            /// <summary>
            /// 点菜员，默认显示
            /// </summary>
            public bool showCashier = true;
            /// <summary>
            /// 打印时间，默认显示
            /// </summary>
            public bool showPrintTime = true;
            /// <summary>
            /// 菜品总份数，如果为true，将打印总份数。如果为false，不打印该行数据
            /// </summary>
            public bool showDishTotalNum;
            /// <summary>
            /// 标题字体
            /// </summary>
            public string titleFont = "2";
            /// <summary>
            /// 桌台字体
            /// </summary>
            public string ztFont = "3";
            /// <summary>
            /// 指定标题显示的方式参数值如下：0:单据标题(默认打印模式)
            /// 1:餐厅名称 2:餐厅名称^单据标题
            /// </summary>
            public string titleShowMode = "0";
            /// <summary>
            /// 是否显示本次合计，默认显示
            /// </summary>
            public bool showBenCiHeJi = true;
            /// <summary>
            /// 是否显示总合计，默认显示
            /// </summary>
            public bool showZongHeJi = true;
            /// <summary>
            /// 用户输入备注字体
            /// </summary>
            public string selRemarkFont = "0";

            /// <summary>
            /// Size codes for the three greeting slots, converted to int by WriteGreeting and
            /// passed as the size argument of GetPrintLine.
            /// </summary>
            public string ShowWelcomeFont1 = "1";
            public string ShowWelcomeFont2 = "1";
            public string ShowWelcomeFont3 = "1";
            /// <summary>
            /// Alignment codes for the three greeting slots, converted to int by WriteGreeting and
            /// passed as the alignment argument of GetPrintLine.
            /// </summary>
            public string ShowWelcomeAlign1 = "0";
            public string ShowWelcomeAlign2 = "0";
            public string ShowWelcomeAlign3 = "0";
            /// <summary>
            /// 欢迎语位置1
            /// </summary>
            public string welposition1 = "2";
            /// <summary>
            /// Positions for slots 2 and 3, matched against the "0", "1" or "2" argument of
            /// SetPositionWelcome; null becomes "2" there.
            /// </summary>
            public string welposition2 = "2";
            public string welposition3 = "2";
        }
    }
}
