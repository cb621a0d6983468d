/*
 * Reads announcement lists from the base-data service through WebTool.GetHttpResult and marks one
 * as read. Each call passes the IDs it needs from UserManager in the query string.
 */
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;

namespace Com.Dalvedex.Handlers
{
    public class AnnouncementHandler
    {
        public class SysAnnouncement {

            public string UID { get; set; }
            public string Title { get; set; }
            public string Content { get; set; }
            public string CreateUserName { get; set; }
            public string AddUser { get; set; }
            public DateTime AddTime { get; set; }
            public int Status { get; set; }



        }

        public List<SysAnnouncement> GetNoticeList()
        {

            return WebTool.GetHttpResult<List<SysAnnouncement>>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=GetNoticeList", false, 20000).Data;

        }

        public List<SysAnnouncement> GetNoticeUnReadList() {


            // Only the Data of the remote result is returned; the unread list is scoped by the
            // current store and user.
            return WebTool.GetHttpResult<List<SysAnnouncement>>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=GetNoticeUnReadList&StoreID=" + UserManager.CurrentStoreID.ToString() + "&UserID=" + UserManager.CurrentUser.UID, true, 20000).Data;

        
        }

        public bool ReadNotice(string uid) {

            // uid goes into the URL as given. The method returns the call's CompleteSuccess and
            // ignores its string Data.
            return WebTool.GetHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=ReadNotice&StoreID=" + UserManager.CurrentStoreID.ToString() + "&UserID=" + UserManager.CurrentUser.UID + "&NoticeUID=" + uid + "&GroupID=" +UserManager.CurrentGroupID.ToString(), true, 20000).CompleteSuccess;

        }




    }
}
