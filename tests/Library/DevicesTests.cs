using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
using Com.Dalvedex.Service;
using Xunit;
using ZXing;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 库连到外面的部分：网络打印机（本机 TCP）、叫号屏（本机 TCP）、MQTT 推送（本机 mosquitto）、账单二维码
    /// </summary>
    public class DevicesTests
    {
        public DevicesTests()
        {
            Lib.Seed();
        }

        /// <summary>
        /// 本机的 ESC/POS 网络打印机：收下全部字节，对状态查询 DLE EOT n 回答“正常”，直到对方断开
        /// </summary>
        private static byte[] FakePrinter(TcpListener listener)
        {
            var received = new List<byte>();
            listener.Server.ReceiveTimeout = 20000;
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                stream.ReadTimeout = 20000;
                for (int b; (b = stream.ReadByte()) >= 0;)
                {
                    received.Add((byte)b);
                    int n = received.Count;
                    if (n >= 3 && received[n - 3] == 0x10 && received[n - 2] == 0x04)
                    {
                        stream.WriteByte(0x12);
                    }
                }
            }
            return received.ToArray();
        }

        [Fact]
        public void NetworkPrinterGetsTheSelfCheckTicketAsEscPos()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                DateTime now = DateTime.Now;
                Assert.True(new BasePrinter { UID = "prn01", StoreID = 1, Name = "厨房", PrinterType = (int)E_PRINTER_TYPE.网络打印机, IPAddress = "127.0.0.1", ComPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), IsEnable = true, DanJuList = "", RelatedPrinter = "", AddTime = now, UpdateTime = now }.Insert());
                JavaScriptInterop.Instance.clearCache("BasePrinter");

                // 打印机设置页的“自检”
                OperationHandler.Instance.CheckSelfPrinter("prn01");
                byte[] bytes = FakePrinter(listener);

                Assert.True(bytes.Length > 2 && bytes[0] == 0x1B && bytes[1] == 0x40, BitConverter.ToString(bytes, 0, Math.Min(8, bytes.Length)));
                string text = Encoding.GetEncoding("GB2312").GetString(bytes);
                Assert.Contains("厨房(自检)", text);
                Assert.Contains("端口:" + ((IPEndPoint)listener.LocalEndpoint).Port, text);
                // 切纸 ESC m
                Assert.Contains("\x1Bm", text.Substring(text.IndexOf("端口:")));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ShiftReportOfTheClosedShiftPrintsOnTheFrontDeskNetworkPrinter()
        {
            string orderID = LibraryTests.QuickMeal(2);
            LibraryTests.PayCashAndClose(orderID, 25m);
            string banCiID = EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'").BanCiHaoID;
            Assert.True(new BanCiHandler().JieBanExtra(EntityTool.GetEntity<OrderBanCi>("UID='" + banCiID + "'"), 25).CompleteSuccess);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string localPrinter = Settings.GetLocalSetting<string>("localprinter", "");
            try
            {
                DateTime now = DateTime.Now;
                Assert.True(new BasePrinter { UID = "prn02", StoreID = 1, Name = "前台", PrinterType = (int)E_PRINTER_TYPE.网络打印机, IPAddress = "127.0.0.1", ComPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), IsEnable = true, DanJuList = "", RelatedPrinter = "", AddTime = now, UpdateTime = now }.Insert());
                JavaScriptInterop.Instance.clearCache("BasePrinter");
                Settings.SetLocalSettings("localprinter", "prn02");

                // 交班：结班单排进前台打印机的队列，再打印
                var print = new PrintMethod();
                Assert.True(print.GenerateJieBanDan(EntityTool.GetEntity<HisOrderBanCi>("UID='" + banCiID + "'"), null, out string error), error);
                print.PrintIt();
                string text = Encoding.GetEncoding("GB2312").GetString(FakePrinter(listener));

                Assert.Contains("结班单", text);
                Assert.Contains("班次号：" + EntityTool.GetEntity<HisOrderBanCi>("UID='" + banCiID + "'").BanCiHao, text);
                Assert.Contains("收银员：收银员", text);
                Assert.Contains("现金(", text);
            }
            finally
            {
                Settings.SetLocalSettings("localprinter", localPrinter);
                listener.Stop();
            }
        }

        [Fact]
        public void CallNumberScreenGetsTheCall_AndATableCardCallsItsDishesOnce()
        {
            // 登录时开启的叫号服务器，端口取本机设置 jiaohaoport
            int port = Lib.FreePort();
            Settings.SetLocalSettings("jiaohaoport", port.ToString());
            CallNumServer.Start();
            try
            {
                using (var screen = new TcpClient("127.0.0.1", port))
                {
                    string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO JiaoHaoRecord(UID,StoreID,OrderID,OrderZhuoTaiDishUID,ZTName,DishName,IsCallNumber,Count,Memo,AddUser,AddTime,UpdateUser,UpdateTime) VALUES(?,1,?,'',?,'',1,1,'',?,?,?,?)",
                        new object[] { "jh01", "order01", "A012", Lib.UserID, now, Lib.UserID, now }));
                    // 叫号屏连上（服务器在自己的线程里收下连接）后，页面推送这条叫号记录
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        JavaScriptInterop.Instance.sendJiaoHaoRecord("jh01");
                        return Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT count(*) FROM MachineJiaoHaoRecord WHERE JiaoHaoRecordUID = 'jh01'")) > 0;
                    }, 5000));
                    screen.ReceiveTimeout = 5000;
                    Assert.Equal("A012", JsonTool.Deserialize<Dictionary<string, object>>(new StreamReader(screen.GetStream(), Encoding.UTF8).ReadLine())["ZTName"]);
                }
            }
            finally
            {
                CallNumServer.Stop();
            }

            // 划菜叫号：台卡绑定的桌台名即划菜号，叫过的品项不再叫
            Assert.True(Settings.SetSystemConfig("UseHuaCaiNum", "1"));
            string orderID = LibraryTests.QuickMeal(1);
            Assert.True(Settings.SetSystemConfig("UseHuaCaiNum", "0"));
            LibraryTests.PayCashAndClose(orderID, 12.5m);
            string huaCaiNum = EntityTool.GetEntity<HisOrderZhuoTaiDish>("OrderID='" + orderID + "'").HuaCaiNum;
            DateTime time = DateTime.Now;
            Assert.True(new BaseZhuoTai { UID = "card" + huaCaiNum, ZTCode = huaCaiNum, ZTName = huaCaiNum, ZTQuickCode = "card" + huaCaiNum, TMLCID = "", DisplayID = 1, StoreID = 1, IsEnable = true, AddTime = time, UpdateTime = time }.Insert());

            HandleResult called = JsonTool.Deserialize<HandleResult>(JavaScriptInterop.Instance.soundForHuaCaiCallNumber("card" + huaCaiNum));
            Assert.Equal(0, called.ResultCode);
            Assert.Equal(huaCaiNum, called.Data);
            Assert.True(EntityTool.GetEntity<HisOrderZhuoTaiDish>("OrderID='" + orderID + "'").IsHuaCai);
            Assert.NotEqual(0, JsonTool.Deserialize<HandleResult>(JavaScriptInterop.Instance.soundForHuaCaiCallNumber("card" + huaCaiNum)).ResultCode);
        }

        /// <summary>
        /// 快餐单付现金结账后，页面打结账单（OperationHandler.PrintJieZhangDan）到前台网络打印机：80 毫米与 58 毫米纸上分隔线与菜品表头同宽，支付方式、统计类型的标题行也打出来
        /// </summary>
        [Fact]
        public void BillReceiptOfAClosedQuickMealIsPrintedAtItsPaperWidth()
        {
            string orderID = LibraryTests.QuickMeal(2);
            LibraryTests.PayCashAndClose(orderID, 50);
            string previous = Settings.GetLocalSetting<string>("localprinter", "");
            try
            {
                foreach (var paper in new[] { new { Type = E_PAPER_TYPE.八十毫米, Width = 42 }, new { Type = E_PAPER_TYPE.五十八毫米, Width = 32 } })
                {
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    try
                    {
                        DateTime now = DateTime.Now;
                        string uid = "jzd" + (int)paper.Type;
                        Assert.True(new BasePrinter { UID = uid, StoreID = 1, Name = "前台", PrinterType = (int)E_PRINTER_TYPE.网络打印机, PaperType = (int)paper.Type, IPAddress = "127.0.0.1", ComPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), IsEnable = true, DanJuList = "", RelatedPrinter = "", AddTime = now, UpdateTime = now }.Insert());
                        JavaScriptInterop.Instance.clearCache("BasePrinter");
                        Settings.SetLocalSettings("localprinter", uid);

                        Assert.True(LibraryTests.Call("OperationHandler", "PrintJieZhangDan", orderID, false, false).Value<bool>("Data"));
                        string text = Encoding.GetEncoding("GB2312").GetString(FakePrinter(listener));
                        Assert.Contains("支付方式:", text);
                        Assert.Contains("统计类型:", text);
                        Assert.Contains("现金:     50.00", text);
                        Assert.All(Regex.Matches(text, "-{10,}").Cast<Match>(), line => Assert.Equal(paper.Width, line.Length));
                    }
                    finally
                    {
                        listener.Stop();
                    }
                }
            }
            finally
            {
                Settings.SetLocalSettings("localprinter", previous);
            }
        }

        /// <summary>
        /// 手持机送单（Flow 的 PadSongDan）：厨打按打印机设的菜品类型分单，热菜到 80 毫米厨房（总单和制作单），凉菜到 58 毫米凉菜间和网络标签打印机；
        /// 手持机催菜、退菜的通知单到列了通知单（3）且管这道菜的打印机
        /// </summary>
        [Fact]
        public void HandheldOrderPrintsKitchenTicketsByDishType_AndNoticesForRushAndVoid()
        {
            DateTime now = DateTime.Now;
            Assert.True(new SysGroupUser { UID = "mgr05", GroupID = 1, StoreID = 1, UserID = "0005", TrueName = "领班", Password = "", Telephone = "", PasswordBak = "", LastCheckTime = now, AddTime = now, AddUser = "", UpdateTime = now, UpdateUser = "", IsEnable = true, IsManager = true }.Insert());
            Assert.True(new BaseZhuoTai { UID = "zt05", ZTCode = "zt05", ZTName = "A5", TMLCID = "", DisplayID = 1, StoreID = 1, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(new BaseDishType { UID = "type05", TypeName = "凉菜", IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(new BaseDish { UID = "dish05", TypeID = "type05", DishCode = "05", DishName = "拍黄瓜", UnitName = "份", SalePrice = 8m, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            // 通知单印当前餐别
            Assert.True(new BaseCanBie { UID = "cb05", SeqID = 5, StoreID = 1, CBName = "全天", StartTime = DateTime.Today, EndTime = DateTime.Today.AddSeconds(86399), AddUser = "", UpdateUser = "", Memo = "", IsEnable = true, CanPreordain = true, AddTime = now, UpdateTime = now }.Insert());
            var printers = new[] { new { UID = "hot", Name = "热菜厨房", Type = E_PRINTER_TYPE.网络打印机, Paper = E_PAPER_TYPE.八十毫米, DanJu = "1,2,3", DishType = "type01" },
                new { UID = "cold", Name = "凉菜间", Type = E_PRINTER_TYPE.网络打印机, Paper = E_PAPER_TYPE.五十八毫米, DanJu = "2", DishType = "type05" },
                new { UID = "label", Name = "标签", Type = E_PRINTER_TYPE.网络标签打印机, Paper = E_PAPER_TYPE.标签40乘30, DanJu = "2", DishType = "type05" } };
            var listeners = printers.ToDictionary(p => p.UID, p => new TcpListener(IPAddress.Loopback, 0));
            try
            {
                foreach (var p in printers)
                {
                    listeners[p.UID].Start();
                    Assert.True(new BasePrinter { UID = p.UID, StoreID = 1, Name = p.Name, PrinterType = (int)p.Type, PaperType = (int)p.Paper, IPAddress = "127.0.0.1", ComPort = ((IPEndPoint)listeners[p.UID].LocalEndpoint).Port.ToString(), IsEnable = true, DanJuList = p.DanJu, CaipinTypeIds = p.DishType, CaipinIds = "", LouCengIds = "", ZuoFaIds = "", RelatedPrinter = "", AddTime = now, UpdateTime = now }.Insert());
                }
                Cache.ClearAll();
                JavaScriptInterop.Instance.clearCache("BasePrinter");
                Func<string, string> printed = uid => Encoding.GetEncoding("GB2312").GetString(FakePrinter(listeners[uid]));

                LibraryTests.Flow("PadKaiTai", "zt05", "2", "mgr05");
                Func<string, string, string, string, decimal, object> dish = (uid, id, name, type, price) => new { UID = uid, DishID = id, DishName = name, DishTypeID = type, DishTypeName = "", UnitID = "", UnitName = "份", DishNum = 1, DishNumOK = true,
                    DishPrice = price, DishVIPPrice = price, DishWebPrice = price, DishZuoFaMoney = 0, DishTotalMoney = price, DishZheKouMoney = 0, DishPaidMoney = price, DishCostMoney = 0, DishStatusDesc = "", IsPackage = false };
                LibraryTests.Flow("PadSongDan", "lsh05", "zt05", "mgr05", JsonTool.Serialize(new[] { dish("ozd05a", Lib.DishID, "宫保鸡丁", "type01", 12.5m), dish("ozd05b", "dish05", "拍黄瓜", "type05", 8m) }), "[]");
                string hot = printed("hot"), cold = printed("cold"), label = printed("label");
                Assert.Contains("制作总单(热菜厨房)", hot);
                Assert.Contains("制作单(热菜厨房)", hot);
                Assert.DoesNotContain("拍黄瓜", hot);
                Assert.Contains("拍黄瓜", cold);
                Assert.DoesNotContain("宫保鸡丁", cold);
                Assert.All(Regex.Matches(hot, "-{10,}").Cast<Match>(), line => Assert.Equal(42, line.Length));
                Assert.All(Regex.Matches(cold, "-{10,}").Cast<Match>(), line => Assert.Equal(32, line.Length));
                Assert.Contains("SIZE 40 mm,30 mm", label);
                Assert.Contains("PRINT 1,1", label);

                LibraryTests.Flow("CuiCai", "ozd05a", "0");
                Assert.Contains("通知：【宫保鸡丁】催菜", printed("hot"));
                LibraryTests.Flow("tuiCai", "ozd05a", "1", "不要了", "mgr05");
                Assert.Contains("通知：(退)宫保鸡丁-1份 不要了", printed("hot"));
                Assert.Equal(1m, EntityTool.GetEntity<OrderZhuoTaiDish>("UID='ozd05a'").DishTuiCaiNum);
            }
            finally
            {
                DataManager.Instance.ExecuteNonQuery("DELETE FROM BasePrinter WHERE UID IN ('hot','cold','label')");
                JavaScriptInterop.Instance.clearCache("BasePrinter");
                foreach (TcpListener l in listeners.Values) { l.Stop(); }
            }
        }

        /// <summary>
        /// 制作总单按菜品备注（Memo8）分组：备注只有空格或为 "('')" 的菜印在“其他费用”组里，80 与 58 毫米都不漏菜
        /// </summary>
        [Fact]
        public void KitchenTotalTicketPrintsDishesWithBlankRemarksUnderOther()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseZhuoTai { UID = "zt08", ZTCode = "zt08", ZTName = "A8", TMLCID = "", DisplayID = 1, StoreID = 1, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
            LibraryTests.Flow("PadKaiTai", "zt08", "2", Lib.UserID);
            Func<string, object> dish = uid => new { UID = uid, DishID = Lib.DishID, DishName = "宫保鸡丁", DishTypeID = "type01", DishTypeName = "热菜", UnitID = "", UnitName = "份", DishNum = 1, DishNumOK = true,
                DishPrice = 12.5, DishVIPPrice = 12.5, DishWebPrice = 12.5, DishZuoFaMoney = 0, DishTotalMoney = 12.5, DishZheKouMoney = 0, DishPaidMoney = 12.5, DishCostMoney = 0, DishStatusDesc = "", IsPackage = false };
            LibraryTests.Flow("PadSongDan", "lsh08", "zt08", Lib.UserID, JsonTool.Serialize(new[] { dish("ozd08a"), dish("ozd08b"), dish("ozd08c") }), "[]");
            OrderZhuoTai ozt = EntityTool.GetEntity<OrderZhuoTai>("ZhuoTaiID='zt08'");
            var dishes = EntityTool.ToDictionaryList("SELECT * FROM OrderZhuoTaiDish WHERE OrderID='" + ozt.OrderID + "' ORDER BY UID");
            dishes[0]["Memo8"] = "少辣";
            dishes[1]["Memo8"] = " ";
            dishes[2]["Memo8"] = "('')";
            foreach (ZhiZuoZongDan danJu in new ZhiZuoZongDan[] { new ZhiZuoZongDan80(), new ZhiZuoZongDan58() })
            {
                string text = danJu.Generate(ozt.UID, dishes, new List<Dictionary<string, object>>(), "");
                Assert.Contains("--其他费用--", text);
                Assert.Equal(3, Regex.Matches(text, "宫保鸡丁").Count);
            }
        }

        /// <summary>
        /// 扮作辅助程序（计时费 TimeFeeTool、摄像头 CameraAPI）：连上登录时开启的管道 AlsaTec，写一条 UTF-8 JSON，读回答
        /// </summary>
        private static string SendToPipe(string json)
        {
            using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", "AlsaTec", System.IO.Pipes.PipeDirection.InOut))
            {
                pipe.Connect(5000);
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                pipe.Write(bytes, 0, bytes.Length);
                var answer = System.Threading.Tasks.Task.Run(() => new StreamReader(pipe, Encoding.UTF8).ReadToEnd());
                Assert.True(answer.Wait(10000), "管道 10 秒内没有回答");
                return answer.Result;
            }
        }

        [Fact]
        public void HelperProgramsReachTheClientThroughTheAlsaTecPipe()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string localPrinter = Settings.GetLocalSetting<string>("localprinter", "");
            var urls = new List<string>();
            DesktopInterop.MethodCallOneParamStringDelegate loadUrl = url => { lock (urls) { urls.Add(url); } };
            DesktopInterop.OnLoadUrl += loadUrl;
            try
            {
                DateTime now = DateTime.Now;
                Assert.True(new BasePrinter { UID = "prnPipe", StoreID = 1, Name = "前台", PrinterType = (int)E_PRINTER_TYPE.网络打印机, IPAddress = "127.0.0.1", ComPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), IsEnable = true, DanJuList = "4", RelatedPrinter = "", AddTime = now, UpdateTime = now }.Insert());
                JavaScriptInterop.Instance.clearCache("BasePrinter");
                Settings.SetLocalSettings("localprinter", "prnPipe");
                // 登录成功时开启
                Com.Dalvedex.Service.NamePipe.NamedPipeServer.Start();

                // 计时费程序的打印（MsgType 3）交给本机打印机
                Assert.Contains("\"ResultCode\":0", SendToPipe("{\"MsgType\":3,\"OrderID\":\"o1\",\"ZhuoTaiUID\":\"z1\",\"PrintText\":\"align=0&size=0&text=台球桌1 计时费30元\\r\\n\"}"));
                Assert.Contains("台球桌1 计时费30元", Encoding.GetEncoding("GB2312").GetString(FakePrinter(listener)));

                // 摄像头的会员搜索结果交给页面
                Assert.Contains("\"ResultCode\":0", SendToPipe("{\"Operator\":\"SEARCH\",\"result\":{\"ResultCode\":0,\"Message\":\"\",\"Data\":\"8001\"}}"));
                lock (urls) { Assert.Contains(urls, u => u.StartsWith("javascript:SetCameraSearchMember(") && u.Contains("8001")); }
            }
            finally
            {
                DesktopInterop.OnLoadUrl -= loadUrl;
                Settings.SetLocalSettings("localprinter", localPrinter);
                DataManager.Instance.ExecuteNonQuery("DELETE FROM BasePrinter WHERE UID = ?", new object[] { "prnPipe" });
                JavaScriptInterop.Instance.clearCache("BasePrinter");
                listener.Stop();
            }
        }

        private class Received : IMessageCallback
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public ReceivedMessage Message;

            public void Init()
            {
            }

            public void HandleMessage(ReceivedMessage message, E_MESSAGE_LISTENER_TYPE type)
            {
                Message = message;
                Done.Set();
            }
        }

        [Fact]
        public void MqttListennerHandsBrokerMessageToItsCallback()
        {
            // 监听器的端口固定为 1883，地址和账号来自设置：MqttAddress、ServerUrl 的 GetMQTTAccount
            Process broker = Process.Start(new ProcessStartInfo("/usr/sbin/mosquitto", "-p 1883") { UseShellExecute = false, RedirectStandardError = true });
            string serverUrl = Settings.ServerUrl, mqttAddress = Settings.MqttAddress, url;
            var received = new Received();
            try
            {
                using (Lib.Serve(ctx =>
                {
                    byte[] answer = Encoding.UTF8.GetBytes(JsonTool.Serialize(new { ResultCode = 0, Data = JsonTool.Serialize(new { UserName = "store1", Password = "secret" }) }));
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }, out url))
                {
                    Settings.ServerUrl = url;
                    Settings.MqttAddress = "127.0.0.1";
                    MessageListenerFactory.SetMessageCallBack(received);
                    Thread.Sleep(500);
                    Assert.False(broker.HasExited, "mosquitto 没能在 1883 端口启动");

                    MessageListenerFactory.StartListener(E_MESSAGE_LISTENER_TYPE.Mqtt, true);
                    IMessageListener listener = MessageListenerFactory.GetInstance(E_MESSAGE_LISTENER_TYPE.Mqtt);
                    for (int i = 0; i < 100 && listener.Status != E_MESSAGE_CONNECT_STATE.CONNECTED; i++) { Thread.Sleep(100); }
                    Assert.Equal(E_MESSAGE_CONNECT_STATE.CONNECTED, listener.Status);
                    listener.Send(JsonTool.Serialize(new { MessageType = 0, Data = "DataChanged:BaseDish" }));

                    Assert.True(received.Done.Wait(10000), "10 秒内没有收到 broker 转来的消息");
                    Assert.Equal("DataChanged:BaseDish", received.Message.Data);
                }
            }
            finally
            {
                MessageListenerFactory.Stop();
                MessageListenerFactory.SetMessageCallBack(new MessageHandler());
                Settings.ServerUrl = serverUrl;
                Settings.MqttAddress = mqttAddress;
                broker.Kill();
                broker.WaitForExit();
            }
        }

        /// <summary>
        /// 防漏单号开着时，补打不改上一张的号：补打后的下一张单头先印补打前那张的号
        /// </summary>
        [Fact]
        public void ReprintDoesNotChangeTheLeakProofNumberOfTheNextTicket()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Assert.True(Settings.SetSystemConfig("IsEnablePrintLeakProofCode", "1"));
            try
            {
                DateTime now = DateTime.Now;
                Assert.True(new BasePrinter { UID = "prnlp", StoreID = 1, Name = "前台", PrinterType = (int)E_PRINTER_TYPE.网络打印机, IPAddress = "127.0.0.1", ComPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), IsEnable = true, DanJuList = "", RelatedPrinter = "", AddTime = now, UpdateTime = now }.Insert());
                JavaScriptInterop.Instance.clearCache("BasePrinter");
                // 单头两行号：上一张的号、这一张的号
                Func<string, string, string[]> print = (content, buDa) =>
                {
                    Assert.True(Printer.AddToPrintThread("prnlp", DanJu.GetPrintLine(content, 0, 0), buDa));
                    return Regex.Matches(Encoding.GetEncoding("GB2312").GetString(FakePrinter(listener)), "\u001BE\0(\\d+)\n").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                };

                string[] first = print("第一张", "");
                print("补打那张", "buda01");
                Assert.Equal(new[] { first[1], (int.Parse(first[1]) + 1).ToString() }, print("下一张", "").Take(2));
            }
            finally
            {
                Settings.SetSystemConfig("IsEnablePrintLeakProofCode", "0");
                listener.Stop();
            }
        }

        /// <summary>
        /// 记录打印状态：单据记的状态与打印机的实时状态不符时，状态事件报打印机现在的状态
        /// </summary>
        [Fact]
        public void PrintDataStatusEventReportsThePrintersLiveState()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BasePrinter { UID = "prnst", StoreID = 1, Name = "前台", PrinterType = (int)E_PRINTER_TYPE.网络打印机, IPAddress = "127.0.0.1", ComPort = "1", IsEnable = true, DanJuList = "", RelatedPrinter = "", AddTime = now, UpdateTime = now }.Insert());
            JavaScriptInterop.Instance.clearCache("BasePrinter");
            Printer.GetPrinter("prnst").PrintState = E_PRINT_STATE.打印异常;
            var reported = new List<string>();
            Printer.PrintEventHanler changed = (sender, e) => { if (((PrintDataStruct)sender).PrinterID == "prnst") { reported.Add(e.Message); } };
            Printer.PrintDataStatusChanged += changed;
            try
            {
                Printer.RecordPrintState(new PrintDataStruct("prnst", "单据", E_PRINT_STATE.打印正常));
            }
            finally
            {
                Printer.PrintDataStatusChanged -= changed;
            }
            Assert.Equal(new[] { E_PRINT_STATE.打印异常.ToString() }, reported);
        }

        /// <summary>
        /// Code128B 条码（GS k 73）：数据以码集选择 {B 开头，长度连它一起算
        /// </summary>
        [Fact]
        public void Code128BBarcodeCommandStartsWithTheCodeSetSelector()
        {
            Assert.Equal("\x1dk" + (char)73 + (char)7 + "{B12345", new PrinterCMD().CmdTiaoMaPrint("12345", E_TIAOMA_CODE.Code128B));
        }

        /// <summary>
        /// 58 毫米退赠单：退了半份菜，退菜数量是小数也照样出单；赠送部分也按所选厅面筛选
        /// </summary>
        [Fact]
        public void ReturnAndGiftReport58PrintsAHalfPortionReturned()
        {
            string orderID = LibraryTests.QuickMeal(2);
            string dishUID = EntityTool.GetEntity<OrderZhuoTaiDish>("OrderID='" + orderID + "'").UID;
            Assert.Equal(0, LibraryTests.Call("OperationHandler", "TuiCai", dishUID, 0.5, "不要了", Lib.UserID, false).Value<int>("ResultCode"));
            Assert.True(new SysGroupUser { UID = "mgr26", GroupID = 1, StoreID = 1, UserID = "0026", TrueName = "店长", Password = "", Telephone = "", PasswordBak = "", LastCheckTime = DateTime.Now, AddTime = DateTime.Now, AddUser = "", UpdateTime = DateTime.Now, UpdateUser = "", IsEnable = true, IsManager = true }.Insert());
            JavaScriptInterop.Instance.clearCache("SysGroupUser");
            ResponsedResult gift = QianTai.ZengDan(dishUID, 1, "老客", "mgr26");
            Assert.True(gift.Result, gift.ErrorInfo);
            Assert.Equal(0, LibraryTests.Call("OperationHandler", "UpdateOrderReturnOrderInfo", orderID).Value<int>("ResultCode"));
            LibraryTests.PayCashAndClose(orderID, 20);

            string text = new TuiDanZengSongReport58().Generate(DateTime.Today, DateTime.Now.AddMinutes(1), "0", "0", "0", new List<string> { "type01" }, new List<string>(), out bool hasData);
            Assert.True(hasData);
            Assert.Contains("不要了：", text);
            Assert.Contains("0.5份", text);
            Assert.Contains("老客", text);

            // 只选别的厅面：赠送和退菜一样按厅面筛掉
            Assert.True(new BaseTingMianLouCeng { UID = "lczs", TMLCName = "大厅", Description = "", IsEnable = true, StoreID = 1, AddTime = DateTime.Now, UpdateTime = DateTime.Now }.Insert());
            text = new TuiDanZengSongReport58().Generate(DateTime.Today, DateTime.Now.AddMinutes(1), "0", "0", "0", new List<string> { "type01" }, new List<string> { "lczs" }, out hasData);
            Assert.Contains("无赠送信息", text);
        }

        [Fact]
        public void InvoiceQrCodeOfABillDecodesToItsUrl()
        {
            Assert.True(Settings.SetSystemConfig("WXInvoiceParameter", "0"));
            Assert.Equal("order99.png", DanJu.GenerateFPImage("order99", "A0099", "25", 1, 1));

            string file = Path.Combine(Lib.Root, "image", DateTime.Now.ToString("yyyyMMdd"), "order99.png");
            using (var image = new Bitmap(file))
            {
                Result qr = new BarcodeReader().Decode(image);
                Assert.Equal(Settings.WeiXinUrl + "/Stage/InvoiceMake.html?GroupID=1&StoreID=1&invoicetype=0&orderid=A0099&orderprice=25", qr?.Text);
            }
        }
    }
}
