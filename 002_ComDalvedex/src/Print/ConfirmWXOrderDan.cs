/*
 * Base class for receipts that confirm a WX order and are printed as ESC/POS commands by
 * subclasses through Generate. The static factories choose the 80mm subclass for PT_PAPER_80MM and
 * the 58mm one otherwise, with or without a database command (the no-command form is for preview).
 * Every constructor runs Init, which fills param from system configuration. getDetail loads the
 * stored order for a UID and splits its XML-wrapped JSON into a dictionary that subclasses can
 * print from.
 */
using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Dalvedex.Print
{
    public abstract class ConfirmWXOrderDan : DanJu
    {

        /// <summary>
        /// 配置参数
        /// </summary>
        protected Param param;
        private E_PAPER_TYPE type;

        /// <summary>
        /// 返回该小票的 ESC/POS指令
        /// </summary> 
        /// <returns></returns>  
        public abstract string Generate(string uid);

        /// <summary>
        /// 所有构造函数通用的初始化
        /// </summary>
        protected void Init()
        {
            this.param = new Param();

            // Only the exact value "1" shows prices; a missing setting falls back to "0", so
            // prices stay hidden.
            param.IsShowPrice =
                Settings.GetSystemConfig("ConfirmWXOrderDanIsShowPrice", "0") == "1";
        }

        public ConfirmWXOrderDan() : base()
        {
            Init();
        }

        public ConfirmWXOrderDan(IDbCommand cmd) : base(cmd)
        {
            Init();
        }

        /// <summary>
        /// 工厂方法获取小票对象
        /// IDbCommand cmd
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ConfirmWXOrderDan GetConfirmWXOrderDan(IDbCommand cmd,E_PAPER_TYPE type)
        {
            // Any other paper type, including unexpected enum values, gets the 58mm layout.
            if (type == E_PAPER_TYPE.PT_PAPER_80MM)
            {
                return new ConfirmWXOrderDan80(cmd);
            }
            else
            {
                return new ConfirmWXOrderDan58(cmd);
            }
        }
        /// <summary>
        /// 工厂方法获取小票对象
        /// 预览
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ConfirmWXOrderDan GetConfirmWXOrderDan(E_PAPER_TYPE type)
        {
            if (type == E_PAPER_TYPE.PT_PAPER_80MM)
            {
                return new ConfirmWXOrderDan80();
            }
            else
            {
                return new ConfirmWXOrderDan58();
            }
        }

        public Dictionary<string, object> getDetail(string uid)
        {
            
            Dictionary<string, object> paramater = new Dictionary<string, object>();
            Dictionary<string, object> orderInfo = null;
            Dictionary<string, object> orderZhuoTai = null;
            List<Dictionary<string, object>> orderZhuoTaiDish = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> orderPackageDishDetail = new List<Dictionary<string, object>>();


            // Single quotes in uid are doubled so the value stays inside the quoted literal; a
            // null uid becomes an empty string.
            string detailSql = "SELECT OrderID,OrderDetail FROM HandlingWeiXinOrder with(nolock) WHERE UID = '" + (uid ?? "").Replace("'", "''") + "'";

            DataTable dt = ExecuteQuery(detailSql, null);
            // With no matching row, all four keys are still returned: OrderInfo and OrderZhuoTai
            // as null and both dish lists empty.
            if (!object.Equals(null, dt) && dt.Rows.Count > 0)
            {
                System.Xml.XmlDocument SXML = new System.Xml.XmlDocument();
                try
                {
                    // Only the first row is read if several rows share the UID.
                    SXML.LoadXml(dt.Rows[0]["OrderDetail"].ToString());
                }
                catch (System.Exception Exp)
                {
                    Log.WriteLog("ConfirmWXOrderDan getDetail():LoadXml\r\n" + Exp.ToString());
                    // Malformed XML returns an empty dictionary with none of the four keys, so
                    // callers see a different shape than in the no-row case.
                    return paramater;
                }

                // Each child element's text is a JSON array of objects; elements with other names
                // are deserialized and ignored, and a repeated name overwrites the earlier value.
                foreach (System.Xml.XmlNode tchild in SXML.DocumentElement.ChildNodes)
                {
                    string nodeName = tchild.Name;
                    List<Dictionary<string, object>> nodeItem = JsonTool.Deserialize<List<Dictionary<string, object>>>(tchild.InnerText);
                    if (nodeName.Equals("OrderInfo"))
                    {
                        // Order info and table are single records, so only the first array element
                        // is kept.
                        orderInfo = nodeItem[0];
                    }
                    else if (nodeName.Equals("OrderZhuoTai"))
                    {
                        orderZhuoTai = nodeItem[0];
                    }
                    else if (nodeName.Equals("OrderZhuoTaiDish"))
                    {
                        orderZhuoTaiDish = nodeItem;
                    }
                    else if (nodeName.Equals("OrderPackageDishDetail"))
                    {
                        orderPackageDishDetail = nodeItem;
                    }

                }
            }
            paramater.Add("OrderInfo", orderInfo);
            paramater.Add("OrderZhuoTai", orderZhuoTai);
            paramater.Add("OrderZhuoTaiDish", orderZhuoTaiDish);
            paramater.Add("OrderPackageDishDetail", orderPackageDishDetail);

            return paramater;
        }

        /// <summary>
        /// Holds the settings read once by Init and used by subclasses when generating output.
        /// </summary>
        protected class Param
        {
            public bool IsShowPrice;
        }
    }
}
