using System;
using System.Collections.Generic;
using System.Text;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 按标签模板（SysBiaoQianDetail 各行）生成一张标签的打印内容
    /// </summary>
    public class CreateBiaoQianMoBan
    {
        /// <summary>
        /// 每个模板行取 lableContent 中 FiledName 对应的值，按坐标、字号、粗体、字体输出；
        /// 设了 Width 时按宽度（点）折行，最多 LineNum 行；最后以 [label] 结束一张标签
        /// </summary>
        public void QueryBiaoQian(StringBuilder biaoQianDanText, Dictionary<string, string> lableContent, List<LabelCustomTemplatePrint.SysBiaoQianDetail> mobanSource)
        {
            foreach (LabelCustomTemplatePrint.SysBiaoQianDetail detail in mobanSource)
            {
                string value = "";
                if (!string.IsNullOrEmpty(detail.FiledName) && lableContent.ContainsKey(detail.FiledName))
                {
                    value = lableContent[detail.FiledName] ?? "";
                }
                DateTime time;
                if (!string.IsNullOrEmpty(detail.dateFormat) && DateTime.TryParse(value, out time))
                {
                    value = time.ToString(detail.dateFormat);
                }
                if (detail.ShowTitle)
                {
                    value = detail.ShowTitleName + value;
                }
                int y = detail.Y;
                foreach (string line in SplitLines(value, detail.FontSize, detail.Width, detail.LineNum))
                {
                    biaoQianDanText.Append(string.Format("x={0}&y={1}&size={2}&bold={3}&font={4}&text={5}\r\n",
                        detail.X, y, detail.FontSize, detail.Bold == 1 ? 1 : 0, detail.Font ?? "", line.Replace("\r", "").Replace("\n", "")));
                    y += detail.FontSize;
                }
            }
            biaoQianDanText.Append("[label]\r\n");
        }

        /// <summary>
        /// 按宽度折行：汉字宽按字号，其余字符按半个字号
        /// </summary>
        private static List<string> SplitLines(string text, int fontSize, int width, int lineNum)
        {
            List<string> lines = new List<string>();
            if (width <= 0 || fontSize <= 0)
            {
                lines.Add(text);
                return lines;
            }
            StringBuilder current = new StringBuilder();
            int used = 0;
            foreach (char c in text)
            {
                int w = c > 0xff ? fontSize : fontSize / 2;
                if (used + w > width && current.Length > 0)
                {
                    lines.Add(current.ToString());
                    current.Clear();
                    used = 0;
                    if (lineNum > 0 && lines.Count >= lineNum)
                    {
                        return lines;
                    }
                }
                current.Append(c);
                used += w;
            }
            if (current.Length > 0 || lines.Count == 0)
            {
                lines.Add(current.ToString());
            }
            return lines;
        }
    }
}
