using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 下载云端预订数据到本地（云端返回 HandleResult，Data 为 {表名:[行,...]} 的 JSON，按 UID 替换写入）
    /// </summary>
    public static class PreorderDataHandler
    {
        /// <summary>
        /// 预订记录（预订、预订菜品）
        /// </summary>
        public static bool GetData(E_PREORDER_MANNER manner)
        {
            return Download(Settings.PreorderUrl + "/AjaxHandler.ashx?methodName=DownloadPreorderDataHandler&GroupID=" + UserManager.CurrentGroupID + "&StoreID=" + UserManager.CurrentStoreID, "GetData", manner);
        }

        /// <summary>
        /// 线上预订（新版预订）
        /// </summary>
        public static bool GetDataOnline(E_PREORDER_MANNER manner)
        {
            return Download(Settings.StorePreordainUrl + "/AjaxHandler.ashx?methodName=DownloadHisPreordainHandler&GroupID=" + UserManager.CurrentGroupID + "&StoreID=" + UserManager.CurrentStoreID, "GetDataOnline", manner);
        }

        private static bool Download(string url, string methodName, E_PREORDER_MANNER manner)
        {
            string errorMsg;
            bool result = UpdateBaseData.Download(url, false, out errorMsg);
            if (!result)
            {
                Log.WriteLog("PreorderDataHandler " + methodName + "():" + manner + "\r\n" + errorMsg);
            }
            return result;
        }
    }
}
