/*
 * Builds the full dish menu from the local database and pushes it to an external endpoint as one
 * JSON document. HttpMenu checks that an address is configured, assembles an envelope from
 * GetAppInfo and GetBaseData, and posts it to that address plus "/allfood". GetBaseData reads
 * every enabled dish and folds rows that are specs of the same dish into one entry. That entry's
 * units array holds one element per spec.
 */
using System;
using System.Data;
using System.Linq;
using Com.Dalvedex.Common;
using Newtonsoft.Json.Linq;

namespace Com.Dalvedex.Business.API
{
    public class ShuTuoAssembler
    {
        public ShuTuoAssembler()
        {
        }
        /// <summary>
        /// Shared instance; the only per-instance state is contentType, so calls through it behave
        /// the same as calls through a new instance.
        /// </summary>
        public static ShuTuoAssembler Instance = new ShuTuoAssembler();
        public string contentType = "application/json";

        /// <summary>
        /// Sends a full replacement of the menu. The reply is not read, and any exception is logged
        /// and swallowed, so callers get no signal of failure.
        /// </summary>
        public void HttpMenu()
        {
            try
            {
                // A blank or missing address turns the push off entirely.
                if (String.IsNullOrWhiteSpace(Settings.GetLocalSetting<string>("ShuTuoAddr","")))
                {
                    return;
                }
                JObject tmepObject = new JObject();
                tmepObject.Add("method","fullUpdate");
                tmepObject.Add("appInfo", GetAppInfo());
                tmepObject.Add("Version", "2.0");

                tmepObject.Add("menu", GetBaseData());

                WebTool.PostHttp(Settings.GetLocalSetting<string>("ShuTuoAddr", "")+ "/allfood", tmepObject.ToString(), false,"", contentType);
            }
            catch (Exception e)
            {
                Log.WriteLog("HttpMenu() " + e.ToString());
            }
        }
        public JObject GetAppInfo()
        {
            JObject appInfo = new JObject();
            appInfo.Add("style", "menuorder");



            return appInfo;
        }

        public JArray GetBaseData()
        {
            // The current time bounds the OrderGuQing join: a row matches only when now lies
            // between its GQStartTime and GQEndTime. Without a match, IFNULL sets localValue to
            // 100.
            string SysDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sqlStr = @"SELECT d.UID,d.SpecsDishUID,
	t.TypeCode AS foodCategoryCode,
	t.TypeName AS foodCategoryName,
	d.UID AS foodKey,
	d.DishName AS foodName,
	IFNULL(d.BAK3,'') AS isRecommend,
	d.SalePrice AS originalPrice,
	d.MemberPrice AS vipPrice,
	d.SalePrice AS price,
	d.SpecsName AS unit, dic.UID AS unitKey, IFNULL(g.DishNumber,100) AS localValue 
FROM basedish d LEFT JOIN BaseDishType t ON d.TypeID = t.UID LEFT JOIN BaseDictionary dic ON dic.UID = d.SpecsUID LEFT JOIN OrderGuQing g ON d.UID = g.DishID and g.GQStartTime <'" + SysDate + "' and g.GQEndTime>'" + SysDate + "' " +
" WHERE  d.IsEnable = 1 ORDER BY t.PrintOrder,d.DisplayOrder";
            System.Data.DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sqlStr, null);
            JArray baseObj = new JArray();
            // Rows arrive ordered by category PrintOrder and then DisplayOrder, so the first row
            // seen for a dish group decides that entry's category and foodKey.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Data.DataRow dr = dt.Rows[i];
                string foodCategoryCode = dr["foodCategoryCode"].ToString();
                string foodCategoryName = dr["foodCategoryName"].ToString();
                string foodKey = dr["foodKey"].ToString();
                string foodName = dr["foodName"].ToString();
                string isRecommend = dr["isRecommend"].ToString();
                string vipPrice = dr["vipPrice"].ToString();
                string originalPrice = dr["originalPrice"].ToString();
                string unit = dr["unit"].ToString();
                string unitKey = dr["unitKey"].ToString();
                string localValue = dr["localValue"].ToString();
                // Spec rows point at their parent through SpecsDishUID, and a row with an empty
                // one groups under its own UID. For example, rows UID 10 (SpecsDishUID empty) and
                // UID 11 (SpecsDishUID 10) both get compareID 10 and end up as two units of one
                // entry.
                string compareID = dr["SpecsDishUID"].ToString().Equals("") ? dr["UID"].ToString() : dr["SpecsDishUID"].ToString();
                JObject UnitObject = new JObject();
                UnitObject.Add("localValue", localValue);
                UnitObject.Add("originalPrice", originalPrice);    //原价         
                UnitObject.Add("vipPrice", vipPrice);
                // price and originalPrice carry the same value, because the query selects
                // d.SalePrice for both columns.
                UnitObject.Add("price", originalPrice);

                UnitObject.Add("unit", unit);    //规格            
                UnitObject.Add("unitKey", unitKey);  //规格字典项ID  

                //规格匹配已经查询的结果
                JToken thisObject = baseObj.FirstOrDefault(d => d["UID"].ToString().Equals(compareID));
                if (thisObject == null)
                {
                    // If a spec row comes before its parent, the new entry is still named after
                    // the parent, which is looked up in the same result table. If the parent is
                    // not in the result, for instance because it is not enabled, the spec row's
                    // own name is used.
                    System.Data.DataRow firstDataInfo = (from DataRow mDataRow in dt.Select("UID='" + compareID + "'") select mDataRow).FirstOrDefault();
                    string MakeName = firstDataInfo == null ? dr["foodName"].ToString() : firstDataInfo["foodName"].ToString();
                    //新增菜品
                    JObject addDishObject = new JObject();
                    JArray jArray = new JArray();
                    jArray.Add(UnitObject);
                    addDishObject = new JObject();
                    addDishObject.Add("UID", compareID);
                    addDishObject.Add("foodCategoryCode", foodCategoryCode);
                    addDishObject.Add("foodCategoryName", foodCategoryName);
                    addDishObject.Add("foodKey", foodKey);
                    addDishObject.Add("foodName", MakeName);
                    // Only "1" in BAK3 marks a dish as recommended; the empty string from IFNULL,
                    // or any other value, gives false.
                    addDishObject.Add("isRecommend", isRecommend.Equals("1") ? true : false);
                    addDishObject.Add("units", jArray);
                    baseObj.Add(addDishObject);
                }
                else
                {
                    //存在，将规格加入
                    var values = Newtonsoft.Json.Linq.JArray.FromObject(thisObject["units"]);
                    values.Add(UnitObject);
                    thisObject["units"] = values;
                }
            }
            return baseObj;
        }






    }

}
