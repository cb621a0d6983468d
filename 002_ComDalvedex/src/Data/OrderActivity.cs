/*
 * Defines two plain data shapes with no behaviour of their own. OrderActivity is an Entity whose
 * auto-properties record one activity applied to an order. It links OrderID, OrderZhuoTaiID and
 * ActivityID as strings, and holds an integer ActivityType and Times, YouHuiDishIDs and
 * YouHuiJieSuanID, a RelatedDishID, and AddUser with AddTime. BaseDishObject groups lists of dish
 * types, ZuoFa, KouWei and dishes so they can be passed together.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Com.Dalvedex.Data
{
    public class OrderActivity : Entity
    {
        #region 字段声明
        public string UID
        {
            get;
            set;
        }        
        public int StoreID
        {
            get;
            set;
        }
        public string OrderID
        {
            get;
            set;
        }
        public string OrderZhuoTaiID
        {
            get;
            set;
        }
        public string ActivityID
        {
            get;
            set;
        }
        public int ActivityType
        {
            get;
            set;
        }
        public string YouHuiDishIDs
        {
            get;
            set;
        }
        public string YouHuiJieSuanID
        {
            get;
            set;
        }
        public string RelatedDishID
        {
            get;
            set;
        }
        public int Times
        {
            get;
            set;
        }        
        public string AddUser
        {
            get;
            set;
        }
        public DateTime AddTime
        {
            get;
            set;
        }
        #endregion

    }

    public class BaseDishObject
    {
        public List<BaseDishType> BaseDishTypeDataList
        {
            get; set;
        }

        public List<BaseZuoFa> BaseDishZuoFaDataList
        {
            get; set;
        }

        public List<BaseKouWei> BaseKouWeiDataList
        {
            get; set;
        }

        /// <summary>
        /// Both this list and AllBaseDishDataList have BaseDish elements, kept as two separate
        /// lists.
        /// </summary>
        public List<BaseDish> BaseDishPeiCaiDataList
        {
            get; set;
        }

        public List<BaseDish> AllBaseDishDataList
        {
            get; set;
        }
    }
}
