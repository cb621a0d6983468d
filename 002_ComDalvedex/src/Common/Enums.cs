namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 促销活动类型（BaseActivity.ActivityType）：单品活动 0、1、7，满额活动 2、4、9、10（见 BaseDataHandler.GetDishActivity、GetAllFullAmountActivities）
    /// </summary>
    public enum E_ACTIVITY_TYPE
    {
        满金额推荐一个菜 = 2,
        整单满额折扣 = 10,
        满额追加菜 = 9,
        满额优免 = 4,
        买菜同送 = 0,
        买菜异送 = 1,
        底料免费 = 7
    }

    /// <summary>
    /// 支付宝收银插件操作类型（按名称传给插件）
    /// </summary>
    public enum E_ALI_OPERATE_TYPE
    {
        show,
        pop
    }

    /// <summary>
    /// 订单渠道
    /// </summary>
    public enum E_CHANNEL
    {
        小程序 = 1
    }

    /// <summary>
    /// 财务科目类型ID（BaseCaiWuKeMu.CWKMTypeID，按数字或名称解析）
    /// </summary>
    public enum E_CWKM_TYPE_ID
    {
        现金E_CWKM_TYPE_ID = 1,
        会员卡E_CWKM_TYPE_ID = 2,
        储值卡E_CWKM_TYPE_ID = 3,
        抵用券E_CWKM_TYPE_ID = 4,
        支付宝E_CWKM_TYPE_ID = 5,
        微支付E_CWKM_TYPE_ID = 6,
        扫码支付E_CWKM_TYPE_ID = 7,
        招待E_CWKM_TYPE_ID = 8,
        美团E_CWKM_TYPE_ID = 9
    }

    /// <summary>
    /// 单据类型
    /// </summary>
    public enum E_DANJU
    {
        制作单,
        制作总单,
        结账单,
        客用单,
        加菜单,
        JIACAI = 加菜单,
        对账单,
        通知单,
        押金单,
        标签制作单,
        标签通知单,
        微信待确认账单
    }

    /// <summary>
    /// 单据行对齐方式
    /// </summary>
    public enum E_DANJU_ALIGN
    {
        居左 = 0,
        居中 = 1,
        居右 = 2
    }

    /// <summary>
    /// 单据字体大小
    /// </summary>
    public enum E_DANJU_FONT_SIZE
    {
        正常大小 = 0,
        两倍宽 = 1,
        两倍高 = 2,
        两倍大小 = 3,
        四倍大小 = 4
    }

    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum E_DataSource
    {
        SQLITE,
        SQLSERVER
    }

    /// <summary>
    /// 菜品状态（OrderZhuoTaiDish.DishStatusID）
    /// </summary>
    public enum E_DISH_STATUS
    {
        午餐未下单 = 0,
        HaveCooked = 1,
        晚餐未下单 = 0
    }

    /// <summary>
    /// 第三方订单获取方式
    /// </summary>
    public enum E_GET_ORDER_MANNER
    {
        推送,
        轮询,
        手动,
        审核
    }

    /// <summary>
    /// 网络订单获取方式
    /// </summary>
    public enum E_GETWEBORDER_MANNER
    {
        推送,
        轮询,
        手动获取,
        手动确认
    }

    /// <summary>
    /// 沽清类型（OrderGuQing.GuQingType）
    /// </summary>
    public enum E_GUQING_TYPE
    {
        按餐别 = 0,
        按天 = 1,
        长期 = 2
    }

    /// <summary>
    /// 宿主程序类型
    /// </summary>
    public enum E_HOST_TYPE
    {
        NORMAL = 0
    }

    /// <summary>
    /// 客显指示灯
    /// </summary>
    public enum E_INDICATOR
    {
        全暗 = 0,
        单价 = 1,
        总计 = 2,
        收款 = 3,
        找零 = 4
    }

    /// <summary>
    /// Config.ini / TaiKa.ini 的节名（按名称使用）
    /// </summary>
    public enum E_INI_CONFIG_SECTION
    {
        Setting,
        TaiKa
    }

    /// <summary>
    /// 程序目录下的 INI 文件，文件名见 IniFileHelper
    /// </summary>
    public enum E_INI_FILE
    {
        Config,
        TaiKa,
        SETTING,
        KEXIAN,
        CUSTOM_BUTTON,
        LS_MENU,
        OEM,
        Setup
    }

    /// <summary>
    /// 结账数据上传状态
    /// </summary>
    public enum E_JZ_STATUS
    {
        NONE,
        SUCCESS,
        FAILED,
        NO_DATA_TO_UPLOAD
    }

    /// <summary>
    /// 口碑订单同步状态（按名称传给接口）
    /// </summary>
    public enum E_KOUBEI_STATE
    {
        RECEIPT
    }

    /// <summary>
    /// 操作日志来源
    /// </summary>
    public enum E_LOG_SOURCE
    {
        PC = 0,
        pc = PC,
        Mobile = 1,
        CASHIER = 2,
        SERVICE = 3,
        子母单PC = 4,
        经营 = 5
    }

    /// <summary>
    /// MD5 加密位数
    /// </summary>
    public enum E_MD5_ENCRYPT_MODE
    {
        十六位 = 16,
        三十二位 = 32
    }

    /// <summary>
    /// 消息监听连接状态（大小写两种写法为同一状态）
    /// </summary>
    public enum E_MESSAGE_CONNECT_STATE
    {
        DISCONNECTED = 0,
        Disconnected = DISCONNECTED,
        CONNECTING = 1,
        Starting = CONNECTING,
        CONNECTED = 2,
        Connected = CONNECTED
    }

    /// <summary>
    /// 消息监听方式
    /// </summary>
    public enum E_MESSAGE_LISTENER_TYPE
    {
        SiganlR = 0,
        Mqtt = 1
    }

    /// <summary>
    /// 最低消费类型（BaseZhuoTai.MinXiaoFeiType）
    /// </summary>
    public enum E_MINXIAOFEITYPE
    {
        按桌位 = 0,
        按桌位人数 = 1
    }

    /// <summary>
    /// 移动支付添加付款方式结果
    /// </summary>
    public enum E_MOBILE_PAY_MANNER_ADD_RESULT
    {
        SUCCESS,
        FAIL,
        ABNORMAL
    }

    /// <summary>
    /// 移动支付执行方式（本机设置 mobilepaymanner）
    /// </summary>
    public enum E_MOBILE_PAY_METHOD
    {
        RUN_FROM_CASHIER = 0,
        RUN_FROM_SERVER = 1
    }

    /// <summary>
    /// 移动支付类型（支付中心 paytype / BackPayType）
    /// </summary>
    public enum E_MOBILE_PAY_TYPE
    {
        支付宝 = 1,
        ALIPAY = 支付宝,
        支付宝支付 = 支付宝,
        微信支付 = 2,
        WXPAY = 微信支付,
        银联扫码支付 = 3,
        UNION = 银联扫码支付,
        JD = 4,
        LIANTUOFU = 5,
        OM = 6
    }

    /// <summary>
    /// 命名管道客户端类型
    /// </summary>
    public enum E_NAME_PIPE_TYPE
    {
        ViceScreen,
        TimeFee,
        CameraAPI
    }

    /// <summary>
    /// 第三方订单操作
    /// </summary>
    public enum E_OPERATION
    {
        制作完成 = 1,
        订单完成 = 2,
        退单 = 3
    }

    /// <summary>
    /// 点菜来源（存于 Memo1）
    /// </summary>
    public enum E_ORDER_DISH_SOURCE
    {
        pc = 0,
        autoConsume = 1,
        促销活动 = 2,
        开台消费 = 3,
        称重自助 = 4,
        食方AI = 5
    }

    /// <summary>
    /// 点菜状态（DishStatusID）
    /// </summary>
    public enum E_ORDER_DISH_STATUS
    {
        wait = 0,
        send = 1
    }

    /// <summary>
    /// 订单提示音
    /// </summary>
    public enum E_ORDER_SOUND
    {
        普通订单,
        订单来了 = 普通订单,
        WEIXIN_WAIMAI,
        待确认账单,
        微信桌台支付成功,
        微信外卖送达时间提醒,
        新的口碑账单
    }

    /// <summary>
    /// 账单折扣来源（OrderZheKou.ZheKouSource）
    /// </summary>
    public enum E_ORDER_ZHEKOU_SOURCE
    {
        前台 = 0,
        手机 = 1
    }

    /// <summary>
    /// 纸张类型（BasePrinter.PaperType）；同义写法为同一值
    /// </summary>
    public enum E_PAPER_TYPE
    {
        八十毫米 = 0,
        E_PAPER_80 = 八十毫米,
        HAS_80_CM = 八十毫米,
        P80 = 八十毫米,
        PT_PAPER_80MM = 八十毫米,
        SIZE80 = 八十毫米,
        五十八毫米 = 1,
        七十六毫米 = 2,
        标签40乘30 = 3,
        标签60乘40 = 4,
        标签80乘60 = 5,
        标签35乘25 = 6,
        标签40乘60 = 7,
        标签40乘50 = 8,
        标签50乘40 = 9,
        标签50乘80 = 10,
        YM190 = 100,
        Accountbill = 101,
        ORDERPAY = 102,
        JIACAIDAN = 103
    }

    /// <summary>
    /// 支付结果获取方式
    /// </summary>
    public enum E_PAY_GET_MANNER
    {
        RECEIVED,
        REQUEST,
        QUERY,
        SUPPLEMENT
    }

    /// <summary>
    /// 第三方结算方式代码
    /// </summary>
    public enum E_PAY_MANNER
    {
        现金 = 1,
        微信 = 2,
        支付宝 = 3,
        优惠券 = 4,
        听呗优惠券 = 5,
        券核销 = 6
    }

    /// <summary>
    /// 支付结果
    /// </summary>
    public enum E_PAY_RESULT
    {
        SUCCESS,
        FAIL,
        TIMEOUT,
        EXIST
    }

    /// <summary>
    /// 付款方式类型
    /// </summary>
    public enum E_PAY_TYPE
    {
        会员卡 = 1,
        移动支付 = 2,
        优惠券支付 = 3,
        签单支付 = 4,
        挂账支付 = 5,
        口碑支付 = 6
    }

    /// <summary>
    /// 预订获取方式
    /// </summary>
    public enum E_PREORDER_MANNER
    {
        推送,
        轮询,
        手动
    }

    /// <summary>
    /// 预订单状态（OrderStatus）
    /// </summary>
    public enum E_PREORDER_STATE
    {
        待确认 = 0,
        已确认 = 1
    }

    /// <summary>
    /// 打印状态（PrintHistory.PrintStatus）
    /// </summary>
    public enum E_PRINT_STATE
    {
        打印正常 = 0,
        normal = 打印正常,
        未连接 = 1,
        打印异常 = 2,
        缺纸 = 3,
        纸将尽 = 4,
        卡纸 = 5,
        上盖打开 = 6,
        切刀错误 = 7,
        打印终止 = 8,
        已清除 = 9
    }

    /// <summary>
    /// 打印机类型（BasePrinter.PrinterType）
    /// </summary>
    public enum E_PRINTER_TYPE
    {
        网络打印机 = 0,
        串口打印机 = 1,
        系统打印机 = 2,
        标签打印机 = 3,
        网络标签打印机 = 4,
        大豆标签机 = 5,
        得力浣云物联打印机 = 6
    }

    /// <summary>
    /// 出品状态通知
    /// </summary>
    public enum E_PRODUCT_STATUS
    {
        制作完成请取餐 = 1,
        已完成 = 2,
        取消订单 = 3
    }

    /// <summary>
    /// 打印机设备状态
    /// </summary>
    public enum E_READ_DEVICE_STATUS
    {
        STATUS_OK = 0,
        STATUS_PRINT_DONE = 1,
        STATUS_PAPEREND = 2,
        STATUS_PAPERNEAREND = 3,
        STATUS_PAPERJAM = 4,
        STATUS_COVEROPEN = 5,
        STATUS_CUTTER_ERROR = 6
    }

    /// <summary>
    /// 权限校验类型
    /// </summary>
    public enum E_RIGHT_TYPE
    {
        普通权限,
        折扣权限,
        优免,
        自由折扣
    }

    /// <summary>
    /// 运行环境
    /// </summary>
    public enum E_Runtime_Environment
    {
        official = 0,
        test = 1,
        demo = 2,
        SIT = 3,
        UAT = 4,
        Cloud = 5
    }

    /// <summary>
    /// 商云汇支付方式
    /// </summary>
    public enum E_SHANGYUNHUI_PAY_TRANS
    {
        现金 = 1,
        银行卡 = 2,
        微信 = 3,
        支付宝 = 4,
        云闪付 = 5,
        其它 = 99
    }

    /// <summary>
    /// 手工价方案规则（ActivityShare）
    /// </summary>
    public enum E_SHOUGONGJIEFANGGUI
    {
        与其他活动共享 = 0,
        不与其他活动共享 = 1,
        与系统价方案冲突 = 2
    }

    /// <summary>
    /// 桌面窗体类型
    /// </summary>
    public enum E_SHOW_FORM_TYPE
    {
        设置,
        锁屏,
        交班
    }

    /// <summary>
    /// 系统权限（SysRight.RightID）
    /// </summary>
    public enum E_SYSTEM_RIGHT
    {
        付款方式授权 = 1,
        查看班次明细 = 2,
        TABLE_CHANGE = 3,
        INACTIVE_MANAGE = 4,
        ERX_ZC_TUIDAN = 5,
        ERX_ZSP_THEDAN = 6,
        FastPay_DownloadBaseData = 7
    }

    /// <summary>
    /// 第三方网络订单状态（ThirdWebOrderRecords.OrderStatus）
    /// </summary>
    public enum E_SYSTEM_WEB_ORDER_STATUS
    {
        未处理 = 0,
        已接单 = 1,
        订单已完成 = 2,
        顾客已退单 = 3
    }

    /// <summary>
    /// 浏览器标签页类型
    /// </summary>
    public enum E_TAB_TYPE
    {
        MAIN = 0,
        Home,
        QianTai,
        OrderMain,
        KAITAI,
        ZHUO_TAI_DIAN_CAI,
        MEMBER,
        MEMBER_OPERATION,
        DAO_QUAN_DING_DAN,
        HANDLE_LIST,
        LOCATION,
        PayCenter,
        Regist,
        Stay,
        Camera,
        Monitor,
        OtherPage,
        SignalrTabItem,
        E_TABLE_LOCAL_SETTINGS,
        E_TABLE_NEW_WINDOW,
        厨师端,
        快软,
        配置
    }

    /// <summary>
    /// 桌台状态（SysTableState.TableState）
    /// </summary>
    public enum E_TableState
    {
        clean = 0,
        dirty = 1
    }

    /// <summary>
    /// 第三方子订单状态（ThirdChildOrderRecords.Status）
    /// </summary>
    public enum E_THIRD_CHILD_ORDER_STATUS
    {
        UNACCEPTED = 0,
        ACCEPTED = 1
    }

    /// <summary>
    /// 第三方平台券类型
    /// </summary>
    public enum E_THIRD_COUPON_TYPE
    {
        美团 = 1,
        抖音 = 2,
        快手 = 3
    }

    /// <summary>
    /// 第三方订单开发商
    /// </summary>
    public enum E_THIRD_DEVELOPER
    {
        商有,
        再惠,
        企迈,
        喜姐,
        贤合庄
    }

    /// <summary>
    /// 条码类型
    /// </summary>
    public enum E_TIAOMA_CODE
    {
        Code39,
        Code128B
    }

    /// <summary>
    /// 计时收费状态
    /// </summary>
    public enum E_TIME_FEE_STATUS
    {
        未开始 = 0,
        计时中 = 1,
        暂停 = 2,
        结束 = 3
    }

    /// <summary>
    /// 上传结果
    /// </summary>
    public enum E_UPLOAD_STATE
    {
        END,
        FAILED,
        NO_DATA_TO_UPLOAD
    }

    /// <summary>
    /// 折扣类型（OrderZheKou.ZheKouType）
    /// </summary>
    public enum E_ZHEKOU_TYPE
    {
        普通折扣 = 0,
        会员折扣 = 1,
        自由折扣 = 2,
        会员价 = 3
    }
}
