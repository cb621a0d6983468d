using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Com.Dalvedex.Common;
using Com.Dalvedex.Windows.Forms;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 下载菜品图片（状态栏菜单打开的 DownloadPic 窗口）对产品服务器的替身
    /// </summary>
    public class DownloadPicTests
    {
        /// <summary>
        /// 在构造函数里：测试方法编译时 Mono 就可能初始化 DataManager，要先定下程序目录
        /// </summary>
        public DownloadPicTests()
        {
            Lib.Seed();
        }

        /// <summary>
        /// 本地设置 IsDownloadDishPicToDishNameFile 为 1 时图片按菜名存，否则按 UID
        /// </summary>
        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void DownloadPic_SavesEveryPicture_AndTheServerStillAnswers(string byDishName)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pic" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string current = Directory.GetCurrentDirectory();
            // 三百张：每张都更新一次进度（不在窗体线程上更新时，Mono 下常在中途抛出，只下载了一部分）
            string[] uids = Enumerable.Range(1, 300).Select(i => "pic" + byDishName + "dish" + i).ToArray();
            using (var server = new ProductServer())
            {
                try
                {
                    foreach (string uid in uids)
                    {
                        server.Put("QiantaiWeb/upload/dish/" + uid + ".jpg", "picture of " + uid);
                        Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO BaseDish (UID, TypeID, DishName, CostMoney, WebPrice, IsEnable, AddTime, UpdateTime) VALUES (?, 'type01', ?, 0, 0, 1, ?, ?)", new object[] { uid, "菜" + uid, DateTime.Now, DateTime.Now }));
                        Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO SysMedias (UID, ParentID, IsDefault, AddTime, AddUser, FilePath, MimeType, FileName) VALUES (?, ?, 1, ?, '', ?, 'image/jpeg', ?)", new object[] { "m" + uid, uid, DateTime.Now, "upload/dish/" + uid + ".jpg", uid + ".jpg" }));
                    }
                    Settings.SetLocalSettings("IsDownloadDishPicToDishNameFile", byDishName);
                    // 图片存到当前目录的 image\dish\
                    Directory.SetCurrentDirectory(folder);
                    var thread = new Thread(() => new DownloadPic().ShowDialog());
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // 下载结束时的提示框关掉后窗口关闭
                    for (DateTime end = DateTime.Now.AddSeconds(60); !thread.Join(200); Assert.True(DateTime.Now < end, "下载窗口 60 秒内没有关闭"))
                    {
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        {
                            box.Invoke((Action)box.Close);
                        }
                    }
                    foreach (string uid in uids)
                    {
                        Assert.Equal("picture of " + uid, File.ReadAllText(Path.Combine(folder, "image", "dish", (byDishName == "1" ? "菜" : "") + uid + ".jpg")));
                    }
                    var request = (HttpWebRequest)WebRequest.Create(Settings.ServerUrl + "/upload/dish/" + uids[0] + ".jpg");
                    request.Timeout = 5000;
                    request.GetResponse().Close();
                }
                finally
                {
                    Directory.SetCurrentDirectory(current);
                    Settings.SetLocalSettings("IsDownloadDishPicToDishNameFile", "0");
                    DataManager.Instance.ExecuteNonQuery("DELETE FROM SysMedias WHERE UID LIKE 'mpic%'");
                }
            }
        }
    }
}
