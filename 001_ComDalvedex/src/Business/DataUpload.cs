using System.Xml;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 把本地营业数据（XML）上传到云端
    /// </summary>
    public static class DataUpload
    {
        /// <summary>
        /// 上传营业数据
        /// </summary>
        /// <param name="xmlDoc">各表新增数据</param>
        /// <param name="banCiID">班次ID</param>
        public static HandleResult UploadData(XmlDocument xmlDoc, string banCiID)
        {
            return UploadDataToServer(xmlDoc, Settings.ServerUrl + "/AjaxHandler.ashx?methodName=UploadBusinessDataHandler&StoreID=" + UserManager.CurrentStoreID + "&GroupID=" + UserManager.CurrentGroupID + "&BanCiID=" + WebTool.UrlEncode(banCiID ?? ""));
        }

        /// <summary>
        /// 以 POST 方式把 XML 发送到指定地址，服务器返回 HandleResult
        /// </summary>
        public static HandleResult UploadDataToServer(XmlDocument xmlDoc, string url)
        {
            HandleResult result = new HandleResult();
            HandleResult<string> httpResult = WebTool.PostHttpResult<string>(url, xmlDoc.OuterXml, true, "", "text/xml");
            result.CompleteSuccess = httpResult.CompleteSuccess;
            result.Message = httpResult.Message;
            result.Data = httpResult.Data;
            if (!result.CompleteSuccess)
            {
                Log.WriteLog("DataUpload UploadDataToServer():" + url + "\r\n" + result.Message);
            }
            return result;
        }
    }
}
