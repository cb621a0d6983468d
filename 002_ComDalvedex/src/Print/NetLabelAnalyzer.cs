/*
 * Splits label print text into separate labels and sends each one to an IPrinter, as used when
 * forwarding electronic-scale labels. The constructor groups lines into labels at every "[label]"
 * line. PrintIt opens the printer, resets it per label, and prints line by line. PrintText reads
 * each line as "&"-separated key=value fields and prints either a barcode or text.
 */
using System;

using System.Collections.Specialized;

using System.Threading;

using System.IO;

using System.Collections.Generic;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
	/// <summary>
	/// 标签解析的简单实现，电子秤标签转发时会用到
	/// </summary>
	public class NetLabelAnalyzer
	{
		/// <summary>
		/// One list per label; each list ends with its own "[label]" line.
		/// </summary>
		List<List<string>> _labelList;
		
		IPrinter _printer;
		
		public NetLabelAnalyzer(IPrinter printer, string printContent)
		{
			_labelList = new List<List<string>>();
			
			this._printer = printer;
			Classify(printContent);
		}
		
		/// <summary>
		/// Lines are collected until a "[label]" line (compared case-insensitively), which is kept
		/// as the label's last line and closes the group. Lines after the final "[label]" never
		/// reach _labelList, so they are not printed.
		/// </summary>
		private void Classify(string printContent)
		{
			List<string> list = new List<string>(); 
			
			StringReader sr = new StringReader(printContent);
			string strLine = sr.ReadLine();
			while(strLine != null)
			{
				//如果不是一张标签的结束的话
				if(!("[label]".Equals(strLine, System.StringComparison.CurrentCultureIgnoreCase)))
				{
					list.Add(strLine);
				}
				else
				{
					list.Add(strLine);
					_labelList.Add(list);
					list = new List<string>();
				}

				strLine = sr.ReadLine();
			}
		}
		
		public bool PrintIt()
		{
			// If Open or BeginPrint fails, the method returns before the try block, so EndPrint
			// and Close are not called on that path.
			if (!_printer.Open() || !_printer.BeginPrint())
            {
                _printer.PrintState = E_PRINT_STATE.打印异常;
                return false;
            }
			
			// The local setting "biaoqianprintdirection" maps "0" (also the default) to direction
			// 0 and any other value to 1.
			int direction = Com.Dalvedex.Common.Settings.GetLocalSetting<string>("biaoqianprintdirection", "0").Equals("0") ? 0 : 1;
			try
			{
				// The printer is reset with the direction at the start of every label.
				foreach(var item in _labelList)
				{
					_printer.Reset(direction);
					foreach(var itemText in item)
					{
						PrintText(_printer, itemText);
					}
				}
				_printer.PrintState = E_PRINT_STATE.打印正常;
				return true;
			}
			catch (Exception ex)
            {
                // PrintText catches its own errors, so this handler only sees failures from Reset
                // or the loop itself.
                Com.Dalvedex.Common.Log.WriteLog("LabelAnalyzer PrintIt():\r\n" + ex.ToString());
                _printer.PrintState = E_PRINT_STATE.打印异常;
                return false;
            }
			finally
			{
				_printer.EndPrint();
				_printer.Close();
			}
		}
		
		 private void PrintText(IPrinter printer, string printText)
          {
              try
              {
                  if (object.Equals(null, printer))
                  {
                      return;
                  }
                  // The closing line of a label triggers PrintLabel(1), then a 200 ms pause before
                  // the next label is sent.
                  if ("[label]".Equals(printText, System.StringComparison.CurrentCultureIgnoreCase))
                  {
                      printer.PrintLabel(1);
                      Thread.Sleep(200);
                      return;
                  }

                  //默认是文字
                  string printline = printText.Replace("[label]", "");

                  // The barcode choice depends only on a leading "[tiaoma]"; "[qrcode]" is removed
                  // but selects no separate path.
                  bool istiaoma = printline.StartsWith("[tiaoma]");

                  string[] texts = printline.Replace("[tiaoma]", "").Replace("[qrcode]", "").Split('&');
                  //X=100&Y=56&Size=2&Text=|111|50|122|甜点 【|

                  System.Collections.Specialized.StringDictionary rect = new System.Collections.Specialized.StringDictionary();
                  foreach (string textline in texts)
                  {
                      string[] textseq = textline.Split('=');
                      if (textseq.Length == 2)
                      {
                          // StringDictionary keys are case-insensitive, so "X=100" is later found
                          // by rect["x"]. A repeated key makes Add throw, and the catch below then
                          // skips the whole line.
                          rect.Add(textseq[0], textseq[1]);
                      }
                      else
                      {
                          // A field with no "=" or with more than one "=" is stored with an empty
                          // value, which falls back to its default below.
                          rect.Add(textseq[0], "");
                      }
                  }

                  // For the sample line, x = 100, y = 56 and size = 2. Missing keys return null
                  // from the indexer and become 0, while a non-numeric value throws into the
                  // catch.
                  int x = !string.IsNullOrWhiteSpace(rect["x"]) ? int.Parse(rect["x"]) : 0;
                  int y = !string.IsNullOrWhiteSpace(rect["y"]) ? int.Parse(rect["y"]) : 0;
                  int size = !string.IsNullOrWhiteSpace(rect["size"]) ? int.Parse(rect["size"]) : 0;
                  string text = !string.IsNullOrWhiteSpace(rect["text"]) ? rect["text"].ToString() : "";

                  bool bold = Com.Dalvedex.Common.CommonTool.ConvertToBool(rect["bold"]);

                  // Barcode defaults: height 90, narrow 2, wide 2. The font defaults to ARIAL and
                  // is used only for text.
                  int height = !string.IsNullOrWhiteSpace(rect["height"]) ? int.Parse(rect["height"]) : 90;
                  int narrow = !string.IsNullOrWhiteSpace(rect["narrow"]) ? int.Parse(rect["narrow"]) : 2;
                  int wide = !string.IsNullOrWhiteSpace(rect["wide"]) ? int.Parse(rect["wide"]) : 2;
                  string font = !string.IsNullOrWhiteSpace(rect["font"]) ? rect["font"] : "ARIAL";
                  if (istiaoma)
                  {
                      printer.PrintLabelTiaoMa(x, y, height, narrow, wide, text);
                  }
                  else
                  {
                      printer.printLabelText(x, y, size, bold, text, font);
                  }
              }
              catch (Exception ex)
              {
                  Com.Dalvedex.Common.Log.WriteLog("LabelAnalyzer PrintText():\r\n" + ex.ToString());
              }
          }
		
		
	}
}
