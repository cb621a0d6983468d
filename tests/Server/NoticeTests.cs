using System;
using System.Linq;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Handlers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 公告：服务器文件夹里的公告被计数并提示，读过的公告不再算未读
    /// </summary>
    public class NoticeTests
    {
        public NoticeTests()
        {
            Lib.Seed();
        }

        [Fact]
        public void NewNoticeOnTheServerIsCountedAndShown()
        {
            DateTime addTime = DateTime.Now.AddHours(-1);
            int shown = 0;
            DesktopInterop.MethodCallDelegate show = () => shown++;
            using (var server = new ProductServer())
            {
                server.Put("notices.json", new JArray(
                    new JObject { ["UID"] = "n1", ["Title"] = "停电通知", ["Content"] = "周五停电", ["AddTime"] = addTime.ToString("yyyy-MM-dd HH:mm:ss") },
                    new JObject { ["UID"] = "n0", ["Title"] = "旧公告", ["Content"] = "", ["AddTime"] = addTime.AddDays(-3).ToString("yyyy-MM-dd HH:mm:ss") }).ToString());
                Settings.SetLocalParam("StartNoticeTime", addTime.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss"));
                DesktopInterop.OnShowNotice += show;
                try
                {
                    // 在线登录成功后的检查
                    AsynchronousOP.getInstance.CheckNotice(true);
                }
                finally
                {
                    DesktopInterop.OnShowNotice -= show;
                }
            }
            Assert.Equal(1, shown);
            Assert.Equal(addTime.AddSeconds(1).ToString("yyyy-MM-ddTHH:mm:ss"), Settings.GetLocalParamValue("LatestNoticeTime", ""));
        }

        [Fact]
        public void ReadNoticeIsNoLongerUnread()
        {
            using (var server = new ProductServer())
            {
                server.Put("notices.json", "[{\"UID\":\"n1\",\"Title\":\"停电通知\",\"Content\":\"周五停电\",\"AddTime\":\"2024-05-01 10:00:00\"}]");
                var handler = new AnnouncementHandler();
                Assert.Equal("n1", handler.GetNoticeUnReadList().Single().UID);
                Assert.True(handler.ReadNotice("n1"));
                Assert.Empty(handler.GetNoticeUnReadList());
                Assert.Equal("停电通知", handler.GetNoticeList().Single().Title);
            }
        }
    }
}
