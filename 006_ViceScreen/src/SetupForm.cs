using System.Diagnostics;

namespace ViceScreen;

/// <summary>
/// 复屏设置：编辑程序目录下的 atcy.ini（轮播间隔、缩放方式、显示开关），打开轮播图片目录 PlayPic。
/// 设置在复屏下次启动时生效（MainForm 只在 Load 时读取一次）。
/// </summary>
public class SetupForm : Form
{
    private readonly string configFilePath = new FileInfo(typeof(Program).Assembly.Location).DirectoryName + "\\atcy.ini";
    private readonly NumericUpDown numMins = new() { Maximum = 1440 };
    private readonly NumericUpDown numSecond = new() { Maximum = 59 };
    private readonly ComboBox cmbScaleMode = new() { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly CheckBox chkShowDishPic = new() { Text = "显示菜品图片", AutoSize = true };
    private readonly CheckBox chkShowDishPrice = new() { Text = "显示单价和做法", AutoSize = true };
    private readonly CheckBox chkShowDishPaidMoney = new() { Text = "金额显示实收", AutoSize = true };

    public SetupForm()
    {
        Text = "客显复屏设置";
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        ClientSize = new Size(340, 260);
        cmbScaleMode.Items.AddRange(new object[] { "1 图片居中", "2 图片整宽", "3 图片拉伸", "4 图片全屏" });
        var btnPic = new Button { Text = "图片目录", Location = new Point(20, 215), Size = new Size(90, 30) };
        var btnSave = new Button { Text = "保存", Location = new Point(230, 215), Size = new Size(90, 30) };
        btnPic.Click += btnPic_Click;
        btnSave.Click += btnSave_Click;
        AddRow("轮播分钟", numMins, 20);
        AddRow("轮播秒数", numSecond, 55);
        AddRow("缩放方式", cmbScaleMode, 90);
        chkShowDishPic.Location = new Point(20, 125);
        chkShowDishPrice.Location = new Point(20, 150);
        chkShowDishPaidMoney.Location = new Point(20, 175);
        Controls.AddRange(new Control[] { chkShowDishPic, chkShowDishPrice, chkShowDishPaidMoney, btnPic, btnSave });
        LoadConfig();
    }

    private void AddRow(string text, Control editor, int top)
    {
        Controls.Add(new Label { Text = text, Location = new Point(20, top + 3), AutoSize = true });
        editor.Location = new Point(120, top);
        editor.Width = 200;
        Controls.Add(editor);
    }

    /// <summary>
    /// 读 atcy.ini 的 key=value 行，键不区分大小写，与 MainForm.LoadTimer 一致
    /// </summary>
    private Dictionary<string, string> ReadConfig()
    {
        var values = new Dictionary<string, string>();
        if (!File.Exists(configFilePath)) return values;
        foreach (var line in File.ReadAllLines(configFilePath))
        {
            var arr = line.Split('=');
            if (arr.Length == 2) values[arr[0].Trim().ToLower()] = arr[1].Trim();
        }

        return values;
    }

    private void LoadConfig()
    {
        var values = ReadConfig();
        numMins.Value = Math.Min(numMins.Maximum, GetInt(values, "mins", 1));
        numSecond.Value = Math.Min(numSecond.Maximum, GetInt(values, "second", 0));
        var scaleMode = GetInt(values, "scalemode", 1);
        cmbScaleMode.SelectedIndex = scaleMode >= 1 && scaleMode <= 4 ? scaleMode - 1 : 0;
        chkShowDishPic.Checked = GetInt(values, "showdishpic", 0) == 1;
        chkShowDishPrice.Checked = GetInt(values, "showdishprice", 0) == 1;
        chkShowDishPaidMoney.Checked = GetInt(values, "showdishpaidmoney", 0) == 1;
    }

    private static int GetInt(Dictionary<string, string> values, string key, int defaultValue)
    {
        return values.TryGetValue(key, out var s) && int.TryParse(s, out var v) && v >= 0 ? v : defaultValue;
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
        var values = ReadConfig();
        values["mins"] = ((int)numMins.Value).ToString();
        values["second"] = ((int)numSecond.Value).ToString();
        values["scalemode"] = (cmbScaleMode.SelectedIndex + 1).ToString();
        values["showdishpic"] = chkShowDishPic.Checked ? "1" : "0";
        values["showdishprice"] = chkShowDishPrice.Checked ? "1" : "0";
        values["showdishpaidmoney"] = chkShowDishPaidMoney.Checked ? "1" : "0";
        try
        {
            File.WriteAllLines(configFilePath, values.Select(kv => kv.Key + "=" + kv.Value));
            MessageBox.Show("保存成功，重启复屏后生效");
        }
        catch (Exception ex)
        {
            Log.WriteLog("SetupForm save:\r\n" + ex);
            MessageBox.Show(ex.Message);
        }
    }

    private void btnPic_Click(object sender, EventArgs e)
    {
        var path = new FileInfo(typeof(Program).Assembly.Location).DirectoryName + "\\PlayPic";
        try
        {
            Directory.CreateDirectory(path);
            Process.Start(path);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
}
