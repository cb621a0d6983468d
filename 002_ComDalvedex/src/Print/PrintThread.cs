/*
 * Serialises print jobs for one printer key. AddQueue stamps optional leak-proof numbers, queues
 * each job and starts BeginPrint on the thread pool, where the isPrinting flag allows one drain
 * per instance. The drain drops jobs queued before a clear request for their printer and prints
 * the rest through PrintIt under a lock shared by all label printers. Failed ordinary jobs go back
 * to the end of the queue unless Printer.JudgeAddBeiDa takes them. PrintIt hands label printers to
 * their analyzers; for other printers it prepends notice lines, feeds the text line by line to an
 * Analyzer and, under cut-page control, checks device status before and after.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Print
{
   public class PrintThread
   {
        /// <summary>
        /// Static, so every PrintThread returns this same object from getLockObj for 标签打印机
        /// printers, and label jobs from different keys never print at the same time.
        /// </summary>
        static public object labelPrinterLockObj = new object();

        /// <summary>
        /// Read and written only under the printQueue lock.
        /// </summary>
        private bool isPrinting;  //判断服务线程是否正在执行
        private ConcurrentQueue<PrintDataStruct> printQueue = new ConcurrentQueue<PrintDataStruct>();
        /// <summary>
        /// Last leak-proof number handed out. It is raised only in AddQueue under the queue lock,
        /// and set back to 0 on the first numbered job after the period end.
        /// </summary>
        protected int dataNum;
        /// <summary>
        /// DataNum of the last numbered job PrintIt finished; it is printed ahead of the next
        /// numbered job's own number.
        /// </summary>
        protected int lastPrintDataNum;

        /// <summary>
        /// 记录和输出数据编号的时间，如果说当前时间超过了统计结束时间那么以这个时间为准，编号重置
        /// </summary>
        protected DateTime recordNumTime = DateTime.Now;

        /// <summary>
        /// Maps a printer ID to the time of its last clear request. Created on the first
        /// AddClearQueue and read by CanClear.
        /// </summary>
        protected SortedList<string, DateTime> ClearQueueList;
        public bool IsPrinting {
            get { return isPrinting; }
        }

        public string Key{get;set;}

        public PrintThread(string printerkey)
        {
            this.Key = printerkey;
        }

        /// <summary>
        /// Printers of PrinterType 1 with an IP address are keyed by the trimmed address, so
        /// different printer IDs at one address give the same key. Otherwise, or when the printer
        /// data is gone, the ID itself is the key.
        /// </summary>
        public static string GetPrinterKey(string printerID)
        {
            BasePrinter printer = Printer.GetPrinterData(printerID);
            // 打印机被删除时可能为空
            if (object.Equals(null, printer))
            {
                return printerID;
            }
            if (printer.PrinterType == 1 && !string.IsNullOrWhiteSpace(printer.IPAddress))
            {
                return printer.IPAddress.Trim();
            }
            return printerID;
        }

        public void AddQueue(PrintDataStruct data)
        {
            // Blank content is dropped before any number is handed out.
            if (string.IsNullOrWhiteSpace(data.PrintContent))
            {
                return;
            }
            lock(printQueue)
            {
                // 非厨打非补打才生成编号
                if (!data.IsQianXiang && !data.IsBuDa && object.Equals(Settings.GetSystemConfig("IsEnablePrintLeakProofCode", "0"), "1"))
                {
                    // Reset example: period end 14:00, last numbered job at 13:50, now 14:05 gives
                    // dataNum 0 and this job 1. recordNumTime then moves past 14:00, so later jobs
                    // keep counting until the returned end time moves on.
                    DateTime nowCanBieEnd = DataTool.GetNowCanBieEndTime();
                    DateTime now = DateTime.Now;
                    if (this.recordNumTime.CompareTo(nowCanBieEnd) <= 0 && now.CompareTo(nowCanBieEnd) > 0)
                    {
                        this.dataNum = 0;
                    }
                    // The number is fixed here once; a job put back after a failure does not pass
                    // through AddQueue again and keeps it.
                    data.DataNum = ++this.dataNum;
                    this.recordNumTime = now;
                }
                if (data.IsBuDa)
                {
                    // An IsBuDa job equal to one still waiting, by PrintDataStruct's Equals, is
                    // not queued again.
                    if (this.printQueue.Contains(data))
                    {
                        return;
                    }
                }
                printQueue.Enqueue(data);
            }
            
            try
            {
                // Started even while a drain is running. BeginPrint then returns at once, and the
                // running drain, or the restart in its finally, picks the job up.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    this.BeginPrint();
                });
            }
            catch (Exception e)
            {
                Log.WriteLog("PrintThread AddQueue():\r\n" + e.ToString());
            }
        }



        public E_PRINT_STATE state { get; set; }

        /// <summary>
        /// Label printers share the static lock. Other printers and unknown IDs lock this instance,
        /// which only orders jobs of this PrintThread.
        /// </summary>
        protected object getLockObj(string ptinterID)
        {
            IPrinter printer = Printer.GetPrinter(ptinterID);
            if (object.Equals(null, printer))
            {
                return this;
            }
            if (printer.PrinterType == E_PRINTER_TYPE.标签打印机)
            {
                return PrintThread.labelPrinterLockObj;
            }
            else
            {
                return this;
            }
        }

        #region 清理队列的方法
        /*
        * 如果没有清理机器打印队列操作之前进入队列的单据，可以被打印
        * 否则不会被打印，表示打印队列已经被清理完成
        */
        public bool AddClearQueue(string printerID)
        {
            // Jobs for printerID with an AddTime before now are dropped by the drain instead of
            // printed. Returns false only if the list update throws.
            try
            {
                if (object.Equals(null, this.ClearQueueList))
                {
                    this.ClearQueueList = new SortedList<string, DateTime>();
                }
                this.ClearQueueList[printerID] = DateTime.Now;
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected bool CanClear(PrintDataStruct data)
        {
            if (object.Equals(null, this.ClearQueueList) || object.Equals(null, data))
            {
                return false;
            }
            if (this.ClearQueueList.ContainsKey(data.PrinterID))
            {
                // Strictly earlier, so a job stamped at the same instant as the clear still
                // prints.
                return data.AddTime.CompareTo(this.ClearQueueList[data.PrinterID]) < 0;
            }
            return false;
        }
        #endregion

       





        /// <summary>
        /// 启动执行打印的服务
        /// </summary>
        public void BeginPrint()
        {
            // The flag test-and-set shares one lock with the reset in finally, so at most one
            // drain runs per instance.
            var myLock = printQueue;
            lock (myLock)
            {
                if (this.isPrinting)
                {
                    return;
                }
                this.isPrinting = true;
            }
            try
            {
                while (!printQueue.IsEmpty)
                {
                    // 2016年9月9日 程序退出时，停止打印处理
                    if (!Printer.Running)
                    {
                        // Returning here still clears the flag in finally, and no new drain starts
                        // while Running is false.
                        return;
                    }

                    PrintDataStruct data;
                    if (printQueue.TryDequeue(out data))
                    {
                        // Cleared jobs are recorded as stopped and skip both printing and the
                        // sleep below.
                        if (this.CanClear(data))
                        {
                            Printer.RecordPrintStop(data);
                            continue;
                        }
                        else
                        {
                            // The lock is held across PrintIt and RecordPrintState, so label jobs
                            // from all instances wait here in turn.
                            lock (this.getLockObj(data.PrinterID))
                            {
                                if (!this.PrintIt(data))
                                {
                                    // Failed IsQianXiang or IsBuDa jobs are dropped here, and the
                                    // continue also skips RecordPrintState.
                                    if (data.IsQianXiang || data.IsBuDa)
                                    {
                                        continue;
                                    }
                                    // When JudgeAddBeiDa returns false, the job is flagged,
                                    // stamped and put back at the end, so other queued jobs print
                                    // before its retry. During shutdown it is not put back.
                                    if (!Printer.JudgeAddBeiDa(data))
                                    {
                                        data.IsPrintError = true;
                                        data.LatestPrintTime = DateTime.Now;
                                        if (Printer.Running)
                                        {
                                            // 2016年9月14日 程序退出时，停止打印处理
                                            printQueue.Enqueue(data);
                                        }
                                    }
                                }
                                Printer.RecordPrintState(data);
                            }
                        }
                    }

                    // 特殊情况，休眠一下，以免打印数据没出队列
                    try
                    {
                        // Pause between jobs, taken from PrintSleep in milliseconds; a non-numeric
                        // value falls back to 100. A lone failing job is retried at this pace
                        // until it succeeds or shutdown.
                        System.Threading.Thread.Sleep(int.Parse(Settings.GetSystemConfig("PrintSleep", "100")));
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                lock (myLock)
                {
                    this.isPrinting = false;
                }
                // A job queued while the flag was still set is picked up by a new drain.
                if (!printQueue.IsEmpty && Printer.Running)
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        this.BeginPrint();
                    });
                }
            }
        }

        /// <summary>
        /// 按照模板文件来打印
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected bool PrintIt(PrintDataStruct data)
        {
            // Null content counts as printed, so it is not retried. Missing printer data or a
            // missing printer returns false and goes through the failure path.
            string text = data.PrintContent;
            if (object.Equals(null, text))
            {
                return true;
            }

            BasePrinter basePrinter = Printer.GetPrinterData(data.PrinterID);
            if (object.Equals(null, basePrinter))
            {
                return false;
            }

            IPrinter printer = Printer.GetPrinter(data.PrinterID);
            if (object.Equals(null, printer))
            {
                return false;
            }

            // Label and network label printers get the raw text. They skip the notice lines,
            // PrintCount, the leak-proof numbers and the Open and Close below.
            if (printer.PrinterType == E_PRINTER_TYPE.标签打印机)
            {
                LabelAnalyzer labelAnalyzer = new LabelAnalyzer(printer, text);
                return labelAnalyzer.PrintIt();
            }
            if (printer.PrinterType == E_PRINTER_TYPE.网络标签打印机)
            {
                NetLabelAnalyzer netLabelAnalyzer = new NetLabelAnalyzer(printer, text);
                return netLabelAnalyzer.PrintIt();
            }


            bool usecutpage = false;
            // Device status checks apply only when a print controller is used for this printer and
            // the text holds a [cutpage] marker.
            if (Printer.UsePrintController(data.PrinterID) && text.Contains("[cutpage]"))
            {
                usecutpage = true;
            }





            // A job moved to a backup printer (PrinterID differs from OldPrinterID) gets a notice
            // framed by blank lines. The notice names the old printer when its data still exists.
            if (!data.PrinterID.Equals(data.OldPrinterID))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DanJu.GetPrintLine(" ", 0, 1));
                BasePrinter oldPrinter = Printer.GetPrinterData(data.OldPrinterID);
                if (!object.Equals(null, oldPrinter))
                {
                    sb.Append(DanJu.GetPrintLine("因打印机【" + oldPrinter.Name + "】故障，从备打打印机【" + basePrinter.Name + "】打印单据", 0, 1));
                }
                else
                {
                    sb.Append(DanJu.GetPrintLine("因打印机故障，从备打打印机【" + basePrinter.Name + "】打印单据", 0, 1));
                }
                sb.Append(DanJu.GetPrintLine(" ", 0, 1));
                text = sb.ToString() + text;
            }
            // Text is rebuilt from PrintContent on each attempt, so the count line appears once;
            // PrintCount 1 prints 第2次打印. Each prefix goes in front of the last, so the final order
            // is leak-proof numbers, count line, backup notice, content.
            if (data.PrintCount >= 1)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DanJu.GetPrintLine("第" + (data.PrintCount + 1) + "次打印", 0, 3));
                text = sb.ToString() + text;
            }

            // 不是前厅打印时，且打开防打印号开关才处理
            if (!data.IsQianXiang && !data.IsBuDa && object.Equals(Settings.GetSystemConfig("IsEnablePrintLeakProofCode", "0"), "1"))
            {
                string startPrint = DanJu.GetPrintLine(this.lastPrintDataNum.ToString(), 0, 0);
                string endPrint = DanJu.GetPrintLine(data.DataNum.ToString(), 0, 0);
                text = startPrint + endPrint + text;
            }

            // 2015 - 9 - 24 防止与补打产生死锁的情况
            if (!printer.Open() || !printer.BeginPrint())
            {
                // This check sits before the try, so a failed Open or BeginPrint returns without
                // EndPrint or Close.
                printer.PrintState = E_PRINT_STATE.打印异常;
                return false;
            }
            
            Analyzer analyzer = Analyzer.GetAnalyzer(printer.PrinterType);

            StringReader stringReader = new StringReader(text);

            int lineNumber = 0;    //当前文本行数累计，超过500时重设打印机！
            int cutcount = 1;
            bool isZhenDa = basePrinter.IfZhenDa;
            try
            {
                // Normally runs once. It repeats only when the inner loop stops at 500 lines,
                // resetting the printer and reading on from where the reader stopped. Each pass
                // raises PrintCount, so a 1,200-line text adds 3.
                while (lineNumber == 0)
                {
                    printer.Reset();

                    System.Threading.Thread.Sleep(5);

                    // Under cut-page control the device must report STATUS_OK before each pass.
                    // Otherwise the status is mapped to a print state and the job fails, and
                    // finally still runs EndPrint and Close.
                    if (usecutpage)
                    {
                        E_READ_DEVICE_STATUS result = printer.PrintReady();
                        if (result != E_READ_DEVICE_STATUS.STATUS_OK)
                        {
                            Com.Dalvedex.Common.Log.WriteLog("打印机【" + printer.PrinterName + "(" + printer.ShowPrinterName + ")】打印前检查打印机状态异常，" + result.ToString());
                            printer.PrintState = this.changeErrorState(result);
                            System.Threading.Thread.Sleep(500);
                            return false;
                        }
                    }


                    data.PrintCount++;
                    string readLine = stringReader.ReadLine();
                    lineNumber = 1;
                    while (readLine != null)
                    {

                        // Every line is executed first; the checks below only decide which
                        // following lines are consumed without being executed.
                        analyzer.Execute(printer, basePrinter, readLine, isZhenDa);

                        if ("[cutpage]".Equals(readLine, StringComparison.CurrentCultureIgnoreCase))
                        {
                            cutcount++;
                        }

                        //打图片的时候会确认是否传图片，以免卡机；回车不会吐图片，造成卡机；
                        if (readLine.StartsWith("[pic]") || readLine.StartsWith("[qr]") || readLine.StartsWith("[tiaoma128]"))
                        {
                            // On a system printer, the line after [qr] or [tiaoma128] is read here
                            // and executed at the top of the loop. A [cutpage] directly after is
                            // consumed and never executed. These continues also bypass the
                            // 500-line check.
                            if (printer.PrinterType.Equals(E_PRINTER_TYPE.系统打印机))
                            {
                                //系统打印机不支持错行打印
                                if (readLine.StartsWith("[qr]") || readLine.StartsWith("[tiaoma128]"))
                                {
                                    readLine = stringReader.ReadLine();  //跳过回车码！
                                    lineNumber++;
                                    if ("[cutpage]".Equals(readLine, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        readLine = stringReader.ReadLine();  //跳过回车码！
                                        lineNumber++;
                                    }
                                    continue;
                                }
                                else if (readLine.StartsWith("[pic]"))
                                {
                                    try
                                    {
                                        // Parameters come as key=value pairs joined by &; for
                                        // example, [pic]name=logo.bmp&w=100 gives name logo.bmp. A
                                        // part without exactly one = is stored with an empty
                                        // value.
                                        string[] tmpKeyword = readLine.Replace("[pic]", "").Split('&');
                                        StringDictionary paramJson = new StringDictionary();
                                        foreach (var item in tmpKeyword)
                                        {
                                            var arrayItem = item.Split('=');
                                            if (arrayItem.Length == 2)
                                            {
                                                paramJson.Add(arrayItem[0], arrayItem[1]);
                                            }
                                            else
                                            {
                                                paramJson.Add(arrayItem[0], "");
                                            }
                                        }
                                        //图片参数
                                        string name = paramJson["name"] != null ? paramJson["name"].Trim() : "";
                                        readLine = stringReader.ReadLine();  //跳过回车码！
                                        lineNumber++;
                                        if ("[cutpage]".Equals(readLine, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // After a picture, the following [cutpage] is consumed
                                            // only when the named file exists in the image folder
                                            // under the application root. Otherwise it is executed
                                            // as usual.
                                            if (File.Exists(Settings.ApplicationRootPath + "image" + Path.DirectorySeparatorChar + name))
                                            {// 检查指定图片文件是否存在，存在才能跳过！
                                                readLine = stringReader.ReadLine();  //跳过回车码！
                                                lineNumber++;
                                            }

                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.WriteLog("系统打印机 图片切纸问题:" + e.ToString());
                                    }

                                    continue;
                                }
                            }
                        }

                        // Checked after the current line has run, so each pass executes up to 500
                        // lines before the printer is reset.
                        if (lineNumber >= 500)
                        {
                            //重置打印机
                            lineNumber = 0;
                            System.Threading.Thread.Sleep(1000);
                            break;
                        }
                        readLine = stringReader.ReadLine();
                        lineNumber++;
                    }//end while
                }

                if (usecutpage)
                {
                    // After all passes the job must report STATUS_PRINT_DONE. Any other status
                    // fails the job even though its lines were sent, and the drain may queue it
                    // again.
                    E_READ_DEVICE_STATUS result = printer.CheckPrintJob();
                    if (result != E_READ_DEVICE_STATUS.STATUS_PRINT_DONE)
                    {
                        printer.PrintState = this.changeErrorState(result);
                        Com.Dalvedex.Common.Log.WriteLog("打印机【" + printer.PrinterName + "(" + printer.ShowPrinterName + ")】(第" + data.PrintCount + "次打印)打印后检查打印机状态异常，" + result.ToString() + "\r\n内容：" + text);
                        System.Threading.Thread.Sleep(500);
                        return false;
                    }
                }

               
                // 如果需要打印去重码，那么记录本次去重码
                if (object.Equals(Settings.GetSystemConfig("IsEnablePrintLeakProofCode", "0"), "1") && !data.IsQianXiang && !data.IsBuDa)
                {
                    // Recorded only on success, so after a failed attempt the next numbered ticket
                    // still shows the number before it.
                    this.lastPrintDataNum = data.DataNum;
                }
                printer.PrintState = E_PRINT_STATE.打印正常;
            }
            catch (Exception e)
            {
                // Any exception during output logs the full text and fails the job. finally closes
                // the printer on every path after a successful open.
                Com.Dalvedex.Common.Log.WriteLog("打印机打印异常，【" + printer.PrinterName + "】(第" + data.PrintCount + "次打印)异常信息:" + e.ToString() + "\r\n内容：" + text);
                printer.PrintState = E_PRINT_STATE.打印异常;
                return false;
            }
            finally
            {
                printer.EndPrint();
                printer.Close();
            }

            return true;
        }

        private E_PRINT_STATE changeErrorState(E_READ_DEVICE_STATUS devState)
        {
            // Only the five listed paper, cover and cutter states get their own value. Every other
            // status, including STATUS_OK, maps to 打印异常.
            E_PRINT_STATE printer_state = E_PRINT_STATE.打印异常;
            switch (devState)
            {
                case E_READ_DEVICE_STATUS.STATUS_PAPEREND:
                    printer_state = E_PRINT_STATE.缺纸;
                    break;
                case E_READ_DEVICE_STATUS.STATUS_PAPERNEAREND:
                    printer_state = E_PRINT_STATE.纸将尽;
                    break;
                case E_READ_DEVICE_STATUS.STATUS_PAPERJAM:
                    printer_state = E_PRINT_STATE.卡纸;
                    break;
                case E_READ_DEVICE_STATUS.STATUS_COVEROPEN:
                    printer_state = E_PRINT_STATE.上盖打开;
                    break;
                case E_READ_DEVICE_STATUS.STATUS_CUTTER_ERROR:
                    printer_state = E_PRINT_STATE.切刀错误;
                    break;
            }
            return printer_state;
        }

    }
}
