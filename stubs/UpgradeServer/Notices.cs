// Part of the stand-in for the vendor's product server: notices and who has read them, sent SMS, advertising and start pictures.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 公告：notices.json 每项 {UID, Title, Content, CreateUserName, AddUser, AddTime, Status}；已读：noticereads.json 每项 {NoticeUID, StoreID, UserID, GroupID, ReadTime}；
    /// 短信：sms/sent.json；广告图片：adpictures.json 每项 {UID, StoreID, FilePath, FileName, Memo}；启动图片：startpictures.json 每项 {FilePath, ButtonColor, TextColor}
    /// </summary>
    static partial class Handlers
    {
        const string NoticesFile = "notices.json", NoticeReadsFile = "noticereads.json";

        /// <summary>
        /// starttime 之后发布的公告数（Data），Message 为其中最晚的发布时间
        /// </summary>
        public static string GetSysNoticeCountByAddTime(Call call)
        {
            DateTime start = string.IsNullOrEmpty(call["starttime"]) ? DateTime.MinValue : DateTime.Parse(call["starttime"], CultureInfo.InvariantCulture);
            DateTime[] times = Store.Read(NoticesFile).Select(n => n.Value<DateTime>("AddTime")).Where(t => t > start).ToArray();
            return Call.Result(0, times.Length == 0 ? "" : times.Max().ToString("yyyy-MM-dd HH:mm:ss"), times.Length);
        }

        /// <summary>
        /// 全部公告（正文就是公告数组）
        /// </summary>
        public static string GetNoticeList(Call call)
        {
            return Store.Read(NoticesFile).ToString(Formatting.None);
        }

        /// <summary>
        /// 该门店该用户未读的公告
        /// </summary>
        public static string GetNoticeUnReadList(Call call)
        {
            JArray reads = Store.Read(NoticeReadsFile);
            return Call.Result(0, "", Store.Read(NoticesFile).Where(n => !reads.Any(r => IsReadBy(r, n.Value<string>("UID"), call))).ToList());
        }

        /// <summary>
        /// 记下该门店该用户已读 NoticeUID
        /// </summary>
        public static string ReadNotice(Call call)
        {
            lock (Store.Lock)
            {
                if (!Store.Read(NoticesFile).Any(n => n.Value<string>("UID") == call["NoticeUID"]))
                {
                    return Call.Result(1, "公告不存在：" + call["NoticeUID"], null);
                }
                if (!Store.Read(NoticeReadsFile).Any(r => IsReadBy(r, call["NoticeUID"], call)))
                {
                    Store.Append(NoticeReadsFile, new JObject { ["NoticeUID"] = call["NoticeUID"], ["StoreID"] = call["StoreID"], ["UserID"] = call["UserID"], ["GroupID"] = call["GroupID"], ["ReadTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                }
            }
            return Call.Result(0, "", null);
        }

        private static bool IsReadBy(JToken read, string noticeUID, Call call)
        {
            return read.Value<string>("NoticeUID") == noticeUID && read.Value<string>("StoreID") == call["StoreID"] && read.Value<string>("UserID") == call["UserID"];
        }

        /// <summary>
        /// 记下要发的短信（正文是客户端加密后的 {MobilePhone, Content}，原样保存）
        /// </summary>
        public static string SendSms(Call call)
        {
            Store.Append("sms/sent.json", new JObject { ["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["Body"] = call.Body });
            return Call.Result(0, "", null);
        }

        /// <summary>
        /// 门店的广告图片（没写 StoreID 的图片各门店都有）
        /// </summary>
        public static string GetAdPicByStoreID(Call call)
        {
            return Call.Result(0, "", Store.Read("adpictures.json").Where(p => string.IsNullOrEmpty(p.Value<string>("StoreID")) || p.Value<string>("StoreID") == call["storeid"]).ToList());
        }

        /// <summary>
        /// 启动图片：Data 为图片数组的 JSON 文本，没有图片时为空串
        /// </summary>
        public static string GetClientStartPictureURL(Call call)
        {
            JArray pictures = Store.Read("startpictures.json");
            return Call.Result(0, "", pictures.Count == 0 ? "" : pictures.ToString(Formatting.None));
        }
    }
}
