namespace Com.Dalvedex.Service.Interface
{
	using System;
	using Dalvedex.Common;
	using Newtonsoft.Json;

	// 接收菜谱发送的最终结果 菜谱返回 遵循http请求返回格式约定

	public class CaiPuResultDate {

		public string ResultType { get; set; }

		public string Message { get; set; }

		public string BillID { get; set; }

		public string Data { get; set; }
	};

	// 菜谱客户端传给收银系统的 订单整体数据 基于该类传入的为对每一订单的操作结果数据，需要逐个判断
	public class CaiPuOrder {
		public String lsh;//收银系统产生的订单号
		public String BillID;//订单的唯一标志ID
		public String FlowID;//业务标志 1-堂食 2-外卖 3-外带
		public String TableID;//桌台Id
		public String IsOpen;//堂食： 1-散座 2-桌台  外卖 外带： 1-预定单 0-非预定单
		public String Person;//就餐  网络餐厅客户端订餐手机号码
		public String Comment;//备注
		public String OrderPerson;//单据下单人ID 有可能是网络用户号码
		public String Dishes;//里面存储的单品菜  以及下面的套餐信息
	}

	//单品菜操作
	public class CaiPuBillDish {
		public String BillDishID;//订单明细唯一主键
		public String DishID;//菜品Id
		public String Name;//菜品名称
		public String Unit;//菜品单位
		public String Price;//菜品价格
		public String Amount;//菜品数量
		public String DishPaidMoney;//理论上该字段可能无用
		public String Mature;//菜品容量  成熟度  单位为份
		public String Comment;//备注
		public String StatusDesc;//菜品操作结果  操作成功 失败 原因 等
		public String ZuoFaJiaJia;
		public String ZuoFaList;//菜品做法列表 以逗号分隔  这里的做法可以在 CaiPuDishZuoFa集合中已有做法ID 但由于客户端无法区分开 故直接传入做法ID 亦或

		public String KouWeiList;

		public string SetMealDish;//存放当前菜品例外的菜品对应套餐的菜品信息集合（json串）
		public String DishNumOK;
		public String DishDisplayOrder;

	};

	//由BillDish下的SetMealDish集合所构成的类  内部结构与BillDish大致相同  每一SetMealDish对应一份套餐中菜品
	public class CaiPuOrderSetMealDish {
		public String BillDishID;
		public String SetMealDishID;//当前菜品例外的菜品对应的套餐菜品唯一ID
		public String DishID;
		public String Name;
		public String Unit;
		public String Price;
		public String Amount;
		public String Mature;
		public String Comment;//备注  特殊要求
		public String ZuoFaList;//菜品做法列表 以逗号分隔
		public String KouWeiList;
		public String DishNumOK;
		public String DishDisplayOrder;
	};

	//菜品做法类
	public class CaiPuDishZuoFa {
		public String ZuoFaID;// 由于 客户端所有做法无法区分开 故增加 菜品做法唯一ID 来区分每一做法信息
		public String Name;
	};

	//菜品口味
	public class CaiPuDishKouWei {
		public String KouWeiID;
		public String Name;
	};

	//接收菜谱传回的每一订单的错误信息集合
	public class CaiPuFailOrderDish {
		public String BillDishID;
		public String DishID;
		public String DishName;
		public String ErrorMessage;
	};

}
