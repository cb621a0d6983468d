using System;
using System.Collections.Generic;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Handlers
{
    public partial class OperationHandler
    {
        /// <summary>
        /// 账单关联会员（会员信息为会员卡查询接口返回的一条记录的JSON）
        /// </summary>
        /// <param name="orderID">账单ID</param>
        /// <param name="cardInfo">会员卡信息JSON</param>
        public HandleResult UpdateRelatedMember(string orderID, string cardInfo)
        {
            HandleResult result = new HandleResult();
            OrderInfo order = BusinessHandler.Instance.GetOrderInfo(orderID);
            if (Equals(null, order))
            {
                result.SetFail("未找到账单");
                return result;
            }
            Dictionary<string, object> dic = JsonTool.ToDictionary(cardInfo);
            if (Equals(null, dic) || !dic.ContainsKey("mcardno"))
            {
                result.SetFail("会员卡信息不正确");
                return result;
            }
            order.IsMember = true;
            order.MemberID = dic["mcardno"].ToString().Trim();
            order.MemberName = dic.ContainsKey("mcardmemtruename") ? CommonTool.ReplaceSpecialCh(dic["mcardmemtruename"].ToString().Trim()) : "";
            order.MemberLevel = dic.ContainsKey("memberDeskTagLevel") ? Convert.ToInt32(dic["memberDeskTagLevel"]) : 0;
            order.BAK2 = dic.ContainsKey("mcardmemberid") ? dic["mcardmemberid"].ToString().Trim() : "";
            order.BAK3 = dic.ContainsKey("mcardphone") ? dic["mcardphone"].ToString().Trim() : "";
            order.UpdateUser = UserManager.CurrentUserID;
            order.UpdateTime = DateTime.Now;
            if (!DataManager.Instance.ExecuteNonQuery(order.UpdateSql))
            {
                result.SetFail("数据库操作失败");
                return result;
            }
            result.CompleteSuccess = true;
            return result;
        }

        /// <summary>
        /// 取消账单关联的会员
        /// </summary>
        /// <param name="orderID">账单ID</param>
        public bool CancelRelatedMember(string orderID)
        {
            OrderInfo order = BusinessHandler.Instance.GetOrderInfo(orderID);
            if (Equals(null, order))
            {
                return false;
            }
            order.IsMember = false;
            order.MemberID = "";
            order.MemberName = "";
            order.MemberLevel = 0;
            order.BAK2 = "";
            order.BAK3 = "";
            order.UpdateUser = UserManager.CurrentUserID;
            order.UpdateTime = DateTime.Now;
            return DataManager.Instance.ExecuteNonQuery(order.UpdateSql);
        }
    }
}
