/*
 * Calls a remote AjaxHandler endpoint to add dishes and dish types, to generate dish-type codes
 * and display IDs, and to delete dishes and dish types, then mirrors each successful add or delete
 * in the local data store. Every public method builds a request URL from Settings.BaseDataUrl,
 * runs WebTool.GetHttpResult on a pool task and blocks on it, strips parentheses from a successful
 * response, and turns it into a HandleResult. The add methods then stamp the object with the
 * server's UID and the current store and user and insert it locally. The delete methods remove the
 * matching local rows through JavaScriptInterop, and the table's cache is cleared only after the
 * local write succeeds.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Service;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Dalvedex.Handlers
{
    public partial class OperationHandler
    {
        /// <summary>
        /// Shared instance that callers use to reach these operations.
        /// </summary>
        public static OperationHandler Instance = new OperationHandler();

        /// <summary>
        /// baseDishString is the JSON of a BaseDish; its fields go into the query string, with the
        /// names and memo URL-encoded.
        /// </summary>
        public HandleResult QuickAddDish(string baseDishString)
        {
            HandleResult handleResult = new HandleResult();

            // The same deserialized object is used twice: its fields build the request, and after
            // the server accepts it the object becomes the local row.
            BaseDish baseDish = JsonTool.Deserialize<BaseDish>(baseDishString);
            // The request runs on a pool thread, but Wait below blocks the caller until it
            // finishes, so the method stays synchronous.
            Task<HandleResult> task = Task.Factory.StartNew(() =>
            {
                HandleResult<string> result = WebTool.GetHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=QuickAddDish" + 
                        "&TypeID=" + baseDish.TypeID + 
                        "&StatisticsTypeID=" + baseDish.StatisticsTypeID +
                        "&DishCode=" + baseDish.DishCode +
                        "&UnitID=" + baseDish.UnitID +
                        "&UnitName=" + EncodeQueryValue(baseDish.UnitName) +
                        "&DishName=" + EncodeQueryValue(baseDish.DishName) +
                        "&QuickCode1=" + baseDish.QuickCode1 +
                        "&SalePrice=" + baseDish.SalePrice +
                        "&MemberPrice=" + baseDish.MemberPrice +
                        "&IsEnable=" + baseDish.IsEnable +
                        "&IsPackage=" + baseDish.IsPackage +
                        "&IsCommodity=" + baseDish.IsCommodity +
                        "&ChangeZuofa=" + baseDish.ChangeZuofa +
                        "&Memo=" + EncodeQueryValue(baseDish.Memo) +
                        "&DisplayOrder=" + baseDish.DisplayOrder +
                        "&TiChengPrice=" + baseDish.TiChengPrice +
                        "&BAK1=" + baseDish.BAK1 +
                        "&BAK2=" + baseDish.BAK2 +
                        "&BAK3=" + baseDish.BAK3 +
                        "&IsPeiCai=" + baseDish.IsPeiCai +
                        "&IsSelfHelp=" + baseDish.IsSelfHelp +
                        "&SelfHelpNum=" + baseDish.SelfHelpNum
                        , true, 30000);
                if (result.CompleteSuccess)
                {
                    // The response text comes wrapped in parentheses, and every '(' and ')' is
                    // removed, so "(abc123)" becomes "abc123", the value used as the new UID.
                    result.Data = result.Data.Replace("(", "").Replace(")", "");
                }

                return result.ToHandleResult();
            });
            task.Wait();

            // task.Result is read only after Wait, so it is already complete here.
            if (task.Result.CompleteSuccess)
            {
                handleResult.CompleteSuccess = true;

                // The server-issued id becomes the local primary key, which keeps the local row
                // matched to the remote one.
                baseDish.UID = task.Result.Data.ToString();
                // The audit fields are set locally from UserManager because none of them are sent
                // to the server.
                baseDish.StoreID = UserManager.CurrentStoreID;
                baseDish.AddUser = UserManager.CurrentUserID;
                baseDish.AddTime = DateTime.Now;
                baseDish.UpdateUser = UserManager.CurrentUserID;
                baseDish.UpdateTime = DateTime.Now;

                //本地更新数据
                if (baseDish.Insert())
                {
                    // The BaseDish cache is cleared only after the insert succeeds, so a failed
                    // insert leaves the cache as it was.
                    JavaScriptInterop.Instance.clearCache("BaseDish");

                    handleResult.Message = "添加成功";
                }
                else
                {
                    // CompleteSuccess stays true here because the server already holds the dish;
                    // only the message tells the user to refresh the local cache by hand.
                    handleResult.Message = "添加本地数据失败，请手动更新本地缓存";
                }
            }
            else
            {
                // The server's or transport's message is passed on as the failure reason.
                handleResult.SetFail(task.Result.Message);
            }

            return handleResult;
        }

        /// <summary>
        /// 服务器自动获取菜品类型编码
        /// </summary>
        /// <returns></returns>
        public HandleResult GenerateDishTypeCode()
        {
            HandleResult handleResult = new HandleResult();

            Task<HandleResult> task = Task.Factory.StartNew(() =>
            {
                HandleResult<string> result = WebTool.GetHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=GenerateDishTypeCode", true, 30000);
                if (result.CompleteSuccess)
                {
                    result.Data = result.Data.Replace("(", "").Replace(")", "");
                }

                return result.ToHandleResult();
            });
            task.Wait();

            // A returned "00" counts as failure even when the request succeeded: "(07)" gives "07"
            // and success, while "(00)" gives "00" and SetFail.
            if (task.Result.CompleteSuccess && !string.Equals(task.Result.Data.ToString(), "00"))
            {
                handleResult.CompleteSuccess = true;
                handleResult.Data = task.Result.Data.ToString();
            }
            else
            {
                handleResult.SetFail(task.Result.Message);
            }

            return handleResult;
        }

        /// <summary>
        /// 服务器自动获取菜品类型显示ID
        /// </summary>
        /// <returns></returns>
        public HandleResult GenerateDishTypeDisplayID()
        {
            HandleResult handleResult = new HandleResult();

            Task<HandleResult> task = Task.Factory.StartNew(() =>
            {
                // Unlike GenerateDishTypeCode, this method has no sentinel check, so any
                // successfully returned string is passed through.
                HandleResult<string> result = WebTool.GetHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=GenerateDishTypeDisplayID", true, 30000);
                if (result.CompleteSuccess)
                {
                    result.Data = result.Data.Replace("(", "").Replace(")", "");
                }

                return result.ToHandleResult();
            });
            task.Wait();

            if (task.Result.CompleteSuccess)
            {
                handleResult.CompleteSuccess = true;
                handleResult.Data = task.Result.Data.ToString();
            }
            else
            {
                handleResult.SetFail(task.Result.Message);
            }

            return handleResult;
        }

        public HandleResult QuickAddDishType(string baseDishTypeString)
        {
            HandleResult handleResult = new HandleResult();

            BaseDishType baseDishType = JsonTool.Deserialize<BaseDishType>(baseDishTypeString);
            Task<HandleResult> task = Task.Factory.StartNew(() =>
            {
                // TypeName, Memo and Description are percent-encoded, while TypeCode and
                // PrintOrder are appended as they are; dishTypeIsPackage and IsSelfHelp are always
                // sent as false, whatever the object holds.
                HandleResult<string> result = WebTool.GetHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=QuickAddDishType" +
                        "&dishTypeName=" + EncodeQueryValue(baseDishType.TypeName) +
                        "&dishTypeCode=" + baseDishType.TypeCode +
                        "&dishTypePrintOrder=" + baseDishType.PrintOrder +
                        "&dishTypeMemo=" + EncodeQueryValue(baseDishType.Memo) +
                        "&description=" + EncodeQueryValue(baseDishType.Description) +
                        "&dishTypeIsPackage=false" +
                        "&dishTypeIsEnable=" + baseDishType.IsEnable +
                        "&IsSelfHelp=false" +
                        ""
                        , true, 30000);
                if (result.CompleteSuccess)
                {
                    result.Data = result.Data.Replace("(", "").Replace(")", "");
                }

                return result.ToHandleResult();
            });
            task.Wait();

            if (task.Result.CompleteSuccess)
            {
                handleResult.CompleteSuccess = true;

                // As in QuickAddDish, the UID the server returns becomes the local key before the
                // insert.
                baseDishType.UID = task.Result.Data.ToString();
                baseDishType.StoreID = UserManager.CurrentStoreID;
                baseDishType.AddUser = UserManager.CurrentUserID;
                baseDishType.AddTime = DateTime.Now;
                baseDishType.UpdateUser = UserManager.CurrentUserID;
                baseDishType.UpdateTime = DateTime.Now;

                //本地更新数据
                if (baseDishType.Insert())
                {
                    JavaScriptInterop.Instance.clearCache("BaseDishType");

                    handleResult.Message = "添加成功";
                }
                else
                {
                    handleResult.Message = "添加本地数据失败，请手动更新本地缓存";
                }
            }
            else
            {
                handleResult.SetFail(task.Result.Message);
            }

            return handleResult;
        }

        public HandleResult QuickDeleteDish(string uids)
        {
            // uids is a comma-separated list; the split array is passed to JsonTool.SerializeNew,
            // and that output becomes the UIDs parameter.
            string requestUid = JsonTool.SerializeNew(uids.Split(','));

            HandleResult handleResult = new HandleResult();

            Task<HandleResult> task = Task.Factory.StartNew(() =>
            {
                HandleResult<string> result = WebTool.GetHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=UpdateDelDish&UIDs=" + requestUid, true, 30000);

                if (result.CompleteSuccess)
                {
                    result.Data = result.Data.Replace("(", "").Replace(")", "");
                }

                return result.ToHandleResult();
            });
            task.Wait();

            if (task.Result.CompleteSuccess)
            {
                handleResult.CompleteSuccess = true;

                // The list is split again for the local delete, with no trimming, so "a, b" keeps
                // " b" with its leading space and an empty string yields one empty id.
                string[] uidArrary = uids.Split(',');
                for (int i = 0; i < uidArrary.Length; i++)
                {
                    // Each id is wrapped in single quotes with embedded quotes doubled, so "a,b'c"
                    // becomes 'a' and 'b''c', giving the condition UID IN ('a','b''c').
                    uidArrary[i] = "'" + uidArrary[i].Replace("'", "''") + "'";
                }
                string condition = string.Join(",", uidArrary);

                // The local delete runs only after the server accepted it, and the BaseDish cache
                // is cleared only if deleteBaseData reports success.
                if (JavaScriptInterop.Instance.deleteBaseData("BaseDish", "UID IN (" + condition + ")"))
                {
                    JavaScriptInterop.Instance.clearCache("BaseDish");

                    handleResult.Message = "删除成功";
                }
                else
                {
                    // The server delete has already happened, so CompleteSuccess stays true and
                    // only the message reports the local failure.
                    handleResult.Message = "更新本地数据失败，请手动操作更新缓存";
                }
            }
            else
            {
                handleResult.SetFail(task.Result.Message);
            }

            return handleResult;
        }

        public HandleResult QuickDeleteDishType(string uids)
        {
            // This method serializes the split ids with JsonTool.Serialize, whereas
            // QuickDeleteDish uses JsonTool.SerializeNew.
            string requestUid = JsonTool.Serialize(uids.Split(','));

            HandleResult handleResult = new HandleResult();

            Task<HandleResult> task = Task.Factory.StartNew(() =>
            {
                HandleResult<string> result = WebTool.GetHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=UpdateDelDishType&UIDs=" + requestUid, true, 30000);

                if (result.CompleteSuccess)
                {
                    result.Data = result.Data.Replace("(", "").Replace(")", "");
                }

                return result.ToHandleResult();
            });
            task.Wait();

            if (task.Result.CompleteSuccess)
            {
                handleResult.CompleteSuccess = true;

                string[] uidArrary = uids.Split(',');
                for (int i = 0; i < uidArrary.Length; i++)
                {
                    // Same quoting as in QuickDeleteDish, doubling embedded single quotes inside
                    // each quoted id.
                    uidArrary[i] = "'" + uidArrary[i].Replace("'", "''") + "'";
                }
                string condition = string.Join(",", uidArrary);

                // Rows are removed from the local BaseDishType table, and its cache is cleared
                // only when the delete reports success.
                if (JavaScriptInterop.Instance.deleteBaseData("BaseDishType", "UID IN (" + condition + ")"))
                {
                    JavaScriptInterop.Instance.clearCache("BaseDishType");

                    handleResult.Message = "删除成功";
                }
                else
                {
                    handleResult.Message = "更新本地数据失败，请手动操作更新缓存";
                }
            }
            else
            {
                handleResult.SetFail(task.Result.Message);
            }

            return handleResult;
        }

        /// <summary>
        /// Null becomes an empty string; anything else goes through ToString and
        /// Uri.EscapeDataString, so "Beef &amp; Rice" becomes "Beef%20%26%20Rice".
        /// </summary>
        private static string EncodeQueryValue(object value)
        {
            return value == null ? "" : Uri.EscapeDataString(value.ToString());
        }

        /// <summary>
        /// Pairs a dish id with a decimal quantity.
        /// </summary>
        private class PeiDishData
        {
            public string PeiDishID { get; set; }
            public decimal DishNum { get; set; }
        }

        /// <summary>
        /// The members are declared in this order, so their underlying int values run from 0 for
        /// the first through 8 for the last.
        /// </summary>
        public enum E_ADD_DISH_OPERATION
        {
            必选做法, 选配菜, 修改数量, 修改重量, 称重, 修改单价, 修改品项名, 套餐替换品项, 展开套餐
        }
    }
}
