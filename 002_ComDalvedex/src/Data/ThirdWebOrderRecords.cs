/*
 * Describes one order record from a third party as an Entity made only of auto-properties, with no
 * logic. It ties the local OrderID and OrderCode to ThirdOrderCode, and keeps the order's TaiKa,
 * OrderMoney, OrderTime, Address and Content text. OrderStatus, Channel, AcceptStatus,
 * KitchenStatus and DinnerType are bare integers whose codes this class does not fix. Bak1 and
 * Bak2 are extra strings, and the Add and Update pairs hold a user name and a time each.
 */
using System;
using System.Web;

namespace Com.Dalvedex.Data
{
    public class ThirdWebOrderRecords : Entity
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
        public string OrderCode
        {
            get;
            set;
        }
        public string ThirdOrderCode
        {
            get;
            set;
        }

        /// <summary>
        /// Declared on one line, but an ordinary get/set property like the others.
        /// </summary>
        public string TaiKa { get; set; }

        public decimal OrderMoney
        {
            get;
            set;
        }
        public DateTime OrderTime
        {
            get;
            set;
        }
        public int OrderStatus
        {
            get;
            set;
        }
        public string Content
        {
            get;
            set;
        }
        public int Channel
        {
            get;
            set;
        }
        public int AcceptStatus
        {
            get;
            set;
        }
        public int KitchenStatus
        {
            get;
            set;
        }
        public int DinnerType
        {
            get;
            set;
        }
        public string Address
        {
            get;
            set;
        }
        public string Bak1
        {
            get;
            set;
        }
        public string Bak2
        {
            get;
            set;
        }
        public DateTime AddTime
        {
            get;
            set;
        }
        public string AddUser
        {
            get;
            set;
        }
        public string UpdateUser
        {
            get;
            set;
        }
        public DateTime UpdateTime
        {
            get;
            set;
        }
        #endregion

    }

}
