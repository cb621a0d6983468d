using System;
using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 业务逻辑
    /// </summary>
    public static class BusinessLogic
    {
        /// <summary>
        /// 整桌送单：把该桌台所有未送单的菜品及配菜送单并打印
        /// </summary>
        public static bool SongDan(string orderZhuoTaiID, string userID, out string errMsg)
        {
            errMsg = "";
            DataTable zhuoTai = DataManager.Instance.ExecuteQueryReturnTable("SELECT OrderID FROM OrderZhuoTai WHERE UID = ?", new object[] { orderZhuoTaiID });
            if (zhuoTai == null || zhuoTai.Rows.Count <= 0)
            {
                errMsg = "未找到桌台账单";
                return false;
            }
            string orderID = zhuoTai.Rows[0]["OrderID"].ToString();
            List<Dictionary<string, object>> dishes = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = ? AND DishStatusID <> 1", new object[] { orderZhuoTaiID }));
            List<Dictionary<string, object>> details = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM OrderPackageDishDetail WHERE OrderZhuoTaiID = ? AND DishStatusID <> 1", new object[] { orderZhuoTaiID }));
            if (dishes.Count <= 0 && details.Count <= 0)
            {
                errMsg = "没有需要送单的菜品";
                return false;
            }
            string userName = UserManager.CurrentUserName;
            if (!string.Equals(userID, UserManager.CurrentUserID))
            {
                DataTable user = DataManager.Instance.ExecuteQueryReturnTable("SELECT TrueName FROM SysGroupUser WHERE UID = ?", new object[] { userID });
                userName = (user != null && user.Rows.Count > 0) ? user.Rows[0]["TrueName"].ToString() : "";
            }
            if (!QianTai.SongDanAndPrint(orderID, orderZhuoTaiID, dishes, details, userID, userName))
            {
                errMsg = "数据库操作失败";
                return false;
            }
            return true;
        }
    }
}
