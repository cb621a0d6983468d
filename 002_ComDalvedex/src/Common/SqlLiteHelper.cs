/*
 * Locates the local SQLite database file, builds its whole schema the first time the file is
 * missing, and hands out open connections set up for write-ahead logging, pooling and normal sync.
 * GetConnection is the entry point for opening the database: it reads the cached path from
 * DataFile, runs InitDatabase on a short-lived bootstrap connection only when the file does not
 * exist yet, and then opens the configured connection that the caller must dispose. InitDatabase
 * executes the statements of CREATETABLESQLS in array order. The other helpers work on query
 * results and schema: DateTableToJson writes a DataTable as a JSON array of objects, the
 * DateTableToEntityList overloads fill objects by matching column names to property names, and
 * CheckColumnExist and AddColumn inspect and extend a table through DataManager.Instance, quoting
 * names with QuoteIdentifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// Static, so the only state it keeps is the cached database path in _dataFile and the schema
    /// statements in CREATETABLESQLS, both shared by every caller in the process. No member takes a
    /// lock, so concurrent first calls can each compute the path or each see a missing file; the
    /// path computation gives the same string every time, so a repeated computation only repeats
    /// work.
    /// </summary>
    public static class SqlLiteHelper
    {
        /// <summary>
        /// Cached full path of the database file, filled on the first read of DataFile. It stays
        /// null until then, and once it holds a non-empty string it is never recomputed, so later
        /// changes to Settings.ApplicationRootPath do not move the database for this process.
        /// </summary>
        private static string _dataFile;

        /// <summary>
        /// Full path of the database file, read by GetConnection on every call. The file name is
        /// appended to Settings.ApplicationRootPath by plain string concatenation with no separator
        /// added, so the root path must already end with a directory separator. For example a root
        /// of "D:\\Pos\\" gives "D:\\Pos\\CanYin.db", while a root of "D:\\Pos" would give
        /// "D:\\PosCanYin.db", a file beside the folder rather than inside it.
        /// </summary>
        public static string DataFile
        {
            // Lazy getter: the first read computes and stores the path, and every later read
            // returns the stored string without touching Settings again.
            get
            {
                // Both null and the empty string count as not yet computed, so an empty cached
                // value would simply be rebuilt on the next read. Any non-empty value ends the
                // computation for good.
                if (!string.IsNullOrEmpty(_dataFile))
                    return _dataFile;
                // Reads the root path each time the cache is empty; if
                // Settings.ApplicationRootPath is null the concatenation still works in C# and
                // yields just the file name, which would then be resolved against the process's
                // current directory when the file is opened.
                _dataFile = Settings.ApplicationRootPath + "CanYin.db";
                // Returns the value just stored so the first caller and all later callers see the
                // same string instance.
                return _dataFile;
            }
        }

        /// <summary>
        /// Returns a newly opened SQLiteConnection; ownership passes to the caller, who must close
        /// or dispose it, and with pooling on that returns the underlying handle to the pool for
        /// the next call. The method works in two stages. First, if the file is absent, it creates
        /// an empty file and runs the full schema through a plain connection that is closed again
        /// at once. Second, it always opens the connection that is actually returned, with WAL
        /// journaling, pooling, normal sync and FailIfMissing. Any exception from either stage
        /// leaves this method unhandled.
        /// </summary>
        public static SQLiteConnection GetConnection()
        {
            // Reads the path once into a local so the existence check, the file creation and both
            // connection strings all use the same value.
            string dataFile = DataFile;
            // Existence of the file is the only test for an initialized database. A file that
            // already exists, even a zero-length one or one whose tables are incomplete, is taken
            // as ready and InitDatabase is not run, so schema changes to an existing file have to
            // go through calls such as CheckColumnExist and AddColumn rather than through
            // CREATETABLESQLS.
            if (!File.Exists(dataFile))
            {
                // Creates an empty database file at the path so that the bootstrap connection
                // below opens an existing file; SQLite writes the header and the tables into it
                // when the first statement runs.
                SQLiteConnection.CreateFile(dataFile);
                // Despite its name this variable is a connection, not a builder. It lives only for
                // the schema run and is disposed by the using block even if InitDatabase throws.
                // It carries none of the WAL, pooling or sync settings of the returned connection,
                // so the tables are created under SQLite's default settings; the journal mode is
                // switched to WAL only when the second connection opens.
                using (var newConnectionBuilder = new SQLiteConnection())
                {
                    // Only the data source is set here. FailIfMissing keeps its default of false,
                    // which does not matter because the file was created just above.
                    var connectionBuilder = new SQLiteConnectionStringBuilder
                        { DataSource = dataFile };
                    // The builder's ToString produces the connection string, for example "data
                    // source=D:\\Pos\\CanYin.db", which is assigned before Open because a
                    // SQLiteConnection cannot open without one.
                    newConnectionBuilder.ConnectionString = connectionBuilder.ToString();
                    // Opens the freshly created, still empty file; InitDatabase needs an open
                    // connection because it creates its command from this one and executes at
                    // once.
                    newConnectionBuilder.Open();
                    // Runs every schema statement in order. If any statement throws, the exception
                    // leaves GetConnection, and the file keeps the tables created before the
                    // failing statement. Because later calls only check that the file exists, they
                    // do not run the schema again.
                    InitDatabase(newConnectionBuilder);
                    // Closes the bootstrap connection before the configured one is opened; the
                    // using block would also release it on disposal.
                    newConnectionBuilder.Close();
                }
            }
            // The connection handed back to the caller; its settings come from the builder below,
            // not from the bootstrap connection.
            var conn = new SQLiteConnection();
            // WAL journal mode lets readers proceed while one writer commits, and once set it is
            // stored in the database file itself, so it stays in effect for other connections as
            // well. SyncMode Normal syncs to disk less often than Full, trading some durability on
            // power loss for speed. Pooling lets repeated GetConnection calls reuse closed
            // handles. FailIfMissing makes Open throw rather than silently create a new empty
            // database if the file disappears between the check above and this point.
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = dataFile,
                JournalMode = SQLiteJournalModeEnum.Wal,
                Pooling = true,
                SyncMode = SynchronizationModes.Normal,
                FailIfMissing = true,
                ForeignKeys = false//默认0,禁用外键
            };
            // Converts the builder into the connection string; the journal, sync and foreign-key
            // options are applied by the provider when the connection opens.
            conn.ConnectionString = builder.ToString();
            // Opens the connection. If Open throws, for example because the file is locked or has
            // been removed, the exception goes to the caller and no connection is returned.
            conn.Open();

            // The caller receives an already open connection and must not call Open again. Each
            // call builds a new connection object, so callers do not share state through this
            // method; with pooling on, they may share underlying handles over time.
            return conn;

        }
        /// <summary>
        /// Schema of a fresh database, run once by InitDatabase in array order, so every CREATE
        /// INDEX entry must come after the CREATE TABLE of the table it indexes. The CREATE TABLE
        /// entries have no IF NOT EXISTS and fail if the table already exists, while the index
        /// entries have it. SQLite stores declared types by affinity and does not enforce VARCHAR
        /// or NVARCHAR lengths, so a length such as (32) is informational only. Each UNIQUE column
        /// gets an automatic unique index. The #region lines are preprocessor directives, not array
        /// elements.
        /// </summary>
        private static string[] CREATETABLESQLS = new string[]
        {
            "CREATE TABLE BaseCaiWuKeMu (" +
                "UID          VARCHAR (32)  NOT NULL UNIQUE," +
                "CWKMName     VARCHAR (50)  NOT NULL," +
                "CWKMCode     VARCHAR (50)  NOT NULL," +
                "DisplayOrder INTEGER       NOT NULL," +
                "IsEnable     BOOLEAN       NOT NULL," +
                "StoreID      INTEGER       NOT NULL," +
                "AddUser      VARCHAR (32)  NOT NULL," +
                "AddTime      DATETIME      NOT NULL," +
                "UpdateUser   VARCHAR (32)  NOT NULL," +
                "UpdateTime   DATETIME      NOT NULL," +
                "Memo         VARCHAR (64)  NOT NULL," +
                "IfShiShou    BOOLEAN       NOT NULL," +
                "IfQianTai    BOOLEAN       NOT NULL DEFAULT(1)," +
                "IfChuZhi     BOOLEAN       NOT NULL DEFAULT(0),"+
                "IfShouQuan    BOOLEAN       NOT NULL DEFAULT(1)," +
                "CWKMTypeID   VARCHAR(32)   NOT NULL DEFAULT('')"+
            ")",
            "CREATE TABLE BaseCaiWuKeMuDiYongQuan (" +
                "UID           VARCHAR (32)  NOT NULL UNIQUE," +
                "CWKMID        VARCHAR (32)  NOT NULL," +
                "StoreID       INTEGER       NOT NULL," +
                "Number        INTEGER       NOT NULL," +
                "StartTime     DATETIME      NOT NULL," +
                "EndTime       DATETIME      NOT NULL," +
                "CaipinTypeIds TEXT          NOT NULL," +
                "CaipinIds     TEXT          NOT NULL," +
                "ShiShouMoney  REAL          NOT NULL," +
                "DiYongMoney   REAL          NOT NULL," +
                "GuanLianCWKM  VARCHAR (32)  NOT NULL DEFAULT ('')," +
                "AddUser       VARCHAR (32)  NOT NULL," +
                "AddTime       DATETIME      NOT NULL," +
                "UpdateUser    VARCHAR (32)  NOT NULL," +
                "UpdateTime    DATETIME      NOT NULL," +
                "MinPrice      REAL NULL DEFAULT (0)" +
            ")",
            "CREATE TABLE BaseCaiWuKeMuType (" +
                "UID        VARCHAR (32)  NOT NULL UNIQUE," +
                "Name       VARCHAR (50)  NOT NULL," +
                "AddTime    DATETIME      NOT NULL," +
                "AddUser    VARCHAR (32)  NOT NULL," +
                "UpdateTime DATETIME      NOT NULL," +
                "UpdateUser VARCHAR (32)  NOT NULL" +
            ")",
            "CREATE TABLE BaseCanBie (" +
                "UID VARCHAR(40) UNIQUE NOT NULL," +
                "SeqID INTEGER NOT NULL," +
                "StoreID INTEGER NOT NULL," +
                "CBName NVARCHAR(50) DEFAULT ('') NOT NULL," +
                "StartTime TIME  NOT NULL," +
                "EndTime TIME NOT NULL," +
                "AddUser VARCHAR(50) DEFAULT ('') NOT NULL," +
                "AddTime DATETIME  NOT NULL," +
                "UpdateUser VARCHAR(50) NOT NULL," +
                "UpdateTime DATETIME  NOT NULL," +
                "Memo VARCHAR(50) DEFAULT ('') NOT NULL," +
                "IsEnable BOOLEAN NOT NULL," +
                "CanPreordain BOOLEAN NOT NULL DEFAULT(1)"+
            ")",
            "CREATE TABLE BaseDictionary (" +
                "UID                      VARCHAR (40)  NOT NULL UNIQUE," +
                "StoreID\tINTEGER\tNOT NULL,"+
                "DicType                  VARCHAR (20)  NOT NULL," +
                "DicName                  NVARCHAR (50) NOT NULL," +
                "QuickCode                VARCHAR (20)  DEFAULT ('') NOT NULL," +
                "AddUser                  VARCHAR (40)  NOT NULL," +
                "AddTime                  DATETIME      NOT NULL," +
                "UpdateUser               VARCHAR (40)  NOT NULL," +
                "UpdateTime               DATETIME      NOT NULL," +
                "DisplayOrder            INTEGER NULL DEFAULT (0)," +
                "ZongBuUID varchar(50) NULL " +
            ")",
            "CREATE TABLE BaseDish (" +
                "UID                  VARCHAR (32)   NOT NULL UNIQUE ," +
                "TypeID               VARCHAR (32)   DEFAULT ('') NOT NULL," +
                "DishCode             NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "DishName             NVARCHAR (200) DEFAULT ('') NOT NULL," +
                "DishName2            NVARCHAR(200)   NULL," +
                "UnitID               VARCHAR (32)   DEFAULT ('') NOT NULL," +
                "UnitName             NVARCHAR (10)  DEFAULT ('') NOT NULL," +
                "QuickCode1           VARCHAR (200)  DEFAULT ('') NOT NULL," +
                "QuickCode2           VARCHAR (20)   DEFAULT ('') NOT NULL," +
                "CostMoney            REAL          NOT NULL," +
                "SalePrice            REAL          DEFAULT (0) NOT NULL," +
                "MemberPrice          REAL          DEFAULT (0) NOT NULL," +
                "WebPrice             REAL          NOT NULL," +
                "IsEnable             BOOLEAN        DEFAULT (1) NOT NULL," +
                "IsPackage            BOOLEAN        DEFAULT (0)    NOT NULL," +
                "DisplayOrder         INTEGER            DEFAULT (0) NOT NULL," +
                "StoreID              INTEGER            DEFAULT ('') NOT NULL," +
                "Memo                 VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "MinZheKou            INTEGER            DEFAULT (0) NOT NULL," +
                "IsCommodity          BOOLEAN            DEFAULT (0) NOT NULL," +
                "ChangePrice          BOOLEAN            DEFAULT (1) NOT NULL," +
                "IsPerPerson          BOOLEAN            DEFAULT(0) NOT NULL," +
                "ChangeWeight         BOOLEAN            DEFAULT (0) NOT NULL," +
                "ChangeZuofa          BOOLEAN            DEFAULT (0) NOT NULL," +
                "IsTemp               BOOLEAN            DEFAULT (0) NOT NULL," +
                "AddUser              VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "AddTime              DATETIME       NOT NULL," +
                "UpdateUser           VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "UpdateTime           DATETIME       NOT NULL," +
                "BarCode VARCHAR(20) NOT NULL DEFAULT ('')," +
                "StatisticsTypeID VARCHAR(40) NULL, "+
                "BAK1         VARCHAR(50)  NULL," +
                "BAK2         VARCHAR(50)  NULL," +
                "BAK3         VARCHAR(50)  NULL," +
                "ZongBuUID    VARCHAR (50)   NULL,"+ //总部UID
                "TiChengPrice REAL  DEFAULT (0) NOT NULL," +
                "IsPeiCai     BOOLEAN  DEFAULT (0) NOT NULL," +
                "IsSelfHelp   BOOLEAN  DEFAULT (0) NULL," +
                "SelfHelpNum   INTEGER  DEFAULT (0) NULL," +
                "SelfHelpDishUID   VARCHAR (50)  NULL,"+
                "SpecsDishUID VARCHAR(50)  NULL,"+//多规格菜品
                "SpecsUID VARCHAR(50)  NULL,"+
                "SpecsName VARCHAR(50)  NULL"+
            ")",
            "CREATE TABLE BaseDishPeiCai(" +
                "UID VARCHAR(50)         UNIQUE NOT NULL," +
                "DishUID VARCHAR(50)     NOT NULL," +
                "PeiCaiUID VARCHAR(50)   NOT NULL, " +
                "StoreID INTEGER         NOT NULL," +
                "GroupID INTEGER         NOT NULL," +
                "AddUser VARCHAR(50)     NOT NULL," +
                "AddTime DATETIME        NOT NULL," +
                "UpdateUser VARCHAR(50)  NOT NULL," +
                "UpdateTime DATETIME     NOT NULL" +
            ")",
            "CREATE TABLE BaseDishType (" +
                "UID         VARCHAR (32)   DEFAULT (0) NOT NULL UNIQUE," +
                "TypeName    NVARCHAR (100) DEFAULT ('') NOT NULL," +
                "TypeCode    NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "PrintOrder  INTEGER            DEFAULT (0) NOT NULL," +
                "Description NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "IsEnable    BOOLEAN       DEFAULT (1) NOT NULL," +
                "IsPackage   BOOLEAN       DEFAULT (0)     NOT NULL," +
                "StoreID     INTEGER            DEFAULT ('') NOT NULL," +
                "AddUser     VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "AddTime     DATETIME       NOT NULL," +
                "UpdateUser  VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "UpdateTime  DATETIME       NOT NULL,"+
                "Memo        VARCHAR(50)    DEFAULT ('') NOT NULL," +
                "ZongBuUID   VARCHAR(50)    NULL,"+
                "IsSelfHelp   BOOLEAN  DEFAULT (0) NULL"+
            ")",
            "CREATE TABLE BaseDishZuoFa (" +
                "UID            VARCHAR (32) NOT NULL UNIQUE," +
                "DishID         VARCHAR (50) DEFAULT ('') NOT NULL," +
                "ZuoFaID        VARCHAR (50) DEFAULT ('') NOT NULL," +
                "AddPriceTypeID INTEGER          DEFAULT (1000) NOT NULL," +
                "AddMoneyPer    REAL        DEFAULT (0) NOT NULL," +
                "StoreID        INTEGER          DEFAULT ('') NOT NULL," +
                "AddUser        VARCHAR (50) DEFAULT ('') NOT NULL," +
                "AddTime        DATETIME     NOT NULL," +
                "UpdateUser     VARCHAR (50) DEFAULT ('') NOT NULL," +
                "UpdateTime     DATETIME     NOT NULL," +
                "Memo           VARCHAR (50) DEFAULT ('') NOT NULL" +
            ")",
            "CREATE TABLE BaseKouWei (" +
                "UID        VARCHAR (32)  DEFAULT ((0)) NOT NULL UNIQUE," +
                "KWName     NVARCHAR (50) DEFAULT ('') NOT NULL," +
                "KWCode     NVARCHAR (50) DEFAULT ('')  NOT NULL," +
                "IsEnable   BOOLEAN   DEFAULT (1) NOT NULL," +
                "StoreID    INTEGER           DEFAULT ('') NOT NULL," +
                "AddUser    VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "AddTime    DATETIME      NOT NULL," +
                "UpdateUser VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "UpdateTime DATETIME      NOT NULL," +
                "Memo       VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ZongBuUID  VARCHAR(50)"+
            ")",
            "CREATE TABLE BasePackageDish (" +
                "UID        VARCHAR (32)    DEFAULT (0) NOT NULL UNIQUE," +
                "PackageID  VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishID     VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishName   VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UnitID     VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UnitName   NVARCHAR (20)   NOT NULL," +
                "DishNumber REAL  DEFAULT (1) NOT NULL," +
                "DishTZS    DECIMAL (18, 2) DEFAULT (0) NOT NULL," +
                "ZuoFaID    VARCHAR (500)     NULL," +
                "ZuoFaName    NVARCHAR (500)  NULL," +

                "IfSelect   BOOLEAN         DEFAULT (0) NOT NULL," +
                "DisplayID  INTEGER             DEFAULT (0) NOT NULL," +
                "StoreID    INTEGER             DEFAULT ('') NOT NULL," +
                "AddUser    VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "AddTime    DATETIME        NOT NULL," +
                "UpdateUser VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UpdateTime DATETIME        NOT NULL," +
                "Memo       VARCHAR (50)    DEFAULT ('') NOT NULL" +
            ")",
            "CREATE TABLE BasePackageReplaceDish (" +
                "UID           VARCHAR (32) NOT NULL UNIQUE," +
                "PackageID     VARCHAR (50) DEFAULT ('') NOT NULL," +
                "PackageDishID VARCHAR (50) DEFAULT ('') NOT NULL," +
                "ReplaceDishID VARCHAR (50) DEFAULT ('') NOT NULL," +
                "StoreID       INTEGER      DEFAULT (0) ," +

                "DishNumber\t REAL   DEFAULT (1) NOT NULL," +
                "DishTZS \t\t DECIMAL(18, 2)\t DEFAULT (0) NOT NULL," +
                "ZuoFaID \t\t VARCHAR (500)\t DEFAULT ('')  NOT NULL," +
                "ZuoFaName\t NVARCHAR(500)\t DEFAULT ('') NOT NULL," +
                "UnitID \t\t VARCHAR (32)    DEFAULT ('') NOT NULL," +
                "UnitName\t\t VARCHAR(16)\t DEFAULT ('') NOT NULL," +
                "AddUser       VARCHAR (50) DEFAULT ('') ," +
                "AddTime       DATETIME ," +
                "UpdateUser    VARCHAR (50) DEFAULT ('') ," +
                "UpdateTime    DATETIME ," +
                "Memo          VARCHAR (50) DEFAULT ('') NOT NULL" +
            ")",
            "CREATE TABLE BasePrinter (" +
                "UID      VARCHAR(50)  NOT NULL UNIQUE," +
                "StoreID\tINTEGER\t\tNOT NULL," +
                "Name     NVARCHAR (20)  NOT NULL," +
                "PrinterType INTEGER NOT NULL DEFAULT(1), "+
                "IPAddress    VARCHAR (50)   NOT NULL," +
                "ComPort VARCHAR(50) NOT NULL DEFAULT (''), "+
                "SelectType    INTEGER            NOT NULL," +
                "CaipinTypeIds TEXT  NOT NULL  DEFAULT ('')," +
                "CaipinIds     TEXT  NOT NULL  DEFAULT ('')," +
                "LouCengIds   TEXT  NOT NULL  DEFAULT ('')," +
                "IsEnable      BOOLEAN DEFAULT (0) NOT NULL," +
                "DanJuList VARCHAR(500) NOT NULL DEFAULT '', "+
                "PaperType INTEGER NOT NULL DEFAULT (0)," +
                "RelatedPrinter VARCHAR(50) NULL," +
                "Memo1 varchar(50) NOT NULL DEFAULT ('')," +
                "Memo2 varchar(50) NOT NULL DEFAULT ('')," +
                "Isbell BIT NULL  DEFAULT (0)," +
                "BellNum INTEGER NULL DEFAULT (1)," +
                "BellInterval INTEGER NULL DEFAULT (100), "+
                "IfZhenDa BIT NULL  DEFAULT (0) , "+
                "AddTime DATETIME, "+
                "AddUser VARCHAR(50) DEFAULT (''), "+
                "UpdateTime DATETIME, "+
                "UpdateUser VARCHAR(50) DEFAULT (''),"+
                "BellPrintType INTEGER DEFAULT (1) NOT NULL,"+
                "ControlState INTEGER  DEFAULT (0) NULL,"+         //0关打 1开打 2关后厨单 3开后厨单
                "ZuoFaIds TEXT  NULL,"+

                "IsAddDish BOOLEAN DEFAULT (0) NULL"+             //是否下单时打印
            ")",
            "CREATE TABLE BaseSystemConfig (" +
                "SystemConfigID    INTEGER   NOT NULL UNIQUE ," +
                "StoreID           INTEGER\tNOT NULL," +
                "SystemConfigName  NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "SystemConfigAlias NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "SystemConfigValue NVARCHAR (200) DEFAULT ('') NOT NULL," +
                "AddUser           VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "AddTime           DATETIME ," +
                "UpdateUser        VARCHAR (50) DEFAULT ('') ," +
                "UpdateTime        DATETIME ," +
                "Memo              VARCHAR (500) DEFAULT ('') NOT NULL," +
                "SystemConfigTypeName VARCHAR (50) DEFAULT ('')" +
            ")",
            "CREATE TABLE BaseSystemConfigDefault (" +
                "SystemConfigID    INTEGER   NOT NULL UNIQUE ," +
                "SystemConfigName  NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "SystemConfigAlias NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "SystemConfigValue NVARCHAR (200) DEFAULT ('') NOT NULL," +
                "AddUser           VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "AddTime           DATETIME ," +
                "UpdateUser        VARCHAR (50) DEFAULT ('') ," +
                "UpdateTime        DATETIME ," +
                "Memo              VARCHAR (500) DEFAULT ('') NOT NULL," +
                "Type              INT NOT NULL DEFAULT (0)," +
                "SystemConfigTypeName VARCHAR (50) DEFAULT ('')," +
                "IsVisible         BOOLEAN  NOT NULL DEFAULT(1)" +
             ")",
            "CREATE TABLE BaseTingMianLouCeng (" +
                "UID         VARCHAR (32)  NOT NULL UNIQUE ," +
                "TMLCName    VARCHAR (100) DEFAULT ('') NOT NULL," +
                "Description VARCHAR (200) DEFAULT ('') NOT NULL," +
                "IsTemplate  BOOLEAN       NOT NULL," +
                "IsEnable    BOOLEAN       NOT NULL," +
                "StoreID     INTEGER       DEFAULT (0) NOT NULL,"+
                "DepartmentID VARCHAR(32)  NULL," +
                "AddUser     VARCHAR (32) ," +
                "AddTime     DATETIME  ," +
                "UpdateUser  VARCHAR  ," +
                "UpdateTime  DATETIME  ," +
                "Memo        VARCHAR (64) " +
            ")",
     "CREATE TABLE BaseTMLCDish(" +
                "DishID  VARCHAR(50) NOT NULL," +
                "TMLCID  VARCHAR(50) NOT NULL," +
                "StoreID  INTEGER  DEFAULT (0) NOT NULL," +
                "DishPrice REAL  NOT NULL," +
                "AddTime  DATETIME NOT NULL," +
                "AddUser  VARCHAR(50) NOT NULL," +
                "UpdateTime  DATETIME NOT NULL," +
                "UpdateUser VARCHAR(50) NOT NULL" +
            ")",
            "CREATE TABLE BaseUserRight (" +
                "UID        VARCHAR (50) NOT NULL UNIQUE," +
                "StoreID    INTEGER      NOT NULL," +
                "RightID    INTEGER      NOT NULL," +
                "UserID     VARCHAR (50) NOT NULL," +
                "IsAllow    BOOLEAN      NOT NULL," +
                "AddTime    DATETIME ," +
                "AddUser    VARCHAR (40)," +
                "UpdateTime DATETIME," +
                "UpdateUser VARCHARL" +
            ")",
            "CREATE TABLE BaseZheKouDetail (" +
                "UID        VARCHAR (32) NOT NULL UNIQUE ," +
                "TemplateID VARCHAR (40) DEFAULT ('') NOT NULL," +
                "Parameters REAL        DEFAULT (0) NOT NULL," +
                "DiscountPrice REAL DEFAULT (0) NOT NULL," +
                "XXType     INTEGER      DEFAULT (0) NOT NULL," +
                "XXID       VARCHAR (50) DEFAULT ('') NOT NULL," +
                "StoreID    INTEGER      DEFAULT (0)," +
                "IsRefParameters BOOLEAN DEFAULT (0)," +
                "AddUser    VARCHAR (50)," +
                "AddTime    DATETIME," +
                "UpdateUser VARCHAR," +
                "UpdateTime DATETIME," +
                "Memo       VARCHAR (50)" +
            ")",
            "CREATE TABLE BaseZheKouTemplate (" +
                "UID        VARCHAR (32)   NOT NULL UNIQUE," +
                "TempName   NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "TempCode   VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "Parameters REAL DEFAULT (100) NOT NULL," +
                "IsEnable   BOOLEAN      DEFAULT (1) NOT NULL," +
                "StoreID    INTEGER      DEFAULT (0) NOT NULL," +
                "NeedMember BOOLEAN\t   DEFAULT (0) NOT NULL," +
                "MinMemberLevel INTEGER      DEFAULT (1) NOT NULL," +
                "CanBieID   VARCHAR(255)   DEFAULT ('') NOT NULL," +
                "AddUser    VARCHAR (40)," +
                "AddTime    DATETIME," +
                "UpdateUser VARCHAR (50)," +
                "UpdateTime DATETIME ," +
                "Memo       VARCHAR (50)," +
                "CaiPuIDs   VARCHAR(2000) NOT NULL DEFAULT ('')," +
                "IsHuiYuanPrice BOOLEAN   DEFAULT (0) NOT NULL,"+
                "ZheKouLimit REAL DEFAULT (0) NOT NULL,"+
                "ZongBuUID VARCHAR(50)"+
            ")",
            "CREATE TABLE BaseZheKouRight (" +
                "UID         VARCHAR(32) NOT NULL UNIQUE," +
                "StoreID     INTEGER NOT NULL," +
                "ZheKouID    VARCHAR(32) NOT NULL," +
                "UserID      VARCHAR(50) NOT NULL," +
                "AddTime     DATETIME NOT NULL," +
                "AddUser     VARCHAR(40) NOT NULL," +
                "UpdateTime  DATETIME NOT NULL," +
                "UpdateUser  VARCHAR(40) NOT NULL" +
            ")",
            "CREATE TABLE BaseZhuoTai (" +
                "UID          VARCHAR (32)  NOT NULL UNIQUE," +
                "ZTCode       VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ZTName       NVARCHAR (50) DEFAULT ('') NOT NULL," +
                "TMLCID       VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "MaxPeopleNum INTEGER       DEFAULT (10) NOT NULL," +
                "MinPeopleNum INTEGER       DEFAULT (0) NOT NULL," +
                "MinMoney     REAL         NOT NULL," +
                "IsEnable     BOOLEAN      DEFAULT (1) NOT NULL," +
                "IsTemp 		BOOLEAN      DEFAULT (0) NOT NULL," +
                "ParentID     VARCHAR (32) DEFAULT ('')," +
                "DisplayID    INTEGER      NOT NULL," +
                "StoreID      INTEGER      DEFAULT (0) NOT NULL," +
                "AddUser      VARCHAR (50)," +
                "AddTime      DATETIME ," +
                "UpdateUser   VARCHAR (50)," +
                "UpdateTime   DATETIME," +
                "Memo         VARCHAR (50)," +
                "CanPreordain BOOLEAN  DEFAULT (1) NOT NULL," +
                "ZhuoTaiType  VARCHAR(50) DEFAULT('') NULL," +            //Label类型 左下角 右上角 右下角
                "ZTQuickCode  VARCHAR(50) NULL," +
                "MinXiaoFeiType INTEGER NOT NULL DEFAULT (0)," +
                "PrinterID    VARCHAR (32)  NULL"+
            ")",
             "CREATE TABLE BaseZuoFa (" +
                "UID            VARCHAR (32)  DEFAULT ('') NOT NULL UNIQUE," +
                "ZuoFaName      NVARCHAR (50) DEFAULT ('') NOT NULL," +
                "QuickCode      VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "IsEnable       BOOLEAN       DEFAULT (1) NOT NULL," +
                "StoreID        INTEGER  DEFAULT (0) NOT NULL," +
                "AddUser        VARCHAR (50)," +
                "AddTime        DATETIME ," +
                "UpdateUser     VARCHAR (50)," +
                "UpdateTime     DATETIME ," +
                "Memo           VARCHAR (50)," +
                "AddPriceTypeID INTEGER NOT NULL," +
                "AddMoneyPer    REAL  DEFAULT (0) NOT NULL," +
                "ZongBuUID      VARCHAR(50),"+
                "ZuoFaTypeID    varchar(50) NULL" +
             ")",
             "CREATE TABLE BaseZuoFaType("+  //口味备注的类型(含：甜度、冰度、饭量、口味等)
                "UID varchar(50) NOT NULL," +  //主键
                "TypeName VARCHAR(50) NOT NULL," + //口味类型名称(如：甜度、冰度等)
                "QuickCode VARCHAR(50) NOT NULL," + //拼音快捷码
                "IsEnable BOOLEAN NOT NULL," + //是否启用
                "GroupID int NOT NULL," +
                "StoreID int NOT NULL," +
                "AddUser VARCHAR(50) NOT NULL," +
                "AddTime DATETIME NOT NULL," +
                "UpdateUser VARCHAR(50) NOT NULL,"+
                "UpdateTime DATETIME NOT NULL," +
                "Memo VARCHAR(50) NOT NULL" +
             ")",
            "CREATE TABLE BaseXiaoFeiLeiXing(UID VARCHAR(40) NOT NULL UNIQUE," +//UID
                "Name VARCHAR(40) NOT NULL DEFAULT (''),"+              //名称
                "StoreID INTEGER NOT NULL," +
                "GroupID INTEGER NOT NULL," +
                "IfJiShi BOOLEAN NOT NULL DEFAULT (0)," +               //是否计时
                "JiShiMoShi INTEGER NULL," +                            //计时模式 0小时 1分钟
                "JiShiFeiYong REAL NULL," +                             //计时费用
                "IsEnable BOOLEAN NULL DEFAULT (1)," +                  //是否启用
                "DepositType INTEGER NULL DEFAULT (1)," +               //押金类型 0无押金 1固定 2固定阶梯
                "DepositPrice REAL NULL DEFAULT (0)," +
                "ServiceCharge decimal(5, 2) NULL," +
                "CaipinTypeIds TEXT NULL," +                            //收费菜品类型
                "CaipinIds TEXT NULL," +
                "BindCaipinTypeIds TEXT NULL," +                        //绑定菜品类型
                "BindCaipinIds TEXT NULL," +
                "BindAllTypeIds TEXT NULL," +
                "AddTime DATETIME NOT NULL," +
                "AddUser VARCHAR(40) NOT NULL DEFAULT (''),"+
                "UpdateTime DATETIME NOT NULL, "+
                "UpdateUser VARCHAR(40) NOT NULL DEFAULT ('')" +
            ")",
            "CREATE TABLE BaseXiaoFeiLeiXingDetail(" +
                "UID  VARCHAR(40) NOT NULL UNIQUE,"+                    //UID
                "XFLXUID VARCHAR(40) NOT NULL,"+                        //主表的UID
                "DishID VARCHAR(40) NOT NULL,"+                         //菜品ID
                "Type INTEGER NOT NULL," +                              //绑定类型(1：菜品类型，2：菜品)
                "Number INTEGER NOT NULL," +                            //菜品数量
                "StoreID INTEGER NOT NULL," +                           //门店ID
                "GroupID VARCHAR(40) NOT NULL," +
                "AddTime DATETIME NOT NULL," +
                "AddUser VARCHAR(40) NOT NULL DEFAULT (''),"+
                "UpdateTime DATETIME NOT NULL, "+
                "UpdateUser VARCHAR(40) NOT NULL DEFAULT ('')" +
            ")",
            "CREATE TABLE BaseDishStatisticsType("+              //菜品统计类型新增
                "UID  VARCHAR(40) NOT NULL UNIQUE,"+                     //UID
                "StoreID  INT NOT NULL,"+                       //门店ID
                "StatisticsCode  VARCHAR(40) NOT NULL," +             //编码
                "StatisticsName  NVARCHAR(50) NOT NULL," +            //名称
                "IsEnable   BOOLEAN   DEFAULT (0) NOT NULL," +          //是否启用
                "AddUser  VARCHAR(40) NOT NULL,"+
                "AddTime  DATETIME NOT NULL,"+
                "UpdateUser VARCHAR(40) NOT NULL,"+
                "UpdateTime  DATETIME NOT NULL" +
            ")",
            "CREATE TABLE BaseUserJueSe("+                          //用户角色
                "UID VARCHAR(32) NOT NULL UNIQUE,"+                        //UID
                "UserID VARCHAR(32) NOT NULL," +                           //用户ID
                "JueSeUID VARCHAR(32) NOT NULL," +                         //角色ID
                "StoreID INTEGER  NOT NULL," +
                "AddUser VARCHAR(50) NOT NULL,"+
                "AddTime DATETIME  NOT NULL,"+ 
                "UpdateUser VARCHAR(50) NOT NULL,"+
                "UpdateTime DATETIME  NOT NULL" +
            ")",
            "CREATE TABLE BaseJueSe("+                              //角色
                "UID VARCHAR(32) NOT NULL UNIQUE,"+                        //角色ID
                "Name VARCHAR(50) NOT NULL," +                              //名称
                "StoreID INTEGER NOT NULL," +
                "RightIds VARCHAR(2000) NOT NULL," +
                "AddUser VARCHAR(50) NOT NULL,"+
                "AddTime DATETIME NOT NULL,"+
                "UpdateUser VARCHAR(50) NOT NULL,"+
                "UpdateTime DATETIME NOT NULL"+
            ")",
             "CREATE TABLE OrderBanCi (" +
                "UID            VARCHAR (40)  NOT NULL UNIQUE," +
                "UserID         VARCHAR (40)  DEFAULT ('') NOT NULL," +
                "UserName       NVARCHAR (20) NOT NULL," +
                "StartTime      DATETIME NOT NULL," +
                "EndTime        DATETIME," +
                "IfJieBan       BOOLEAN    DEFAULT (0) NOT NULL," +
                "IfJiaoZhang    BOOLEAN    DEFAULT (0) NOT NULL," +
                "IfJiuShui      BOOLEAN    DEFAULT (0) NULL," +
                "BanCiHao       VARCHAR (50) DEFAULT ('') NOT NULL," +
                "StoreID        INTEGER     DEFAULT (0) NOT NULL," +
                "JiaoZhangMoney REAL        DEFAULT (0) NOT NULL," +
                "Memo1          VARCHAR (50) DEFAULT ('') NULL," +
                "Memo2          VARCHAR (50) DEFAULT ('') NULL," +
                "AddTime        DATETIME,"+
                "AddUser        VARCHAR (40),"+
                "FanJieBanNum   INTEGER NULL);",
              "CREATE TABLE OrderFanJieSuan (" +
                "UID                 VARCHAR (40)   NOT NULL UNIQUE," +
                "StoreID             INTEGER        DEFAULT (0) NOT NULL," +
                "OrderID             VARCHAR (40)   DEFAULT ('') NOT NULL," +
                "OrderCode           NVARCHAR (40)  DEFAULT ('') NOT NULL," +
                "JieSuanOrderID      VARCHAR (40)   DEFAULT ('') NOT NULL," +
                "FanJieSuanMoney     REAL          NOT NULL," +
                "FanJieSuanNum       INTEGER       DEFAULT (0) NOT NULL," +
                "OrderFanJieSuanDesc NVARCHAR (100) DEFAULT ('') ," +
                "Memo1               TEXT ," +
                "Memo2               NVARCHAR (50)  ," +
                "AddUser             VARCHAR (40),"+
                "AddTime             DATETIME  ,"+
                "UpdateUser          VARCHAR (40),"+
                "UpdateTime          DATETIME " +
            ")",
           "CREATE TABLE OrderGuQing (" +
                "UID         VARCHAR (32)    NOT NULL UNIQUE," +
                "StoreID     INTEGER             NOT NULL," +
                "DishID      VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishNumber  DECIMAL (18, 2) DEFAULT (0) NOT NULL," +
                "GQStartTime DATETIME        NOT NULL," +
                "GQEndTime   DATETIME        NOT NULL," +
                "GQType      INTEGER             NOT NULL," +
                "CanBieID    VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "AddUser     VARCHAR (50)   ," +
                "AddTime     DATETIME  ," +
                "UpdateUser  VARCHAR (50) ," +
                "UpdateTime  DATETIME   ," +
                "Memo        VARCHAR (50)" +
            ")",
           "CREATE TABLE OrderInfo (" +
                "UID               VARCHAR (32)   NOT NULL UNIQUE," +
                "StoreID           INTEGER        DEFAULT (0) NOT NULL," +
                "OrderCode         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "TMLCID            VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "IsMember          BOOLEAN        DEFAULT (0) NOT NULL," +
                "IsFromWeb         BOOLEAN        DEFAULT (0) NOT NULL," +
                "PriceType         INTEGER			DEFAULT (1) NOT NULL," +
                "TotalPeopleNum    INTEGER			DEFAULT (1) NOT NULL," +
                "MemberID          VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "MemberName        VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "MemberLevel		 INTEGER        DEFAULT (0) NOT NULL," +
                "OrderStatus       TINYINT        DEFAULT (0) NOT NULL," +
                "PreordainTypeID   VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "PreordainID       VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "OrderYuanShiMoney REAL          DEFAULT (0) NOT NULL," +
                "OrderCostMoney    REAL          DEFAULT (0) NOT NULL," +
                "OrderShiJiMoney   REAL          DEFAULT (0) NOT NULL," +
                "OrderZheKouMoney  REAL          DEFAULT (0) NOT NULL," +
                "OrderYouMianMoney REAL		   DEFAULT (0) NOT NULL," +
                "OrderMoLingMoney  REAL		   DEFAULT (0) NOT NULL," +
                "OrderMemberMoney  REAL		   DEFAULT (0) NOT NULL," +
                "ActivityYouHuiMoney  REAL	DEFAULT (0) NULL,"+
                "FaPiaoMoney       REAL          DEFAULT (0) NOT NULL," +
                "OrderFenTanShiShouMoney REAL  DEFAULT (0) NOT NULL," +
                "OrderDesc         NVARCHAR (500) DEFAULT ('') NOT NULL," +
                "IsMerge           BOOLEAN       DEFAULT (0) NOT NULL," +
                "MergeTag          NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "BeginTime         DATETIME       ," +
                "EndTime           DATETIME      ," +
                "FanJieSuanNum     INTEGER       DEFAULT (0) NOT NULL," +
                "SongDanNum        INTEGER       DEFAULT (0) NOT NULL," +
                "Source            INTEGER       DEFAULT (0) NULL," +
                "AddUser           VARCHAR (50) ," +
                "AddTime           DATETIME     ," +
                "AddName           NVARCHAR (15) ," +
                "UpdateUser        VARCHAR (50)  ," +
                "UpdateTime        DATETIME    ," +
                "Memo              NVARCHAR (500) DEFAULT (''),TaiKaHao          VARCHAR (50)   DEFAULT ('') ," +
                "JieSuanUserID     VARCHAR (40)   ," +
                "JieSuanUserName   NVARCHAR (50) ," +
                "JieSuanTime       DATETIME      ," +
                "LianTaiMark       VARCHAR (3)   DEFAULT ('') NOT NULL," +
                "BanCiHaoID        VARCHAR (40)  DEFAULT ('') NOT NULL," +
                "IsWaiMai          BOOLEAN       DEFAULT (0)  NULL," +
                "ManagerID         VARCHAR (50)    NULL," +
                "ManagerName       NVARCHAR (50)    NULL," +
                 "IsEnterPayQueue   BOOLEAN       DEFAULT (0) NOT NULL," +
                "[BAK1]            VARCHAR(50)  NULL," +
                "[BAK2]            VARCHAR(50)  NULL," +
                "[BAK3]            VARCHAR(50)  NULL," +
                "[BAK4]            VARCHAR (50)  DEFAULT ('') NOT NULL ,"+
                "[BAK5]            TEXT  DEFAULT ('') NOT NULL," +
                "[BAK6]            VARCHAR(50)  NULL," +
                "[BAK7]            VARCHAR(50)  NULL," +
                "ReportFormat      INTEGER     DEFAULT (0) NOT NULL" +
            ")",
           "CREATE TABLE OrderJieSuan (" +
                "UID           VARCHAR (32)   NOT NULL UNIQUE," +
                "StoreID       INTEGER        DEFAULT (0) NOT NULL," +
                "OrderID       VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "OrderCode     NVARCHAR (50)  DEFAULT (''),"+
                "CWKMID        VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "CWKMName      NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ShouDaoMoney  REAL          DEFAULT (0) NOT NULL," +
                "ZhaoLingMoney REAL          DEFAULT (0) NOT NULL," +
                "ShiShouMoney  REAL          DEFAULT (0) NOT NULL," +
                "JieSuanType   INTEGER        DEFAULT (0) NOT NULL," +
                "JieSuanDesc   NVARCHAR (500) DEFAULT ('') NOT NULL," +
                "JieSuanOrder  INTEGER        DEFAULT (1) NOT NULL," +
                "IsValid       BOOLEAN        DEFAULT (1) NOT NULL," +
                "Related       NVARCHAR (50)  DEFAULT ('') ," +
                "Memo1         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "Memo2         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "Memo3         NTEXT  DEFAULT ('') NOT NULL," +
                "Memo4         NVARCHAR (50)   ," +
                "Memo5         NVARCHAR (50)   ," +
                "AddUser       VARCHAR (40),"+
                "AddTime       DATETIME  ," +
                "UpdateUser    VARCHAR (40) ,"+
                "UpdateTime    DATETIME " +
            ")",
          "CREATE TABLE OrderPackageDishDetail (" +
                "UID\t\t\t\tVARCHAR (32)    NOT NULL UNIQUE ," +
                "OrderID\t          VARCHAR (40)    NOT NULL," +
                "StoreID\t\t\t  INTEGER\t\t  DEFAULT (0) NOT NULL," +
                "OrderZhuoTaiDishID VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "PackageID          VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderZhuoTaiID     VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishID             VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishName           NVARCHAR (200)  DEFAULT ('') NOT NULL," +
                "DishTypeID         VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishTypeName       VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UnitID             VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UnitName           NVARCHAR (50)   NOT NULL," +
                "DishNum            REAL DEFAULT (0) NOT NULL," +//实际出品的个数，含总菜品
                "IsSelect           BOOLEAN             DEFAULT (0) NOT NULL," +
                "DishTuiCaiNum      REAL DEFAULT (0) NOT NULL," +
                "DishZengSongNum    REAL DEFAULT (0) NOT NULL," +
                "DishNumOK          BOOLEAN    DEFAULT (1) NOT NULL," +
                "DishTZS            REAL DEFAULT (0) NOT NULL," +
                "DishPrice          REAL           DEFAULT (0) NOT NULL," +
                "DishVIPPrice       REAL           DEFAULT (0) NOT NULL," +
                "DishWebPrice       REAL           DEFAULT (0) NOT NULL," +
                "DishTotalMoney     REAL           DEFAULT (0) NOT NULL," +
                "DishZheKouMoney    REAL           DEFAULT (0) NOT NULL," +
                "DishPaidMoney      REAL           DEFAULT (0) NOT NULL," +
                "DishCostMoney      REAL           DEFAULT (0) NOT NULL," +
                "DishTiChengMoney   REAL           DEFAULT (0) NULL,"+
                "FenTanDishPrice    REAL           DEFAULT (0) NOT NULL," +
                "FenTanDishPaidMoney    REAL     DEFAULT (0) NOT NULL," +
                "DishStatusDesc     NVARCHAR (50) ," +
                "DishStatusID       INTEGER         DEFAULT (0) NOT NULL," +
                "WaiterID           VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "WaiterName         NVARCHAR (15)   DEFAULT ('') NOT NULL," +
                "DishDisplayOrder   INTEGER        DEFAULT (1) NOT NULL," +
                "ShangCaiShiJian    DATETIME  ," +
                "IfHuaCai           BOOLEAN        DEFAULT (0) NOT NULL," +
                "HuaCaiNum          VARCHAR (10)    DEFAULT ('') NULL," +
                "IsTemp             BOOLEAN        DEFAULT (0) NOT NULL," +
                "IsTeJia            BOOLEAN         DEFAULT (0) NOT NULL," +
                "ZuoFaIDs           VARCHAR (500)   DEFAULT ('') NOT NULL," +
                "ZuoFaNames         NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "KouWeiIDS          VARCHAR (500)   DEFAULT ('') NOT NULL," +
                "KouWeiNames        NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo1              NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo2              NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo3              NVARCHAR (500)   NULL," +
                "Memo4              NVARCHAR (500)   NULL," +
                "Memo5              NVARCHAR (500)   NULL," +
                "Memo6              NVARCHAR (500)   NULL," +
                "AddUser            VARCHAR (40)    DEFAULT ('') NOT NULL," +
                "AddTime            DATETIME," +
                "UpdateUser         VARCHAR (40)    DEFAULT ('') NOT NULL," +
                "UpdateTime         DATETIME," +
                "SongDanUserName   NVARCHAR (40) ," +
                "SongDanTime       DATETIME,"+
                "ParentID         VARCHAR (50)     NULL,"+            //父流水号
                "TuiCaiSum         REAL             DEFAULT (0) NULL," +       //退菜总份数
                "Spec             NVARCHAR(20)  NULL"+  //多规格描述
            ")",

             //订单支付明细表
          "CREATE TABLE OrderPayMethod (" +
                "UID                   VARCHAR (40) NOT NULL UNIQUE," +
                "Name                  VARCHAR (20) NOT NULL," +
                "FinancialAccountsID   VARCHAR (50) NOT NULL," +
                "FinancialAccountsName VARCHAR (50) NOT NULL," +
                "IsRealPaid            BOOLEAN      NOT NULL," +
                "AddTime               DATETIME     NULL," +
                "AddUser               VARCHAR (40) NULL," +
                "UpdateTime            DATETIME     NULL," +
                "UpdateUser            VARCHAR (40) NULL" +
            ")",

            //订单退菜表
            "CREATE TABLE OrderTuiCaiDish (" +
                "UID                 VARCHAR (32)    NOT NULL UNIQUE," +
                "OrderID\t           VARCHAR (40)    NOT NULL," +
                "StoreID             INTEGER         DEFAULT (0) NOT NULL," +
                "OrderZhuoTaiID      VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderZhuoTaiDishID  VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "IsPackage           BOOLEAN         DEFAULT (0) NOT NULL," +
                "PackageDishDetailID VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "TuiCaiDesc          NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "DishPrice\t\t   REAL \t\tDEFAULT(0) NOT NULL," +
                "DishNum             REAL\t\t  DEFAULT (0) NOT NULL," +
                "TZSNum              REAL\t\t  DEFAULT (0) NOT NULL," +
                "AddTime             DATETIME  ," +
                "AddUser             VARCHAR (40)  " +
            ")",

            //订单赠送表
            "CREATE TABLE OrderZengSongDish (" +
                "UID                 VARCHAR (32)    NOT NULL UNIQUE," +
                "OrderID\t           VARCHAR (40)    NOT NULL," +
                "StoreID             INTEGER         DEFAULT (0) NOT NULL," +
                "OrderZhuoTaiID      VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderZhuoTaiDishID  VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "IsPackage           BOOLEAN         DEFAULT (0) NOT NULL," +
                "PackageDishDetailID VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "ZengSongDesc        NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "DishNum             REAL DEFAULT (0) NOT NULL," +
                "TZSNum              REAL DEFAULT (0) NOT NULL," +
                "AddTime             DATETIME  ," +
                "AddUser             VARCHAR (40) " +
            ")",
                                    
            //订单折扣表
           "CREATE TABLE OrderZheKou (" +
                "UID      VARCHAR (32)    NOT NULL UNIQUE," +
                "StoreID   INTEGER  DEFAULT (0) NOT NULL," +
                "OrderID        VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderCode      VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "ZKID           VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "ZKName         VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "ZKZiDingYi     REAL DEFAULT (0) NOT NULL," +
                "ZheKouType      INTEGER        DEFAULT (0) NOT NULL," +
                "AddUser     VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "AddUserName   NVARCHAR (15)  DEFAULT ('') NOT NULL," +
                "ShouQuanRenID VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "AddTime DATETIME , UpdateUser VARCHAR(50) , UpdateTime DATETIME,ZheKouSource INTEGER "+
                "NOT NULL DEFAULT(1),BAK1 VARCHAR(50) NOT NULL DEFAULT(''),BAK2 VARCHAR(50) NOT NULL DEFAULT(''),AttachZheKouID VARCHAR(50) NULL DEFAULT('')" +
            ")",

           //订单餐台表
         "CREATE TABLE OrderZhuoTai (" +
                "UID              VARCHAR (32)  NOT NULL UNIQUE," +
                "StoreID          INTEGER       DEFAULT (0) NOT NULL," +
                "OrderID          VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ZhuoTaiID        VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ZhuoTaiName      NVARCHAR (50) DEFAULT ('') NOT NULL," +
                "ZTPeopleNum      INTEGER       DEFAULT (1) NOT NULL," +
                "ZhuoTaiDishOrder INTEGER       DEFAULT (0) NOT NULL," +
                "WaiterID         VARCHAR (50)   NULL," +
                "WaiterName       NVARCHAR (50)  NULL," +
                "Memo             NVARCHAR (50) DEFAULT ('') NOT NULL," +
                "AddUser          VARCHAR (50)  ," +
                "AddTime          DATETIME ," +
                "UpdateUser       VARCHAR (40) ," +
                "UpdateTime       DATETIME," +
                "BAK1             VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "BAK2             VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ZhuoTaiDesc      NVARCHAR (500)  DEFAULT ('')," +
                "BAK3             VARCHAR (50)  NULL" +
            ")",

          "CREATE TABLE OrderZhuoTaiDish (" +
                "UID              VARCHAR (32)    NOT NULL UNIQUE," +
                "StoreID          INTEGER         DEFAULT (0) NOT NULL," +
                "OrderID 			VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderZhuoTaiID   VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishID           VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishName         NVARCHAR (200)  DEFAULT ('') NOT NULL," +
                "DishTypeID       VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishTypeName     VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UnitID           VARCHAR (40)    DEFAULT ('') NOT NULL," +
                "UnitName         NVARCHAR (20)   NOT NULL,"+
                "DishNum\t\t   REAL\t       DEFAULT (0) NOT NULL," +
                "DishTuiCaiNum\t\t   REAL\t\tDEFAULT (0) NOT NULL," +
                "DishZengSongNum\t\t   REAL\t\tDEFAULT (0) NOT NULL," +
                "DishNumOK        BOOLEAN         DEFAULT (0) NOT NULL," +
                "DishTZS   \t\t   REAL\t\tDEFAULT (0) NOT NULL," +
                "DishPrice        REAL           DEFAULT (0) NOT NULL," +
                "DishVIPPrice     REAL           DEFAULT (0) NOT NULL," +
                "DishWebPrice     REAL           DEFAULT (0) NOT NULL," +
                "DishZuoFaMoney   REAL           DEFAULT (0) NOT NULL," +
                "DishTotalMoney   REAL           DEFAULT (0) NOT NULL," +
                "DishZheKouMoney  REAL           DEFAULT (0) NOT NULL," +
                "DishPaidMoney    REAL           DEFAULT (0) NOT NULL," +
                "DishCostMoney    REAL           DEFAULT (0) NOT NULL," +
                "DishTiChengMoney   REAL         DEFAULT (0) NULL,"+
                "FenTanDishPrice  REAL           DEFAULT (0) NOT NULL," +
                 "FenTanDishPaidMoney  REAL     DEFAULT (0) NOT NULL," +
                "DishStatusDesc   NVARCHAR (50)   DEFAULT ('') NOT NULL," +
                "DishStatusID     INTEGER         DEFAULT (0) NOT NULL," +
                "WaiterID         VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "WaiterName       NVARCHAR (50)   DEFAULT ('') NOT NULL," +
                "IsPackage        BOOLEAN         DEFAULT (0) NOT NULL," +
                "BatchID          INTEGER         NOT NULL," +
                "DishDisplayOrder INTEGER         DEFAULT (1) NOT NULL," +
                "ShangCaiShiJian  DATETIME        ," +
                "IsHuaCai         BOOLEAN         DEFAULT (0) NOT NULL," +
                "HuaCaiNum        VARCHAR (10)     NULL," +
                "IsTemp           BOOLEAN         DEFAULT (0) NOT NULL," +
                 "IsTeJia            BOOLEAN         DEFAULT (0) NOT NULL," +
                "ZuoFaIDs         VARCHAR (500)   DEFAULT ('') NOT NULL," +
                "ZuoFaNames       NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "KouWeiIDS        VARCHAR (500)   DEFAULT ('') NOT NULL," +
                "KouWeiNames      NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo1            NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo2            NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo3            NVARCHAR (500)   NULL," +
                "Memo4            NVARCHAR (500)   NULL," +
                "Memo5            NVARCHAR (500)   NULL," +
                "Memo6            NVARCHAR (500)   NULL," +
                "AddUser          VARCHAR (40)    DEFAULT ('') NOT NULL," +
                "AddTime          DATETIME   ," +
                "UpdateUser       VARCHAR (40) ," +
                "UpdateTime       DATETIME," +
                "SongDanUserName   NVARCHAR (40) ," +
                "SongDanTime       DATETIME,"+
                "ParentID         VARCHAR (50)      NULL," +              //父流水号 同时作 父子菜品关联标识符
                "ZheKouParam     REAL   DEFAULT (100) NOT NULL," +         // 整行的折扣比率
                "ShiTeJiaParam    VARCHAR (50)      NULL," +                    // 订单菜品特价ID
                "ActivityParam     VARCHAR (50)     NULL ,"+                    // 订单菜品活动ID
                "ActivityTimes    INTEGER  DEFAULT (0)  NOT NULL," +        // 菜品参与活动的次数
                "ActivityMode    INTEGER  DEFAULT (1)  NOT NULL,"+          // 点菜时厨显打印状态控制
                "OriginPrice      REAL DEFAULT (0) NOT NULL,"+              // 菜品原价 整行折扣均以原价作为计算基数
                "Spec             NVARCHAR(20)  NULL,"+                     // 情况描述
                "Memo7            NVARCHAR (50)   NULL," +
                "Memo8            NVARCHAR (50)   NULL" +
            ")",

           "CREATE TABLE OrderWaiMaiAddress (" +
                "UID              VARCHAR (32)  NOT NULL UNIQUE ," +
                "OrderId          VARCHAR (32)  NOT NULL," +
                "Code             VARCHAR (50)  NOT NULL," +
                "Source           INTEGER  DEFAULT (0) NOT NULL," +
                "MemberId         VARCHAR (32)  DEFAULT ('') NOT NULL," +
                "Address          NVARCHAR (150)  DEFAULT ('') NOT NULL," +
                "LinkName         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "LinkTel          VARCHAR (200)  DEFAULT ('') NOT NULL," +
                "ArriveTime       VARCHAR (25)  DEFAULT (0) NOT NULL," +
                "Sender           NVARCHAR(50)   NULL," +
                "HasSend          BOOLEAN       DEFAULT (0) NOT NULL," +
                "HasPay           BOOLEAN       DEFAULT (0) NOT NULL," +
                "HasAccept        BOOLEAN       DEFAULT (1) NOT NULL," +
                "HasRefused       BOOLEAN       DEFAULT (0) NOT NULL," +
                "Bak1             VARCHAR(500)   NULL," +
                "Bak2             VARCHAR(500)   NULL," +
                "Bak3             VARCHAR(500)   NULL," +
                "AddTime          DATETIME NOT NULL," +
                "AddUser          VARCHAR (50) NOT NULL," +
                "Bak4             VARCHAR(500)   NULL," +
                "Bak5             VARCHAR(500)   NULL," +
                "Bak6             VARCHAR(500)   NULL," +
                "Bak7             Text   NULL," +
                "Bak8             Text   NULL" +
            ")",
           "CREATE TABLE HisOrderBanCi (" +
                "UID            VARCHAR (40)  NOT NULL UNIQUE," +
                "UserID         VARCHAR (40)  DEFAULT ('') NOT NULL," +
                "UserName       NVARCHAR (20) NOT NULL," +
                "StartTime      DATETIME NOT NULL," +
                "EndTime        DATETIME NOT NULL," +
                "IfJieBan       BOOLEAN    DEFAULT (0) NOT NULL," +
                "IfJiaoZhang    BOOLEAN    DEFAULT (0) NOT NULL," +
                "IfJiuShui      BOOLEAN    DEFAULT (0) NULL," +
                "BanCiHao       VARCHAR (50) DEFAULT ('') NOT NULL," +
                "StoreID        INTEGER     DEFAULT (0) NOT NULL," +
                "JiaoZhangMoney REAL        DEFAULT (0) NOT NULL," +
                "Memo1          VARCHAR (50)  NULL," +
                "Memo2          VARCHAR (50)  NULL," +
                "AddTime        DATETIME,"+
                "AddUser        VARCHAR (40),"+
                "FanJieBanNum   INTEGER NULL);",
              "CREATE TABLE HisOrderFanJieSuan (" +
                "UID                 VARCHAR (40)   NOT NULL UNIQUE," +
                "StoreID             INTEGER        DEFAULT (0) NOT NULL," +
                "OrderID             VARCHAR (40)   DEFAULT ('') NOT NULL," +
                "OrderCode           NVARCHAR (40)  DEFAULT ('') NOT NULL," +
                "JieSuanOrderID      VARCHAR (40)   DEFAULT ('') NOT NULL," +
                "FanJieSuanMoney     REAL          NOT NULL," +
                "FanJieSuanNum       INTEGER       DEFAULT (0) NOT NULL," +
                "OrderFanJieSuanDesc NVARCHAR (100) DEFAULT ('') ," +
                "Memo1               TEXT ," +
                "Memo2               NVARCHAR (50)  ," +
                "AddUser             VARCHAR (40),"+
                "AddTime             DATETIME  ,"+
                "UpdateUser          VARCHAR (40),"+
                "UpdateTime          DATETIME " +
            ")",
           "CREATE TABLE HisOrderGuQing (" +
                "UID         VARCHAR (32)    NOT NULL UNIQUE," +
                "StoreID     INTEGER             NOT NULL," +
                "DishID      VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishNumber  DECIMAL (18, 2) DEFAULT (0) NOT NULL," +
                "GQStartTime DATETIME        NOT NULL," +
                "GQEndTime   DATETIME        NOT NULL," +
                "GQType      INTEGER             NOT NULL," +
                "CanBieID    VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "AddUser     VARCHAR (50)   ," +
                "AddTime     DATETIME  ," +
                "UpdateUser  VARCHAR (50) ," +
                "UpdateTime  DATETIME   ," +
                "Memo        VARCHAR (50)" +
            ")",
           "CREATE TABLE HisOrderInfo (" +
                "UID               VARCHAR (32)   NOT NULL UNIQUE," +
                "StoreID           INTEGER        DEFAULT (0) NOT NULL," +
                "OrderCode         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "TMLCID            VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "IsMember          BOOLEAN        DEFAULT (0) NOT NULL," +
                "IsFromWeb         BOOLEAN        DEFAULT (0) NOT NULL," +
                "PriceType         INT			DEFAULT (1) NOT NULL," +
                "TotalPeopleNum    INT			DEFAULT (1) NOT NULL," +
                "MemberID          VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "MemberName        VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "MemberLevel		 INTEGER        DEFAULT (0) NOT NULL," +
                "OrderStatus       TINYINT        DEFAULT (0) NOT NULL," +
                "PreordainTypeID   VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "PreordainID       VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "OrderYuanShiMoney REAL          DEFAULT (0) NOT NULL," +
                "OrderCostMoney    REAL          DEFAULT (0) NOT NULL," +
                "OrderShiJiMoney   REAL          DEFAULT (0) NOT NULL," +
                "OrderZheKouMoney  REAL          DEFAULT (0) NOT NULL," +
                "OrderYouMianMoney REAL		   DEFAULT (0) NOT NULL," +
                "OrderMoLingMoney  REAL		   DEFAULT (0) NOT NULL," +
                "OrderMemberMoney  REAL		   DEFAULT (0) NOT NULL," +
                "ActivityYouHuiMoney  REAL	DEFAULT (0) NULL,"+
                "FaPiaoMoney       REAL          DEFAULT (0) NOT NULL," +
                "OrderFenTanShiShouMoney  REAL  DEFAULT (0) NOT NULL," +
                "OrderDesc         NVARCHAR (500) DEFAULT ('') NOT NULL," +
                "IsMerge           BOOLEAN       DEFAULT (0) NOT NULL," +
                "MergeTag          NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "BeginTime         DATETIME       ," +
                "EndTime           DATETIME      ," +
                "FanJieSuanNum     INTEGER       DEFAULT (0) NOT NULL," +
                "SongDanNum        INTEGER       DEFAULT (0) NULL," +
                "Source            INTEGER       DEFAULT (0) NULL," +
                "AddUser           VARCHAR (50) ," +
                "AddTime           DATETIME     ," +
                "AddName           NVARCHAR (15) ," +
                "UpdateUser        VARCHAR (50)  ," +
                "UpdateTime        DATETIME    ," +
                "Memo              NVARCHAR (500) DEFAULT (''),TaiKaHao          VARCHAR (50) DEFAULT ('') ," +
                "JieSuanUserID     VARCHAR (40)   ," +
                "JieSuanUserName   NVARCHAR (50) ," +
                "JieSuanTime       DATETIME      ," +
                "LianTaiMark       VARCHAR (3)   DEFAULT ('') NOT NULL," +
                "BanCiHaoID        VARCHAR (40)  DEFAULT ('') NOT NULL," +
                "IsWaiMai          BOOLEAN       DEFAULT (0)  NULL," +
                "ManagerID         VARCHAR (50)    NULL," +
                "ManagerName       NVARCHAR (50)   NULL," +
                "IsEnterPayQueue   BOOLEAN       DEFAULT (1) NOT NULL," +
                "[BAK1]            VARCHAR(50)  NULL," +
                "[BAK2]            VARCHAR(50)  NULL," +
                "[BAK3]            VARCHAR(50)  NULL," +
                "[BAK4]            VARCHAR (50)  DEFAULT ('') NOT NULL ,"+
                "[BAK5]            TEXT  DEFAULT ('') NOT NULL," +
                "[BAK6]            VARCHAR(50)  NULL," +
                "[BAK7]            VARCHAR(50)  NULL," +
                "ReportFormat      INTEGER     DEFAULT (0) NOT NULL" +
            ")",
           "CREATE TABLE HisOrderJieSuan (" +
                "UID           VARCHAR (32)   NOT NULL UNIQUE," +
                "StoreID       INTEGER        DEFAULT (0) NOT NULL," +
                "OrderID       VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "OrderCode     NVARCHAR (50)  DEFAULT (''),"+
                "CWKMID        VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "CWKMName      NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ShouDaoMoney  REAL          DEFAULT (0) NOT NULL," +
                "ZhaoLingMoney REAL          DEFAULT (0) NOT NULL," +
                "ShiShouMoney  REAL          DEFAULT (0) NOT NULL," +
                "JieSuanType   INTEGER        DEFAULT (0) NOT NULL," +
                "JieSuanDesc   NVARCHAR (500) DEFAULT ('') NOT NULL," +
                "JieSuanOrder  INTEGER        DEFAULT (1) NOT NULL," +
                "IsValid       BOOLEAN        DEFAULT (1) NOT NULL," +
                "Related       NVARCHAR (50)   ," +
                "Memo1         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "Memo2         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "Memo3         NTEXT  DEFAULT ('') NOT NULL," +
                "Memo4         NVARCHAR (50)   ," +
                "Memo5         NVARCHAR (50)   ," +
                "AddUser       VARCHAR (40),"+
                "AddTime       DATETIME  ," +
                "UpdateUser    VARCHAR (40) ,"+
                "UpdateTime    DATETIME " +
            ")",
          "CREATE TABLE HisOrderPackageDishDetail (" +
                "UID\t\t\t\tVARCHAR (32)    NOT NULL UNIQUE ," +
                "OrderID\t          VARCHAR (40)    NOT NULL," +
                "StoreID\t\t\t  INTEGER\t\t  DEFAULT (0) NOT NULL," +
                "OrderZhuoTaiDishID VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "PackageID          VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderZhuoTaiID     VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishID             VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishName           NVARCHAR (200)  DEFAULT ('') NOT NULL," +
                "DishTypeID         VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishTypeName       VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UnitID             VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UnitName           NVARCHAR (50)   NOT NULL," +
                "DishNum            REAL DEFAULT (0) NOT NULL," +//实际出品的个数，含总菜品
                "IsSelect           BOOLEAN             DEFAULT (0) NOT NULL," +
                "DishTuiCaiNum      REAL DEFAULT (0) NOT NULL," +
                "DishZengSongNum    REAL DEFAULT (0) NOT NULL," +
                "DishNumOK          BOOLEAN    DEFAULT (1) NOT NULL," +
                "DishTZS            REAL DEFAULT (0) NOT NULL," +
                "DishPrice          REAL           DEFAULT (0) NOT NULL," +
                "DishVIPPrice       REAL           DEFAULT (0) NOT NULL," +
                "DishWebPrice       REAL           DEFAULT (0) NOT NULL," +
                "DishTotalMoney     REAL           DEFAULT (0) NOT NULL," +
                "DishZheKouMoney    REAL           DEFAULT (0) NOT NULL," +
                "DishPaidMoney      REAL           DEFAULT (0) NOT NULL," +
                "DishCostMoney      REAL           DEFAULT (0) NOT NULL," +
                "DishTiChengMoney   REAL           DEFAULT (0) NULL,"+
                "FenTanDishPrice    REAL           DEFAULT (0) NOT NULL," +
                "FenTanDishPaidMoney    REAL     DEFAULT (0) NOT NULL," +
                "DishStatusDesc     NVARCHAR (50) ," +
                "DishStatusID       INTEGER         DEFAULT (0) NOT NULL," +
                "WaiterID           VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "WaiterName         NVARCHAR (15)   DEFAULT ('') NOT NULL," +
                "DishDisplayOrder   INTEGER        DEFAULT (1) NOT NULL," +
                "ShangCaiShiJian    DATETIME  ," +
                "IfHuaCai           BOOLEAN        DEFAULT (0) NOT NULL," +
                "HuaCaiNum          VARCHAR (10)     NULL," +
                "IsTemp             BOOLEAN        DEFAULT (0) NOT NULL," +
                "IsTeJia            BOOLEAN         DEFAULT (0) NOT NULL," +
                "ZuoFaIDs           VARCHAR (500)   DEFAULT ('') NOT NULL," +
                "ZuoFaNames         NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "KouWeiIDS          VARCHAR (500)   DEFAULT ('') NOT NULL," +
                "KouWeiNames        NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo1              NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo2              NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo3              NVARCHAR (500)   NULL," +
                "Memo4              NVARCHAR (500)   NULL," +
                "Memo5              NVARCHAR (500)   NULL," +
                "Memo6              NVARCHAR (500)   NULL," +
                "AddUser            VARCHAR (40)    DEFAULT ('') NOT NULL," +
                "AddTime            DATETIME," +
                "UpdateUser         VARCHAR (40)    DEFAULT ('') NOT NULL," +
                "UpdateTime         DATETIME," +
                "SongDanUserName   NVARCHAR (40) ," +
                "SongDanTime       DATETIME,"+
                "ParentID         VARCHAR (50)     NULL,"+            //父流水号
                "TuiCaiSum         REAL             DEFAULT (0) NULL," +       //退菜总份数
                "Spec             NVARCHAR(20)  NULL"+  //多规格描述
            ")",

             //订单支付明细表
          "CREATE TABLE HisOrderPayMethod (" +
                "UID                   VARCHAR (40) NOT NULL UNIQUE," +
                "Name                  VARCHAR (20) NOT NULL," +
                "FinancialAccountsID   VARCHAR (50) NOT NULL," +
                "FinancialAccountsName VARCHAR (50) NOT NULL," +
                "IsRealPaid            BOOLEAN      NOT NULL," +
                "AddTime               DATETIME     NULL," +
                "AddUser               VARCHAR (40) NULL," +
                "UpdateTime            DATETIME     NULL," +
                "UpdateUser            VARCHAR (40) NULL" +
            ")",

            //订单退菜表
            "CREATE TABLE HisOrderTuiCaiDish (" +
                "UID                 VARCHAR (32)    NOT NULL UNIQUE," +
                "OrderID\t           VARCHAR (40)    NOT NULL," +
                "StoreID             INTEGER         DEFAULT (0) NOT NULL," +
                "OrderZhuoTaiID      VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderZhuoTaiDishID  VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "IsPackage           BOOLEAN         DEFAULT (0) NOT NULL," +
                "PackageDishDetailID VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "TuiCaiDesc          NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "DishPrice\t\t   REAL \t\tDEFAULT(0) NOT NULL," +
                "DishNum             REAL\t\t  DEFAULT (0) NOT NULL," +
                "TZSNum              REAL\t\t  DEFAULT (0) NOT NULL," +
                "AddTime             DATETIME  ," +
                "AddUser             VARCHAR (40)  " +
            ")",

            //订单赠送表
            "CREATE TABLE HisOrderZengSongDish (" +
                "UID                 VARCHAR (32)    NOT NULL UNIQUE," +
                "OrderID\t           VARCHAR (40)    NOT NULL," +
                "StoreID             INTEGER         DEFAULT (0) NOT NULL," +
                "OrderZhuoTaiID      VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderZhuoTaiDishID  VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "IsPackage           BOOLEAN         DEFAULT (0) NOT NULL," +
                "PackageDishDetailID VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "ZengSongDesc        NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "DishNum             REAL DEFAULT (0) NOT NULL," +
                "TZSNum              REAL DEFAULT (0) NOT NULL," +
                "AddTime             DATETIME  ," +
                "AddUser             VARCHAR (40) " +
            ")",

            //订单折扣表
           "CREATE TABLE HisOrderZheKou (" +
                "UID      VARCHAR (32)    NOT NULL UNIQUE," +
                "StoreID   INTEGER  DEFAULT (0) NOT NULL," +
                "OrderID        VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderCode      VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "ZKID           VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "ZKName         VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "ZKZiDingYi     REAL DEFAULT (0) NOT NULL," +
                "ZheKouType      INTEGER        DEFAULT (0) NOT NULL," +
                "AddUser     VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "AddUserName   NVARCHAR (15)  DEFAULT ('') NOT NULL," +
                "ShouQuanRenID VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "AddTime DATETIME , UpdateUser VARCHAR(50) , UpdateTime DATETIME,ZheKouSource INTEGER NOT NULL DEFAULT(1),BAK1 VARCHAR(50) NOT NULL DEFAULT(''),BAK2 VARCHAR(50) NOT NULL DEFAULT(''),AttachZheKouID VARCHAR(50) NULL DEFAULT('')" +
            ")",

           //订单餐台表
         "CREATE TABLE HisOrderZhuoTai (" +
                "UID              VARCHAR (32)  NOT NULL UNIQUE," +
                "StoreID          INTEGER       DEFAULT (0) NOT NULL," +
                "OrderID          VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ZhuoTaiID        VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ZhuoTaiName      NVARCHAR (50) DEFAULT ('') NOT NULL," +
                "ZTPeopleNum      INTEGER       DEFAULT (1) NOT NULL," +
                "ZhuoTaiDishOrder INTEGER       DEFAULT (0) NOT NULL," +
                "WaiterID         VARCHAR (50)   NULL," +
                "WaiterName       NVARCHAR (50)  NULL," +
                "Memo             NVARCHAR (50) DEFAULT ('') NOT NULL," +
                "AddUser          VARCHAR (50)  ," +
                "AddTime          DATETIME ," +
                "UpdateUser       VARCHAR (40) ," +
                "UpdateTime       DATETIME," +
                "BAK1             VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "BAK2             VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "ZhuoTaiDesc      NVARCHAR (500)  DEFAULT ('')," +
                "BAK3             VARCHAR (50)   NULL" +
            ")",

          "CREATE TABLE HisOrderZhuoTaiDish (" +
                "UID              VARCHAR (32)    NOT NULL UNIQUE," +
                "StoreID          INTEGER         DEFAULT (0) NOT NULL," +
                "OrderID 			VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "OrderZhuoTaiID   VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishID           VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishName         NVARCHAR (200)  DEFAULT ('') NOT NULL," +
                "DishTypeID       VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "DishTypeName     VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "UnitID           VARCHAR (40)    DEFAULT ('') NOT NULL," +
                "UnitName         NVARCHAR (20)   NOT NULL,"+
                "DishNum\t\t   REAL\t       DEFAULT (0) NOT NULL," +
                "DishTuiCaiNum\t\t   REAL\t\tDEFAULT (0) NOT NULL," +
                "DishZengSongNum\t\t   REAL\t\tDEFAULT (0) NOT NULL," +
                "DishNumOK        BOOLEAN         DEFAULT (0) NOT NULL," +
                "DishTZS   \t\t   REAL\t\tDEFAULT (0) NOT NULL," +
                "DishPrice        REAL           DEFAULT (0) NOT NULL," +
                "DishVIPPrice     REAL           DEFAULT (0) NOT NULL," +
                "DishWebPrice     REAL           DEFAULT (0) NOT NULL," +
                "DishZuoFaMoney   REAL           DEFAULT (0) NOT NULL," +
                "DishTotalMoney   REAL           DEFAULT (0) NOT NULL," +
                "DishZheKouMoney  REAL           DEFAULT (0) NOT NULL," +
                "DishPaidMoney    REAL           DEFAULT (0) NOT NULL," +
                "DishCostMoney    REAL           DEFAULT (0) NOT NULL," +
                "DishTiChengMoney   REAL         DEFAULT (0) NULL,"+
                "FenTanDishPrice  REAL           DEFAULT (0) NOT NULL," +
                "FenTanDishPaidMoney  REAL     DEFAULT (0) NOT NULL," +
                "DishStatusDesc   NVARCHAR (50)   DEFAULT ('') NOT NULL," +
                "DishStatusID     INTEGER         DEFAULT (0) NOT NULL," +
                "WaiterID         VARCHAR (50)    DEFAULT ('') NOT NULL," +
                "WaiterName       NVARCHAR (50)   DEFAULT ('') NOT NULL," +
                "IsPackage        BOOLEAN         DEFAULT (0) NOT NULL," +
                "BatchID          INTEGER         NOT NULL," +
                "DishDisplayOrder INTEGER         DEFAULT (1) NOT NULL," +
                "ShangCaiShiJian  DATETIME        ," +
                "IsHuaCai         BOOLEAN         DEFAULT (0) NOT NULL," +
                "HuaCaiNum        VARCHAR (10)     NULL," +
                "IsTemp           BOOLEAN         DEFAULT (0) NOT NULL," +
                "IsTeJia            BOOLEAN         DEFAULT (0) NOT NULL," +
                "ZuoFaIDs         VARCHAR (500)   DEFAULT ('') NOT NULL," +
                "ZuoFaNames       NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "KouWeiIDS        VARCHAR (500)   DEFAULT ('') NOT NULL," +
                "KouWeiNames      NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo1            NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo2            NVARCHAR (500)  DEFAULT ('') NOT NULL," +
                "Memo3            NVARCHAR (500)   NULL," +
                "Memo4            NVARCHAR (500)   NULL," +
                "Memo5              NVARCHAR (500)   NULL," +
                "Memo6              NVARCHAR (500)   NULL," +
                "AddUser          VARCHAR (40)    DEFAULT ('') NOT NULL," +
                "AddTime          DATETIME   ," +
                "UpdateUser       VARCHAR (40) ," +
                "UpdateTime       DATETIME," +
                "SongDanUserName   NVARCHAR (40) ," +
                "SongDanTime       DATETIME,"+
                "ParentID         VARCHAR (50)      NULL," +              //父流水号 同时作 父子菜品关联标识符
                "ZheKouParam     REAL   DEFAULT (100) NOT NULL," +         // 整行的折扣比率
                "ShiTeJiaParam    VARCHAR (50)      NULL," +                    // 订单菜品特价ID
                "ActivityParam     VARCHAR (50)     NULL ,"+                    // 订单菜品活动ID
                "ActivityTimes    INTEGER  DEFAULT (0)  NOT NULL," +        // 菜品参与活动的次数
                "ActivityMode    INTEGER  DEFAULT (1)  NOT NULL,"+          // 点菜时厨显打印状态控制
                "OriginPrice      REAL DEFAULT (0) NOT NULL,"+              // 菜品原价 整行折扣均以原价作为计算基数
                "Spec             NVARCHAR(20)  NULL,"+                     // 情况描述
                "Memo7            NVARCHAR (50)   NULL," +
                "Memo8            NVARCHAR (50)   NULL" +
            ")",

           "CREATE TABLE HisOrderWaiMaiAddress (" +
                "UID              VARCHAR (32)  NOT NULL UNIQUE ," +
                "OrderId          VARCHAR (32)  NOT NULL," +
                "Code             VARCHAR (50)  NOT NULL," +
                "Source           INTEGER  DEFAULT (0) NOT NULL," +
                "MemberId         VARCHAR (32)  DEFAULT ('') NOT NULL," +
                "Address          NVARCHAR (150)  DEFAULT ('') NOT NULL," +
                "LinkName         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "LinkTel          VARCHAR (200)  DEFAULT ('') NOT NULL," +
                "ArriveTime       VARCHAR (25)  DEFAULT (0) NOT NULL," +
                "Sender           NVARCHAR(50)   NULL," +
                "HasSend          BOOLEAN       DEFAULT (0) NOT NULL," +
                "HasPay           BOOLEAN       DEFAULT (0) NOT NULL," +
                "HasAccept        BOOLEAN       DEFAULT (1) NOT NULL," +
                "HasRefused       BOOLEAN       DEFAULT (0) NOT NULL," +
                "Bak1             VARCHAR(500)   NULL," +
                "Bak2             VARCHAR(500)   NULL," +
                "Bak3             VARCHAR(500)   NULL," +
                "AddTime          DATETIME NOT NULL," +
                "AddUser          VARCHAR (50) NOT NULL," +
                "Bak4             VARCHAR(500)   NULL," +
                "Bak5             VARCHAR(500)   NULL," +
                "Bak6             VARCHAR(500)   NULL," +
                "Bak7             Text   NULL," +
                "Bak8             Text   NULL" +
            ")",
         "CREATE TABLE UploadedDataTmp(" +
                 "UID              VARCHAR (32)  NOT NULL UNIQUE," +
               "Client           NVARCHAR (50) DEFAULT ('') NOT NULL" +
             ")",
            "CREATE TABLE UploadedData (" +
              "UID              VARCHAR (32)  NOT NULL UNIQUE," +
              "AddTime          DATETIME   NOT NULL" +
                ")",
             "CREATE TABLE SysGroupUser (" +
                "UID              VARCHAR (50)  NOT NULL UNIQUE," +
                "GroupID          INTEGER  NOT NULL," +
                "StoreID          INTEGER  NOT NULL," +
                "UserID           NVARCHAR (50)  NOT NULL," +
                "TrueName         NVARCHAR (50)  NOT NULL," +
                "Password         VARCHAR (1024)  NOT NULL," +
                "CurrentToken     VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "AllStore         BOOLEAN  DEFAULT ((1)) NOT NULL," +
                "StoreList        VARCHAR (1024)  DEFAULT ('') NOT NULL," +
                "MACBind          VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "Telephone        VARCHAR (20)   NOT NULL," +
                "QQ               VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "WXID             VARCHAR (100)  DEFAULT ('') NOT NULL," +
                "ShouQuanCode     VARCHAR(50)  DEFAULT ('') NOT NULL," +
                "CheckCode        INTEGER  DEFAULT (0) NOT NULL," +
                "LastCheckTime    DATETIME  NOT NULL," +
                "IsManager        BOOLEAN  DEFAULT (0) NOT NULL," +
                "PasswordBak      VARCHAR (50)   NOT NULL," +
                "IsEnable         BOOLEAN  DEFAULT (1) NOT NULL," +
                "YouMian          REAL     DEFAULT (100) NOT NULL," +
                "AddTime          DATETIME   NOT NULL," +
                "AddUser          VARCHAR (40)  NOT NULL," +
                "UpdateTime       DATETIME   NOT NULL," +
                "UpdateUser       VARCHAR (40)  NOT NULL," +
                "OtherAccountType VARCHAR(50) NOT NULL DEFAULT('')," +
                "OtherUserName    VARCHAR(50) NOT NULL DEFAULT('')," +
                "OtherPassWord    VARCHAR(1024) NOT NULL DEFAULT('')," +
                "IsGuestManager   BOOLEAN  DEFAULT (1) NOT NULL," +
                "YouMianBiLi      INTEGER  DEFAULT (100) NULL,"+
                "ZheKouBiLi      INTEGER  DEFAULT (100) NULL"	+		
            ")",
           "CREATE TABLE SysRight (" +
                "RightID         INTEGER NOT NULL," +
                "RightName       NVARCHAR(10) NOT NULL," +
                "RightType       INTEGER NOT NULL," +
                "PageName        VARCHAR(250) NOT NULL," +
                "ClassName       VARCHAR(250) NOT NULL," +
                "Sort            INTEGER NOT NULL DEFAULT (0)" +
             ")",
            "CREATE TABLE SysStoreInfo (" +
                "UID              INTEGER  NOT NULL UNIQUE," +
                "GroupID          INTEGER  DEFAULT (0) NOT NULL," +
                "StoreName        NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "Province         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "City             NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "RegionID         VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "Address          NVARCHAR (100) NOT NULL," +
                "PostCode         CHAR (6)       DEFAULT ('') NOT NULL," +
                "ContactName      NVARCHAR (10)  DEFAULT ('') NOT NULL," +
                "Telephone        VARCHAR (12)   DEFAULT ('') NOT NULL," +
                "BankType         INTEGER        NOT NULL," +
                "BankAccountName  NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "BankAccount      NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "IsSingleStore    BIT            DEFAULT ((1)) NOT NULL," +
               "WeiXinID\t\t    VARCHAR(50)    DEFAULT ('') NOT NULL, " +
                "AddTime          DATETIME       DEFAULT (getdate()) NOT NULL," +
                "AddUser          VARCHAR (50)   NOT NULL," +
                "UpdateTime       DATETIME       DEFAULT (getdate()) NOT NULL," +
                "UpdateUser       VARCHAR (40)   NOT NULL,"+
                "CaiPuUID         VARCHAR(40) NULL, "+
                "CaiPuName        NVARCHAR(40) NULL,"+
                "BrandUID         VARCHAR(40) NULL, "+
                "BrandName        NVARCHAR(40) NULL, "+
                "StoreType        INTEGER NOT NULL DEFAULT 0," +
                "DistributionCenterID INTEGER NULL, "+
                "JingDu           NVARCHAR(50) NULL, "+
                "WeiDu            NVARCHAR(50) NULL, "+
                "ImgUrl           NVARCHAR(150) NULL,"+
                "IfShowInWeixin   BOOLEAN  DEFAULT(0) NOT NULL" +
            ")",
            "CREATE TABLE SysGroupInfo (" +
                "UID             INTEGER NOT NULL UNIQUE," +
                "GroupName       NVARCHAR (50)  NOT NULL," +
                "Province        NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "City            NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "RegionID        VARCHAR (50)   DEFAULT ('') NOT NULL," +
                "Address         NVARCHAR (100) NOT NULL," +
                "PostCode        CHAR (6)       DEFAULT ('') NOT NULL," +
                "ContactName     NVARCHAR (10)  DEFAULT ('') NOT NULL," +
                "Telephone       VARCHAR (12)   DEFAULT ('') NOT NULL," +
                "BankType        INTEGER        NOT NULL," +
                "BankAccountName  NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "BankAccount     NVARCHAR (50)   DEFAULT ('') NOT NULL," +
                "IsSingleStore   BIT             DEFAULT (1) NOT NULL," +
                "AddTime         DATETIME       DEFAULT (getdate()) NOT NULL," +
                "AddUser         VARCHAR (50)   NOT NULL," +
                "UpdateTime      DATETIME       DEFAULT (getdate()) NOT NULL," +
                "UpdateUser      VARCHAR (40)   NOT NULL," +
                 "AppId           VARCHAR(50) NULL, "	+
                 "AppSecret       VARCHAR(50) NULL,"		+
                 "MchId           VARCHAR(50) NULL,"			+
                 "AboutUs         NTEXT NULL," +
                 "WXId            VARCHAR (20)   NULL,"	+
                 "WelImageUrl     NTEXT  NULL"	+
             ")",
            "CREATE TABLE PrintHistory (" +
                 "UID             VARCHAR (50)  NOT NULL UNIQUE," +
                 "PrinterID       VARCHAR (50)  NOT NULL," +
                 "PrinterName     NVARCHAR (50)  NOT NULL," +
                 "PrintContent    NTEXT  NOT NULL," +
                 "LastPrinter     VARCHAR (50)  NOT NULL," +
                 "LastPrinterName  NVARCHAR (50)  NOT NULL," +
                "PrintStatus     INTEGER  NOT NULL,"	+//状态
                "Client          NVARCHAR (50)  NOT NULL,"+//客户端
                "AddTime         DATETIME   NOT NULL," +
                "UpdateTime      DATETIME   NOT NULL" +
            ")",
            "CREATE TABLE DailyBalanceRecord("+
                "UID             VARCHAR(32) NOT NULL UNIQUE,"+
                "StoreID         INTEGER NOT NULL,"+
                "SettleDate      VARCHAR(25) NOT NULL,"+        //日结日期 2015-08-05
                "Status          INTEGER NOT NULL,"+           //状态：0已提交 1复核通过 2复核不通过 3财务审核通过 4财务审核不通过 5日结完成
                "SettleTime      DATETIME NOT NULL,"+          //提交日结请求时间
                "SettleUserID    VARCHAR(32) NOT NULL,"+       //提交日结请求的用户UID
                "SettleUserName  NVARCHAR(50) NOT NULL,"+      //提交日结请求的用户名称
                "BAK1            VARCHAR(50) NOT NULL,"+
                "BAK2            VARCHAR(50) NOT NULL,"+
                "AddTime         DATETIME NOT NULL,"+
                "UpdateTime      DATETIME NOT NULL"+
            ")",
            "CREATE TABLE LoginInfo("+
                "UID             VARCHAR(32) NOT NULL UNIQUE,"+
                "UserID          VARCHAR(32) NOT NULL,"+
                "LoginTime       DATETIME    NOT NULL,"+
                "LogoutTime      DATETIME    NOT NULL,"+
                "Status          INTEGER    NOT NULL,"+
                "Site            NVARCHAR(100) NOT NULL,"+
                "Memo            VARCHAR(50) NOT NULL,"+
                "AddTime         DATETIME    NOT NULL,"+
                "UpdateTime      DATETIME    NOT NULL"+
            ")",
            "CREATE TABLE LocalParams(" +
                "UID             VARCHAR(50) NOT NULL UNIQUE,"+
                "Name            VARCHAR(50) NOT NULL,"+
                "Value           VARCHAR(50) NOT NULL,"+
                "Memo            VARCHAR(50) NOT NULL,"+
                "AddTime         DATETIME    NOT NULL,"+
                "UpdateTime      DATETIME    NOT NULL"+
            ")",
            "CREATE TABLE HisPreordain(" +
                  "UID varchar(40) NOT NULL UNIQUE," +
                  "GroupID INTEGER NOT NULL," +
                  "StoreID INTEGER NOT NULL," +
                   "MemberUID varchar(40) NULL," +//会员编号
                  "MemberName nvarchar(50) NULL," +
                  "Sex tinyint NULL," +                                 //0-女 1-男 2-未知
                   "IsMember BOOLEAN  NULL," +
                   "Contact nvarchar(20) NULL,"+                        //联系人
                  "Tel1 varchar(20) NULL," +                            //固定电话
                  "Tel2 varchar(20) NULL," +                            //手机
                  "PeopleNum INTEGER NULL," +                           //人数
                  "Status INTEGER NULL," +                              //预订状态 0、预订未开台  1、预订过期 2、预订已开台
                  "Memo1 nvarchar(1000) NULL," +                        //备注类型
                  "Memo2 nvarchar(1000) NULL," +                        //接待员
                  "Memo3 nvarchar(1000) NULL," +                        //预留字段
                  "ZhuoTaiUIDs varchar(2000) NULL," +                   //预留台位
                  "ZhuoTaiNames nvarchar(2000) NULL," +                 //台位名称
                  "AddTime datetime NULL," +
                  "AddUser varchar(40) NULL," +
                  "UpdateTime datetime NULL," +
                  "UpdateUser varchar(40) NULL," +
                  "CanBieUID varchar(40) NULL," +
                  "PreordainDate datetime NULL," +
                  "PhoneCallRecordUID varchar(40) NULL," +
                  "ManagerUID varchar(40) DEFAULT ('') NOT NULL," +
                  "ManagerName nvarchar(40)  DEFAULT ('') NOT NULL," +
                  "MemberLevel INTEGER DEFAULT (0) NOT NULL," +
                   "ArriveTime datetime NULL," +
                  "PreordainType varchar(20) NULL,"+
                  "PreordainCode varchar(50) NULL,"+
                   "IsNewMember BOOLEAN NULL,"+
                   "Source INTEGER NULL,"+
                   "PreordainDishIsConfirm BOOLEAN NULL"+
              ")",
             "CREATE TABLE HisPreordainBanquet(" +
                  "UID varchar(50) NOT NULL," +
                  "GroupID INTEGER NOT NULL," +
                  "StoreID INTEGER NOT NULL," +
                  "PreOrdainUID varchar(50) NOT NULL," +//预订记录UID  历史预订记录里面使用
                  "EmployerName varchar(50) NULL," +//雇主姓名
                  "EmployerPhone varchar(20) NULL," +//雇主联系方式
                  "EmployerName1 varchar(50) NULL," +
                  "EmployerPhone1 varchar(20) NULL," +
                  "ZTNum INTEGER NULL," +//占定桌数
                  "ZTNumBeiXuan INTEGER NULL," +
                  "BanquetUID varchar(50) NULL," +//宴会表类型
                  "AddUser VARCHAR (50)  NOT NULL," +
                  "AddTime datetime NOT NULL,"+
                  "UpdateUser VARCHAR (50)  NOT NULL," +
                  "UpdateTime datetime NOT NULL" +
              ")",
            "CREATE TABLE PhoneCallRecord("+   //预订来电记录
                  "UID varchar(40) NOT NULL UNIQUE ,"+
                  "GroupID INTEGER NOT NULL,"+
                  "StoreID INTEGER NOT NULL,"+
                  "Phone varchar(20) NOT NULL,"+             //来电电话
                  "AddUser nvarchar(40) NULL,"+              //添加用户 默认是系统账号  如果改动记录 会改动为关联的用户名称
                  "UpdateTime datetime NULL,"+               //改动时间
                  "status INTEGER NULL,"+                    //（0 预订有效 1 作废）
                  "Contact nvarchar(40) NULL,"+
                  "CallTime datetime NULL,"+                 //来电时间
                  "CRMMemberUID varchar(50) NULL,"+
                  "UpdateUser VARCHAR(50) NULL,"+
                  "Sex INTEGER NULL,"+
                  "IsOnline BOOLEAN NULL"+
              ")",
            "CREATE TABLE PreorderDish("+
                  "UID  varchar(50) NOT NULL UNIQUE ,"+
                  "PreorderID  varchar(50) NOT NULL,"+
                  "DishID  varchar(50) NOT NULL,"+
                  "DishName nvarchar(200) NOT NULL,"+
                  "DishNum REAL NOT NULL,"+
                  "UnitID varchar(32) NOT NULL,"+
                  "UnitName nvarchar(16) NOT NULL,"+
                  "ZuoFaIDs varchar(500) NOT NULL,"+
                  "ZuoFaNames nvarchar(500) NOT NULL,"+
                  "KouWeiIDs varchar(500) NOT NULL,"+
                  "KouWeiNames varchar(500) NOT NULL,"+
                  "IsPackage BOOLEAN NOT NULL,"+
                  "IsTemp BOOLEAN NOT NULL,"+
                  "DishPrice REAL NOT NULL,"+
                  "DishTotalMoney REAL NOT NULL,"+
                  "DishZuoFaMoney REAL NOT NULL,"+
                  "DishStatusDesc nvarchar(50) NOT NULL DEFAULT(''),"+
                  "AddUser varchar(50) NOT NULL,"+
                  "AddTime datetime NOT NULL,"+
                  "Memo1 varchar(50) NOT NULL,"+
                  "Memo2 varchar(50) NOT NULL,"+
                  "Memo3 varchar(50) NOT NULL,"+
                  "PeiLiaoNames nvarchar(500)  NULL," +
                 "ParentID varchar(50)  NULL,"+
                 "GroupID INTEGER NULL," +
                 "StoreID INTEGER NULL"+
            ")",
             "CREATE TABLE PreorderPackageDish("+ //套菜备份细情记录
                  "UID varchar(50) NOT NULL UNIQUE,"+
                  "PreorderID varchar(50) NOT NULL,"+                              //预订记录ID
                  "PreorderDishID varchar(50) NOT NULL,"+                          //预订菜品记录ID
                  "PackageID varchar(50) NOT NULL,"+                               //套菜编号
                  "DishID varchar(50) NOT NULL,"+                                  //菜品编号
                  "DishName nvarchar(200) NOT NULL,"+                              //菜品名称
                  "DishNum REAL NOT NULL,"+                                        //数量
                  "UnitID varchar(32) NOT NULL,"+                                  //单位ID
                  "UnitName nvarchar(16) NOT NULL,"+                               //单位名称
                  "IsSelect BOOLEAN NOT NULL,"+                                    //是否可选
                  "ZuoFaIDs varchar(500) NOT NULL,"+                               // 口味编号
                  "ZuoFaNames varchar(500) NOT NULL,"+                             //  口味名称
                  "KouWeiIDs varchar(500) NOT NULL,"+
                  "KouWeiNames varchar(500) NOT NULL,"+
                  "IsTemp BOOLEAN NOT NULL,"+                                      //是否临时菜
                  "DishPrice REAL NOT NULL,"+
                  "DishTotalMoney REAL NOT NULL,"+
                  "DishStatusDesc nvarchar(50) NOT NULL DEFAULT(''),"+
                  "AddUser varchar(50) NOT NULL,"+
                  "AddTime datetime NOT NULL,"+
                  "Memo1 varchar(50) NOT NULL,"+
                  "Memo2 varchar(50) NOT NULL,"+
                  "Memo3 varchar(50) NOT NULL,"+
                  "BasePackageDishUID  varchar(50) NULL," +
                   "GroupID INTEGER NULL," +
                 "StoreID INTEGER NULL"+
              ")",
             "CREATE TABLE PreordainDishTmp("+           //未确认的预订记录表
                  "UID  VARCHAR(50) NOT NULL UNIQUE,"+
                  "GroupID INTEGER NOT NULL,"+
                  "StoreID INTEGER NOT NULL,"+
                  "MemberID varchar(50) NOT NULL,"+                     //会员主键
                  "PreordainUID varchar(50) NOT NULL,"+  
                  "PreorderDishUID varchar(50) NOT NULL,"+
                  "DishID varchar(50) NOT NULL,"+
                  "DishName nvarchar(200) NOT NULL,"+                  
                  "DishNum REAL NOT NULL,"+
                  "UnitID varchar(50) NOT NULL,"+
                  "UnitName varchar(50) NOT NULL,"+
                  "Status INTEGER NOT NULL,"+                           //0、未确认 1、已确认
                  "AddUser varchar(50) NOT NULL,"+
                  "AddTime DATETIME    NOT NULL"+            
            ")",
            "CREATE TABLE WuXianLSH(" +
                "UID             VARCHAR(50) NOT NULL UNIQUE,"+
                "Value           VARCHAR(100) NOT NULL,"+
                "Memo            VARCHAR(50) NOT NULL,"+
                "AddTime         DATETIME    NOT NULL"+
             ")",
             "CREATE TABLE SysUnit(" +
                  "UID VARCHAR(32) UNIQUE NOT NULL," +
                  "UnitName VARCHAR(16) NOT NULL," +
                  "AddTime DATETIME NOT NULL," +
                  "AddUser VARCHAR(32) NOT NULL," +
                  "UpdateTime DATETIME NOT NULL," +
                  "UpdateUser VARCHAR(32) NOT NULL," +
                  "Memo VARCHAR(64) NOT NULL" +
                  ")",
                "CREATE TABLE SysMedias(" +
                           "UID varchar(40) NOT NULL UNIQUE," +
                           "StoreID int NOT NULL Default(0)," +
                           "GroupID int NOT NULL Default(0)," +
                           "ParentID varchar(40) NOT NULL," +
                           "IsDefault bit NOT NULL," +
                           "AddTime datetime NOT NULL," +
                           "AddUser varchar(40) NOT NULL," +
                           "FilePath varchar(255) NOT NULL," +
                           "MimeType varchar(50) NOT NULL," +
                           "FileName varchar(255) NOT NULL," +
                           "Memo TEXT NULL" +
             ")",
          "CREATE TABLE BaseZheKouCWKM(" +
                "UID varchar(50) NOT NULL UNIQUE," +
                "StoreID int NOT NULL," +
                "GroupID int NOT NULL," +
                "CWKMID varchar(50) NOT NULL," +
                "ZheKouID varchar(50) NOT NULL," +
                "AddUser varchar(40) NOT NULL," +
                "AddTime datetime NOT NULL," +
                "UpdateUser varchar(50) NOT NULL," +
                "UpdateTime datetime NOT NULL" +
            ")",
        "CREATE TABLE HisRefusedWaiMaiOrder (" +
                "UID              VARCHAR (32)  NOT NULL UNIQUE ," +
                "OrderId          VARCHAR (32)  NOT NULL," +
                "Code             VARCHAR (50)  NOT NULL," +
                "Source           INTEGER  DEFAULT (0) NOT NULL," +
                "MemberId         VARCHAR (32)  DEFAULT ('') NOT NULL," +
                "OrderShiJiMoney  REAL  NOT NULL,"+
                "Address          NVARCHAR (150)  DEFAULT ('') NOT NULL," +
                "LinkName         NVARCHAR (50)  DEFAULT ('') NOT NULL," +
                "LinkTel          VARCHAR (200)  DEFAULT ('') NOT NULL," +
                "ArriveTime       VARCHAR (25)  DEFAULT (0) NOT NULL," +
                "Sender           NVARCHAR(50)   NULL," +
                "HasSend          BOOLEAN       DEFAULT (0) NOT NULL," +
                "HasPay           BOOLEAN       DEFAULT (0) NOT NULL," +
                "HasAccept        BOOLEAN       DEFAULT (1) NOT NULL," +
                "HasRefused       BOOLEAN       DEFAULT (0) NOT NULL," +
                "Bak1             VARCHAR(500)   NULL," +
                "Bak2             VARCHAR(500)   NULL," +
                "Bak3             VARCHAR(500)   NULL," +
                "AddTime          DATETIME NOT NULL," +
                "AddUser          VARCHAR (50) NOT NULL," +
                "OrderDetail      text         NOT NULL," +
                "Bak4             VARCHAR(500)   NULL," +
                "Bak5             VARCHAR(500)   NULL," +
                "Bak6             VARCHAR(500)   NULL," +
                "Bak7             Text   NULL," +
                "Bak8             Text   NULL" +
            ")",

        "CREATE TABLE BaseDishCuXiao("+          //菜品促销表（目前适用于收银模块）
                "UID VARCHAR(50) NOT NULL UNIQUE," +     //主键
                "StoreID INTEGER NOT NULL," +     //门店ID
                "GroupID INTEGER NOT NULL," +     //集团ID
                "CuXiaoName VARCHAR(50) NOT NULL," +  //活动名称
                "StartDate datetime  NOT NULL," +   //开始日期
                "EndDate datetime  NOT NULL," +   //结束日期
                "Weeks VARCHAR(50) NOT NULL," +   //星期
                "CanBieIds VARCHAR(200) NOT NULL," +  //餐别
                "IsEnable BOOLEAN  NOT NULL," +       //是否启用
                "AddUser VARCHAR(50) NOT NULL,"+
                "AddTime datetime  NOT NULL,"+
                "UpdateUser VARCHAR(50) NOT NULL,"+
                "UpdateTime datetime  NOT NULL," +
                "MaxCount INTEGER NOT NULL DEFAULT(0)," +
                "ActivityShare INTEGER NOT NULL DEFAULT(1)"+   // 0、不参与其他优惠活动 1、参与其他优惠活动

            ")",
          "CREATE TABLE BaseDishCuXiaoDetail(" +      //菜品促销表明细表（目前适用于收银模块）
                "UID VARCHAR(50) NOT NULL UNIQUE," +       //主键
                "StoreID INTEGER NOT NULL," +       //门店ID
                "GroupID INTEGER NOT NULL," +       //集团ID
                "CuXiaoUID VARCHAR(50) NOT NULL," + //菜品促销表UID
                "DishID VARCHAR(50) NOT NULL," +    //菜品ID
                "Price REAL NOT NULL,"+             //促销价格
                "AddUser VARCHAR(50) NOT NULL,"+
                "AddTime datetime  NOT NULL,"+
                "UpdateUser VARCHAR(50) NOT NULL,"+
                "UpdateTime datetime  NOT NULL" +
            ")",
            "CREATE TABLE BaseWaiMaiManage (" +
                "UID              VARCHAR (32)  NOT NULL UNIQUE ," +
                "PlatCode         INTEGER NOT NULL," +
                "PlatName         VARCHAR (50)  DEFAULT ('') NOT NULL," +
                "PlatState        INTEGER NOT NULL," +
                "StoreID          INTEGER NOT NULL," +
                "Parameters       text        NOT NULL ,"+
                "AddTime          VARCHAR (50) NOT NULL," +
                "AddUser          VARCHAR (50) NOT NULL" +
            ")",
            "CREATE TABLE BaseWeiXinDishType(" +
                 "UID varchar(40) UNIQUE NOT NULL," +
                  "GroupID INTEGER  NOT NULL," +
                  "StoreID INTEGER NOT NULL," +
                  "DishTypeUID varchar(40) NOT NULL," +
                  "WebName NVARCHAR(20) NOT NULL," +
                  "IsEnable BOOLEAN NOT NULL," +
                   "AddTime datetime NOT NULL," +
                  "AddUser VARCHAR(40) NOT NULL," +
                  "UpdateTime datetime NOT NULL," +
                  "UpadteUser VARCHAR(40) NOT NULL," +
                  "Sort INTEGER NULL"+
            ")",
             "CREATE TABLE BaseWeiXinDish(" +
                  "UID VARCHAR(40) NOT NULL UNIQUE," +
                  "GroupID INTEGER NOT NULL," +
                  "StoreID INTEGER NOT NULL," +
                  "DishUID varchar(40) NOT NULL," +
                  "IsEnable BOOLEAN NOT NULL," +
                  "AddTime datetime NOT NULL," +
                  "AddUser VARCHAR(40) NOT NULL," +
                  "UpdateTime datetime NOT NULL," +
                  "UpadteUser varchar(40) NOT NULL," +
                  "IsTuiJian BOOLEAN NOT NULL," +
                  "Sort INTEGER NOT NULL," +
                  "IsWaiMai INTEGER NOT NULL," +
                  "Mealfee REAL NOT NULL," +
                  "MealfeeUnit INTEGER NOT NULL," +
                 "RelateDishUID varchar(50) NOT NULL," +
                  "RelatePSFDishUID varchar(50) NOT NULL," +
                  "SalesCount REAL NULL," +
                  "TongJiDate datetime NULL," +
                  "Bak1 varchar(250) NULL,"+
                  "Bak2 varchar(250) NULL,"+
                  "Bak3 varchar(250) NULL,"+
                  "IFIsOnlyShow INTEGER  NULL DEFAULT(0),"+
                  "Memo1 TEXT NULL,"+
                  "Memo2 TEXT NULL,"+
                  "Memo3 TEXT NULL,"+
                  "Memo4 TEXT NULL,"+
                  "Memo5 TEXT NULL"+
              ")",
            "CREATE TABLE BaseFeiShiShouFenTan(" +
                "UID VARCHAR(32) NOT NULL UNIQUE, "+
                "StoreID INT NOT NULL," +
                "CaipinTypeIds TEXT NOT NULL,"+
                "CaipinIds Text NOT NULL,"+
                "AddUser VARCHAR(32) NOT NULL, "+
                "AddTime DATETIME NOT NULL, "+
                "UpdateUser VARCHAR(32) NOT NULL, "+
                "UpdateTime DATETIME NOT NULL" +
            ")",
            "CREATE TABLE BaseActivityDetail(" +
                "UID varchar(32) NOT NULL UNIQUE," +
                "ActivityID varchar(32) NOT NULL," +
                "ActivityDishID1 varchar(32) NOT NULL," +
                "ActivityDishID2 text NOT NULL," +
                "ActivityNum1 int  NOT NULL," +
                "ActivityNum2 int NOT NULL," +
                "ActivityZheKou decimal(4, 2) NOT NULL," +
                "StoreID int NOT NULL," +
                "AddUser varchar(32) NOT NULL," +
                "AddTime datetime NOT NULL," +
                "UpdateUser varchar(32) NOT NULL," +
                "UpdateTime datetime NOT NULL," +
                "TimeType INTEGER NULL,"+  //0、时间段 1、日期段 2、当前优惠活动有效日期段
                "StartTime datetime  NULL," +
                "EndTime datetime  NULL," +
                "EffectDay INTEGER NULL," +
                "LaterDay INTEGER NULL,"+
                "BAK1 varchar(50) NULL,"+
                "BAK2 varchar(50) NULL,"+
                "BAK3 varchar(50) NULL,"+
                "ZongBuUID varchar(50) NULL " +
            ")",
            "CREATE TABLE BaseActivity(" +
                "UID varchar(32) NOT NULL UNIQUE," +
                "ActivityName varchar(50) NOT NULL," +
                "ActivityType INTEGER NOT NULL," +            //0、商品 1、缺货
                "IsOverLay BOOLEAN NOT NULL,"+               //是否可叠加
                "IsZheKou BOOLEAN NOT NULL," +               //是否优惠优惠活动
                "IsEnable BOOLEAN NOT NULL," +
                "StoreID int NOT NULL," +
                "AddUser varchar(32) NOT NULL," +
                "AddTime datetime NOT NULL," +
                "UpdateUser varchar(32) NOT NULL," +
                "UpdateTime datetime NOT NULL," +
                "StartTime datetime  NULL," +
               "EndTime datetime  NULL," +
               "IsLongTerm BOOLEAN NULL DEFAULT(1)," +         //长期优惠是固定优惠开始时间和结束时间
               "DishTypeIDs text NULL," +
                "DishIDs text NULL,"+
               "CanBieIDs varchar(200) NULL," +
               "Weeks varchar(50) NULL,"+
                "ActivityPrice REAL NULL ,"+       //固定金额优惠折扣价
                "ActivitySubtractPrice REAL NULL,"+                //满减优惠
                "ActivitySubtractMaxPrice REAL NULL,"+            //满减优惠 减免最大值
                "ZongBuUID varchar(50) NULL ,"+
                "MaxCount INTEGER NOT NULL DEFAULT(0)," +
                "ActivityShare INTEGER NOT NULL DEFAULT(1)," +
                "OptionalCount INTEGER NOT NULL DEFAULT (0)"+      // 可选时菜品种类数量  0则不限制菜品数量，但是必须大于活动对应菜品中可选的菜品种类数。
            ")",
            "CREATE TABLE ActivityQuanList("+  //券活动的券明细
                  "UID varchar(50) NOT NULL,"+      //主键
                  "GroupID INTEGER NOT NULL,"+      //集团ID
                  "StoreID INTEGER NOT NULL,"+      //门店ID
                  "OrderID varchar(50) NOT NULL,"+  //订单ID
                  "ActivityID varchar(50) NOT NULL,"+//活动ID
                  "ActivityName varchar(50) NOT NULL,"+//活动名称
                  "MemberID varchar(50) NOT NULL,"+ //会员ID
                  "QuanID varchar(50) NOT NULL,"+   //券ID
                  "Num INTEGER NOT NULL,"+          //总数量
                  "Status INTEGER NOT NULL,"+       //状态（0确定使用 1取消使用）
                  "StartTime datetime NOT NULL,"+   //券有效期开始时间
                  "EndTime datetime NOT NULL,"+     //券有效期结束时间
                  "AddTime datetime NOT NULL,"+     //添加时间
                  "AddUser NVARCHAR(50) NOT NULL,"+ //添加人
                  "UpdateTime datetime NOT NULL,"+  //修改时间
                  "UpdateUser NVARCHAR(50) NOT NULL"+ //修改人
            ")",
            "CREATE TABLE DishItemBg("+
                "UID varchar(50) NOT NULL UNIQUE,"+
                "ItemID varchar(50) NOT NULL,"+
                "Mode int NOT NULL,"+           //模式，九个点，居中纵横拉伸，横向纵向拉伸，纵向平铺，横向平铺
                "ForeColor varchar(10) NOT NULL,"+
                "BgColor varchar(10) NOT NULL,"+
                "BmpPath varchar(100) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
           "CREATE TABLE HandlingWeiXinOrder("+
                "UID varchar(32) NOT NULL UNIQUE,"+
                "StoreID int NOT NULL,"+
                "OrderID varchar(32) NOT NULL,"+
                "OrderCode NVARCHAR (50) NOT NULL,"+
                "TotalPeopleNum int NOT NULL,"+        //人数
                "Status int NOT NULL,"+                //0、已下单 1、已确认订单 2、已加菜 3、已撤单
                "ZhuoTaiID varchar(32) NOT NULL,"+
                "ZhuoTaiName nvarchar(50) NOT NULL,"+
                "OrderMoney REAL NOT NULL,"+
                "MemberID varchar(32) NOT NULL,"+
                "MemberName nvarchar(50) NOT NULL,"+
                "OrderDetail TEXT NOT NULL,"+          //订单菜品Json
                "AddTime datetime NOT NULL,"+
                "AddUser varchar(32) NOT NULL,"+
                "UpdateTime datetime NOT NULL,"+
                "UpdateUser varchar(32) NOT NULL"+
             ")",
            "CREATE TABLE WaiMaiDishMap("+
                 "UID varchar(50) NOT NULL,"+       //主键
                 "GroupID int NOT NULL,"+           //集团ID
                 "StoreID int NOT NULL,"+             //门店ID
                 "DishID1 varchar(50) NOT NULL,"+     //菜品1ID
                 "DishID2 varchar(50) NOT NULL,"+     //菜品2ID
                 "DishID3 varchar(50) NOT NULL,"+ //菜品3ID 饿了么平台
                 "DishID4 varchar(50) NOT NULL,"+ //菜品4ID 美团外卖平台
                 "DishID5 varchar(50) NOT NULL,"+ //菜品5ID
                 "Bak1 varchar(50) NOT NULL,"+    //备用字段1
                 "Bak2 varchar(50) NOT NULL,"+  //备用字段2
                 "Bak3 varchar(50) NOT NULL,"+   //备用字段3
                 "AddTime datetime NOT NULL,"+   //添加时间
                 "AddUser varchar(50) NOT NULL,"+ //添加用户ID
                 "UpdateTime datetime NOT NULL,"+ //修改时间
                 "UpdateUser varchar(50) NOT NULL"+ //修改用户ID
             ")",
            //实时微信预订单
             "CREATE TABLE HandlingWeiXinPreordainOrder("+
                  "UID varchar(50) NOT NULL UNIQUE,"+
                  "GroupID int NOT NULL,"+
                  "StoreID int NOT NULL,"+
                  "ReserveUID varchar(50)  NULL,"+
                  "MemberID varchar(50)    NULL,"+
                  "MemberName varchar(50)    NULL,"+
                  "MemberTel varchar(50)    NULL,"+
                  "PeoPleCount int  NULL,"+
                  "ZhuoTaiCount int  NULL,"+
                  "ReserveTime datetime  NULL,"+
                  "Price REAL  NULL,"+
                  "Status int  NULL,"+
                  "DealStatus int  NULL,"+
                  "Remark nvarchar(200)    NULL,"+
                  "HisPreordainUID varchar(50)    NULL,"+
                  "CanBieUID varchar(50)    NULL,"+
                  "CanBieName varchar(200)    NULL,"+
                  "StartTime datetime  NULL,"+
                  "EndTime datetime  NULL,"+
                  "IsEnable BOOLEAN  NULL,"+
                  "AddTime datetime   NULL,"+
                  "AddUser varchar(50)   NULL,"+
                  "UpdateTime datetime   NULL,"+
                  "UpdateUser varchar(50)   NULL,"+
                "ZTUID text NULL,"+
                "ZTName text NULL,"+
                "Reason nvarchar(200) NULL, "+
                  "bak1 varchar(200)    NULL,"+
                  "bak2 varchar(100)    NULL,"+
                  "bak3 varchar(100)   NULL"+
             ")",
             "CREATE TABLE SysWelcome("+
                  "UID varchar(50) NOT NULL,"+
                  "StoreID int NOT NULL,"+
                  "GroupID int NOT NULL,"+
                  "Welcome varchar(500) NOT NULL,"+
                  "KeyWord varchar(50) NOT NULL,"+
                  "Memo varchar(50) NOT NULL,"+
                  "AddUser varchar(50) NOT NULL,"+
                  "AddTime datetime NOT NULL,"+
                  "UpdateUser varchar(50) NOT NULL,"+
                  "UpdateTime datetime NOT NULL, "+
              "CenterUID varchar(50) NOT NULL"+
             ")",
             "CREATE TABLE TransferDishRecord("+   //转菜记录表
                          "UID varchar(50) NOT NULL,"+
                          "StoreID INTEGER NOT NULL,"+
                          "SourceOrderID VARCHAR (50)  NOT NULL,"+
                          "TargetOrderID VARCHAR (50)  NOT NULL,"+
                          "SourceZhuoTaiName Text NOT NULL,"+
                          "TargetZhuoTaiName Text NOT NULL,"+
                          "SourceOrderZhuoTaiDishID VARCHAR (50)  NOT NULL,"+
                          "TargetOrderZhuoTaiDishID VARCHAR (50)  NOT NULL,"+
                          "UnitName VARCHAR (50) DEFAULT ('')  NOT NULL,"+
                          "DishName VARCHAR (200)  NOT NULL,"+
                          "DishNum REAL   NOT NULL,"+
                          "Type INTEGER NULL DEFAULT (0),"+
                          "SourceZhuoTaiID Text NULL ,"+
                          "TargetZhuoTaiID Text  NULL ,"+
                          "AddUser VARCHAR (50)  NOT NULL,"+
                          "AddTime datetime NOT NULL"+
                           ")",
             "CREATE TABLE JiaoHaoRecord("+      //叫号记录表
                          "UID varchar(50) NOT NULL,"+
                          "StoreID INTEGER NOT NULL,"+
                          "OrderID VARCHAR (50)  NOT NULL,"+
                          "ZTName VARCHAR (50)   NOT NULL,"+
                          "OrderZhuoTaiDishUID VARCHAR (50)   NULL,"+
                          "DishName VARCHAR (200)    NOT NULL,"+
                          "IsCallNumber INTEGER   DEFAULT (0)  NULL,"+
                          "Count  INTEGER  DEFAULT (0)  NOT NULL,"+
                          "Memo VARCHAR (50)   NOT NULL,"+
                          "AddUser VARCHAR (50)  NOT NULL,"+
                          "AddTime datetime NOT NULL,"+
                          "UpdateUser VARCHAR (50)  NOT NULL,"+
                          "UpdateTime datetime NOT NULL"+
                           ")",
             "CREATE TABLE MachineJiaoHaoRecord("+      //机器叫号记录表
                          "UID varchar(50) NOT NULL,"+
                          "StoreID INTEGER NOT NULL,"+
                          "JiaoHaoRecordUID VARCHAR (50)  NOT NULL,"+
                          "MachineID VARCHAR (50) NOT  NULL,"+
                          "ZhuoTaiName VARCHAR (50)   NOT NULL,"+
                          "DishName VARCHAR (200)   NOT NULL,"+
                          "Memo VARCHAR (50)   NOT NULL,"+
                          "AddUser VARCHAR (50)  NOT NULL,"+
                          "AddTime datetime NOT NULL,"+
                          "UpdateUser VARCHAR (50)  NOT NULL,"+
                          "UpdateTime datetime NOT NULL"+
                           ")",
             "CREATE TABLE ContractManagement("+      //签单单位管理
                                  "UID varchar(50) NOT NULL,"+
                                 "GroupID INTEGER NOT NULL,"+
                                 "StoreID INTEGER NOT NULL,"+
                                  "Name VARCHAR (200)  NOT NULL,"+
                                 "SeqID INTEGER NOT NULL,"+
                                  "Sign VARCHAR (50) NOT  NULL,"+
                                  "IsEnable BOOLEAN   NOT NULL,"+
                                  "Remark VARCHAR (200)   NOT NULL,"+
                                  "AddUser VARCHAR (50)  NOT NULL,"+
                                  "AddTime datetime NOT NULL,"+
                                  "UpdateUser VARCHAR (50)  NOT NULL,"+
                                  "UpdateTime datetime NOT NULL"+
                                   ")",
             "CREATE TABLE BanquetManagement("+      //宴会派订单管理表
                                  "UID varchar(50) NOT NULL,"+
                                 "GroupID INTEGER NOT NULL,"+
                                 "StoreID INTEGER NOT NULL,"+
                                  "Name VARCHAR (200)  NOT NULL,"+
                                  "SeqID INTEGER NOT NULL,"+
                                  "IsEnable BOOLEAN   NOT NULL,"+
                                  "Remark VARCHAR (200)   NOT NULL,"+
                                  "AddUser VARCHAR (50)  NOT NULL,"+
                                  "AddTime datetime NOT NULL,"+
                                  "UpdateUser VARCHAR (50)  NOT NULL,"+
                                  "UpdateTime datetime NOT NULL"+
                                  ")",
             "CREATE TABLE PrintHistoryCount("+       //打印历史统计
                                 "UID varchar(50) NOT NULL,"+
                                 "GroupID INTEGER NOT NULL,"+
                                 "StoreID INTEGER NOT NULL,"+
                                 "DanJuType INTEGER NOT NULL,"+//单据类型：0、账单 1、结账单 2、换单 3、折扣单 4、转菜单 
                                "OrderID VARCHAR (50)  NOT NULL,"+
                                 "ZhuoTaiID VARCHAR (50)  NOT NULL,"+
                                 "StartTime datetime NULL,"+
                                 "EndTime datetime NULL,"+
                                    "BanCiID VARCHAR (50)  NULL,"+
                                  "Count INTEGER NOT NULL,"+
                                  "AddTime datetime NOT NULL,"+
                                  "AddUser VARCHAR (50)  NOT NULL,"+
                                  "UpdateTime datetime NOT NULL,"+
                                  "UpdateUser VARCHAR (50)  NOT NULL"+
                                   ")",
             "CREATE TABLE OrderInfoForKouBei("+           //口碑的订单信息存储 目前就订单CODE、门店、添加时间
                                "UID varchar(50) NOT NULL UNIQUE,"+
                                 "StoreID INTEGER NOT NULL,"+
                                 "OrderCode VARCHAR (50)  NOT NULL,"+
                                 "AddUser VARCHAR (50)  NOT NULL,"+
                                  "AddTime datetime NOT NULL"+
                                     ")",
             "CREATE TABLE AbnormalSettlement("+        //异常订单结算
                                  "UID varchar(32) NOT NULL UNIQUE,"+
                                  "StoreID Integer NOT NULL,"+
                                  "CwkmID varchar(32) NOT NULL,"+       //财务科目ID
                                  "PayMoney decimal(10, 2) NOT NULL,"+       //支付金额
                                  "RelatedOrderID varchar(32) NOT NULL,"+    //关联二维码支付订单ID
                                  "PayMark varchar(50) NOT NULL,"+           //财务科目支付标志
                                  "Memo1 text NOT NULL,"+                    //扩展数据
                                  "Memo2 text NOT NULL,"+
                                  "Memo3 text NOT NULL,"+
                                  "Status integer NOT NULL,"+                //单据状态：0待结算 1订单已支付 2退款中 3退款完成 4退款失败
                                  "AddTime datetime NOT NULL,"+
                                  "AddUser varchar(32) NOT NULL,"+
                                  "UpdateTime datetime NOT NULL,"+
                                  "UpdateUser varchar(32) NOT NULL"+
                                  ")",
             "CREATE TABLE SysBiaoQian("+       //标签信息
                                 "UID varchar(50) NOT NULL,"+
                                 "BiaoQianName NVARCHAR(50) NOT NULL," +         //标签名称
                                 "PaperType VARCHAR (50)  NULL," +               //纸张类型
                                 "DisplayOrder INTEGER  NULL," +                 //排序
                                 "IsEnable BOOLEAN   NOT NULL," +                //是否启用
                                  "AddUser VARCHAR (50)   NULL,"+                 //添加人
                                  "AddTime datetime  NULL"+                       //添加时间
                                  ")",
              "CREATE TABLE SysBiaoQianDetail("+      //标签的明细表 具体展示的字段
                                 "UID varchar(50) NOT NULL,"+
                                 "BiaoQianUID VARCHAR(50)  NOT NULL," +          //标签主键
                                 "X INTEGER NOT NULL," +                         //X坐标
                                 "Y INTEGER NOT NULL," +                         //Y坐标
                                 "FontSize INTEGER NOT NULL," +                  //字体大小
                                 "Bold INTEGER NOT NULL," +                      //字体粗细
                                  "Width INTEGER NOT NULL,"+                     //宽度
                                 "FiledName VARCHAR(100)  NOT NULL," +          //获取数据字段的名称 
                                 "LineNum INTEGER  NULL," +                      //换行数
                                 "ShowTitle BOOLEAN   NOT NULL," +               //显示表头信息
                                 "ShowTitleName varchar(50)  NULL,"+             //显示表头名称
                                 "dateFormat varchar(50)  NULL,"+               //日期格式化的格式样式
                                 "Font varchar(50)  NULL,"+                       //字体
                                 "IsEnable BOOLEAN   NOT NULL," +                //是否启用
                                  "AddUser VARCHAR (50)   NULL,"+                 //添加人
                                  "AddTime datetime  NULL"+                       //添加时间
                                  ")",
          "CREATE TABLE OrderShouQuanRecords("+    //订单授权记录表
              "UID VARCHAR(32) NOT NULL UNIQUE,"+     //主键
              "StoreID Integer NOT NULL," +           //门店ID
              "OrderID varchar(32) NOT NULL,"+        //订单ID
              "OrderCode varchar(50) NOT NULL,"+      //订单编码
              "ShouQuanRight varchar(32) NOT NULL,"+  //授权权限ID
              "ShouQuanContent varchar(50) NOT NULL,"+//授权内容
              "ShouQuanUserID varchar(32) NOT NULL,"+ //授权人ID
              "ShouQuanUserName NVARCHAR(50) NOT NULL,"+ //授权人姓名
              "Memo1 varchar(50) NOT NULL,"+          //备注字段
              "Memo2 varchar(50) NOT NULL,"+
              "AddUser varchar(32) NOT NULL,"+        //添加人
              "AddUserName NVARCHAR(50) NOT NULL,"+   //添加人名称
              "AddTime datetime NOT NULL "+         //添加时间
            ")",
          "CREATE TABLE HisOrderShouQuanRecords("+      //历史订单授权记录表
              "UID VARCHAR(32) NOT NULL UNIQUE,"+     //主键
              "StoreID Integer NOT NULL," +           //门店ID
              "OrderID varchar(32) NOT NULL,"+        //订单ID
              "OrderCode varchar(50) NOT NULL,"+      //订单编码
              "ShouQuanRight varchar(32) NOT NULL,"+  //授权权限ID
              "ShouQuanContent varchar(50) NOT NULL,"+//授权内容
              "ShouQuanUserID varchar(32) NOT NULL,"+ //授权人ID
              "ShouQuanUserName NVARCHAR(50) NOT NULL,"+ //授权人姓名
              "Memo1 varchar(50) NOT NULL,"+          //备注字段
              "Memo2 varchar(50) NOT NULL,"+
              "AddUser varchar(32) NOT NULL,"+        //添加人
              "AddUserName NVARCHAR(50) NOT NULL,"+   //添加人名称
              "AddTime datetime NOT NULL "+         //添加时间
            ")",
        "CREATE TABLE KouBeiOrder("+                //口碑订单信息
              "UID varchar(32) NOT NULL UNIQUE,"+     //口碑的唯一主键
              "OrderCode varchar(50) NOT NULL,"+      //订单编码
              "StoreID Integer NOT NULL," +           //门店ID
              "BusinessType varchar(32) NOT NULL,"+   //业务场景
              "DinnerType varchar(32) NOT NULL,"+   //点菜方式
              "OrderStyle varchar(32) NOT NULL,"+   //订单号生成方式
              "PayStyle varchar(32) NOT NULL,"+     //是否行动付款
              "Channel varchar(32) NOT NULL,"+      //渠道
              "PeopleNum INTEGER NOT NULL,"+          //就餐人数
              "TakeStyle varchar(32) NOT NULL,"+    //外带方式
              "TakeNo varchar(64) NOT NULL,"+       //取餐号
              "BillAmount REAL  NOT NULL,"+           //消费总金额
              "ReceiptAmount REAL NOT NULL,"+         //账单总金额
              "TradeAmount REAL  NOT NULL,"+          //订单总金额
              "PayAmount REAL NOT NULL,"+             //收银实收金额
              "ServiceAmount REAL NOT NULL,"+         //服务费
              "PackingAmount REAL NOT NULL,"+         //打包费
              "OtherAmount REAL NOT NULL,"+           //其他费
              "TableTime datetime NOT NULL,"+         //订草单时间
              "OrderTime datetime NOT NULL,"+         //下订单时间
              "UserMobile varchar(11) NOT NULL,"+     //消费者手机号
              "Memo varchar(1024) NOT NULL,"+         //备注信息
              "DishDetail text NOT NULL,"+            //菜品明细
              "MemberFlag BOOLEAN NOT NULL,"+         //是否是会员点餐
              "PayChannels text NOT NULL,"+           //支付方式
              "ExtInfo text NOT NULL,"+               //扩展信息
              "ActionRemark varchar(128) NOT NULL,"+  //类型备注
              "OrderState varchar(25) NOT NULL,"+     //订单状态
              "PayState varchar(25) NOT NULL,"+       //支付状态
              "NeedSupplement BOOLEAN NOT NULL,"+     //是否需要补录
              "RelatedOrderID varchar(50) NOT NULL,"+ //对应本地订单ID
              "Bak1 varchar(500) NOT NULL,"+          //备用
              "Bak2 varchar(500) NOT NULL,"+
              "AddUser varchar(32) NOT NULL,"+        //添加人
              "AddTime datetime NOT NULL,"+
              "UpdateUser varchar (32) NOT NULL,"+
              "UpdateTime datetime NOT NULL"+
            ")",
         "CREATE TABLE KouBeiAfterPayOrders("+      //支付宝口碑无点单支付存储
             "UID varchar(50) NOT NULL UNIQUE,"+
             "KouBeiOrderID varchar(50) NOT NULL,"+ //订单ID（口碑对应订单ID）
             "BatchNo varchar(50) NOT NULL,"+       //订单编码
             "RelatedOrderID varchar(50) NOT NULL,"+
             "OrderZhuoTaiID varchar(50) NOT NULL," +
             "BizProduct varchar(30) NOT NULL,"+    //业务产品
             "BusinessType varchar(30) NOT NULL,"+  //业务场景
             "DinnerType varchar (30) NOT NULL,"+   //点菜方式
             "PayStyle varchar(30) NOT NULL,"+      //支付方式
             "OrderStyle varchar(30) NOT NULL,"+    //订单生成模式
             "TableNo varchar(50) NOT NULL,"+       //桌号
             "Detail text NOT NULL,"+               //菜品详情
             "PeopleNum int NOT NULL,"+             //就餐人数
             "TotalAmount REAL NOT NULL,"+    	    //订单总金额
             "UserID varchar(30) NOT NULL,"+      //会员支付宝ID
             "ReceiptTimeout datetime NOT NULL,"+   //商家应收款到账的最长等待时间
             "OrderTime datetime NOT NULL,"+        //下订单时间
             "Memo1 varchar(500) NOT NULL,"+        //支付渠道：针对聚合码支付，此处为具体的支付渠道
             "Memo2 varchar(500) NOT NULL,"+        //口碑订单的备注信息
             "Memo3 varchar(500) NOT NULL,"+        //优惠信息
             "AddTime datetime NOT NULL,"+
             "AddUser varchar(30) NOT NULL,"+
             "UpdateTime datetime NOT NULL,"+
             "UpdateUser varchar(30) NOT NULL,"+
             "OrderStatus integer NOT NULL"+
         ")",
              "CREATE TABLE BaseKouBeiDish("+         //口碑点菜菜品和本地菜品对应表
                "UID varchar(40) NOT NULL,"+           //主键
                "GroupID Integer NOT NULL,"+          //集团ID
                "StoreID Integer NOT NULL,"+          //门店ID
                "CmmDishUID varchar(40) NOT NULL,"+   //本地菜品UID
                "KouBeiDishUID varchar(40) NOT NULL," +//口碑菜品UID
                "PID varchar(40) NOT NULL,"+ 
                "CmmDishName nvarchar(50) NOT NULL,"+ //本地菜品名称
                "KouBeiDishName nvarchar(50) NOT NULL,"+//口碑菜品名称
                "Bak1 varchar(500)  NULL,"+
                "Bak2 varchar(500)  NULL,"+
                "Bak3 varchar(500)  NULL,"+
                "Bak4 varchar(500)  NULL,"+
                "Bak5 varchar(500)  NULL,"+
                "Bak6 varchar(500)  NULL,"+
                "Bak7 varchar(500)  NULL,"+
                "Bak8 varchar(500)  NULL,"+
                "Bak9 varchar(500)  NULL" +
            ")",
               "CREATE TABLE BaseKouBeiDishPeiLiao("+  //口碑套餐配对表
                "UID varchar(40) NOT NULL,"+            //主键
                "GroupID Integer NOT NULL,"+           //集团ID
                "StoreID Integer NOT NULL,"+           //门店ID
                "CmmDishUID varchar(40) NOT NULL,"+    //本地菜品ID
                "KouBeiDishUID varchar(40) NOT NULL,"+ //口碑菜品ID
                "CmmDishName nvarchar(50) NOT NULL,"+  //本地菜品名称
                "KouBeiDishName nvarchar(50) NOT NULL,"+//口碑菜品名称
                "Bak1 varchar(500)  NULL,"+
                "Bak2 varchar(500)  NULL,"+
                "Bak3 varchar(500)  NULL,"+
                "Bak4 varchar(500)  NULL,"+
                "Bak5 varchar(500)  NULL"+
             ")",
       #region 传菜相关

            "CREATE TABLE CCTemplate("+                        //传菜模板
                "UID varchar(50) NOT NULL,"+
                "StoreID Integer NOT NULL," +
                "Name NVARCHAR(50) NOT NULL,"+
                "DisplayOrder Integer NOT NULL,"+
                "IsEnable BOOLEAN NOT NULL,"+
                "AddUser varchar(50) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(50) NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
            "CREATE TABLE CCTemplateDetail("+                   //传菜模板详情
                "UID varchar(50) NOT NULL,"+
                "StoreID Integer NOT NULL," +
                "CCTemplateUID varchar(50) NOT NULL,"+          //传菜模板
                "DishTypeID varchar(50) NOT NULL," +
                "DishTypeName varchar(50) NOT NULL," +
                "DishID varchar(50) NOT NULL," +
                "DishName NVARCHAR(200) NOT NULL," +
                "DishNum REAL\tDEFAULT (0) NOT NULL,"+
                "UnitID varchar(50) NOT NULL," +
                "UnitName NVARCHAR(50) NOT NULL," +
                "DishSignNum REAL\tDEFAULT (0) NOT NULL,"+      //上菜数
                "SignType varchar(50) NOT NULL," +              //上菜标识 1.快上 2.慢上
                "IsEnable BOOLEAN NOT NULL,"+
                "AddUser varchar(50) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(50) NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
           "CREATE TABLE CCOrderDish("+                     //传菜订单信息
                "UID varchar(50) NOT NULL," +
                "StoreID Integer NOT NULL," +
                "Type varchar(50) NOT NULL,"+               //模板传菜记录类型：传菜0、加菜1、便捷修改传菜 2、扫描订单菜品生成的传菜记录-3
                "CCTemplateUID varchar(50) NOT NULL,"+
                "CCTemplateDetailUID varchar(50) NOT NULL,"+
                "BatchCode varchar(50) NOT NULL,"+//批次号
                "OperateDate datetime NOT NULL,"+            //传菜时间
                "DishTypeID varchar(50) NOT NULL," +
                "DishTypeName NVARCHAR(50) NOT NULL,"+
                "DishID varchar(50) NOT NULL,"+
                "DishName NVARCHAR(200) NOT NULL,"+
                "DishNum REAL DEFAULT (0) NOT NULL,"+    //数量
                "DishNumOK REAL DEFAULT (0) NOT NULL,"+
                "UnitID varchar(50) NOT NULL,"+
                "UnitName NVARCHAR(50) NOT NULL,"+
                 "DishSignNum REAL\tDEFAULT (0) NOT NULL,"+
                "SignType varchar(50) NOT NULL,"+    //上菜标识：1、快上 2、慢 上
                "IsEnable BOOLEAN NOT NULL,"+
                "AddUser varchar(50) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(50) NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
             "CREATE TABLE CCReplenishRecord("+              //传菜补货记录表
                 "UID varchar(50) NOT NULL,"+
                 "StoreID Integer NOT NULL," +
                 "BatchCode varchar(50) NOT NULL,"+         //批次号
                 "OperateDate datetime NOT NULL,"+          //补货时间
                 "DishTypeID varchar(50) NOT NULL," +
                 "DishTypeName varchar(50) NOT NULL," +
                 "DishID varchar(50) NOT NULL," +
                 "DishName NVARCHAR(200) NOT NULL," +
                 "DishNum REAL\tDEFAULT (0) NOT NULL," +
                 "UnitID varchar(50) NOT NULL," +
                 "UnitName NVARCHAR(50) NOT NULL," +
                 "DishSignNum REAL\tDEFAULT (0) NOT NULL," +    //上菜数
                 "SignType varchar(50) NOT NULL,"+              //上菜标识1.快上 2.慢上
                 "IsBuHuo BOOLEAN NOT NULL,"+                   //1 请求补货 0正常出菜
                 "IsEnable BOOLEAN NOT NULL,"+
                 "AddUser varchar(50) NOT NULL,"+
                 "AddTime datetime NOT NULL,"+
                 "UpdateUser varchar(50) NOT NULL,"+
                 "UpdateTime datetime NOT NULL"+
             ")",
              "CREATE TABLE CCCheckDish("+                 //传菜盘点信息
                 "UID varchar(50) NOT NULL,"+
                 "StoreID Integer NOT NULL," +
                 "CheckDate datetime NOT NULL,"+             //盘点日期
                 "IsEnable BOOLEAN NOT NULL,"+               //盘点开始 true 盘点结束false
                 "IsJiaoZhang BOOLEAN NOT NULL,"+            //是否交账
                 "IsValid BOOLEAN NOT NULL,"+                //盘点作废
                 "IsSoldOut BOOLEAN NOT NULL,"+              //是否售罄
                 "AddUser varchar(50) NOT NULL,"+
                 "AddTime datetime NOT NULL,"+
                 "UpdateUser varchar(50) NOT NULL,"+
                 "UpdateTime datetime NOT NULL"+
             ")",
              "CREATE TABLE CCCheckDishDetail("+
                 "UID varchar(50) NOT NULL,"+
                 "StoreID Integer NOT NULL," +
                 "CCCheckDishID varchar(50) NOT NULL,"+      //传菜盘点UID
                  "DishTypeID varchar(50) NOT NULL," +
                  "DishTypeName varchar(50) NOT NULL," +
                 "DishID varchar(50) NOT NULL," +
                  "DishName NVARCHAR(200) NOT NULL," +
                  "DishNum REAL\tDEFAULT (0) NOT NULL," +
                 "DishNumOk REAL\tDEFAULT (0) NOT NULL," +
                  "UnitID varchar(50) NOT NULL," +
                  "UnitName NVARCHAR(50) NOT NULL," +
                  "DishSignNum REAL\tDEFAULT (0) NOT NULL," +   //上菜数
                  "SignType varchar(50) NOT NULL,"+             //上菜标识 1.快上 2.慢上
                 "IsCheck BOOLEAN NOT NULL,"+                   //是否核对
                  "IsEnable BOOLEAN NOT NULL,"+
                  "AddUser varchar(50) NOT NULL,"+
                  "AddTime datetime NOT NULL,"+
                  "UpdateUser varchar(50) NOT NULL,"+
                  "UpdateTime datetime NOT NULL"+
             ")",
       #endregion
            //飞马外卖
            "CREATE TABLE FeiMaOrder("+
                "UID varchar(32) NOT NULL UNIQUE,"+       //飞马系统中的订单ID
                "OrderCode varchar(50) NOT NULL,"+        //订单编码（飞马端生成）
                "ThirdOrderCode varchar(50) NULL,"+       //对方平台订单ID
                "StoreID Integer NULL,"+                  //门店ID
                "StoreName varchar(50) NULL,"+            //门店名称
                "ActualPayAmount Integer NULL,"+          //客户实付金额 单位分
                "OriginalAmount Integer NULL,"+           //订单原始总金额
                "DiscountAmount Integer NULL,"+           //优惠金额
                "BarCounter varchar(50) NULL,"+           //吧台编号（取餐处编号）
                "NeedInvoice Integer NULL,"+              //是否需要发票  0不需要 1需要
                "OrderClient Integer NULL,"+              //下单渠道 10-微信小程序  20-微信公众号  30-百度  40-API
                "Note varchar(500) NULL,"+                //订单备注
                "OrderStatus Integer NULL,"+              //订单状态
                "OrderType Integer NULL,"+                //订单类型 10即时订单  20预约订单
                "PayChannel varchar (20) NULL,"+          //支付渠道  1支付宝  2微信  3支付宝小程序
                "PayChannelName varchar(20) NULL,"+       //支付渠道名称  1支付宝  2微信  3支付宝小程序
                "PayStatus Integer NULL,"+                //支付状态  1支付成功  -1超时未支付  2已退款  10未支付
                "PayType Integer NULL,"+                  //支付方式 1预支付  2 后支付
                "PayTime datetime NULL,"+                 //支付时间
                "PosCode varchar(50) NULL,"+              //取餐机编号
                "Operator varchar(50) NULL,"+             //操作员
                "UserId varchar(50) NULL,"+               //下单人ID
                "UserName varchar(30) NULL,"+             //下单人昵称
                "OrderItemList text NULL,"+               //订单明细（Json数组形式）
                "PickUpGoodsNo varchar(10) NULL,"+        //取货码
                "CreateTime datetime NULL,"+              //下单时间
                "AcceptTime datetime NULL,"+              //商户接单时间
                "PickUpTime datetime NULL,"+              //取餐时间
                "DeliveryTime datetime NULL,"+            //配送时间
                "EstimateDeliveryCompleteTime datetime  NULL,"+   //预计送达时间
                "ActualArrivalTime datetime NULL,"+           //实际送达时间
                "ReceiveTime datetime  NULL,"+                //交易成功时间
                "ExpectTime datetime  NULL,"+                 //取餐预约时间
                "Longitude varchar(10) NULL,"+            //经度
                "Latitude varchar(10) NULL,"+             //纬度
                "DeliverFee REAL NULL,"+                  //配送总费用
                "PackageFee REAL NULL,"+                  //打包费
                "Mobile varchar(20) NULL,"+               //下单人手机号
                "CancelType Integer NULL,"+               //退单类型
                "CancelStatus Integer NULL,"+             //取消状态
                "CancelReason varchar(1000) NULL"+        //取消原因
            ")",
            //押金
            "CREATE TABLE BaseDeposit("+
                "UID varchar(50) NOT NULL,"+              //ID
                "Name varchar(50) NOT NULL,"+             //押金名称
                "StoreID Integer  NOT NULL,"+             //门店
                "GroupID Integer NOT NULL,"+          //集团ID
                "IsEnable BOOLEAN NOT NULL,"+             //是否启用
                "DepositType Integer NOT NULL,"+        //押金类型
                "DepositPrice REAL NOT NULL,"+          //押金金额
                "BAK1 varchar(50) NOT NULL,"+             //备注1
                "BAK2 varchar(50) NOT NULL,"+             //备注2
                "AddUser varchar(32) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(32) NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
            "CREATE TABLE BaseDepositDetail("+       //押金详情表
                "UID varchar(50) NOT NULL,"+         //ID
                "DepositUID varchar(50) NOT NULL,"+  //押金类表UID
                "StoreID Integer NOT NULL,"+         //门店ID
                "GroupID Integer NOT NULL,"+         //集团ID
                "WeekID varchar(50) NOT NULL,"+      //星期集合
                "CanBieID varchar(50) NOT NULL,"+    //餐别集合
                "DishTypeID varchar(50) NOT NULL,"+  //菜品类型集合
                "BAK1 varchar(50) NOT NULL,"+       //备注1
                "BAK2 varchar(50) NOT NULL,"+       //备注2
                "AddUser varchar(32) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(32) NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
             "CREATE TABLE BaseDepositLadder("+                   //押金阶梯表
                "UID varchar(50) NOT NULL,"+                      //ID
                "DepositUID varchar(50) NOT NULL,"+               //押金类表UID
                "StoreID Integer NOT NULL,"+                      //门店ID
                "GroupID Integer NOT NULL,"+                      //集团ID
                "MinPeople Integer NOT NULL,"+                    //阶梯最小值
                "MaxPeople Integer NOT NULL,"+                    //阶梯最大值
                "DepositPrice REAL NOT NULL,"+                    //押金金额
                "Sort Integer NOT NULL,"+                           //梯度序号
                "BAK1 varchar (50) NOT NULL,"+                    //备注1
                "BAK2 varchar (50) NOT NULL,"+                    //备注2
                "AddUser varchar(32) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(32) NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
            "CREATE TABLE StoreDeposit("+                         //门店订单押金使用流水表
                "UID varchar(32) NOT NULL UNIQUE,"+
                "StoreID Integer NOT NULL,"+                      //门店ID
                "GroupID Integer NOT NULL,"+                      //集团ID
                "OrderID varchar(50) NOT NULL,"+                  //订单ID
                "OrderCode nvarchar(50) NOT NULL,"+               //订单编码
                "DepositID varchar(50) NOT NULL,"+                //押金Id
                "PayMoney REAL NOT NULL,"+                        //支付金额
                "SettlementMark text  NULL,"+                     //支付标识
                "CWKMUID varchar(32) NOT NULL,"+                  //支付ID
                "CWKMName varchar(32) NOT NULL,"+                 //支付名称
                "BackMoney REAL NOT NULL,"+                       //退押金金额
                "ZhuoTai text NOT NULL,"+                         //餐台
                "AddUser varchar(40) NOT NULL,"+
                "AddTime datetime  NOT NULL,"+
                "UpdateUser varchar(40) NOT NULL,"+
                "UpdateTime datetime  NOT NULL"+
            ")",
            "CREATE TABLE StoreDepositBackIdea("+                 //门店订单押金退剩余押金账目表
                "UID varchar(32) NOT NULL UNIQUE,"+               //ID
                "StoreID Integer NOT NULL,"+                      //门店ID
                "DepositUID varchar(32) NOT NULL,"+               //门店订单押金使用流水表ID
                "BackMoney REAL NOT NULL,"+                       //剩余退押金金额
                "BackType Integer NOT NULL,"+                     //剩余押金退方式  0手动  1自动
                "AddUser varchar(40) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(40) NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
           "CREATE TABLE StoreDepositInfo("+                     //客户显示押金信息表
                "UID varchar(32) NOT NULL UNIQUE,"+               //ID
                "OrderID varchar(50) NOT NULL,"+                  //订单ID
                "PayMoney REAL NOT NULL,"+                        //收取金额
                "AddTime datetime NOT NULL,"+
                "AddUser varchar(50) NOT NULL,"+
                "BAK1 varchar(50) NULL,"+                         //备用1
                "BAK2 varchar(50) NULL,"+                         //备用2
                "BAK3 varchar(50) NULL"+                          //备用3
             ")",
            "CREATE TABLE RequestQueue("+                         //呼叫队列通用表（请求队列）
                "UID varchar(32) NOT NULL," +                     //主键
                "AddUser varchar(50) NOT NULL,"+                  //添加人
                "AddTime datetime NOT NULL,"+                     //请求时间
                "StoreID Integer NOT NULL," +                     //门店ID
                "GroupID Integer NOT NULL," +                     //集团ID
                "InterfaceAddress text NOT NULL,"+                //请求地址
                "InterfaceType varchar(10) NOT NULL,"+            //POST请求、GET请求
                "ContentType varchar(100) NULL," +               //Content-Type参数
                "Params text NULL,"+                               //请求参数
                "IsCalled BOOLEAN DEFAULT (0) NOT NULL,"+         //是否已经请求过了 false表示尚未请求过
                "LastCallTime datetime NULL,"+                    //最后一次发送请求时间
                "IsSuccess BOOLEAN DEFAULT (0) NOT NULL,"+        //请求是否成功 false表示失败  true表示成功
                "ReturnValue text NULL,"+                          //接口返回值
                "ErrorInfo text NULL,"+                            //接口请求失败记录报错信息  如果发送成功  则本字段为空
                "ErrorCount Integer DEFAULT (0) NOT NULL,"+       //报错次数
                "BAK1 varchar(50) NULL,"+
                "BAK2 varchar(500) NULL,"+   //备用字段 记录发送内容信息 ID + 发送请求的方式
                "BAK3 varchar(1000) NULL"+
            ")",
            "CREATE TABLE SysTableState(" +                       //台位状态表
                "UID varchar(50) NOT NULL,"+                      //台位排版UID
                "TableID varchar(50) NOT NULL,"+                     //台位ID
                "IsLock BOOLEAN NOT NULL,"+                       //是否锁台
                "IsSettlement BOOLEAN NOT NULL,"+                 //是否结算
                "TableState Integer NOT NULL,"+                   //状态：1点菜 2用餐完毕 3已通知买单 4买单支付完毕 5台位释放
                "TongzhiDan NVARCHAR(50) NOT NULL,"+              //通知单号
                "StoreID Integer NOT NULL," +                     //门店ID
                "Memo1 varchar(50) NOT NULL,"+                    //备用1
                "Memo2 varchar(50) NOT NULL,"+                    //备用2
                "AddTime datetime NOT NULL,"+
                "AddUser varchar(50) NOT NULL,"+
                "UpdateTime datetime NOT NULL,"+
                "UpdateUser varchar(50) NOT NULL"+
            ")",
            "CREATE TABLE MobilePartRefundRecord("+               //手机部分退单申请表
                "UID varchar(32) NOT NULL,"+                      //ID
                "OrderKey varchar(50) NULL," +                  //退还金额的订单
                "SettlementMark text NOT NULL,"+                  //退款标识 第三方前置后置支付的流水ID
                "PayType Integer  NOT NULL,"+                     //退款类型 1微信 2支付宝  3储值  4无第三方关联订单退款
                "BackMoney REAL NOT NULL,"+                       //退款金额
                "IsSuccess BOOLEAN NOT NULL,"+                    //是否发送成功
                "BAK1 varchar(50) NULL,"+                         //备注1
                "BAK2 varchar(500) NULL,"+                        //备注2
                "BAK3 varchar(1000) NULL"+                        //备注3
            ")",
            "CREATE TABLE ThirdChildOrderRecords("+               //饿了么子单流水记录表
                "UID varchar(50) NOT NULL,"+                      //主键
                "StoreID Integer NOT NULL," +                     //门店ID
                "ParentOrderID varchar(50) NOT NULL,"+            //父单ID（饿了么订单ID）
                "ParentOrderCode varchar(50) NOT NULL,"+          //父单订单编码（饿了么订单流水号）
                "ChildOrderID varchar(50) NOT NULL,"+             //子单ID（饿了么子单ID）
                "ChildOrderCode varchar(50) NOT NULL,"+           //子单订单编码（饿了么子单ID）
                "ZhuoTaiID varchar(50) NOT NULL,"+                //台位ID
                "Content text  NOT NULL,"+                        //饿了么传递的消息内容Body 所有内容
                "Source Integer NOT NULL,"+                       //第三方外卖订单来源（1饿了么 2美团 3其他）
                "OrderStatus Integer NOT NULL,"+                  //饿了么订单状态 -1已删除 10已提交订单 20已确认订单 21商户自动确认接单订单 40订单配送中 50订单交易完成 60供应商自动确认接单订单
                "Status Integer NOT NULL,"+                       //本地处理状态 0未处理消息 1已处理消息
                "RelatedBatch varchar(50) NOT NULL,"+             //饿了么批次号（查询使用）
                "Memo varchar(50) NOT NULL,"+                     //备注
                "AddTime datetime NOT NULL,"+
                "AddUser varchar(50) NOT NULL,"+
                "UpdateTime datetime  NOT NULL,"+
                "UpdateUser varchar(50) NOT NULL"+
            ")",
            "CREATE TABLE SysLocalLog("+                          //业务 退出 同步 系统启动 登录 日志表
                 "UID varchar(32) NOT NULL,"+                     //ID
                 "StoreID INTEGER NOT NULL,"+                     //门店ID
                 "Source INTEGER NOT NULL,"+                      //来源  1同步日志 2业务操作日志 3异常日志 4启动程序日志 5登录日志 6关闭程序日志
                 "ClientName varchar(100) NOT NULL,"+             //客户端名称
                 "Content text  NOT NULL,"+                       //记录内容
                 "Memo varchar(100) NOT NULL,"+
                 "AddTime datetime NOT NULL,"+
                 "AddUser varchar(50) NOT NULL"+
            ")",
            "CREATE TABLE OrderDishNoticeRecords("+                //出品打印的酒水记录表
                "UID integer PRIMARY KEY autoincrement,"+
                "StoreID INTEGER  NOT NULL,"+                      //门店
                "OrderID varchar(50) NOT NULL,"+                   //订单ID
                "OrderZhuoTaiDishID varchar(50) NOT NULL,"+        //主菜品流水号
                "OrderPackageDishID varchar(50) NOT NULL,"+        //子菜品流水号
                "Notice nvarchar(50) NOT NULL,"+                   //当次提醒时间段
                "LastNotice nvarchar(50) NOT NULL,"+               //上一次提醒时间段
                "Bak nvarchar(50) NOT NULL,"+                      //备用字段
                "AddTime datetime NOT NULL,"+
                "AddUser varchar(50) NOT NULL"+
            ")",
            "CREATE TABLE DishPredictFeature("+                    //菜品预估时间的相关特征表
                "UID varchar(50) NOT NULL,"+                       //ID
                "StoreID INTEGER NOT NULL,"+                       //门店
                "DishID varchar(50) NOT NULL,"+                    //菜品ID
                "FeatureValue text NOT NULL"+                      //特征数据
            ")",
            "CREATE TABLE SysClientRecords("+                      //收银客户端登录状态判断
                "UID varchar(50) NOT NULL,"+                       //ID
                "ClientID varchar(50) NOT NULL,"+                  //客户端ID
                "MachineName varchar(100) NOT NULL,"+              //计算机名称
                "IP varchar(20) NOT NULL,"+                        //终端IP
                "Port INTEGER NOT NULL,"+                          //连接端口
                "IsLogin BOOLEAN NOT NULL,"+                       //是否登录
                "LoginUser NVARCHAR(50) NOT NULL,"+                //登录人
                "StartTime datetime  NOT NULL,"+                   //启动时间
                "CloseTime datetime  NOT NULL"+                    //关闭时间
            ")",
            "CREATE TABLE SysLocalSettings("+                      //本地终端设置表
                "UID varchar(50) NOT NULL,"+
                "ClientID varchar(50) NOT NULL,"+                  //客户端ID
                "ParamName varchar(50) NOT NULL,"+                 //参数名称
                "ParamValue varchar(200) NOT NULL,"+               //参数值
                "AddUser varchar(50) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(50) NOT NULL,"+
                "UpdateTime datetime NOT NULL"+
            ")",
            "CREATE TABLE BaseDishPlatform("+                      //菜品平台表
                "UID varchar(32) NOT NULL,"+
                "DishUIDs text NOT NULL,"+                         //菜品id
                "DealID varchar(50) NOT NULL,"+                    //作法ID
                "PlatformType INTEGER NOT NULL,"+                  //平台类型
                "AddUser varchar(50) NOT NULL,"+
                "AddTime datetime NOT NULL,"+
                "UpdateUser varchar(50) NOT NULL,"+
                "UpdateTime datetime NOT NULL,"+
                "DisplayOrder INTEGER NOT NULL,"+
                "Memo text NULL,"+
                "StoreID INTEGER NOT NULL,"+
                "IsEnable BOOLEAN NOT NULL,"+
                "ZongBuUID varchar(50) NULL,"+//总部UID
                "DishTypeUIDs TEXT NULL,"+
                "DishNum INTEGER NULL,"+
                "Memo1 varchar(50) NULL,"+  //memo1表示三方id
                "ShiJiMoney REAL NULL ,"+   //套餐价格
                "DiYongMoney REAL NULL,"+   //抵用金额
                "Memo2 text NULL"+         //memo2表示三方url地址
            ")",
            "CREATE TABLE SysNotice("+                          //系统公告表
                "UID varchar(50) NOT NULL,"+                    //ID
                "Content text NOT NULL,"+                       //公告内容
                "Type INTEGER NOT NULL,"+                       //推送类型：1公告类型 2逻辑处理类型
                "Status BOOLEAN NOT NULL,"+                     //处理状态：0未处理 1已处理
                "AddTime datetime NOT NULL"+              
            ")",
             "CREATE TABLE WXOrder ("+                          //预生成订单表 存储没有保存的预生成订单
                "OrderID     VARCHAR (32)  NOT NULL," +
                "ParentID    VARCHAR (32)  NULL," +
                "AddTime     DATETIME   NOT NULL" +
             ")",
             "CREATE TABLE WeChatPromotionActivity("+           //微信促销活动主表
                "UID varchar(50) NOT NULL,"+                    //主键
                "GroupID INTEGER NOT NULL,"+                    //集团ID
                "StoreID INTEGER NOT NULL,"+                    //门店ID
                "Belong INTEGER NOT NULL,"+                     //归属平台
                "Title varchar(250) NOT NULL,"+                 //活动标题
                "CanBieIDs varchar(500) NOT NULL,"+             //适用全部时段
                "Weeks varchar(50) NOT NULL,"+                  //适用星期
                "ActivityShare INTEGER  NOT NULL,"+             // 0、不可与其他优惠参与 1、可与其他优惠共享参与优惠活动
                "IsExistMustBuy INTEGER NOT NULL,"+             //是否存在必选菜
                "BuyNum REAL NOT NULL,"+                        //必买少
                "PercentageOfLastItem REAL NOT NULL,"+          //超最后一件赠
                "IsLimit int NOT NULL,"+                        //限赠次数
                "LimitNum REAL NOT NULL,"+                      //赠送上限
                "StartTime datetime NOT NULL,"+                 //开始日期
                "EndTime datetime  NOT NULL,"+                  //截止日期
                "IsQianTai INTEGER NOT NULL,"+                  //0、闪电付 1、线下实体店 2、微信预点单
                "IsWeChat INTEGER NOT NULL,"+                   //0、自助点菜 1、网上超市
                "IsDianCai INTEGER NOT NULL,"+
                "IsWaiMai INTEGER NOT NULL,"+
                "IsEnable INTEGER NOT NULL,"+                   //是否启用
                "IsDeleted BOOLEAN NOT NULL,"+                  //是否删除
                "AddTime datetime NOT NULL,"+                   //添加时间
                "AddUser varchar(50) NOT NULL,"+                //添加用户
                "UpdateTime datetime NOT NULL,"+                //修改时间
                "UpdateUser varchar(50) NOT NULL,"+             //修改用户
                "Memo text NULL,"+                              // 0、买赠活动 1、邀请关注 2、加价赠送
                "MemoName text NULL,"+
                "Bak1 text NULL,"+
                "Bak2 text NULL,"+
                "Bak3 text NULL,"+
                "Bak4 text NULL,"+
                "Bak5 text NULL,"+
                "Bak6 text NULL,"+
                "Bak7 text NULL,"+
                "Bak8 text NULL,"+
                "Bak9 text NULL,"+
                "Bak10 text NULL"+
            ")",
             "CREATE TABLE WeChatActivityItemRule("+           //微信促销活动条目规则表
                     "UID varchar(50) NOT NULL,"+           //主键
                    "GroupID INTEGER NOT NULL,"+          //集团ID
                    "StoreID INTEGER NOT NULL,"+          //门店ID
                    "Belong INTEGER NOT NULL,"+           //归属平台
                    "ActivityUID varchar(50) NOT NULL,"+  //活动Id
                    "Type INTEGER NOT NULL,"+             //关联类型 0、头部 1、底部 2、条件
                    "TypeName varchar(50) NOT NULL,"+     //所属类别名称
                    "TableName varchar(500) NOT NULL,"+   //所属表名称
                    "ParamType INTEGER NOT NULL,"+        //关联参数类型 0、菜品类型 1、菜品
                    "ParamUID varchar(50) NOT NULL,"+    //参数业务类型UID
                    "ParamName varchar(250) NOT NULL,"+  //参数名称
                    "StartNum REAL NOT NULL,"+          //起点份数
                    "RelationUIDs text NOT NULL,"+      //兑换的菜品明细ID
                    "AddTime datetime NOT NULL,"+       //添加时间
                    "AddUser varchar(50) NOT NULL,"+    //添加用户
                    "UpdateTime datetime NOT NULL,"+    //修改时间
                    "UpdateUser varchar(50) NOT NULL,"+ //修改用户
                    "Memo text NULL,"+                  //预留
                    "MemoName text NULL,"+//门店名称
                    "Bak1 text NULL,"+
                    "Bak2 text NULL,"+
                    "Bak3 text NULL,"+
                    "Bak4 text NULL,"+
                    "Bak5 text NULL,"+
                    "Bak6 text NULL,"+
                    "Bak7 text NULL,"+
                    "Bak8 text NULL,"+
                    "Bak9 text NULL,"+
                    "Bak10 text NULL"+
                ")",
             "CREATE TABLE WeChatActivityItemDetail("+          //微信促销活动条目详情表
                     "UID varchar(50) NOT NULL,"+           //主键
                    "GroupID INTEGER NOT NULL,"+         //集团ID
                    "StoreID INTEGER NOT NULL,"+      //门店ID
                     "Belong INTEGER NOT NULL,"+      //归属平台
                    "ActivityUID varchar(50) NOT NULL," +  //活动ID
                    "Type INTEGER NOT NULL,"+         //类型
                    "TypeName varchar(50) NOT NULL,"+ //类型名称
                    "TableName varchar(500) NOT NULL,"+  //表名称
                    "ParamType INTEGER NOT NULL,"+
                    "ParamUID varchar(50) NOT NULL," +
                    "ParamName varchar(250) NOT NULL," +
                    "StartNum REAL NOT NULL,"+     //起点份数
                    "CanOrderNum REAL NOT NULL,"+   //可点份数
                    "PriceType INTEGER NOT NULL,"+   //赠送方式 0、免单 1、折扣 2、加价赠送
                    "PriceValue REAL NOT NULL,"+
                    "AddTime datetime NOT NULL,"+    //添加时间
                    "AddUser varchar(50) NOT NULL,"+  //添加用户
                    "UpdateTime datetime NOT NULL,"+  //修改时间
                    "UpdateUser varchar(50) NOT NULL,"+  //修改用户
                    "Memo text NULL,"+//预留
                    "MemoName text NULL,"+
                    "Bak1 text NULL,"+
                    "Bak2 text NULL,"+
                    "Bak3 text NULL,"+
                    "Bak4 text NULL,"+
                    "Bak5 text NULL,"+
                    "Bak6 text NULL,"+
                    "Bak7 text NULL,"+
                    "Bak8 text NULL,"+
                    "Bak9 text NULL,"+
                    "Bak10 text NULL"+
                ")",
            "CREATE TABLE CouponVerifyRecord("+             //优惠券核销记录
                     "UID varchar(32) NOT NULL UNIQUE,"+
                     "OrderID varchar(50) NOT NULL,"+      //订单ID
                     "OrderJieSuanID varchar(50) NOT NULL,"+//优惠卷结算ID storeDepositID
                     "CouponCode varchar(500) NOT NULL,"+  //优惠券码
                     "UseNum INTEGER NOT NULL,"+           //优惠券使用数量
                     "CreditMoney REAL NOT NULL,"+         //核销金额
                     "Source INTEGER NOT NULL,"+           //优惠券来自第三方平台编码
                     "IsEnable BOOLEAN NOT NULL,"+        //是否已经核销
                     "DishID varchar(50) DEFAULT ('') NOT NULL,"+//团购券关联菜品ID
                     "DealID varchar(50) DEFAULT ('') NOT NULL,"+//团购ID
                     "Memo1 varchar(50) NULL,"+
                     "Memo2 varchar(500) NULL"+
             ")",
            "CREATE TABLE BaseZhuoTaiRelatedUser("+            //台位关联用户
                 "UID varchar(32) NOT NULL UNIQUE,"+
                 "ZhuoTaiIDs text NOT NULL,"+           //台位编号  多个台位编号本地用，逗号分隔
                 "TMLCIDs text NOT NULL,"+              //楼层编号  多个楼层编号本地用，逗号分隔
                 "UserID varchar(50) NOT NULL,"+
                 "StoreID INTEGER NOT NULL,"+          //门店编号
                 "AddTime datetime NOT NULL,"+
                 "AddUser varchar(50) NOT NULL,"+
                 "UpdateTime datetime NOT NULL,"+
                 "UpdateUser varchar(50) NOT NULL"+
              ")",
            "CREATE TABLE ThirdWebOrderRecords(" +               //第三方下单记录表
                    "UID varchar(50) NOT NULL UNIQUE," +              //主键
                    "StoreID INTEGER  NOT NULL," +                   //门店ID
                    "OrderID varchar(50) NOT NULL," +                   //本地订单ID
                    "OrderCode varchar(50) NOT NULL," +               //本地订单code
                    "ThirdOrderCode varchar(50) NOT NULL," +          //第三方订单code
                    "TaiKa varchar(50) NOT NULL," +                   //订单卡号
                    "OrderMoney REAL NOT NULL," +                     //订单金额
                    "OrderTime datetime  NULL," +                     //下单时间
                    "OrderStatus INTEGER  NOT NULL," +                //订单状态    0派单订单等处理 1重新加菜未处理 2已接受等出品 3制作完成未配送4配送
                    "Content text  NOT NULL," +                       //第三方传递的消息内容Body 所有内容
                    "Channel INTEGER  NOT NULL," +
                    "AcceptStatus INTEGER NOT NULL," +                //账单是否接受 0未接受 1接受错误 2接受成功
                    "KitchenStatus INTEGER NOT NULL," +               //账单是否发往厨显 0未发送厨显 1发送厨显错误 2发送厨显成功
                    "DinnerType INTEGER NULL," +                      //点餐方式 0到店 1即送
                    "Address text NOT NULL," +                        //配送地址
                    "Bak1 varchar(50) NOT NULL," +                    //备用1
                    "Bak2 varchar(50) NOT NULL," +                    //备用2
                    "AddTime datetime NOT NULL," +
                    "AddUser varchar(50) NOT NULL," +
                    "UpdateTime datetime  NOT NULL," +
                    "UpdateUser varchar(50) NOT NULL"+
            ")",
                "CREATE TABLE OrderActivity("+                     //订单优惠活动表
                    "UID varchar(50) NOT NULL,"+    //主键
                    "StoreID INTEGER NOT NULL,"+    //门店ID
                    "OrderID varchar(50) NOT NULL,"+   //订单ID
                    "OrderZhuoTaiID varchar(50) NOT NULL," +
                    "ActivityID varchar(50) NOT NULL,"+ //活动ID
                    "ActivityType INTEGER NOT NULL,"+ //活动类型 0、满减优惠 1、捆绑优惠 2、折扣优惠
                    "YouHuiDishIDs text NOT NULL,"+ //优惠菜品明细ID
                    "YouHuiJieSuanID varchar(50) NOT NULL,"+ //优惠结算主键ID
                    "RelatedDishID varchar(50) NOT NULL,"+ //关联的菜品ID
                    "Times INTEGER NOT NULL,"+                 //优惠次数
                    "AddTime datetime NOT NULL,"+
                    "AddUser varchar(50) NOT NULL"+
                  ")",
                " CREATE TABLE HisOrderActivity("+                 //历史订单优惠活动表
                     "UID varchar(50) NOT NULL,"+    //主键
                     "StoreID INTEGER NOT NULL,"+    //门店ID
                     "OrderID varchar(50) NOT NULL,"+   //订单ID
                     "OrderZhuoTaiID varchar(50) NOT NULL," +
                     "ActivityID varchar(50) NOT NULL,"+ //活动ID
                     "ActivityType INTEGER NOT NULL,"+ //活动类型 0、满减优惠 1、捆绑优惠 2、折扣优惠
                     "YouHuiDishIDs text NOT NULL,"+ //优惠菜品明细ID
                     "YouHuiJieSuanID varchar(50) NOT NULL,"+ //优惠结算主键ID
                     "RelatedDishID varchar(50) NOT NULL,"+ //关联的菜品ID
                     "Times INTEGER NOT NULL,"+           //优惠次数
                     "AddTime datetime NOT NULL,"+
                     "AddUser varchar(50) NOT NULL"+
                   ")",
               "CREATE TABLE FanJieBanRecords("+               //反结班记录表
                      "UID varchar(50) NOT NULL,"+             //主键
                      "StoreID INTEGER NOT NULL,"+             //门店ID
                      "BanCiUID varchar(50) NOT NULL,"+        //班次UID
                      "FanJieBanNum INTEGER NOT NULL,"+        //反结班次
                      "FanJieBanMoney REAL NOT NULL,"+         //反结班金额
                      "FanJieBanReason nvarchar(100) NOT NULL,"+//反结班理由
                      "Memo text NOT NULL,"+                   //备注
                      "AddUser varchar(40) NOT NULL,"+
                      "AddTime datetime NOT NULL,"+
                      "UpdateUser varchar(40) NOT NULL,"+
                      "UpdateTime datetime NOT NULL"+
               ")",
               #region 菜品加工工序
               "CREATE TABLE HDBaseDishProcess(\r\n                          UID varchar(50) NOT NULL,\r\n                          GroupID Integer NOT NULL,\r\n                          StoreID Integer NOT NULL,\r\n                          TypeID varchar(50) NOT NULL,\r\n                          DishID varchar(50) NOT NULL,\r\n                          DishName nvarchar(400) NOT NULL,\r\n                          IsCutDishes Boolean NOT NULL,\r\n                          IsCookDishes Boolean NOT NULL,\r\n                          IsServeTheDishes Boolean NOT NULL,\r\n                          IsEnable Boolean NOT NULL,\r\n                          AddUser varchar(50) NOT NULL,\r\n                          AddTime datetime NOT NULL,\r\n                          UpdateUser varchar(50) NOT NULL,\r\n                          UpdateTime datetime NOT NULL,\r\n                          Source Integer NULL)",
               "CREATE TABLE HDBaseDishTypeProcess(\r\n                          UID varchar(50) NOT NULL,\r\n                          GroupID Integer NOT NULL,\r\n                          StoreID Integer NOT NULL,\r\n                          TypeID varchar(50) NOT NULL,\r\n                          TypeName nvarchar(200) NOT NULL,\r\n                          IsCutDishes Boolean NOT NULL,\r\n                          IsCookDishes Boolean NOT NULL,\r\n                          IsServeTheDishes Boolean NOT NULL,\r\n                          IsEnable Boolean NOT NULL,\r\n                          AddUser varchar(50) NOT NULL,\r\n                          AddTime datetime NOT NULL,\r\n                          UpdateUser varchar(50) NOT NULL,\r\n                          UpdateTime datetime NOT NULL,\r\n                          Source Integer NULL)",
               #endregion

            "CREATE UNIQUE INDEX IF NOT EXISTS Index_PrintHistory_UID ON PrintHistory(UID asc)",
            "CREATE UNIQUE INDEX IF NOT EXISTS Index_UploadData_UID ON UploadedData(UID asc)",
            "CREATE INDEX IF NOT EXISTS Index_UploadData_AddTime ON UploadedData(AddTime asc)",
            "CREATE UNIQUE INDEX IF NOT EXISTS Index_HisOrderZhuoTaiDish_UID ON HisOrderZhuoTaiDish(UID asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderJieSuan_OrderID ON HisOrderJieSuan(OrderID asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderFanJieSuan_OrderID ON HisOrderFanJieSuan(OrderID asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderWaiMaiAddress_OrderID ON HisOrderWaiMaiAddress(OrderID asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderZhuoTaiDish_OrderID ON HisOrderZhuoTaiDish(OrderID asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderPackageDishDetail_OrderID ON HisOrderPackageDishDetail(OrderID asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderZhuoTai_OrderID ON HisOrderZhuoTai(OrderID asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderZheKou_OrderID ON HisOrderZheKou(OrderID asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderInfo_BanCiHaoID ON HisOrderInfo(BanCiHaoID asc)",
            "CREATE INDEX IF NOT EXISTS Index_OrderGuQing_DishID ON OrderGuQing(DishID asc)",

            "CREATE INDEX IF NOT EXISTS Index_HisOrderInfo_AddTime ON HisOrderInfo(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderZhuoTai_AddTime ON HisOrderZhuoTai(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderZhuoTaiDish_AddTime ON HisOrderZhuoTaiDish(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderZheKou_AddTime ON HisOrderZheKou(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderJieSuan_AddTime ON HisOrderJieSuan(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderWaiMaiAddress_AddTime ON HisOrderWaiMaiAddress(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisRefusedWaiMaiOrder_AddTime ON HisRefusedWaiMaiOrder(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisPreordain_AddTime ON HisPreordain(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderGuQing_AddTime ON HisOrderGuQing(AddTime asc)",
            "CREATE INDEX IF NOT EXISTS Index_HisOrderBanCi_AddTime ON HisOrderBanCi(AddTime asc)",

            "CREATE INDEX IF NOT EXISTS Index_PrintHistory_AddTime ON PrintHistory (AddTime asc)",
            "CREATE UNIQUE INDEX IF NOT EXISTS Index_OrderShouQuanRecords_UID ON OrderShouQuanRecords(UID asc)",
            "CREATE UNIQUE INDEX IF NOT EXISTS Index_HisOrderShouQuanRecords_UID ON HisOrderShouQuanRecords(UID asc)"};
        /// <summary>
        /// Runs the statements of CREATETABLESQLS against the given open connection, reusing one
        /// command object and changing only its text. The statements are not wrapped in a
        /// transaction, so each one commits on its own; if one fails, the exception stops the loop
        /// and the statements before it stay applied. GetConnection calls it only right after
        /// creating an empty file.
        /// </summary>
        private static void InitDatabase(SQLiteConnection conn)
        {
            // One command serves all statements; it is created from conn, so it runs on the same
            // connection and sees the tables created by earlier statements.
            var createTablecmd = conn.CreateCommand();
            // Array order is execution order, which is what lets the index statements at the end
            // of the array find their tables.
            foreach (var sql in CREATETABLESQLS)
            {
                // Each statement is a complete CREATE TABLE or CREATE INDEX, so no parameters are
                // bound; the command text is simply replaced.
                createTablecmd.CommandText = sql;
                // The return value, the number of affected rows, is ignored because schema
                // statements change no rows. Any SQL error is thrown here and ends the loop.
                createTablecmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 通过命令获取一个数据适配器
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <returns>数据适配器</returns>
        public static IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            // The as cast yields null for any IDbCommand that is not a SQLiteCommand, so only
            // commands from this provider give the adapter a usable select command. The adapter is
            // returned through the IDataAdapter interface, and when it fills a DataSet it runs the
            // command on the command's own connection.
            return new SQLiteDataAdapter(cmd as SQLiteCommand);
        }
        /// <summary>
        /// Writes a DataTable as a JSON array with one object per row and one property per column,
        /// building the text by hand rather than through a serializer. A null table or one with no
        /// rows returns "[]". Column names are trimmed and written between quotes without escaping,
        /// so they must not contain quotes or backslashes. For example, columns Name (string), Qty
        /// (int) and Ok (bool) with the row "A", 3, true give [{"Name":"A","Qty":3,"Ok":1}]. The
        /// isReplaceSpecialCh flag only changes how text values are written.
        /// </summary>
        public static string DateTableToJson(DataTable tb, Boolean isReplaceSpecialCh = false)
        {
            // Empty input gives an empty JSON array instead of null, so callers can always parse
            // the result.
            if (tb == null || tb.Rows.Count == 0)
                return "[]";

            // One builder collects the whole output; rows and cells are appended in table order,
            // so the JSON keeps the row order of the DataTable.
            StringBuilder sbJson = new StringBuilder();
            // Opening bracket of the array; the matching bracket is appended after the row loop.
            sbJson.Append("[");
            // Column names are cached once by index so the row loop does not trim the same name
            // again for every cell.
            Dictionary<int, string> dicColumnName = new Dictionary<int, string>();
            // Column types are cached once by index; every cell is formatted by its column's
            // declared DataType, not by the runtime type of the value stored in it.
            Dictionary<int, Type> dicColumnType = new Dictionary<int, Type>();
            // Fills both caches for indexes 0 to Columns.Count - 1; the cell loop below uses the
            // same indexes to look them up.
            for (int i = 0; i < tb.Columns.Count; i++)
            {
                // Trim removes surrounding spaces from the key only, so a column named " Qty " is
                // written as "Qty". If two names become equal after trimming, both keys appear in
                // the same object.
                dicColumnName.Add(i, tb.Columns[i].ColumnName.Trim());
                // DataType is what the branch choice below is based on, for example typeof(bool)
                // or typeof(DateTime).
                dicColumnType.Add(i, tb.Columns[i].DataType);
            }
            // One JSON object per DataRow, written in index order.
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                // A comma is placed before every object except the first, so the array has no
                // trailing comma; for three rows the output reads [{..},{..},{..}].
                if (i != 0)
                    sbJson.Append(",");
                // Opens the row object; each cell appended inside it ends with a comma that is
                // trimmed after the last column.
                sbJson.Append("{");
                // Cell rules, checked in this order: null or DBNull becomes null; bool becomes 1
                // or 0, not true or false; DateTime becomes a quoted local time in the form
                // yyyy-MM-ddTHH:mm:ss with no zone, for example "2020-01-02T03:04:05"; primitive
                // numbers and decimal are written unquoted through the culture's ToString;
                // everything else becomes quoted text, with quotes, backslashes and line breaks
                // escaped.
                for (int j = 0; j < tb.Columns.Count; j++)
                {
                    // The type comes from the cache, so the casts in the branches below depend on
                    // the DataTable holding values of the column's declared type, which a
                    // DataTable enforces for typed columns.
                    var columnType = dicColumnType[j];
                    // Missing values are tested first, so no DBNull ever reaches the casts that
                    // follow. For text, the flag decides the escaping: when false,
                    // JsonConvert.ToString produces the quoted and escaped literal itself; when
                    // true, the value goes through CommonTool.ReplaceSpecialCh and the code adds
                    // the surrounding quotes on its own.
                    if (tb.Rows[i][j] == null || tb.Rows[i][j] == DBNull.Value)
                        sbJson.Append("\"" + dicColumnName[j] + "\"" + ":null,");
                    else if (Equals(columnType, typeof(bool)))
                        sbJson.Append("\"" + dicColumnName[j] + "\"" + ":" + (((bool)tb.Rows[i][j]) ? 1 : 0) + ",");
                    else if (Equals(columnType, typeof(DateTime)))
                        sbJson.Append("\"" + dicColumnName[j] + "\"" + ":" + "\"" + ((DateTime)tb.Rows[i][j]).ToString("yyyy-MM-ddTHH:mm:ss") + "\",");
                    else if (columnType.IsPrimitive || Equals(columnType, typeof(decimal)))
                        sbJson.Append("\"" + dicColumnName[j] + "\"" + ":" + tb.Rows[i][j] + ",");
                    else if (!isReplaceSpecialCh)
                        sbJson.Append("\"" + dicColumnName[j] + "\"" + ":" + Newtonsoft.Json.JsonConvert.ToString(tb.Rows[i][j].ToString()) + ",");
                    else
                        sbJson.Append("\"" + dicColumnName[j] + "\"" + ":" + "\"" + CommonTool.ReplaceSpecialCh(tb.Rows[i][j].ToString()) + "\",");
                }
                // Every cell was written with a trailing comma, so the last character of the
                // object is dropped here; for example {"Qty":3, becomes {"Qty":3 before the
                // closing brace. This relies on the table having at least one column, since the
                // removed character is otherwise the opening brace.
                sbJson.Remove(sbJson.Length - 1, 1);
                // Closes the row object started before the cell loop.
                sbJson.Append("}");
            }
            // Closes the array after the last row; together with the comma rule above it yields
            // valid array syntax for any row count greater than zero.
            sbJson.Append("]");
            // Returns the finished text; nothing is cached, so each call rebuilds the JSON from
            // the current table contents.
            return sbJson.ToString();
        }
        /// <summary>
        /// 通用数据列表转换实体列表方法
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="tb">数据列表</param>
        /// <returns>实体列表</returns>
        public static List<T> DateTableToEntityList<T>(DataTable tb)
        {
            //如果数据为空则或者行数为零时直接返回一个空的实体数据表
            if (tb == null || tb.Rows.Count == 0)
                return new List<T>();
            //定义列名称集合
            var lstColumns = new List<string>();
            //循环存储列名称
            foreach (DataColumn dc in tb.Columns)
                lstColumns.Add(dc.ColumnName);

            //初始化数据实体集合
            var lst = new List<T>();
            //获取实体资源
            var entType = typeof(T);
            //遍历数据行集合
            foreach (DataRow dr in tb.Rows)
            {
                //通过Activator创建实体实例
                var ent = (T)Activator.CreateInstance(entType);
                //遍历列名称集合
                foreach (var str in lstColumns)
                {
                    //通过列名称获得实体属性
                    PropertyInfo pi = entType.GetProperty(str);
                    //如果该实体属性不等于空
                    if (!Equals(pi, null))
                        //设置实体属性
                        pi.SetValue(ent, dr[str] == DBNull.Value && pi.PropertyType.IsValueType ? null : Convert.ChangeType(dr[str], Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType), null);
                }
                //添加数据实体
                lst.Add(ent);
            }
            //返回实体集合
            return lst;
        }
        /// <summary>
        /// 通用数据列表转换实体列表方法
        /// </summary>
        /// <param name="tb">数据列表</param>
        /// <param name="entityType">实体类型</param>
        /// <returns>实体列表</returns>
        public static IList DateTableToEntityList(DataTable tb, Type entityType)
        {
            //如果数据为空则或者行数为零时直接返回一个空的实体数据表
            if (tb == null || tb.Rows.Count == 0)
                return new ArrayList();
            //定义列名称集合
            var lstColumns = new List<string>();
            //循环存储列名称
            foreach (DataColumn dc in tb.Columns)
                lstColumns.Add(dc.ColumnName);

            //初始化数据实体集合
            var lst = new ArrayList();
            //遍历数据行集合
            foreach (DataRow dr in tb.Rows)
            {
                //通过Activator创建实体实例
                var ent = Activator.CreateInstance(entityType);
                //遍历列名称集合
                foreach (var str in lstColumns)
                {
                    //通过列名称获得实体属性
                    PropertyInfo pi = entityType.GetProperty(str);
                    //如果该实体属性不等于空
                    if (!Equals(pi, null))
                        //设置实体属性
                        pi.SetValue(ent, dr[str] == DBNull.Value && pi.PropertyType.IsValueType ? null : Convert.ChangeType(dr[str], Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType), null);
                }
                //添加数据实体
                lst.Add(ent);
            }
            //返回实体集合
            return lst;
        }
        /// <summary>
        /// Reports whether a table has a column with the given name. It asks DataManager.Instance
        /// for the result of a query that returns no rows but still carries the table's column
        /// schema, then checks that schema. Any exception, such as a missing table, a failed query
        /// or a null result table, is swallowed, so false means either that the column is absent or
        /// that the check could not run.
        /// </summary>
        public static bool CheckColumnExist(string tableName, string columnName)
        {
            // Starts as false, so every path that does not reach the positive check below,
            // including every caught exception, reports the column as absent.
            var rs = false;
            // The try covers the query and the Columns access, so a null table returned by
            // ExecuteQueryReturnTable ends up in the catch as well.
            try
            {
                // LIMIT 0 returns no rows, so only the column list is fetched no matter how large
                // the table is. The table name is quoted by QuoteIdentifier, so a name such as
                // Base"Dish becomes "Base""Dish" and cannot end the identifier early.
                if (DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM " + QuoteIdentifier(tableName) + " LIMIT 0", null).Columns.Contains(columnName))
                {
                    // Set only when the schema of the returned table lists the column.
                    rs = true;
                }
            }
            catch
            {
                // ignored
            }

            // True only when the query succeeded and the column was found; no exception ever
            // leaves this method.
            return rs;
        }
        /// <summary>
        /// Adds a column with a text default to an existing table and returns DataManager's result
        /// for the statement, or false on any exception. Both names are quoted; dateType is
        /// inserted as written, so it must be a valid SQLite type name, optionally followed by
        /// constraints. SQLite fails ADD COLUMN when the column already exists, which the catch
        /// turns into false, so calling CheckColumnExist first avoids a failing statement. For
        /// example, ("BaseDish", "Memo9", "VARCHAR(50)", "a'b") runs alter TABLE "BaseDish" add
        /// COLUMN  "Memo9" VARCHAR(50) DEFAULT 'a''b'.
        /// </summary>
        public static bool AddColumn(string tableName, string columnName, string dateType, string defaultValue)
        {
            // Stays false; it is returned only when the statement throws, because the success path
            // returns from inside the try.
            var rs = false;
            // Everything that can fail, from formatting to execution, is inside the try, so no
            // exception leaves the method.
            try
            {
                // The default is always written as a single-quoted string literal, so even a
                // numeric default such as 0 is sent as DEFAULT '0', and SQLite stores it according
                // to the column's declared type affinity.
                const string cmdStr = "alter TABLE {0} add COLUMN  {1} {2} DEFAULT '{3}'";
                // Single quotes inside the default are doubled so the literal stays closed,
                // turning a'b into a''b. A null default makes the conditional access yield null,
                // which string.Format writes as nothing, giving DEFAULT ''.
                var addSql = string.Format(cmdStr, QuoteIdentifier(tableName), QuoteIdentifier(columnName), dateType, defaultValue?.Replace("'", "''"));
                // Returns whatever DataManager.Instance.ExecuteNonQuery reports for the ALTER
                // statement; this method adds no check of its own after execution.
                return DataManager.Instance.ExecuteNonQuery(addSql);
            }
            catch
            {
                // ignored
            }

            // Reached only after an exception was caught, so a failed or rejected ALTER shows up
            // as false.
            return rs;
        }
        /// <summary>
        /// Turns any string into a double-quoted SQLite identifier by doubling every double quote
        /// inside it and wrapping the result in double quotes. A null name becomes the empty
        /// identifier "". For example, Order"Info becomes "Order""Info", which SQLite reads back as
        /// the single name Order"Info.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            // The null check makes the method never throw, and doubling the inner quotes keeps the
            // closing quote as the only unescaped one, so the name always stays a single
            // identifier token.
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
