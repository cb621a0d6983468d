using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 云端推送基础数据变动（DataChanged:表名,表名...）时，只更新变动的表
    /// </summary>
    public static class AutoUpdateChangedData
    {
        public static bool UpdateChangedData(string tableNames)
        {
            string errorMsg;
            bool result = UpdateBaseData.Download(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=DownloadBaseData&storeID=" + UserManager.CurrentStoreID + "&groupID=" + UserManager.CurrentGroupID + "&tableNames=" + WebTool.UrlEncode(tableNames), true, out errorMsg);
            if (result)
            {
                UpdateBaseData.InitSystemData();
            }
            else
            {
                Log.WriteLog("AutoUpdateChangedData UpdateChangedData():" + tableNames + "\r\n" + errorMsg);
            }
            return result;
        }
    }
}
