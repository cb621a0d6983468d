/*
 * Drives a customer-facing second screen that shows the current order, the payment lines, the
 * amount due and an optional payment QR code beside a picture slideshow. The order and payment
 * text files on C:\ are re-read once a second and whenever a file watcher reports a change. Each
 * read parses its file into a fresh list and enqueues it from whatever thread ran it. A 500 ms UI
 * timer drains both queues, keeping only the newest lists, then rebinds the grids, recomputes
 * totals and shows or hides the left panel and the QR panel. Settings from atcy.ini, read in Load
 * before the first parse, control price columns, picture scaling and whether the newest dish's
 * picture replaces the slideshow.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Text.Json;
using ThoughtWorks.QRCode.Codec;

namespace ViceScreen;

public partial class MainForm : Form
{
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public static MainForm Instance { get; private set; }

    /// <summary>
    /// The order lines currently bound to the dish grid; only timer2_Tick replaces them, on the UI
    /// thread.
    /// </summary>
    private List<Caip>? caips;

    private List<Cash>? cashs;
    /// <summary>
    /// Full paths of every file found in the PlayPic folder, in the order the directory listing
    /// returned them, with no extension filter.
    /// </summary>
    private readonly List<string> images = new();

    private int CurrentImageIndex;

    /// <summary>
    /// Stays at int.MaxValue until LoadTimer finds atcy.ini and computes the slideshow interval.
    /// </summary>
    private int timerInterval = int.MaxValue;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public bool IsOem { get; set; }

    /// <summary>
    /// When true, a visible order panel pauses the slideshow and shows the newest dish's picture
    /// instead.
    /// </summary>
    private bool isShowDishPic;

    private bool isShowPrice;
    private bool isShowDishPaidMoney;

    /// <summary>
    /// Reader threads (watcher callbacks and timer3 tasks) enqueue parsed lists here; timer2_Tick
    /// is the only consumer and keeps just the last one.
    /// </summary>
    private readonly ConcurrentQueue<List<Caip>> queueCaip = new();

    private readonly ConcurrentQueue<List<Cash>> queueCash = new();
    /// <summary>
    /// Written by ReadCash on background threads and read by timer2_Tick; an empty or blank value
    /// hides the QR panel.
    /// </summary>
    private string QRCodeString = "";

    /// <summary>
    /// Picture layout while the order panel is visible: 1, 2, 3 or 4, see timer2_Tick; any other
    /// value leaves the picture where it was.
    /// </summary>
    private int scaleMode = 1;

    private System.Timers.Timer timer;

    public MainForm()
    {
        InitializeComponent();
        // Every second, timer3 re-reads both files, so a change the watcher misses still reaches
        // the screen.
        timer3.Interval = 1000;
        timer3.Enabled = true;
        timer3.Tick += Timer_Elapsed;
        Instance = this;
        NamedPipeServer.Start();
        // Turns off WinForms' check for control access from non-UI threads.
        CheckForIllegalCrossThreadCalls = false;
    }

    private void Timer_Elapsed(object? sender, EventArgs e)
    {
        // Runs the file reads off the UI thread; the results only reach the controls through the
        // queues.
        Task.Factory.StartNew(() =>
        {
            ReadCaip(Path.GetFullPath(@"C:\Caip.txt"));
            ReadCash(Path.GetFullPath(@"C:\Cash.txt"));
        });
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
        Log.WriteLog("screens:" + Screen.AllScreens.Count());
        // With several screens, the form is placed on a non-primary one; if several are
        // non-primary, the last one listed wins.
        if (Screen.AllScreens.Count() != 1)
        {
            Screen? mainScreen = null;
            Screen? secondScreen = null;
            foreach (var screen in Screen.AllScreens) //AllScreens得到屏幕信息
                if (screen.Primary)
                    mainScreen = screen;
                else
                    secondScreen = screen;
            if (Equals(null, mainScreen) || Equals(null, secondScreen))
            {
                WindowState = FormWindowState.Maximized;
            }
            else
            {
                // Starting at x = primary width assumes the second screen lies directly to the
                // right of the primary.
                Left = mainScreen.Bounds.Width;
                Top = 0;
                Size = new Size(secondScreen.Bounds.Width, secondScreen.Bounds.Height);
            }
        }
        else
        {
            WindowState = FormWindowState.Maximized;
        }

        // Leaves 330 pixels of form height for the count label, the money panel and the payment
        // grid.
        panelDish.Height = Height - 330;
        panelLeft.Visible = false;
        // Centres a QR panel a quarter of the form wide and 60 pixels taller than wide; for a
        // 1661x1217 form that is 415x475 at (623, 371).
        panelQR.Width = Width / 4;
        panelQR.Height = panelQR.Width + 60;
        panelQR.Left = (Width - panelQR.Width) / 2;
        panelQR.Top = (Height - panelQR.Height) / 2;
        panelQR.Visible = false;
        pictureBg.Left = 0;
        pictureBg.Top = 0;
        pictureBg.Size = Size;
        //目录下的caip.txt改变时重新执行
        var objWatcher = new FileSystemWatcher
        {
            InternalBufferSize = 1024 * 64, //缓冲区大小(最大的缓冲区)
            Path = System.IO.Path.GetFullPath("C:\\"),
            Filter = "*.txt",
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size |
                           NotifyFilters.LastWrite
        };
        objWatcher.Changed += objWatcher_Changed;
        objWatcher.EnableRaisingEvents = true;
        objWatcher.WaitForChanged(WatcherChangeTypes.Changed);
        // LoadPictures must run before LoadTimer, which starts the slideshow only when more than
        // one picture was loaded.
        LoadPictures();
        // LoadTimer must also precede the first ReadCaip, because the ZuoFa handling there depends
        // on isShowPrice.
        LoadTimer();
        ReadCaip(Path.GetFullPath(@"C:\Caip.txt"));
        ReadCash(Path.GetFullPath(@"C:\Cash.txt"));
        if (isShowPrice)
        {
            Column2.Visible = true;
            Column2.Width = 105;
            Column1.Width = 200;
            Column4.Width = 90;
            panelLeft.Width = 470;
            dataGridViewTextBoxColumn1.Width = 300;
            dataGridViewTextBoxColumn2.Width = 170;
            // The left panel is narrower here, so the money block is re-centred inside it.
            panelMoneyLoc.Left = (panelMoney.Width - panelMoneyLoc.Width) / 2;
        }

        if (isShowDishPaidMoney)
        {
            // The amount column then shows each line's Total, but the summary labels still sum
            // SubTotal.
            Column4.DataPropertyName = "Total";
        }

        timer2.Start();
    }

    private void MainForm_ResizeEnd(object sender, EventArgs e)
    {
        // Recomputes the dish panel height from the new form height, leaving 600 pixels for the
        // other controls.
        panelDish.Height = Height - 600;
    }


    private void objWatcher_Changed(object? sender, FileSystemEventArgs e)
    {
        Log.WriteLog("file changed:" + e.Name);
        // Names are compared exactly and case-sensitively, so a file reported as "caip.txt" is
        // ignored.
        if ("Caip.txt".Equals(e.Name))
            try
            {
                // Serialises watcher-triggered reads of each file; parse errors such as a bad
                // number are swallowed and that change is skipped.
                lock (this)
                {
                    ReadCaip(e.FullPath);
                }
            }
            catch
            {
                /* ignored */
            }
        else if ("Cash.txt".Equals(e.Name))
            try
            {
                lock (this)
                {
                    ReadCash(e.FullPath);
                }
            }
            catch
            {
                /* ignored */
            }
    }

    private void ReadCaip(string filePath)
    {
        // A missing file enqueues nothing, so the screen keeps the last list; an unreadable file
        // enqueues an empty list and clears the order.
        if (!File.Exists(filePath)) return;
        string[]? strArr = null;
        try
        {
            strArr = File.ReadAllLines(filePath, Encoding.GetEncoding("GB2312"));
        }
        catch
        {
            //ignore
        }

        var caips = new List<Caip>();
        if (!Equals(strArr, null) && strArr.Length != 0)
        {
            foreach (var line in strArr)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                // Each line is comma-separated key=value pairs, e.g. "Name=Rice,Qty=2,SubTotal=6"
                // gives Name "Rice", Quantity "2" and SubTotal 6; pairs without exactly one '='
                // and unknown keys are skipped.
                var arr = line.Split(',');
                var caip = new Caip();
                foreach (var s in arr)
                {
                    var param = s.Split('=');
                    if (Equals(param, null) || param.Length != 2)
                        continue;
                    else
                        switch (param[0])
                        {
                            case "Name":
                                caip.Name = param[1];
                                break;
                            case "Price":
                                caip.Price = param[1];
                                break;
                            case "Qty":
                                caip.Quantity = param[1];
                                break;
                            case "Total":
                                // double.Parse throws on a malformed number, which abandons the
                                // whole file rather than just that line.
                                caip.Total = double.Parse(param[1]);
                                break;
                            case "SubTotal":
                                caip.SubTotal = double.Parse(param[1]);
                                break;
                            case "ID":
                                caip.ID = param[1];
                                break;
                            case "Camera":
                                // Only the exact text "1" enables the camera picture.
                                caip.UseCamera = Equals(param[1], "1");
                                break;
                            case "ZuoFa":
                                // Appends to whatever Name holds so far, so Name must come before
                                // ZuoFa on the line; e.g. "Name=Rice,ZuoFa=Spicy" becomes
                                // "Rice(Spicy)".
                                if (!isShowPrice || string.IsNullOrWhiteSpace(param[1])) break;
                                caip.Name = caip.Name + "(" + param[1] + ")";
                                break;
                            case "ZuoFaMoney":
                                // e.g. "Price=10,ZuoFaMoney=2" shows the price as "10(+2)"; zero
                                // or negative extras leave it unchanged.
                                if (double.Parse(param[1]) > 0) caip.Price = caip.Price + "(+" + param[1] + ")";
                                break;
                        }
                }

                caips.Add(caip);
            }

            Log.WriteLog("caips count:" + caips.Count);
        }

        // Reversed so the file's last line is shown at the top and is the one setLatestDishPic
        // treats as newest.
        caips.Reverse();
        queueCaip.Enqueue(caips);
    }

    private void ReadCash(string filePath)
    {
        if (!File.Exists(filePath)) return;
        string[]? strArr = null;
        try
        {
            strArr = File.ReadAllLines(filePath, Encoding.GetEncoding("GB2312"));
        }
        catch
        {
            //ignore
        }

        var cashss = new List<Cash>();
        // Cleared before parsing, so the QR code disappears unless the new file contains a _QRCODE
        // line; if several are present, the last one wins.
        QRCodeString = "";
        if (!Equals(strArr, null) && strArr.Length != 0)
        {
            foreach (var line in strArr)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                var cash = new Cash();
                if (line.StartsWith("_QRCODE="))
                {
                    // Keeps everything after the 8-character "_QRCODE=" prefix, including any
                    // further '=' characters.
                    QRCodeString = line.Substring(8);
                }
                else
                {
                    var param = line.Split('=');
                    if (!Equals(param, null) && param.Length == 2)
                    {
                        cash.Name = param[0];
                        cash.Money = double.Parse(param[1]);
                    }

                    // A line without exactly one '=' still adds an entry, with no name or amount
                    // set from the line.
                    cashss.Add(cash);
                }
            }
        }

        cashss.Reverse();
        queueCash.Enqueue(cashss);
    }

    private void ShowDishCount(List<Caip> caips)
    {
        if (Equals(caips, null))
        {
            lblDishCount.Text = "共0条记录";
            return;
        }

        // e.g. three order lines show "共3条记录".
        lblDishCount.Text = "共" + caips.Count + "条记录";
    }

    private void ShowMoney(List<Caip>? caips, List<Cash>? cashs)
    {
        var totalMoney = 0.0;
        if (!Equals(caips, null))
            foreach (var s in caips)
                totalMoney += s.SubTotal;

        var payMonney = 0.0;
        if (!Equals(cashs, null))
            foreach (var s in cashs)
                payMonney += s.Money;

        // The amount due is the sum of SubTotal minus the sum of payments, e.g. 25.5 - 20 = 5.5
        // shows "5.50".
        var leftMoney = totalMoney - payMonney;
        // Removing ".00" drops whole-number decimals, so 12.00 shows "12" and -3.00 shows "-3",
        // while 12.50 stays "12.50".
        lblTotalMoney.Text = totalMoney.ToString("F2").Replace(".00", "");
        lblLeftMoney.Text = leftMoney.ToString("F2").Replace(".00", "");
    }

    private void LoadTimer()
    {
        // Without atcy.ini nothing here runs: the slideshow timer stays stopped and every display
        // flag keeps its default.
        var configFilePath = new FileInfo(typeof(Program).Assembly.Location).DirectoryName + "\\atcy.ini";
        if (File.Exists(configFilePath))
        {
            var mins = -1;
            var sec = 0;
            try
            {
                var configLines = File.ReadAllLines(configFilePath);
                foreach (var line in configLines)
                    if (!string.IsNullOrWhiteSpace(line) && line.IndexOf("=") > 0)
                    {
                        var arr = line.Split('=');
                        if (arr.Length != 2) continue;
                        if (arr[0].ToLower().Equals("mins"))
                            int.TryParse(arr[1], out mins);
                        else if (arr[0].ToLower().Equals("second"))
                            int.TryParse(arr[1], out sec);
                        else if (arr[0].ToLower().Equals("showdishpic"))
                        {
                            var vl = 0;
                            int.TryParse(arr[1], out vl);
                            isShowDishPic = vl == 1;
                        }
                        else if (arr[0].ToLower().Equals("scalemode"))
                            int.TryParse(arr[1], out scaleMode);
                        else if (arr[0].ToLower().Equals("showdishprice"))
                        {
                            var vl = 0;
                            int.TryParse(arr[1], out vl);
                            isShowPrice = vl == 1;
                        }
                        else if (arr[0].ToLower().Equals("showdishpaidmoney"))
                        {
                            var vl = 0;
                            int.TryParse(arr[1], out vl);
                            isShowDishPaidMoney = vl == 1;
                        }
                    }
            }
            catch (Exception ex)
            {
                // On a read error the interval below is still computed from whatever keys were
                // parsed before it.
                MessageBox.Show(ex.Message);
            }

            // e.g. mins=2 and second=30 give 150000 ms; neither key, or a total below 1, falls
            // back to 60000 ms.
            if (mins > -1)
                timerInterval = mins * 60 * 1000;
            else
                timerInterval = 0;
            if (sec > -1) timerInterval += sec * 1000;
            if (timerInterval < 1) timerInterval = 60 * 1000;
            timer1.Interval = timerInterval;
            // With one picture or none there is nothing to rotate, so the timer stays off.
            if (images.Count > 1) timer1.Start();
        }
    } //start Timer

    private void LoadPictures()
    {
        var path = new FileInfo(typeof(Program).Assembly.Location).DirectoryName + "\\PlayPic";
        if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        var imgArr = Directory.GetFiles(path);
        if (!Equals(imgArr, null)) images.AddRange(imgArr);
        if (images.Count > 0)
        {
            // Shows the first picture straight away; rotation therefore starts at the second one.
            if (!Equals(pictureBg.ImageLocation, images[0])) pictureBg.ImageLocation = images[0];
        }
        else
        {
            setDefaultImage();
        }
    }

    private void timer1_Tick(object sender, EventArgs e)
    {
        // Rotation pauses while dish pictures replace the slideshow.
        if (panelLeft.Visible && isShowDishPic) return;
        RotatePicture();
    }

    private void setLatestDishPic()
    {
        // The first item is the last line of Caip.txt, because ReadCaip reverses the list.
        if (Equals(caips, null) || caips.Count <= 0) return;
        // The path replaces "KX" in the assembly directory with the dish sub-path; if the
        // directory has no "KX", the result is the directory itself, File.Exists returns false and
        // the default picture is used.
        var path = new FileInfo(typeof(Program).Assembly.Location).DirectoryName.Replace("KX",
            @"image\dish\" + caips.First().ID + ".jpg");
        var isCamera = false;
        if (caips.First().UseCamera)
        {
            isCamera = true;
            path = new FileInfo(typeof(Program).Assembly.Location).DirectoryName.Replace("KX",
                @"image\Predict\predictCopy.jpg");
        }

        if (File.Exists(path))
        {
            if (isCamera)
            {
                // The camera picture is reassigned every tick, without the unchanged-path check
                // used for dish pictures.
                pictureBg.ImageLocation = path;
            }
            else
            {
                if (!Equals(path, pictureBg.ImageLocation)) pictureBg.ImageLocation = path;
            }
        }
        else
        {
            setDefaultImage();
        }
    }

    private void setDefaultImage()
    {
        var path = new FileInfo(typeof(Program).Assembly.Location).DirectoryName + "\\bg.png";
        // IsOem selects bgoem.png; if the chosen file is absent, the picture embedded in the
        // form's resources is used.
        if (IsOem) path = new FileInfo(typeof(Program).Assembly.Location).DirectoryName + "\\bgoem.png";
        if (File.Exists(path))
        {
            pictureBg.ImageLocation = path;
            return;
        }

        var resources = new ComponentResourceManager(typeof(MainForm));
        pictureBg.Image = (Image)resources.GetObject("pictureBg.Image")!;
    }

    private void RotatePicture()
    {
        if (images.Count == 0)
        {
            setDefaultImage();
            return;
        }

        // Wraps around: with three pictures the index runs 1, 2, 0, 1 …
        if (CurrentImageIndex < images.Count - 1)
            CurrentImageIndex++;
        else
            CurrentImageIndex = 0;
        var picPath = images[CurrentImageIndex];
        if (!Equals(pictureBg.ImageLocation, picPath)) pictureBg.ImageLocation = picPath;
    }

    public Bitmap ChangeOpacity(Image img, float opacityvalue)
    {
        var bmp = new Bitmap(img.Width, img.Height);
        var graphics = Graphics.FromImage(bmp);
        var colormatrix = new ColorMatrix();
        // Matrix33 scales each pixel's alpha, so 0.5 halves the opacity; the other diagonal
        // entries stay 1, leaving colours unchanged. The caller owns the returned bitmap.
        colormatrix.Matrix33 = opacityvalue;
        var imgAttribute = new ImageAttributes();
        imgAttribute.SetColorMatrix(colormatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
        graphics.DrawImage(img, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, img.Width, img.Height,
            GraphicsUnit.Pixel, imgAttribute);
        graphics.Dispose();
        return bmp;
    }

    private void SetDishDataGrid()
    {
    }

    private void timer2_Tick(object sender, EventArgs e)
    {
        // Only the newest queued list matters; older ones are discarded. If the queue is empty,
        // the current list is kept.
        if (!queueCaip.IsEmpty)
            while (!queueCaip.IsEmpty)
                queueCaip.TryDequeue(out caips);
        if (!queueCash.IsEmpty)
            while (!queueCash.IsEmpty)
                queueCash.TryDequeue(out cashs);
        // Prevents the grid adding columns for every property, so only the designer's bound
        // columns appear.
        dataGridViewCaip.AutoGenerateColumns = false;
        dataGridViewCaip.DataSource = caips;
        dataGridViewCash.DataSource = cashs;
        ShowMoney(caips, cashs);
        ShowDishCount(caips);
        var expend = false;
        // With no order lines and no payments, the panel hides and the picture fills the whole
        // form; expend records whether the panel was visible until now.
        if ((Equals(caips, null) || caips.Count == 0) && (Equals(cashs, null) || cashs.Count == 0))
        {
            expend = panelLeft.Visible;
            panelLeft.Visible = false;
            pictureBg.Left = 0;
            pictureBg.Top = 0;
            pictureBg.Size = Size;
            pictureBg.SizeMode = PictureBoxSizeMode.CenterImage;
        }
        else
        {
            // expend is true only when the panel has just appeared.
            expend = !panelLeft.Visible;
            panelLeft.Visible = true;
            if (scaleMode == 1)
            {
                pictureBg.Left = panelLeft.Width;
                pictureBg.Top = 0;
                pictureBg.Width = Width - panelLeft.Width;
                pictureBg.SizeMode = PictureBoxSizeMode.CenterImage;
            }
            else if (scaleMode == 2)
            {
                pictureBg.Left = panelLeft.Width;
                pictureBg.Top = 0;
                pictureBg.Width = Width;
                pictureBg.SizeMode = PictureBoxSizeMode.CenterImage;
            }
            else if (scaleMode == 3)
            {
                pictureBg.Left = panelLeft.Width;
                pictureBg.Top = 0;
                pictureBg.Width = Width - panelLeft.Width;
                pictureBg.SizeMode = PictureBoxSizeMode.StretchImage;
            }
            else if (scaleMode == 4)
            {
                // Mode 4 puts the picture under the panel; pictureBg was added to the form last,
                // so it sits behind the other controls.
                pictureBg.Left = 0;
                pictureBg.Top = 0;
                pictureBg.Size = Size;
                pictureBg.SizeMode = PictureBoxSizeMode.CenterImage;
            }
        }

        if (!string.IsNullOrWhiteSpace(QRCodeString))
        {
            // The QR image is re-encoded from the string on every 500 ms tick.
            var qrCodeEncoder = new QRCodeEncoder();
            var qrCode = qrCodeEncoder.Encode(QRCodeString, Encoding.UTF8);
            if (!Equals(qrCode, null))
            {
                pictureBoxQR.Image = qrCode;
                panelQR.Visible = true;
            }
            else
            {
                panelQR.Visible = false;
            }
        }
        else
        {
            panelQR.Visible = false;
        }

        if (panelLeft.Visible && isShowDishPic)
        {
            setLatestDishPic();
        }
        else
        {
            // On any show/hide transition the slideshow advances one picture, which also replaces
            // a dish picture left from before.
            if (expend) RotatePicture(); //手动隐藏后的重新显示
        }
    }


    private void pictureBg_DoubleClick(object sender, EventArgs e)
    {
        // Each double-click opens a new, non-modal setup window.
        new SetupForm().Show();
    }
}
