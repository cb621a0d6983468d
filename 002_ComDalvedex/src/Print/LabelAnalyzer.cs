/*
 * Splits label print content into blocks, each ending at a "[label]" line, then prints them on a
 * label printer. Each non-marker line is parsed as &-separated key=value pairs and sent as a text,
 * barcode ([tiaoma]) or QR code ([qrcode]) command. A marker line issues the command that prints
 * the label. PrintIt opens the printer, resets it before each block and always ends the print and
 * closes the printer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Collections.Specialized;
using Com.Dalvedex.Common;
using System.Threading;


namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 标签打印解析类
    /// </summary>
    public class LabelAnalyzer
    {
        /// <summary>
        /// Each inner list is one label's lines, with its "[label]" line last.
        /// </summary>
        private List<List<string>> _labelList;
        private IPrinter _printer;
        /// <summary>
        /// 标签打印解析类
        /// </summary>
        /// <param name="printContent">打印内容</param>
        public LabelAnalyzer(IPrinter printer, string printContent)
        {
            _labelList = new List<List<string>>();
            _printer = printer;
            // The content is split once, in the constructor; PrintIt replays the stored blocks.
            Classify(printContent);
        }

        /// <summary>
        /// 分类打印内容
        /// </summary>
        /// <param name="printContent"></param>
        private void Classify(string printContent)
        {
            // Lines after the last "[label]" marker stay in this local list and are never added to
            // _labelList, so they are not printed.
            List<string> list = new List<string>();

            StringReader sr = new StringReader(printContent);
            string line = sr.ReadLine();
            while (line != null)
            {
                //将打印内容加入列表
                if (!"[label]".Equals(line, StringComparison.CurrentCultureIgnoreCase))
                {
                    list.Add(line);
                }
                else
                {
                    list.Add(line);

                    //将打印内容加入列表
                    _labelList.Add(list);
                    //实例化缓冲区
                    list = new List<string>();
                }

                line = sr.ReadLine();
            }
        }


        /// <summary>
        /// 打印
        /// </summary>
        public bool PrintIt()
        {
            // If Open fails, the method returns without calling Close or EndPrint; if BeginPrint
            // fails, it closes the printer but skips EndPrint.
            if (!_printer.Open())
            {
                _printer.PrintState = E_PRINT_STATE.打印异常;
                return false;
            }
            if (!_printer.BeginPrint())
            {
                _printer.Close();
                _printer.PrintState = E_PRINT_STATE.打印异常;
                return false;
            }
            try
            {
                //缓冲
                foreach (List<string> list in _labelList)
                {
                    // Reset runs before every block, so settings from one label do not carry over
                    // to the next.
                    _printer.Reset();
                    //打印
                    foreach (string line in list)
                    {
                        // PrintText logs its own exceptions and does not rethrow them, so one bad
                        // line does not stop the other labels.
                        PrintText(_printer, line);
                    }
                }
                _printer.PrintState = E_PRINT_STATE.打印正常;
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("LabelAnalyzer PrintIt():\r\n" + ex.ToString());
                _printer.PrintState = E_PRINT_STATE.打印异常;
                return false;
            }
            finally
            {
                // The finally block runs on success and on exceptions alike, so EndPrint and Close
                // follow every print that passed BeginPrint.
                _printer.EndPrint();
                _printer.Close();
            }
        }

        /// <summary>
        /// 打印文本
        /// </summary>
        /// <param name="printer">打印机对象</param>
        /// <param name="printText">打印文本</param>
        private void PrintText(IPrinter printer, string printText)
        {
            try
            {
                // A printer that is not a LabelPrinter makes every line a silent no-op, yet
                // PrintIt still reports success.
                LabelPrinter labelPrinter = printer as LabelPrinter;
                if (Object.Equals(null, labelPrinter))
                    return;

                //标签打印机职打印[label]时打印换面命令
                if ("[label]".Equals(printText, StringComparison.CurrentCultureIgnoreCase))
                {
                    labelPrinter.PrintLabel(1);
                    // After each label command the thread waits 200 ms before the next command is
                    // sent.
                    System.Threading.Thread.Sleep(200);
                }
                else
                {
                   
                    //去掉首标
                    string tmpStr = printText.Replace("[label]", "");
                    // The prefix checks are case-sensitive, unlike the "[label]" check above.
                    bool isTiaoma = tmpStr.StartsWith("[tiaoma]");
                    bool isQrCode = tmpStr.StartsWith("[qrcode]");
                    //分割首标
                    string[] strs = tmpStr.Replace("[tiaoma]", "").Replace("[qrcode]", "").Split('&');

                    // StringDictionary keys ignore case, and a missing key reads as null. A
                    // repeated key makes Add throw, so the line is logged and skipped.
                    StringDictionary theDic = new StringDictionary();

                    foreach (string str in strs)
                    {
                        // A pair with more than one '=' gets an empty value. For example,
                        // "text=a=b" prints no text.
                        string[] tmp = str.Split('=');
                        if (tmp.Length == 2)
                            theDic.Add(tmp[0], tmp[1]);
                        else
                            theDic.Add(tmp[0], "");
                    }

                    //根据内容打印
                    int x = !string.IsNullOrWhiteSpace(theDic["x"]) ? int.Parse(theDic["x"]) : 0;
                    // A non-numeric value makes int.Parse throw, so the whole line is logged and
                    // skipped.
                    int y = !string.IsNullOrWhiteSpace(theDic["y"]) ? int.Parse(theDic["y"]) : 0;
                    int size = !string.IsNullOrWhiteSpace(theDic["size"]) ? int.Parse(theDic["size"]) : 0;
                    string text = !string.IsNullOrWhiteSpace(theDic["text"]) ? theDic["text"].ToString() : "";
                    bool bold = CommonTool.ConvertToBool(theDic["bold"]);
                    // Unset keys fall back to fixed defaults. For example,
                    // "[tiaoma]x=10&y=20&text=123" prints a barcode at (10,20) with height 90,
                    // narrow 2 and wide 2.
                    int height = !string.IsNullOrWhiteSpace(theDic["height"]) ? int.Parse(theDic["height"]) : 90;
                    int narrow = !string.IsNullOrWhiteSpace(theDic["narrow"]) ? int.Parse(theDic["narrow"]) : 2;
                    int wide = !string.IsNullOrWhiteSpace(theDic["wide"]) ? int.Parse(theDic["wide"]) : 2;
                    string font = !string.IsNullOrWhiteSpace(theDic["font"]) ? theDic["font"] : "ARIAL";

                    //按条码、二维码或文本调用对应的打印命令
                    if (isTiaoma == true)
                    {
                        labelPrinter.PrintLabelTiaoMa(x, y, height, narrow, wide, text);
                    }
                    else if (isQrCode == true)
                    {
                        // For QR codes, the wide value is passed as the size argument.
                        labelPrinter.PrintLabelQrcode(x, y, text, wide);
                    }
                    else
                    {
                        labelPrinter.PrintLabelText(x, y, size, bold, text, font);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("LabelAnalyzer PrintText():\r\n" + ex.ToString());
            }
        }
    }
}
