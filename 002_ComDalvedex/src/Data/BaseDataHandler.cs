/*
 * Loads the restaurant's base data from the database through EntityTool and DataManager and keeps
 * each list in Com.Dalvedex.Common.Cache under a fixed key, so later calls reuse it instead of
 * querying again. The data covers dictionaries, dishes and dish types, packages, ZhuoTai, CanBie,
 * ZheKou templates, CaiWuKeMu, CuXiao schemes, activities, printers and user rights. Most getters
 * follow one pattern: return the cached value if the key exists, otherwise query, sort and store.
 * The lookup and filter methods then run LINQ over those cached lists. Dish lists get current
 * special prices and hot-dish ranks on every read, and several filters read system configs, local
 * settings and UserManager's current store and user, so those must be ready before the first load.
 * Rights checks combine the cached role and user-right lists, while the ZheKou-right, GuQing and
 * package-replacement queries hit the database on each call.
 */
using Com.Dalvedex.Common;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 基础数据数据访问处理
    /// </summary>
    public class BaseDataHandler
    {
        /// <summary>
        /// Shared instance used by the methods below; GetAllFullAmountActivities and
        /// GetLocalPrinter reach the lists through it. The class has no instance fields, so every
        /// instance reads and writes the same cache keys.
        /// </summary>
        public static BaseDataHandler Instance = new BaseDataHandler();

        /// <summary>
        /// Warms the cache by calling the loaders once and discarding their results.
        /// GetBaseDictionaryList runs before GetSpecList, which filters it. The separate
        /// GetCurrentCuXiaoDishes call stores nothing itself, since its SortedList is not cached;
        /// it only fills the CanBie, CuXiao and CuXiao detail caches that it reads on the way.
        /// </summary>
        public void InitData()
        {
            GetBaseDictionaryList();
            GetSpecList();
            GetBaseDishTypeList();

            GetBaseDishList();
            GetBasePackageDishList();
            GetBaseTMLCDishList();

            GetBaseZhuoTaiList();

            GetCurrentCuXiaoDishes();
            GetBaseZheKouTemplateList();
            GetAllBaseCaiWuKeMuList();
        }

        /// <summary>
        /// Reads every BaseDictionary row (empty filter) once, sorts them by DicType, then
        /// DisplayOrder, then QuickCode, and caches the list. GetSpecList and the three reason
        /// getters below only filter this list by DicType, so within each type the rows keep that
        /// DisplayOrder order.
        /// </summary>
        public List<BaseDictionary> GetBaseDictionaryList()
        {
            List<BaseDictionary> baseDictionaryList = null;

            string cacheKeyName = "BaseDictionary_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseDictionaryList = Com.Dalvedex.Common.Cache.GetData<List<BaseDictionary>>(cacheKeyName);
            }
            else
            {
                baseDictionaryList = EntityTool.GetEntityList<BaseDictionary>("").OrderBy(o => o.DicType).ThenBy(o => o.DisplayOrder).ThenBy(o => o.QuickCode).ToList();
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseDictionaryList);
            }
            return baseDictionaryList;

        }

        /// <summary>
        /// 规格选项
        /// </summary>
        /// <returns></returns>
        public List<BaseDictionary> GetSpecList()
        {
            // DicType is compared as text, so only the exact string "9" matches. The filtered list
            // is rebuilt from the cached dictionary on every call.
            return GetBaseDictionaryList().Where(o => string.Equals(o.DicType, "9")).ToList();
        }

        /// <summary>
        /// 退单原因
        /// </summary>
        /// <returns></returns>
        public List<BaseDictionary> GetTuiDanReason()
        {
            // Same filter as GetSpecList, with DicType "2". An empty list comes back when no row
            // has that type.
            return GetBaseDictionaryList().Where(o => string.Equals(o.DicType, "2")).ToList();
        }

        /// <summary>
        /// 赠送原因
        /// </summary>
        /// <returns></returns>
        public List<BaseDictionary> GetZengSongReason()
        {
            return GetBaseDictionaryList().Where(o => string.Equals(o.DicType, "3")).ToList();
        }

        /// <summary>
        /// 反结算原因
        /// </summary>
        /// <returns></returns>
        public List<BaseDictionary> GetFanJieSuanReason()
        {
            return GetBaseDictionaryList().Where(o => string.Equals(o.DicType, "4")).ToList();
        }

        /// <summary>
        /// Unlike the list loaders, this only stores a non-null result. When the store row is
        /// missing, each call queries EntityTool again and returns null.
        /// </summary>
        public SysStoreInfo GetSysStoreInfo()
        {
            SysStoreInfo sysStoreInfo = null;

            string cacheKeyName = "SysStoreInfo_Entity";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                sysStoreInfo = Com.Dalvedex.Common.Cache.GetData<SysStoreInfo>(cacheKeyName);
            }
            else
            {
                sysStoreInfo = EntityTool.GetEntity<SysStoreInfo>("");
                if (!object.Equals(null, sysStoreInfo))
                {
                    Com.Dalvedex.Common.Cache.SetData(cacheKeyName, sysStoreInfo);
                }
            }
            return sysStoreInfo;

        }

        /// <summary>
        /// Caches all SysRight rows, unsorted. The list is stored even when it is empty, so an
        /// empty table is not read again while the key stays in the cache.
        /// </summary>
        public List<SysRight> GetSysRights()
        {
            List<SysRight> sysRightList = null;

            string cacheKeyName = "SysRight_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                sysRightList = Com.Dalvedex.Common.Cache.GetData<List<SysRight>>(cacheKeyName);
            }
            else
            {
                sysRightList = EntityTool.GetEntityList<SysRight>("").ToList();
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, sysRightList);
            }
            return sysRightList;

        }

        /// <summary>
        /// The join copies SysRight.RightType onto each BaseUserRight row, and the inner join drops
        /// rows whose RightID has no SysRight entry. HasRight reads this list for per-user grants
        /// and denials once no role grants the right.
        /// </summary>
        public List<BaseUserRight> GetBaseUserRights()
        {
            List<BaseUserRight> baseUserRightList = null;

            string cacheKeyName = "BaseUserRight_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseUserRightList = Com.Dalvedex.Common.Cache.GetData<List<BaseUserRight>>(cacheKeyName);
            }
            else
            {
                var sql = "SELECT BaseUserRight.*,SysRight.RightType " +
                " FROM BaseUserRight with(nolock) INNER JOIN SysRight with(nolock) ON SysRight.RightID = BaseUserRight.RightID";
                baseUserRightList = EntityTool.ToEntityList<BaseUserRight>(DataManager.Instance.ExecuteQueryReturnTable(sql));
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseUserRightList);
            }
            return baseUserRightList;

        }

        public List<BaseJueSe> GetBaseJueSeList()
        {
            List<BaseJueSe> baseJueSeList = null;

            string cacheKeyName = "BaseJueSe_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseJueSeList = Com.Dalvedex.Common.Cache.GetData<List<BaseJueSe>>(cacheKeyName);
            }
            else
            {
                baseJueSeList = EntityTool.GetEntityList<BaseJueSe>("").ToList();
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseJueSeList);
            }
            return baseJueSeList;

        }


        /// <summary>
        /// Each user-role row carries its role's RightIds from BaseJueSe, so HasRight can test a
        /// right without a second lookup. A row whose JueSeUID matches no BaseJueSe.UID is left out
        /// by the inner join.
        /// </summary>
        public List<BaseUserJueSe> GetBaseUserJueSeList()
        {
            List<BaseUserJueSe> baseUserJueSeList = null;

            string cacheKeyName = "BaseUserJueSe_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseUserJueSeList = Com.Dalvedex.Common.Cache.GetData<List<BaseUserJueSe>>(cacheKeyName);
            }
            else
            {
                var sql = "SELECT BaseUserJueSe.*,BaseJueSe.RightIds " +
                        "FROM BaseUserJueSe with(nolock) INNER JOIN BaseJueSe with(nolock) ON BaseJueSe.UID = BaseUserJueSe.JueSeUID";
                baseUserJueSeList = EntityTool.ToEntityList<BaseUserJueSe>(DataManager.Instance.ExecuteQueryReturnTable(sql));
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseUserJueSeList);

            }
            return baseUserJueSeList;

        }

        /// <summary>
        /// Enabled types are sorted by PrintOrder, then TypeCode. A synthetic type is then appended
        /// last, with a UID made of the current store ID followed by "11111" and a PrintOrder of
        /// 9999. The query excludes any stored row with that UID, so the synthetic entry appears
        /// only once. The store ID in effect at the first load is the one kept in the cached list.
        /// </summary>
        public List<BaseDishType> GetBaseDishTypeList()
        {
            List<BaseDishType> baseDishTypeList = null;

            string cacheKeyName = "BaseDishType_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseDishTypeList = Com.Dalvedex.Common.Cache.GetData<List<BaseDishType>>(cacheKeyName);
            }
            else
            {
                // With CurrentStoreID 12, both the excluded UID and the synthetic UID are
                // "1211111". The dish filters below compare TypeID against that same string to
                // hide dishes under this type.
                baseDishTypeList = EntityTool.GetEntityList<BaseDishType>(string.Format("IsEnable=1 AND UID <> '{0}11111'", UserManager.CurrentStoreID)).OrderBy(o => o.PrintOrder).ThenBy(o => o.TypeCode).ToList();
                BaseDishType dishType = new BaseDishType();
                dishType.UID = string.Format("{0}11111", UserManager.CurrentStoreID);
                dishType.TypeName = "系统类型";
                dishType.TypeCode = "9999";
                dishType.PrintOrder = 9999;
                dishType.StoreID = UserManager.CurrentStoreID;
                dishType.AddTime = DateTime.Now;
                dishType.UpdateTime = DateTime.Now;
                dishType.IsEnable = true;
                baseDishTypeList.Add(dishType);
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseDishTypeList);
            }
            return baseDishTypeList;

        }


        /// <summary>
        /// Same pattern as GetBaseDishTypeList, for statistics types: enabled rows ordered by
        /// StatisticsCode, then AddTime, followed by a synthetic "9999" entry whose UID is the
        /// store ID plus "11111".
        /// </summary>
        public List<BaseDishStatisticsType> GetBaseDishStatisticsTypeList()
        {
            List<BaseDishStatisticsType> baseDishStatisticsTypeList = null;

            string cacheKeyName = "BaseDishStatisticsType_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseDishStatisticsTypeList = Com.Dalvedex.Common.Cache.GetData<List<BaseDishStatisticsType>>(cacheKeyName);
            }
            else
            {
                baseDishStatisticsTypeList = EntityTool.GetEntityList<BaseDishStatisticsType>("IsEnable=1").OrderBy(o => o.StatisticsCode).ThenBy(o => o.AddTime).ToList();
                BaseDishStatisticsType dishstatisticsType = new BaseDishStatisticsType();
                dishstatisticsType.UID = string.Format("{0}11111", UserManager.CurrentStoreID);
                dishstatisticsType.StatisticsName = "系统类型";
                dishstatisticsType.StatisticsCode = "9999";
                dishstatisticsType.StoreID = UserManager.CurrentStoreID;
                dishstatisticsType.AddTime = DateTime.Now;
                dishstatisticsType.UpdateTime = DateTime.Now;
                dishstatisticsType.IsEnable = true;
                baseDishStatisticsTypeList.Add(dishstatisticsType);
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseDishStatisticsTypeList);
            }
            return baseDishStatisticsTypeList;

        }

        /// <summary>
        /// Builds the main dish list that almost every dish lookup here starts from. The raw query
        /// result is cached. The special-price and hot-dish fields are then set on every call, so
        /// the returned entries reflect the CuXiao scheme and the QianTaiBaseHotDish setting at the
        /// time of the call, not at load time.
        /// </summary>
        public List<BaseDish> GetBaseDishList()
        {
            List<BaseDish> baseDishList = null;

            string cacheKeyName = "BaseDish_EntityList";
            // Tests the cached value for null instead of calling ContainsData, so a key that holds
            // null is reloaded as well.
            baseDishList = Com.Dalvedex.Common.Cache.GetData<List<BaseDish>>(cacheKeyName);
            if (baseDishList == null)
            {
                // Takes enabled dishes whose type is also enabled, except two dishes excluded by
                // name. It adds every dish under the synthetic store type (store ID followed by
                // "11111"), whatever that dish's flags. The inner join drops dishes with no
                // BaseDishType row. The left join to DishItemBg fills BgColor, ForeColor and
                // BmpPath with empty strings when no row exists. TypeName and PrintOrder come from
                // the type.
                var sql = "SELECT BaseDish.*,BaseDishType.TypeName as TypeName,BaseDishType.PrintOrder as PrintOrder,IFNULL(DishItemBg.BgColor,'') AS BgColor,IFNULL(DishItemBg.ForeColor,'') AS ForeColor,IFNULL(DishItemBg.BmpPath,'') AS BmpPath " +
                " FROM BaseDish with(nolock) INNER JOIN BaseDishType with(nolock)  ON BaseDish.TypeID = BaseDishType.UID " +
                " LEFT JOIN DishItemBg with(nolock) ON BaseDish.UID = DishItemBg.ItemID " +
                " WHERE (BaseDish.IsEnable=1 AND BaseDishType.IsEnable=1  AND DishName <> '美团外卖临时菜' AND DishName <> '饿了么外卖临时菜') " +
                " OR BaseDish.TypeID = '" + UserManager.CurrentStoreID.ToString() + "11111'";
                // When IsSortDishesBaseDishType is "1", dishes are grouped by their type's
                // PrintOrder before DisplayOrder and QuickCode1; otherwise type order plays no
                // part. The chosen order is what gets cached, so changing the setting later does
                // not re-sort the cached list.
                if (Dalvedex.Common.Settings.GetSystemConfig("IsSortDishesBaseDishType", "") == "1") {
                    baseDishList = EntityTool.ToEntityList<BaseDish>(DataManager.Instance.ExecuteQueryReturnTable(sql)).OrderBy(o => o.PrintOrder).ThenBy(o => o.DisplayOrder).ThenBy(o => o.QuickCode1).ToList();
                }
                else {
                    baseDishList = EntityTool.ToEntityList<BaseDish>(DataManager.Instance.ExecuteQueryReturnTable(sql)).OrderBy(o => o.DisplayOrder).ThenBy(o => o.QuickCode1).ToList();
                }
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseDishList);
            }


            // Starts empty so that, when IsUseShiTeJia is not "1", no dish is found in it and
            // every dish falls into the regular-price branch.
            var cuxiaoDish = new SortedList<string, BaseDishCuXiaoDetail>();
            //判断特价菜的方式
            if (string.Equals(Dalvedex.Common.Settings.GetSystemConfig("IsUseShiTeJia", "0"), "1"))
            {
                cuxiaoDish = GetCurrentCuXiaoDishes();
            }

            // QianTaiBaseHotDish holds a comma-separated list of dish UIDs. It is split without
            // removing empty entries; that only affects the IndexOf below.
            var qtHotDishIDs = Settings.GetSystemConfig("QianTaiBaseHotDish", "");
            var qtHotDishIDList = new List<string>();
            if (!string.IsNullOrEmpty(qtHotDishIDs))
            {
                qtHotDishIDList = qtHotDishIDs.Split(',').ToList();
            }

            foreach (BaseDish dish in baseDishList)
            {
                // A dish in the current CuXiao scheme takes VipPrice, MaxCount, CuXiaoUID and
                // ActivityShare from its detail row and is flagged IsTeJia. Other dishes get
                // VipPrice equal to SalePrice and IsTeJia false.
                if (cuxiaoDish.ContainsKey(dish.UID))
                {
                    BaseDishCuXiaoDetail cuxiaoDetail = cuxiaoDish[dish.UID];
                    dish.VipPrice = cuxiaoDetail.Price;
                    dish.IsTeJia = true;
                    dish.MaxCount = cuxiaoDetail.MaxCount;
                    dish.CuXiaoUID = cuxiaoDetail.CuXiaoUID;
                    dish.ActivityShare = cuxiaoDetail.ActivityShare;
                }
                else
                {
                    dish.VipPrice = dish.SalePrice;
                    dish.IsTeJia = false;
                }

                // SortedByHotDish is the 1-based position of the dish in QianTaiBaseHotDish, or 0
                // when the dish is not listed. With "d7,d3", d7 gets 1, d3 gets 2 and any other
                // dish gets 0.
                int sortedID = qtHotDishIDList.IndexOf(dish.UID);
                dish.SortedByHotDish = sortedID + 1;
            }
            return baseDishList;
        }



        /// <summary>
        /// Package members are loaded in DisplayID order and cached. GetBasePackageDishExtra,
        /// GetDefaultPackageDish and GetRegularPackageDish filter this list by PackageID.
        /// </summary>
        public List<BasePackageDish> GetBasePackageDishList()
        {
            List<BasePackageDish> basePackageDishList = null;

            string cacheKeyName = "BasePackageDish_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                basePackageDishList = Com.Dalvedex.Common.Cache.GetData<List<BasePackageDish>>(cacheKeyName);
            }
            else
            {
                basePackageDishList = EntityTool.GetEntityList<BasePackageDish>("","", "DisplayID");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, basePackageDishList);
            }
            return basePackageDishList;
        }

        /// <summary>
        /// GetHotDishList-获取前台热卖商品列表
        /// 根据数据库表WSetting的QianTaiBaseHotDish中用“,”隔开的ID获取商品
        /// </summary>
        /// <returns>{List<BaseDish>}</returns>
        public List<BaseDish> GetHotDishList()
        {
            var hotDishID = Settings.GetSystemConfig("QianTaiBaseHotDish", "");
            if (string.IsNullOrWhiteSpace(hotDishID))
            {
                return new List<BaseDish>();
            }
            // The Contains test on the raw setting string is only a coarse pre-filter: a UID that
            // is a substring of another configured ID also passes. The loop below keeps exact
            // matches only.
            var dishList = GetDishesToOrder().Where(o => hotDishID.Contains(o.UID)).ToList();
            var resultList = new List<BaseDish>();
            var hotDishIDndexs = hotDishID.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Walks the configured IDs in order, so the result follows the setting's order rather
            // than the dish list's order. IDs that are not orderable dishes (see GetDishesToOrder)
            // are skipped, and a repeated ID adds the same dish again.
            for (int i = 0; i < hotDishIDndexs.Length; i++)
            {
                var dishID = hotDishIDndexs[i];
                var hotDishes = dishList.Where(o => string.Equals(o.UID, dishID));
                if (hotDishes.Count() > 0)
                {
                    resultList.Add(hotDishes.First());
                }
            }
            return resultList;
        }

        /// <summary>
        /// GetHotDishListForPackage-获取前台热卖商品列表-主要用于套餐界面
        /// 根据数据库表WSetting的QianTaiBaseHotDish中用“,”隔开的ID获取商品
        /// </summary>
        /// <returns>{List<BaseDish>}</returns>
        public List<BaseDish> GetHotDishListForPackage()
        {
            // Same walk as GetHotDishList, except IsPackage dishes are dropped in the per-ID
            // match, so a configured package ID is skipped.
            var hotDishID = Settings.GetSystemConfig("QianTaiBaseHotDish", "");
            if (string.IsNullOrWhiteSpace(hotDishID))
            {
                return new List<BaseDish>();
            }
            var dishList = GetDishesToOrder().Where(o => hotDishID.Contains(o.UID)).ToList();
            var resultList = new List<BaseDish>();
            var hotDishIDndexs = hotDishID.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < hotDishIDndexs.Length; i++)
            {
                var dishID = hotDishIDndexs[i];
                //这里只加单品，不加入套餐
                var hotDishes = dishList.Where(o => string.Equals(o.UID, dishID) && !o.IsPackage);
                if (hotDishes.Count() > 0)
                {
                    resultList.Add(hotDishes.First());
                }
            }
            return resultList;
        }

        /// <summary>
        /// Enabled BaseWeiXinDish rows in Sort order, cached under their own key and kept separate
        /// from the BaseDish list.
        /// </summary>
        public List<BaseWeiXinDish> GetBaseWeiXinDishList()
        {
            List<BaseWeiXinDish> baseDishList = null;

            string cacheKeyName = "BaseWeiXinDish_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseDishList = Com.Dalvedex.Common.Cache.GetData<List<BaseWeiXinDish>>(cacheKeyName);
            }
            else
            {
                baseDishList = EntityTool.GetEntityList<BaseWeiXinDish>("IsEnable=1","","Sort");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseDishList);
            }
            return baseDishList;
        }

        public List<BaseWeiXinDishType> GetBaseWeiXinDishTypeList()
        {
            List<BaseWeiXinDishType> baseDishTypeList = null;

            string cacheKeyName = "BaseWeiXinDishType_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseDishTypeList = Com.Dalvedex.Common.Cache.GetData<List<BaseWeiXinDishType>>(cacheKeyName);
            }
            else
            {
                baseDishTypeList = EntityTool.GetEntityList<BaseWeiXinDishType>("IsEnable=1","","Sort");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseDishTypeList);
            }
            return baseDishTypeList;

        }

        /// <summary>
        /// 根据商品ID获取基础商品,如果商品已经加入到套餐中，则返回的是变更过后的套餐商品
        /// </summary>
        /// <param name="dishID">{string}商品ID</param>
        /// <returns></returns>
        public BaseDish GetBaseDish(string dishID)
        {
            // Matches either the local UID or ZongBuUID and returns the first hit in the cached
            // list's order, so if one dish's UID equals another's ZongBuUID, the earlier entry
            // wins. Returns null when nothing matches. The price fields are those GetBaseDishList
            // set on this call.
            var dishList = GetBaseDishList().Where(o => string.Equals(o.UID, dishID) || string.Equals(o.ZongBuUID, dishID)).ToList();
            if (dishList.Count > 0)
            {
                return dishList.First();
            }
            return null;
        }

        /// <summary>
        /// 根据商品编码获取基础商品
        /// </summary>
        /// <param name="dishCode">{string}商品编码</param>
        /// <returns></returns>
        public BaseDish GetBaseDishBaseCode(string dishCode)
        {
            // Exact, case-sensitive DishCode match; returns the first hit or null.
            var dishList = GetBaseDishList().Where(o => string.Equals(o.DishCode, dishCode)).ToList();
            if (dishList.Count > 0)
            {
                return dishList.First();
            }
            return null;
        }

        /// <summary>
        /// All members of one package, in the DisplayID order of GetBasePackageDishList.
        /// </summary>
        public List<BasePackageDish> GetBasePackageDishExtra(string packageID)
        {
            return GetBasePackageDishList().Where(o => string.Equals(o.PackageID, packageID)).ToList();
        }

        /// <summary>
        /// GetBaseDishRelatedTingMian-获取关联了套餐方案的商品
        /// </summary>
        /// <param name="tmlcID">{string}套餐ID</param>
        /// <param name="dishID">{string}商品ID</param>
        /// <returns>BaseDish</returns>
        public BaseDish GetBaseDishRelatedTingMian(string tmlcID, string dishID)
        {
            // The dish lookup accepts a UID or a ZongBuUID, as in GetBaseDish. Whenever a guard
            // below returns early, the dish comes back with the prices GetBaseDishList gave it.
            BaseDish baseDish = null;
            //如果关联的商品不存在，返回
            var dishList = GetBaseDishList().Where(o => string.Equals(o.UID, dishID) || string.Equals(o.ZongBuUID, dishID)).ToList();
            if (dishList.Count > 0)
            {
                baseDish = dishList.First();
            }
            else
            {
                return baseDish;
            }
            //如果不存在桌位方案，返回
            var dictTMLC = GetBaseTMLCDishList();
            // ILookup.Contains tells whether any BaseTMLCDish row has this TMLCID. Without such a
            // group, the dish keeps its normal prices.
            if (!dictTMLC.Contains(tmlcID))
            {
                return baseDish;
            }
            //如果相关的商品不存在，返回
            var tmlcDishList = dictTMLC[tmlcID].Where(o => string.Equals(o.DishID, dishID)).ToList();
            // The TMLC price row is matched on DishID against the argument itself. So a dish found
            // through its ZongBuUID gets the scheme price only if the BaseTMLCDish row stores that
            // same ID.
            if (tmlcDishList.Count <= 0)
            {
                return baseDish;
            }
            //设置新价格
            baseDish = CommonTool.Clone(baseDish);
            baseDish.SalePrice = tmlcDishList.First().DishPrice;
            if (!baseDish.IsTeJia)
            {
                baseDish.VipPrice = baseDish.SalePrice;
            }
            return baseDish;
        }



        /// <summary>
        /// Groups all BaseTMLCDish rows by TMLCID into an ILookup and caches the lookup itself.
        /// Count is the number of groups, and indexing a key that is absent yields an empty
        /// sequence rather than throwing.
        /// </summary>
        public ILookup<string, BaseTMLCDish> GetBaseTMLCDishList()
        {
            ILookup<string, BaseTMLCDish> baseTMLCDishGroupList = null;

            string cacheKeyName = "BaseTMLCDish_GroupList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseTMLCDishGroupList = Com.Dalvedex.Common.Cache.GetData<ILookup<string, BaseTMLCDish>>(cacheKeyName);
            }
            else
            {
                baseTMLCDishGroupList = EntityTool.GetEntityList<BaseTMLCDish>("").ToList().ToLookup(o => o.TMLCID);
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseTMLCDishGroupList);
            }
            return baseTMLCDishGroupList;

        }


        /// <summary>
        /// GetTempDishes-获取临时菜
        /// </summary>
        /// <returns>{List<BaseDish>}</returns>
        public List<BaseDish> GetTempDishes()
        {
            // Temporary dishes with a non-blank DishCode, re-sorted by DisplayOrder. OrderBy is
            // stable, so ties keep the base list's order.
            return GetBaseDishList().Where(o => o.IsTemp && !string.IsNullOrWhiteSpace(o.DishCode)).OrderBy(o => o.DisplayOrder).ToList();
        }

        public List<BaseZuoFaType> GetBaseZuoFaTypeList()
        {
            List<BaseZuoFaType> baseZuoFaTypeList = null;

            string cacheKeyName = "BaseZuoFaType_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseZuoFaTypeList = Com.Dalvedex.Common.Cache.GetData<List<BaseZuoFaType>>(cacheKeyName);
            }
            else
            {
                // Enabled types are sorted by Memo, then AddTime. A placeholder "默认类型" entry with
                // UID "" is inserted at index 0 before caching, so the cached list starts with
                // that placeholder. BaseDishZuoFa rows whose ZuoFaTypeID came back as '' from the
                // IFNULL in GetBaseDishZuoFaList join to this placeholder in
                // GetZuoFaTypeRelatedDish.
                baseZuoFaTypeList = EntityTool.GetEntityList<BaseZuoFaType>("IsEnable=1").OrderBy(o => o.Memo).ThenBy(o => o.AddTime).ToList();
                BaseZuoFaType zuoFaType = new BaseZuoFaType();
                zuoFaType.UID = "";
                zuoFaType.TypeName = "默认类型";
                baseZuoFaTypeList.Insert(0, zuoFaType);
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseZuoFaTypeList);
            }
            return baseZuoFaTypeList;

        }


        /// <summary>
        /// Shares the cache key "BaseZuoFa_EntityList" with GetBaseDishObject, and whichever method
        /// runs first stores its list. GetBaseDishObject's version is re-sorted by ZuoFaTypeID when
        /// IsShowZuoFaWithBgColorForMilkTea is "1", so the order returned here depends on which
        /// method filled the key.
        /// </summary>
        public List<BaseZuoFa> GetBaseZuoFaList()
        {
            List<BaseZuoFa> baseZuoFaList = null;

            string cacheKeyName = "BaseZuoFa_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseZuoFaList = Com.Dalvedex.Common.Cache.GetData<List<BaseZuoFa>>(cacheKeyName);
            }
            else
            {
                baseZuoFaList = EntityTool.GetEntityList<BaseZuoFa>("IsEnable=1").OrderBy(o => o.Memo).ThenBy(o => o.AddTime).ToList();

                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseZuoFaList);
            }
            return baseZuoFaList;

        }

        /// <summary>
        /// GetBaseKouWeiList-获取口味选项
        /// </summary>
        /// <returns></returns>
        public List<BaseKouWei> GetBaseKouWeiList()
        {
            // Shares its key with GetBaseDishObject, which loads it with the same filter and
            // order, so either path stores the same list.
            List<BaseKouWei> baseKouWeiList = null;

            string cacheKeyName = "BaseKouWei_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseKouWeiList = Com.Dalvedex.Common.Cache.GetData<List<BaseKouWei>>(cacheKeyName);
            }
            else
            {
                baseKouWeiList = EntityTool.GetEntityList<BaseKouWei>("IsEnable=1").OrderBy(o => o.Memo).ThenBy(o => o.AddTime).ToList();

                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseKouWeiList);
            }
            return baseKouWeiList;

        }

        /// <summary>
        /// All BaseDishPeiCai links, unfiltered and unsorted. GetRelatedSideDishes maps DishUID to
        /// PeiCaiUID through this list.
        /// </summary>
        public List<BaseDishPeiCai> GetBaseDishPeiCaiList()
        {
            List<BaseDishPeiCai> baseDishPeiCaiList = null;

            string cacheKeyName = "BaseDishPeiCai_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseDishPeiCaiList = Com.Dalvedex.Common.Cache.GetData<List<BaseDishPeiCai>>(cacheKeyName);
            }
            else
            {
                baseDishPeiCaiList = EntityTool.GetEntityList<BaseDishPeiCai>("");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseDishPeiCaiList);
            }
            return baseDishPeiCaiList;

        }



        /// <summary>
        /// GetBaseDishObject-获取点餐用的商品、类型、做法、口味及配菜数据
        /// </summary>
        /// <returns>{BaseDishObject}</returns>
        public BaseDishObject GetBaseDishObject()
        {

            // Repeats the ZuoFa loader inline so it can apply the IsShowZuoFaWithBgColorForMilkTea
            // reordering. The result is stored under the same key that GetBaseZuoFaList uses.
            List<BaseZuoFa> baseZuoFaList = null;

            string cacheKeyName = "BaseZuoFa_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseZuoFaList = Com.Dalvedex.Common.Cache.GetData<List<BaseZuoFa>>(cacheKeyName);
            }
            else
            {
                baseZuoFaList = EntityTool.GetEntityList<BaseZuoFa>("IsEnable=1").OrderBy(o => o.Memo).ThenBy(o => o.AddTime).ToList();
                // LINQ OrderBy is stable, so within each ZuoFaTypeID the Memo-then-AddTime order
                // from the line above is kept.
                if (Settings.GetSystemConfig("IsShowZuoFaWithBgColorForMilkTea", "0") == "1"){
                    baseZuoFaList = baseZuoFaList.OrderBy(p => p.ZuoFaTypeID).ToList();
                }                
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseZuoFaList);
            }

            List<BaseKouWei> baseKouWeiList = null;

            cacheKeyName = "BaseKouWei_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseKouWeiList = Com.Dalvedex.Common.Cache.GetData<List<BaseKouWei>>(cacheKeyName);
            }
            else
            {
                baseKouWeiList = EntityTool.GetEntityList<BaseKouWei>("IsEnable=1").OrderBy(o => o.Memo).ThenBy(o => o.AddTime).ToList();

                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseKouWeiList);
            }

            // AllBaseDishDataList comes from GetDishesWithSpecs with an empty keyword, so it holds
            // every orderable dish, spec variants included. The PeiCai list uses the same filter
            // as GetAllSideDishes and does not depend on IsShowPeiCaiWithoutMilkTea.
            BaseDishObject dishObject = new BaseDishObject()
            {
                BaseDishTypeDataList = GetDishTypesToOrder(),
                AllBaseDishDataList = GetSearchedDishes(GetDishesWithSpecs(""), ""),
                BaseDishZuoFaDataList = baseZuoFaList,
                BaseKouWeiDataList = baseKouWeiList,
                BaseDishPeiCaiDataList = GetBaseDishList().Where(o => o.IsPeiCai && !o.IsSelfHelp && !string.IsNullOrWhiteSpace(o.DishCode) && !string.Equals(o.TypeID, UserManager.CurrentStoreID.ToString() + "11111")).ToList()

            };
            return dishObject;
        }

        /// <summary>
        /// 获取所有的特征菜
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesForHalf()
        {
            // BAK2 is compared to the exact text "1". Dishes come from the full base list, so
            // dishes under the synthetic store type are not filtered out here.
            return GetBaseDishList().Where(o => string.Equals(o.BAK2, "1")).ToList();
        }

        public List<BaseDishZuoFa> GetBaseDishZuoFaList()
        {
            List<BaseDishZuoFa> baseDishZuoFaList = null;

            string cacheKeyName = "BaseDishZuoFa_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseDishZuoFaList = Com.Dalvedex.Common.Cache.GetData<List<BaseDishZuoFa>>(cacheKeyName);
            }
            else
            {
                // Each row links a dish to a ZuoFa, and both must be enabled. ZuoFaTypeID is taken
                // from BaseZuoFa and becomes '' when null. Rows come back in BaseZuoFa
                // Memo-then-AddTime order, which GetRelatedZuoFas and the ZuoFa helpers keep.
                var sqlText = "SELECT BaseDishZuoFa.*,IFNULL(BaseZuoFa.ZuoFaTypeID,'') AS ZuoFaTypeID " +
                    " FROM BaseDishZuoFa with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = BaseDishZuoFa.DishID " +
                    " INNER JOIN BaseZuoFa with(nolock) ON BaseZuoFa.UID = BaseDishZuoFa.ZuoFaID " +
                    " WHERE BaseDish.IsEnable = 1 AND BaseZuoFa.IsEnable = 1 ORDER BY BaseZuoFa.Memo,BaseZuoFa.AddTime";
                baseDishZuoFaList = EntityTool.ToEntityList<BaseDishZuoFa>(DataManager.Instance.ExecuteQueryReturnTable(sqlText));
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseDishZuoFaList);
            }
            return baseDishZuoFaList;
        }


        /// <summary>
        /// GetBaseZhuoTaiList-获取基础桌台列表
        /// </summary>
        /// <returns></returns>
        public List<BaseZhuoTai> GetBaseZhuoTaiList()
        {
            List<BaseZhuoTai> baseZhuoTaiList = null;

            string cacheKeyName = "BaseZhuoTai_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseZhuoTaiList = Com.Dalvedex.Common.Cache.GetData<List<BaseZhuoTai>>(cacheKeyName);
            }
            else
            {
                // When WaiMaiBindZhuoTai names a ZhuoTai, that one is left out of the list; its
                // value goes through EscapeSqlText because it is concatenated into the query. Only
                // enabled, non-temporary ZhuoTai rows on enabled TMLC rows are kept, ordered by
                // the TMLC's Memo and AddTime, then DisplayID and ZTName.
                var waiMaiZhuoTaiID = Dalvedex.Common.Settings.GetSystemConfig("WaiMaiBindZhuoTai", "");
                var sqlText = "SELECT BaseZhuoTai.* FROM BaseZhuoTai with(nolock) INNER JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE BaseZhuoTai.IsEnable=1 AND BaseTingMianLouCeng.IsEnable=1 AND BaseZhuoTai.IsTemp = 0 " +
                    " ORDER BY BaseTingMianLouCeng.Memo,BaseTingMianLouCeng.AddTime,BaseZhuoTai.DisplayID,BaseZhuoTai.ZTName ";

                if (!string.IsNullOrWhiteSpace(waiMaiZhuoTaiID))
                {
                    sqlText = "SELECT BaseZhuoTai.* FROM BaseZhuoTai with(nolock) INNER JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE BaseZhuoTai.IsEnable=1 AND BaseTingMianLouCeng.IsEnable=1 AND BaseZhuoTai.IsTemp = 0 AND BaseZhuoTai.UID <> '" + EscapeSqlText(waiMaiZhuoTaiID) + "' " +
        " ORDER BY BaseTingMianLouCeng.Memo,BaseTingMianLouCeng.AddTime,BaseZhuoTai.DisplayID,BaseZhuoTai.ZTName ";
                }
                baseZhuoTaiList = EntityTool.ToEntityList<BaseZhuoTai>(DataManager.Instance.ExecuteQueryReturnTable(sqlText));
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseZhuoTaiList);
            }
            return baseZhuoTaiList;

        }

        /// <summary>
        /// GetBaseXiaoFeiLeiXingList-获取消费类型
        /// </summary>
        /// <returns></returns>
        public List<BaseXiaoFeiLeiXing> GetBaseXiaoFeiLeiXingList()
        {
            List<BaseXiaoFeiLeiXing> baseXiaoFeiLeiXingList = null;

            string cacheKeyName = "BaseXiaoFeiLeiXing_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseXiaoFeiLeiXingList = Com.Dalvedex.Common.Cache.GetData<List<BaseXiaoFeiLeiXing>>(cacheKeyName);
            }
            else
            {
                baseXiaoFeiLeiXingList = EntityTool.GetEntityList<BaseXiaoFeiLeiXing>("IsEnable = 1");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseXiaoFeiLeiXingList);
            }
            return baseXiaoFeiLeiXingList;
        }

        /// <summary>
        /// GetBaseXiaoFeiLeiXingDetailList-获取消费类型明细
        /// </summary>
        /// <returns></returns>
        public List<BaseXiaoFeiLeiXingDetail> GetBaseXiaoFeiLeiXingDetailList()
        {
            List<BaseXiaoFeiLeiXingDetail> baseXiaoFeiLeiXingDetailList = null;

            string cacheKeyName = "BaseXiaoFeiLeiXingDetail_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseXiaoFeiLeiXingDetailList = Com.Dalvedex.Common.Cache.GetData<List<BaseXiaoFeiLeiXingDetail>>(cacheKeyName);
            }
            else
            {
                baseXiaoFeiLeiXingDetailList = EntityTool.GetEntityList<BaseXiaoFeiLeiXingDetail>("");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseXiaoFeiLeiXingDetailList);
            }
            return baseXiaoFeiLeiXingDetailList;
        }

        /// <summary>
        /// GetGroupUserList-获取销售员列表
        /// </summary>
        /// <returns></returns>
        public List<SysGroupUser> GetGroupUserList()
        {
            // Only enabled users are cached, so GetGroupUser, HasUserRight and the right helpers
            // treat a disabled user the same as an unknown one.
            List<SysGroupUser> sysGroupUserList = null;

            string cacheKeyName = "SysGroupUser_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                sysGroupUserList = Com.Dalvedex.Common.Cache.GetData<List<SysGroupUser>>(cacheKeyName);
            }
            else
            {
                sysGroupUserList = EntityTool.GetEntityList<SysGroupUser>("IsEnable = 1");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, sysGroupUserList);
            }
            return sysGroupUserList;
        }

        /// <summary>
        /// GetBaseCanBieList-获取餐别
        /// </summary>
        /// <returns></returns>
        public List<BaseCanBie> GetBaseCanBieList()
        {
            // Ordered by SeqID. GetCurrentCanBie returns the first entry whose time window
            // contains the current time, so this order decides which CanBie wins when windows
            // overlap.
            List<BaseCanBie> baseCanBieList = null;

            string cacheKeyName = "BaseCanBie_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseCanBieList = Com.Dalvedex.Common.Cache.GetData<List<BaseCanBie>>(cacheKeyName);
            }
            else
            {
                baseCanBieList = EntityTool.GetEntityList<BaseCanBie>("IsEnable = 1","","SeqID");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseCanBieList);
            }
            return baseCanBieList;
        }

        /// <summary>
        /// GetBaseZheKouTemplateList-获取折扣方案
        /// </summary>
        /// <returns></returns>
        public List<BaseZheKouTemplate> GetBaseZheKouTemplateList()
        {
            // Member-price templates (IsHuiYuanPrice true) come first, followed by the rest in
            // TempCode and AddTime order.
            List<BaseZheKouTemplate> baseZheKouTemplateList = null;

            string cacheKeyName = "BaseZheKouTemplate_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseZheKouTemplateList = Com.Dalvedex.Common.Cache.GetData<List<BaseZheKouTemplate>>(cacheKeyName);
            }
            else
            {
                baseZheKouTemplateList = EntityTool.GetEntityList<BaseZheKouTemplate>("IsEnable = 1","","IsHuiYuanPrice desc,TempCode,AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseZheKouTemplateList);
            }
            return baseZheKouTemplateList;
        }

        /// <summary>
        /// GetBaseZheKouDetailList-折扣方案明细
        /// </summary>
        /// <returns></returns>
        public List<BaseZheKouDetail> GetBaseZheKouDetailList()
        {
            List<BaseZheKouDetail> baseZheKouDetailList = null;

            string cacheKeyName = "BaseZheKouDetail_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseZheKouDetailList = Com.Dalvedex.Common.Cache.GetData<List<BaseZheKouDetail>>(cacheKeyName);
            }
            else
            {
                baseZheKouDetailList = EntityTool.GetEntityList<BaseZheKouDetail>("","","AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseZheKouDetailList);
            }
            return baseZheKouDetailList;
        }

        /// <summary>
        /// GetAllBaseCaiWuKeMuList-获取财务科目
        /// </summary>
        /// <returns></returns>
        public List<BaseCaiWuKeMu> GetAllBaseCaiWuKeMuList()
        {
            List<BaseCaiWuKeMu> baseCaiWuKeMuList = null;

            string cacheKeyName = "BaseCaiWuKeMu_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseCaiWuKeMuList = Com.Dalvedex.Common.Cache.GetData<List<BaseCaiWuKeMu>>(cacheKeyName);
            }
            else
            {
                // The left join keeps subjects with no type and gives them an empty CWKMTypeName.
                // Disabled subjects are kept too; GetBaseCaiWuKeMuList splits them by IsEnable.
                var sql = "SELECT BaseCaiWuKeMu.*,IFNULL(BaseCaiWuKeMuType.Name,'') as CWKMTypeName " +
                    "FROM BaseCaiWuKeMu with(nolock) LEFT JOIN BaseCaiWuKeMuType with(nolock) ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID";
                baseCaiWuKeMuList = EntityTool.ToEntityList<BaseCaiWuKeMu>(DataManager.Instance.ExecuteQueryReturnTable(sql)).OrderBy(o => o.DisplayOrder).ToList();

                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseCaiWuKeMuList);
            }
            return baseCaiWuKeMuList;
        }

        /// <summary>
        /// GetBaseCaiWuKeMuList-获取财务科目
        /// </summary>
        /// <returns></returns>
        public List<BaseCaiWuKeMu> GetBaseCaiWuKeMuList(bool enabled = true)
        {
            // Passing false returns only the disabled subjects, not all of them;
            // GetAllBaseCaiWuKeMuList gives the full list.
            return GetAllBaseCaiWuKeMuList().Where(o => o.IsEnable == enabled).ToList();
        }

        /// <summary>
        /// GetBaseCaiWuKeMuTypeList-获取财务科目类型
        /// </summary>
        /// <returns></returns>
        public List<BaseCaiWuKeMuType> GetBaseCaiWuKeMuTypeList()
        {
            List<BaseCaiWuKeMuType> BaseCaiWuKeMuTypeList = null;

            string cacheKeyName = "BaseCaiWuKeMuType_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                BaseCaiWuKeMuTypeList = Com.Dalvedex.Common.Cache.GetData<List<BaseCaiWuKeMuType>>(cacheKeyName);
            }
            else
            {
                BaseCaiWuKeMuTypeList = EntityTool.GetEntityList<BaseCaiWuKeMuType>("", "", "UID");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, BaseCaiWuKeMuTypeList);
            }
            return BaseCaiWuKeMuTypeList;
        }

        /// <summary>
        /// GetBaseCWKMDiYongQuanList-获取财务科目抵用券
        /// </summary>
        /// <returns></returns>
        public List<BaseCaiWuKeMuDiYongQuan> GetBaseCWKMDiYongQuanList()
        {
            // Each row links a subject (CWKMID) to a related subject (GuanLianCWKM);
            // GetRelatedCaiWuKeMu reads these links.
            List<BaseCaiWuKeMuDiYongQuan> BaseCaiWuKeMuDiYongQuanList = null;

            string cacheKeyName = "BaseCaiWuKeMuDiYongQuan_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                BaseCaiWuKeMuDiYongQuanList = Com.Dalvedex.Common.Cache.GetData<List<BaseCaiWuKeMuDiYongQuan>>(cacheKeyName);
            }
            else
            {
                BaseCaiWuKeMuDiYongQuanList = EntityTool.GetEntityList<BaseCaiWuKeMuDiYongQuan>("", "", "AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, BaseCaiWuKeMuDiYongQuanList);
            }
            return BaseCaiWuKeMuDiYongQuanList;
        }

        /// <summary>
        /// GetBaseZheKouCWKMList-获取折扣财务科目
        /// </summary>
        /// <returns></returns>
        public List<BaseZheKouCWKM> GetBaseZheKouCWKMList()
        {
            List<BaseZheKouCWKM> BaseZheKouCWKMList = null;

            string cacheKeyName = "BaseZheKouCWKM_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                BaseZheKouCWKMList = Com.Dalvedex.Common.Cache.GetData<List<BaseZheKouCWKM>>(cacheKeyName);
            }
            else
            {
                BaseZheKouCWKMList = EntityTool.GetEntityList<BaseZheKouCWKM>("", "", "AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, BaseZheKouCWKMList);
            }
            return BaseZheKouCWKMList;
        }

        /// <summary>
        /// 获取配置方案
        /// </summary>
        /// <returns></returns>
        public List<BaseActivity> GetBaseActivityList()
        {
            // Only enabled activities, in AddTime order. The activity getters further down filter
            // this list by ActivityType, dates, Weeks and CanBieIDs.
            List<BaseActivity> activityList = null;

            string cacheKeyName = "BaseActivity_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                activityList = Com.Dalvedex.Common.Cache.GetData<List<BaseActivity>>(cacheKeyName);
            }
            else
            {
                activityList = EntityTool.GetEntityList<BaseActivity>("IsEnable = 1", "", "AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, activityList);
            }
            return activityList;
        }

        /// <summary>
        /// 获取配置方案详情
        /// </summary>
        /// <returns></returns>
        public List<BaseActivityDetail> GetBaseActivityDetailList()
        {
            List<BaseActivityDetail> activityDetailList = null;

            string cacheKeyName = "BaseActivityDetail_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                activityDetailList = Com.Dalvedex.Common.Cache.GetData<List<BaseActivityDetail>>(cacheKeyName);
            }
            else
            {
                activityDetailList = EntityTool.GetEntityList<BaseActivityDetail>("", "", "AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, activityDetailList);
            }
            return activityDetailList;
        }

        /// <summary>
        /// 获取配置方案-微信营销
        /// </summary>
        /// <returns></returns>
        public List<WeChatPromotionActivity> GetBaseWeChatActivityList()
        {
            List<WeChatPromotionActivity> waimaiActivityList = null;

            string cacheKeyName = "WeChatActivity_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                waimaiActivityList = Com.Dalvedex.Common.Cache.GetData<List<WeChatPromotionActivity>>(cacheKeyName);
            }
            else
            {
                // Stores rows that are enabled, not deleted and marked IsQianTai, in AddTime
                // order. GetAllWeChatActivityList applies the time, week and CanBie checks on each
                // read.
                waimaiActivityList = EntityTool.GetEntityListExtra<WeChatPromotionActivity>("SELECT * FROM WeChatPromotionActivity with(nolock)  WHERE IsEnable = 1 AND IsDeleted = 0 AND IsQianTai = 1 Order By AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, waimaiActivityList);
            }
            return waimaiActivityList;
        }

        /// <summary>
        /// 获取促销方案
        /// </summary>
        /// <returns></returns>
        public List<BaseDishCuXiao> GetBaseDishCuXiaoList()
        {
            // Enabled CuXiao schemes in AddTime order; GetCurrentCuXiao takes the oldest one that
            // matches.
            List<BaseDishCuXiao> dishCuXiaoList = null;

            string cacheKeyName = "BaseDishCuXiao_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                dishCuXiaoList = Com.Dalvedex.Common.Cache.GetData<List<BaseDishCuXiao>>(cacheKeyName);
            }
            else
            {
                dishCuXiaoList = EntityTool.GetEntityList<BaseDishCuXiao>("IsEnable = 1", "", "AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, dishCuXiaoList);
            }
            return dishCuXiaoList;
        }

        /// <summary>
        /// 根据促销方案UID获取促销方案
        /// </summary>
        /// <param name="cuXiaoUID"></param>
        /// <returns></returns>
        public BaseDishCuXiao GetBaseDishCuXiao(string cuXiaoUID)
        {
            var cuxiao = GetBaseDishCuXiaoList().Where(o => string.Equals(o.UID, cuXiaoUID)).ToList();
            if (cuxiao.Count <= 0)
            {
                return null;
            }
            return cuxiao.First();
        }

        /// <summary>
        /// 获取促销方案详情
        /// </summary>
        /// <returns></returns>
        public List<BaseDishCuXiaoDetail> GetBaseDishCuXiaoDetailList()
        {
            List<BaseDishCuXiaoDetail> dishCuXiaoDetailList = null;

            string cacheKeyName = "BaseDishCuXiaoDetail_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                dishCuXiaoDetailList = Com.Dalvedex.Common.Cache.GetData<List<BaseDishCuXiaoDetail>>(cacheKeyName);
            }
            else
            {
                // Each detail row carries its scheme's MaxCount and ActivityShare from the join,
                // and GetBaseDishList copies these onto special-price dishes. Details of disabled
                // schemes are excluded.
                var sql = "SELECT BaseDishCuXiaoDetail.*,BaseDishCuXiao.MaxCount AS MaxCount,BaseDishCuXiao.ActivityShare AS ActivityShare FROM BaseDishCuXiaoDetail with(nolock) INNER JOIN BaseDishCuXiao with(nolock) ON BaseDishCuXiaoDetail.CuXiaoUID = BaseDishCuXiao.UID WHERE BaseDishCuXiao.IsEnable = 1";
                dishCuXiaoDetailList = EntityTool.ToEntityList<BaseDishCuXiaoDetail>(DataManager.Instance.ExecuteQueryReturnTable(sql)).ToList();
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, dishCuXiaoDetailList);
            }
            return dishCuXiaoDetailList;
        }

        /// <summary>
        /// GetBaseTMLCList-获取基础套餐列表
        /// </summary>
        /// <returns></returns>
        public List<BaseTingMianLouCeng> GetBaseTMLCList()
        {
            List<BaseTingMianLouCeng> baseTMLCList = null;

            string cacheKeyName = "BaseTMLC_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                baseTMLCList = Com.Dalvedex.Common.Cache.GetData<List<BaseTingMianLouCeng>>(cacheKeyName);
            }
            else
            {              
                // Enabled TMLC rows ordered by Memo as stored text; GetAllShowingTmlc re-sorts
                // them by Memo as a number.
                baseTMLCList = EntityTool.GetEntityList<BaseTingMianLouCeng>("IsEnable = 1","","Memo");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, baseTMLCList);
            }
            return baseTMLCList;

        }


        /// <summary>
        /// 获取基础打印机列表
        /// </summary>
        /// <returns></returns>
        public List<BasePrinter> GetBasePrinterList()
        {
            // Enabled printers in AddTime order. GetLocalPrinter's fallback takes the first
            // printer in this order that qualifies.
            List<BasePrinter> printerList = null;

            string cacheKeyName = "BasePrinter_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                printerList = Com.Dalvedex.Common.Cache.GetData<List<BasePrinter>>(cacheKeyName);
            }
            else
            {
                printerList = EntityTool.GetEntityList<BasePrinter>("IsEnable = 1","","AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, printerList);
            }
            return printerList;
        }

        /// <summary>
        /// 获取菜品上下架平台列表
        /// </summary>
        /// <returns></returns>
        public List<BaseDishPlatform> GetBaseDishPlatformList()
        {
            List<BaseDishPlatform> dishPlatformList = null;

            string cacheKeyName = "BaseDishPlatform_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                dishPlatformList = Com.Dalvedex.Common.Cache.GetData<List<BaseDishPlatform>>(cacheKeyName);
            }
            else
            {
                dishPlatformList = EntityTool.GetEntityList<BaseDishPlatform>("IsEnable = 1", "", "AddTime");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, dishPlatformList);
            }
            return dishPlatformList;
        }

        /// <summary>
        /// 获取所有单位
        /// </summary>
        /// <returns></returns>
        public List<SysUnit> GetUnitList()
        {
            List<SysUnit> unitList = null;

            string cacheKeyName = "SysUnit_EntityList";
            if (Com.Dalvedex.Common.Cache.ContainsData(cacheKeyName))
            {
                unitList = Com.Dalvedex.Common.Cache.GetData<List<SysUnit>>(cacheKeyName);
            }
            else
            {
                unitList = EntityTool.GetEntityList<SysUnit>("");
                Com.Dalvedex.Common.Cache.SetData(cacheKeyName, unitList);
            }
            return unitList;
        }

        /// <summary>
        /// 获取可以选择的类型
        /// </summary>
        /// <returns></returns>
        public List<BaseDishType> GetDishTypesToChoose()
        {
            // Every type except the synthetic store type. Unlike GetDishTypesToOrder, this ignores
            // IsSelfHelp and the local type list.
            return GetBaseDishTypeList().Where(o => !string.Equals(o.UID, UserManager.CurrentStoreID.ToString() + "11111")).ToList();
        }

        /// <summary>
        /// 获取可以点餐的类型
        /// </summary>
        /// <returns></returns>
        public List<BaseDishType> GetDishTypesToOrder()
        {
            var baseDishTypeList = GetBaseDishTypeList();
            // GetLocalDishTypeIDs returns quoted IDs such as "'a','b'", which are split on ASCII
            // or full-width commas. Each token keeps its quotes, which is why the UID is wrapped
            // in single quotes before Contains. When nothing is configured, the only token is
            // "''", which only a blank UID would match.
            string[] nonUseTypes = GetLocalDishTypeIDs().Split(',', '，');

            // Drops self-help types, the synthetic store type and locally hidden types.
            return baseDishTypeList.Where(o =>
                !o.IsSelfHelp &&
                !string.Equals(o.UID, UserManager.CurrentStoreID.ToString() + "11111") &&
                !nonUseTypes.Contains("'" + o.UID + "'")
                ).ToList();

        }

        /// <summary>
        /// 获取可以点餐的类型
        /// </summary>
        /// <returns></returns>
        public List<BaseDishType> GetDishTypesToOrderWithoutPackage()
        {
            // Same as GetDishTypesToOrder, with package types also removed.
            var baseDishTypeList = GetBaseDishTypeList();
            string[] nonUseTypes = GetLocalDishTypeIDs().Split(',', '，');

            return baseDishTypeList.Where(o =>
                !o.IsSelfHelp &&
                !string.Equals(o.UID, UserManager.CurrentStoreID.ToString() + "11111") && !nonUseTypes.Contains("'" + o.UID + "'") && !o.IsPackage
                ).ToList();

        }

        /// <summary>
        /// 获取可以点餐的所有商品信息
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesToOrder(string dishTypeID = "")
        {
            var baseDishList = GetBaseDishList();
            string[] nonUseTypes = GetLocalDishTypeIDs().Split(',', '，');
            // A dish can be ordered when it is not self-help, has a DishCode, is not under the
            // synthetic type, is not a spec variant (SpecsDishUID blank) and its type is not
            // locally hidden. The spec-variant rule is what separates this method from
            // GetDishesWithSpecs.
            baseDishList = baseDishList.Where(o =>
                !o.IsSelfHelp &&
                !string.IsNullOrWhiteSpace(o.DishCode) &&
                !string.Equals(o.TypeID, UserManager.CurrentStoreID.ToString() + "11111") && string.IsNullOrWhiteSpace(o.SpecsDishUID)
                && !nonUseTypes.Contains("'" + o.TypeID + "'")
                ).ToList();
            // With IsShowPeiCaiWithoutMilkTea at its default "0", side dishes (IsPeiCai) are
            // removed as well; any other value leaves them in.
            if (string.Equals(Dalvedex.Common.Settings.GetSystemConfig("IsShowPeiCaiWithoutMilkTea", "0"), "0"))
            {
                baseDishList = baseDishList.Where(o => !o.IsPeiCai).ToList();
            }
            if (string.IsNullOrWhiteSpace(dishTypeID))
            {
                return baseDishList;
            }            
            return baseDishList.Where(o => string.Equals(o.TypeID, dishTypeID)).ToList();
        }

        /// <summary>
        /// 获取可以单品点餐的所有商品信息
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesToOrderWithoutPackage(string dishTypeID = "")
        {
            // Same filters as GetDishesToOrder, plus !IsPackage.
            var baseDishList = GetBaseDishList();
            string[] nonUseTypes = GetLocalDishTypeIDs().Split(',', '，');
            baseDishList = baseDishList.Where(o =>
                !o.IsSelfHelp &&
                !string.IsNullOrWhiteSpace(o.DishCode) &&
                !string.Equals(o.TypeID, UserManager.CurrentStoreID.ToString() + "11111") && string.IsNullOrWhiteSpace(o.SpecsDishUID) && !nonUseTypes.Contains("'" + o.TypeID + "'") && !o.IsPackage
                ).ToList();
            if (string.Equals(Dalvedex.Common.Settings.GetSystemConfig("IsShowPeiCaiWithoutMilkTea", "0"), "0"))
            {
                baseDishList = baseDishList.Where(o => !o.IsPeiCai).ToList();
            }
            if (string.IsNullOrWhiteSpace(dishTypeID))
            {
                return baseDishList;
            }
            return baseDishList.Where(o => string.Equals(o.TypeID, dishTypeID)).ToList();
        }

        /// <summary>
        /// 获取可以点餐的所有商品信息
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesWithSpecs(string dishTypeID = "")
        {
            // Same as GetDishesToOrder except that spec variants are kept, so parent and child
            // spec dishes both appear.
            var baseDishList = GetBaseDishList();            
            string[] nonUseTypes = GetLocalDishTypeIDs().Split(',', '，');
            baseDishList = baseDishList.Where(o =>
                !o.IsSelfHelp &&
                !string.IsNullOrWhiteSpace(o.DishCode) &&
                !string.Equals(o.TypeID, UserManager.CurrentStoreID.ToString() + "11111") && !nonUseTypes.Contains("'" + o.TypeID + "'")
                ).ToList();
            if (string.Equals(Dalvedex.Common.Settings.GetSystemConfig("IsShowPeiCaiWithoutMilkTea", "0"), "0"))
            {
                baseDishList = baseDishList.Where(o => !o.IsPeiCai).ToList();
            }
            if (string.IsNullOrWhiteSpace(dishTypeID))
            {
                return baseDishList;
            }
            return baseDishList.Where(o => string.Equals(o.TypeID, dishTypeID)).ToList();
        }

        /// <summary>
        /// 获取可以点餐的所有商品信息
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesForQuickMeal(string keyword)
        {


            // Orderable dishes without spec variants, narrowed by GetSearchedDishes; a blank
            // keyword returns the whole list.
            return GetSearchedDishes(GetDishesToOrder(""), keyword);
        }

        /// <summary>
        /// 获取可以点餐的所有商品信息
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesWithSpecsForQuickMeal(string keyword)
        {


            // As GetDishesForQuickMeal, but the search runs over the list that keeps spec
            // variants.
            return GetSearchedDishes(GetDishesWithSpecs(""), keyword);
        }


        /// <summary>
        /// 获取可以点餐的所有商品信息
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesForQuickMealWithoutPackage(string keyword)
        {


            // As GetDishesForQuickMeal, but package dishes are excluded before the search.
            return GetSearchedDishes(GetDishesToOrderWithoutPackage(""), keyword);
        }

        /// <summary>
        /// GetSearchedDishes-获取查询的商品列表
        /// </summary>
        /// <param name="dishList"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        private List<BaseDish> GetSearchedDishes(List<BaseDish> dishList, string keyword) {
            // A blank keyword returns the input list unchanged.
            if (string.IsNullOrWhiteSpace(keyword))
            {
                return dishList;
            }
            // The keyword is trimmed, passed through CommonTool.ReplaceSpecialCh and upper-cased
            // before any comparison.
            keyword = CommonTool.ReplaceSpecialCh(keyword.Trim()).ToUpper();
            // With IsSearchDishBaseDishCodeExactly at its default "1", only a whole DishCode match
            // counts, ignoring case: "A12" matches the code "a12" but not "A123".
            if (string.Equals(Settings.GetSystemConfig("IsSearchDishBaseDishCodeExactly", "1"), "1"))
            {
                return dishList.Where(o => string.Equals(o.DishCode, keyword, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
            // Otherwise a dish matches when its DishCode, DishName or QuickCode1 contains the
            // keyword, or its BarCode equals it, all compared in upper case. For example, "12"
            // then matches the code "A123".
            return dishList.Where(o => o.DishCode.ToUpper().Contains(keyword) || o.DishName.ToUpper().Contains(keyword) || string.Equals(o.BarCode.ToUpper(), keyword) || o.QuickCode1.ToUpper().Contains(keyword)).ToList();
        }

        /// <summary>
        /// 获取本地菜品类型方案
        /// </summary>
        /// <returns></returns>
        public string GetLocalDishTypeIDs()
        {
            // When setlocaldishtype is "1", the per-machine "dishtypes" setting is the source;
            // otherwise the DishTypes param value is used.
            string dishTypeIds = string.Equals(Settings.GetLocalSetting<string>("setlocaldishtype", "0"), "1") ? Settings.GetLocalSetting<string>("dishtypes", "") : Settings.GetLocalParamValue("DishTypes", "");
            if (string.IsNullOrWhiteSpace(dishTypeIds))
            {
                // Falls back to the text "''" instead of an empty string, so the callers' Split
                // yields a single token that no non-blank ID matches.
                dishTypeIds = "''";
            }
            return dishTypeIds;
        }

        /// <summary>
        /// 更改价格为套餐的相关价格
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesRelatedTMLC(string tmlcID)
        {
            var baseDishList = GetBaseDishList();
            var dictTMLC = GetBaseTMLCDishList();
            // Returns the base list unchanged when there are no TMLC groups or no group for
            // tmlcID. An empty group also leaves it unchanged, because the foreach then does
            // nothing.
            if (dictTMLC.Count <= 0)
            {
                return baseDishList;
            }
            if (!dictTMLC.Contains(tmlcID))
            {
                return baseDishList;
            }
            var tmlcDishList = dictTMLC[tmlcID].ToList();
            if (tmlcDishList.Count > 0)
            {
                // Prices are changed on the list returned by CommonTool.Clone, not on the list
                // from GetBaseDishList.
                baseDishList = CommonTool.Clone(baseDishList);
            }
            foreach (BaseTMLCDish tmlcDish in tmlcDishList)
            {
                var baseDish = baseDishList.Where(o => string.Equals(o.UID, tmlcDish.DishID)).ToList();
                if (baseDish.Count > 0)
                {
                    var dish = baseDish.First();
                    //改变价格为套餐的关联价格
                    dish.SalePrice = tmlcDish.DishPrice;
                    // Unlike GetBaseDishRelatedTingMian, VipPrice is overwritten as well, so a
                    // CuXiao special price set by GetBaseDishList is replaced by the TMLC price
                    // here.
                    dish.VipPrice = tmlcDish.DishPrice;
                }
            }
            return baseDishList;
        }

        /// <summary>
        /// 获取所有商品信息
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetDishesForDinner(string tmlcID, string dishTypeID, string keyWord)
        {
            // Prices come from GetDishesRelatedTMLC. The GetDishesToOrder filters are then applied
            // lazily, narrowed by type when dishTypeID is not blank, and the result goes through
            // the keyword search in GetSearchedDishes.
            var baseDishList = GetDishesRelatedTMLC(tmlcID);
            string[] nonUseTypes = GetLocalDishTypeIDs().Split(',', '，');
            var searchDishList = baseDishList.Where(o =>
                !string.IsNullOrWhiteSpace(o.DishCode) &&
                !o.IsSelfHelp &&
                !string.Equals(o.TypeID, UserManager.CurrentStoreID.ToString() + "11111") && string.IsNullOrWhiteSpace(o.SpecsDishUID) && !nonUseTypes.Contains("'" + o.TypeID + "'")
                );
            if (!string.IsNullOrWhiteSpace(dishTypeID))
            {
                searchDishList = searchDishList.Where(o => string.Equals(o.TypeID, dishTypeID));
            }
            if (string.Equals(Dalvedex.Common.Settings.GetSystemConfig("IsShowPeiCaiWithoutMilkTea", "0"), "0"))
            {
                searchDishList = searchDishList.Where(o => !o.IsPeiCai);
            }
            return GetSearchedDishes(searchDishList.ToList(), keyWord); ;
        }

        /// <summary>
        /// 获取所有的配菜
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetAllSideDishes()
        {
            // Side dishes that are not self-help, have a DishCode and are not under the synthetic
            // type. Spec variants and locally hidden types are not excluded.
            return GetBaseDishList().Where(o => o.IsPeiCai && !o.IsSelfHelp && !string.IsNullOrWhiteSpace(o.DishCode) && !string.Equals(o.TypeID, UserManager.CurrentStoreID.ToString() + "11111")).ToList();
        }

        /// <summary>
        /// 获取相关的配菜信息
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetRelatedSideDishes(string dishID)
        {
            // Collects the PeiCaiUIDs linked to dishID, then keeps the side dishes whose UID is
            // among them, in base list order. Links to dishes that fail the GetAllSideDishes
            // filter drop out.
            var dishPeiCaiList = GetBaseDishPeiCaiList();
            List<string> peiCaiIDs = dishPeiCaiList.Where(o => string.Equals(o.DishUID, dishID)).Select(o => o.PeiCaiUID).ToList();
            return GetAllSideDishes().Where(o => peiCaiIDs.Contains(o.UID)).ToList();
        }

        /// <summary>
        /// 获取所有的规格菜
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetSpecDishes(string dishID)
        {
            // Resolves the spec parent: a variant points to its parent through SpecsDishUID, while
            // a parent has that field blank. Asking for variant C with SpecsDishUID P returns P
            // and every dish whose SpecsDishUID is P. An unknown dishID gives an empty list.
            var dish = GetBaseDish(dishID);
            if (dish != null)
            {
                var baseDishID = string.IsNullOrWhiteSpace(dish.SpecsDishUID) ? dish.UID : dish.SpecsDishUID;
                return GetRelatedSpecDishes(baseDishID);
            }
            else
            {
                return new List<BaseDish>();
            }
        }


        /// <summary>
        /// 获取相关的规格菜
        /// </summary>
        /// <returns></returns>
        public List<BaseDish> GetRelatedSpecDishes(string dishID)
        {
            // Returns the parent plus its variants, ordered by DisplayOrder. The argument is
            // expected to be the parent's UID; a variant's UID finds only that variant and any
            // dishes that point at it.
            return GetBaseDishList().Where(o => string.Equals(o.UID, dishID) || string.Equals(o.SpecsDishUID, dishID)).OrderBy(o => o.DisplayOrder).ToList();
        }


        /// <summary>
        /// GetRelatedSpecDishesWithTMLC-获取相关的关联了套餐方案的规格菜
        /// </summary>
        /// <param name="tmlcID">{string}套餐方案ID</param>
        /// <param name="dishID">{string}商品ID</param>
        /// <returns>List<BaseDish></returns>
        public List<BaseDish> GetRelatedSpecDishesWithTMLC(string tmlcID, string dishID)
        {
            // Same selection as GetRelatedSpecDishes, but taken from the TMLC-priced list returned
            // by GetDishesRelatedTMLC.
            return GetDishesRelatedTMLC(tmlcID).Where(o => string.Equals(o.UID, dishID) || string.Equals(o.SpecsDishUID, dishID)).OrderBy(o => o.DisplayOrder).ToList();
        }


        /// <summary>
        /// 获取商品关联的做法
        /// </summary>
        /// <returns></returns>
        public List<BaseDishZuoFa> GetRelatedZuoFas(string dishID)
        {
            // The dish's ZuoFa links, in the order of GetBaseDishZuoFaList.
            return GetBaseDishZuoFaList().Where(o => string.Equals(o.DishID, dishID)).ToList();
        }

        /// <summary>
        /// 获取所有的做法
        /// </summary>
        /// <returns></returns>
        public List<BaseZuoFa> GetBaseZuoFaListByTypeID(string typeID)
        {
            // A blank typeID also matches ZuoFa rows whose ZuoFaTypeID is the text "NULL" in any
            // case, besides rows whose ZuoFaTypeID equals the argument.
            return GetBaseZuoFaList().Where(o => string.Equals(o.ZuoFaTypeID, typeID) || (string.Equals(o.ZuoFaTypeID, "NULL", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(typeID))).ToList();
        }


        /// <summary>
        /// GetCurrentCanBie-获取当前餐别
        /// </summary>
        /// <returns></returns>
        public BaseCanBie GetCurrentCanBie()
        {
            // Formatting and re-parsing drops fractional seconds, so comparisons run at one-second
            // resolution against start and end times built the same way.
            DateTime curTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            var curCanBieList = GetBaseCanBieList();
            BaseCanBie vBaseCanBie = null;

            // Checks CanBie entries in SeqID order and stops at the first whose window contains
            // the current time; returns null when none does.
            for (int i = 0; i < curCanBieList.Count; i++)
            {
                BaseCanBie objBaseCanBie = curCanBieList[i];
                //用当天日期作为开始和结束时间年月日部分
                string strStartTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + objBaseCanBie.StartTime.ToString("HH:mm:ss");
                string strEndTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + objBaseCanBie.EndTime.ToString("HH:mm:ss");
                DateTime dtmStart = DateTime.Parse(strStartTime);
                DateTime dmtEnd = DateTime.Parse(strEndTime);
                //由于餐别结束时间和开始时间年月日部分为同一天，弄清楚餐别开始和结束时间的前后，16:00:59-02:00:00克作为同一天处理
                if (dtmStart.CompareTo(dmtEnd) > 0)
                {
                    // For a window that wraps past midnight (start later than end), the CanBie
                    // applies unless the current time lies strictly between end and start. With
                    // 16:00:59 to 02:00:00, both 23:00 and 01:30 match, but 10:00 does not.
                    if (curTime.CompareTo(dtmStart) < 0 && curTime.CompareTo(dmtEnd) > 0)
                    {
                        continue;
                    }
                    else
                    {
                        vBaseCanBie = objBaseCanBie;
                        break;
                    }
                }
                else if (curTime.CompareTo(dtmStart) >= 0 && curTime.CompareTo(dmtEnd) <= 0)
                {
                    // For a same-day window, both ends are inclusive: a window of 11:00:00 to
                    // 14:00:00 matches at exactly 14:00:00.
                    vBaseCanBie = objBaseCanBie;
                    break;
                }
            }
            return vBaseCanBie;
        }


        /// <summary>
        /// 获取当前可以使用的促销方案
        /// </summary>
        /// <returns></returns>
        public BaseDishCuXiao GetCurrentCuXiao()
        {
            // Any exception in the lookup is caught and reported as no scheme (null).
            try
            {
                var now = DateTime.Now;
                // DayOfWeek gives Sunday as 0, so it is changed to 7. Days then run from 1
                // (Monday) to 7 (Sunday), and those are the digits searched for in Weeks.
                short curWeek = Convert.ToInt16(now.DayOfWeek);
                if (curWeek == 0)
                {
                    curWeek = 7;
                }
                var curCanBie = GetCurrentCanBie();
                if (object.Equals(null, curCanBie))
                {
                    return null;
                }
                // A scheme qualifies when Weeks contains the weekday digit and CanBieIds contains
                // the current CanBie UID (both as substring tests), and the current time falls
                // between StartDate and EndDate inclusive. The earliest-added qualifying scheme
                // wins. With no current CanBie, no scheme is returned.
                var cuxiaoFangAN = GetBaseDishCuXiaoList().Where(o => o.Weeks.Contains(curWeek.ToString()) && o.CanBieIds.Contains(curCanBie.UID) && o.StartDate.CompareTo(now) <= 0 && o.EndDate.CompareTo(now) >= 0).OrderBy(o => o.AddTime).ToList();
                if (cuxiaoFangAN.Count > 0)
                {
                    return cuxiaoFangAN.First();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 获取作为特价菜的商品
        /// </summary>
        /// <returns></returns>
        public SortedList<string, BaseDishCuXiaoDetail> GetCurrentCuXiaoDishes()
        {
            // Keyed by DishID. SortedList.Add throws ArgumentException if the scheme lists the
            // same dish twice, and this method does not catch it.
            SortedList<string, BaseDishCuXiaoDetail> cuxiaoDish = new SortedList<string, BaseDishCuXiaoDetail>();
            var cuXiaoFangAn = GetCurrentCuXiao();
            if (object.Equals(null, cuXiaoFangAn))
            {
                return cuxiaoDish;
            }
            foreach (BaseDishCuXiaoDetail cuxiaoDetail in GetBaseDishCuXiaoDetailList().Where(o => string.Equals(o.CuXiaoUID, cuXiaoFangAn.UID)))
            {
                cuxiaoDish.Add(cuxiaoDetail.DishID, cuxiaoDetail);
            }
            return cuxiaoDish;

        }

        /// <summary>
        /// 获取当前特价菜
        /// </summary>
        /// <param name="dishID"></param>
        /// <returns></returns>
        public BaseDishCuXiaoDetail GetCurrentCuXiaoDish(string dishID, out string cuXiaoFangAnID)
        {
            // cuXiaoFangAnID is set to the scheme's UID as soon as a scheme is current, even when
            // the dish is not in it and null is returned. It stays "" when there is no current
            // scheme.
            cuXiaoFangAnID = "";
            var cuXiaoFangAn = GetCurrentCuXiao();
            if (object.Equals(null, cuXiaoFangAn))
            {
                return null;
            }
            cuXiaoFangAnID = cuXiaoFangAn.UID;
            var dish = GetBaseDishCuXiaoDetailList().Where(o => string.Equals(o.CuXiaoUID, cuXiaoFangAn.UID) && string.Equals(o.DishID, dishID));
            if (dish.Count() <= 0)
            {
                return null;
            }
            return dish.First();
        }


        public List<BaseActivityDetail> GetRelatedActivityDetails(string activityID)
        {
            return GetBaseActivityDetailList().Where(o => string.Equals(o.ActivityID, activityID)).ToList();
        }

        /// <summary>
        /// GetDishActivity-获取菜品方案
        /// </summary>
        /// <returns></returns>
        public List<BaseActivity> GetDishActivity()
        {
            // Returns an empty list unless IsUseActivity is "1" and a CanBie is current.
            List<BaseActivity> baseActivityList = new List<BaseActivity>();
            //检测菜品方案系统参数是否启用，如果没有启用，返回空
            if (Dalvedex.Common.Settings.GetSystemConfig("IsUseActivity", "0") != "1")
            {
                return baseActivityList;
            }
            BaseCanBie curCanBie = GetCurrentCanBie();
            if (curCanBie == null)
            {
                return baseActivityList;
            }
            var now = DateTime.Now;
            short curWeek = Convert.ToInt16(now.DayOfWeek);
            if (curWeek == 0)
            {
                curWeek = 7;
            }
            // ActivityType 0, 1 and 7 count as dish activities. A long-term activity only needs to
            // have started; any other activity needs the current time between StartTime and
            // EndTime inclusive.
            var allBaseActivityList = GetBaseActivityList().Where(o =>
                (o.ActivityType == 0 || o.ActivityType == 1 || o.ActivityType == 7)
                &&
                (
                (o.IsLongTerm && (o.StartTime.CompareTo(now) <= 0))
                ||
                (!o.IsLongTerm && (o.StartTime.CompareTo(now) <= 0) && (o.EndTime.CompareTo(now) >= 0))
                )).ToList();

            if (allBaseActivityList.Any())
            {
                foreach (var item in allBaseActivityList)
                {
                    // A blank Weeks or CanBieIDs means no restriction. Otherwise the weekday digit
                    // or the CanBie UID must appear in the string.
                    if ((string.IsNullOrWhiteSpace(item.Weeks) || item.Weeks.Contains(curWeek.ToString())) && (string.IsNullOrWhiteSpace(item.CanBieIDs) || item.CanBieIDs.Contains(curCanBie.UID)))
                    {
                        baseActivityList.Add(item);
                    }
                }
            }

            return baseActivityList;
        }

        /// <summary>
        /// GetActivityDetailsForDishActivity-获取菜品活动方案明细
        /// </summary>
        /// <returns></returns>
        public List<BaseActivityDetail> GetActivityDetailsForDishActivity()
        {
            // Joins details to the currently valid dish activities by ActivityID, so details of
            // activities that GetDishActivity filtered out never appear. Distinct removes repeats
            // the join could produce.
            var details = from detail in GetBaseActivityDetailList()
                          join activity in GetDishActivity() on detail.ActivityID equals activity.UID
                          select detail;
            return details.Distinct().ToList();
        }

        /// <summary>
        /// GetActivityDetail-获取指定的方案明细
        /// </summary>
        /// <param name="detailID"></param>
        /// <returns></returns>
        public BaseActivityDetail GetActivityDetail(string detailID)
        {
            // Returns the detail only when its activity is currently valid according to
            // GetDishActivity; otherwise null.
            var details = from detail in GetBaseActivityDetailList().Where(o => string.Equals(o.UID, detailID))
                          join activity in GetDishActivity() on detail.ActivityID equals activity.UID
                          select detail;
            return details.Distinct().FirstOrDefault();
        }


        /// <summary>
        /// GetZengQuanActivity-获取送券方案
        /// </summary>
        /// <returns></returns>
        public List<BaseActivity> GetZengQuanActivity()
        {
            List<BaseActivity> baseActivityList = new List<BaseActivity>();
            //检测菜品方案系统参数是否启用，如果没有启用，返回空
            if (Dalvedex.Common.Settings.GetSystemConfig("IsUseActivity", "0") != "1")
            {
                return baseActivityList;
            }
            BaseCanBie curCanBie = GetCurrentCanBie();
            if (curCanBie == null)
            {
                return baseActivityList;
            }
            var now = DateTime.Now;
            short curWeek = Convert.ToInt16(now.DayOfWeek);
            if (curWeek == 0)
            {
                curWeek = 7;
            }
            // Types 3 and 5 form this group. The date, week and CanBie rules are the same as in
            // GetDishActivity.
            var allBaseActivityList = GetBaseActivityList().Where(o =>
                (o.ActivityType == 3 || o.ActivityType == 5) &&
                (
                (o.IsLongTerm && (o.StartTime.CompareTo(now) <= 0))
                ||
                (!o.IsLongTerm && (o.StartTime.CompareTo(now) <= 0) && (o.EndTime.CompareTo(now) >= 0))
                )).ToList();

            if (allBaseActivityList.Any())
            {
                foreach (var item in allBaseActivityList)
                {
                    if ((string.IsNullOrWhiteSpace(item.Weeks) || item.Weeks.Contains(curWeek.ToString())) && (string.IsNullOrWhiteSpace(item.CanBieIDs) || item.CanBieIDs.Contains(curCanBie.UID)))
                    {
                        baseActivityList.Add(item);
                    }
                }
            }

            return baseActivityList;
        }

        /// <summary>
        /// GetAllFullAmountActivities-获取满份方案
        /// </summary>
        /// <returns></returns>
        public List<BaseActivity> GetAllFullAmountActivities()
        {
            List<BaseActivity> baseActivityList = new List<BaseActivity>();
            //检测菜品方案系统参数是否启用，如果没有启用，返回空
            if (Dalvedex.Common.Settings.GetSystemConfig("IsUseActivity", "0") != "1")
            {
                return baseActivityList;
            }
            BaseCanBie curCanBie = GetCurrentCanBie();
            if (curCanBie == null)
            {
                return baseActivityList;
            }
            var now = DateTime.Now;
            short curWeek = Convert.ToInt16(now.DayOfWeek);
            if (curWeek == 0)
            {
                curWeek = 7;
            }

            // Types 2, 4, 9 and 10, ordered by ActivityType, so callers see them in the order 2,
            // 4, 9, 10. The list is read through Instance, the shared instance, rather than
            // through this.
            var allBaseActivityList = Instance.GetBaseActivityList().Where(o =>
                      (o.ActivityType == 4 || o.ActivityType == 2 || o.ActivityType == 10 || o.ActivityType == 9) &&
                      (
                      (o.IsLongTerm && (o.StartTime.CompareTo(now) <= 0))
                      ||
                      (!o.IsLongTerm && (o.StartTime.CompareTo(now) <= 0) && (o.EndTime.CompareTo(now) >= 0))
                      )).OrderBy(o => o.ActivityType).ToList();

            if (allBaseActivityList.Any())
            {
                foreach (var item in allBaseActivityList)
                {
                    if ((string.IsNullOrWhiteSpace(item.Weeks) || item.Weeks.Contains(curWeek.ToString())) && (string.IsNullOrWhiteSpace(item.CanBieIDs) || item.CanBieIDs.Contains(curCanBie.UID)))
                    {
                        baseActivityList.Add(item);
                    }
                }
            }

            return baseActivityList;
        }


        /// <summary>
        /// GetAllWeChatActivityList-获取所有包含方案
        /// </summary>
        /// <returns></returns>
        public List<WeChatPromotionActivity> GetAllWeChatActivityList()
        {
            List<WeChatPromotionActivity> waimaiActivityList = new List<WeChatPromotionActivity>();
            //检测菜品方案系统参数是否启用，如果没有启用，返回空
            if (Dalvedex.Common.Settings.GetSystemConfig("IsUseActivity", "0") != "1")
            {
                return waimaiActivityList;
            }
            BaseCanBie curCanBie = GetCurrentCanBie();
            if (curCanBie == null)
            {
                return waimaiActivityList;
            }
            DateTime now = DateTime.Now;
            short curWeek = Convert.ToInt16(now.DayOfWeek);
            if (curWeek == 0)
            {
                curWeek = 7;
            }
            // Unlike the BaseActivity getters, a blank Weeks or CanBieIDs does not mean "any":
            // both must contain the current values. EndTime is always checked, since there is no
            // long-term case here.
            return GetBaseWeChatActivityList().Where(o =>
                    (o.StartTime.CompareTo(now) <= 0) && (o.EndTime.CompareTo(now) >= 0)
                    && (o.Weeks.Contains(curWeek.ToString()) && o.CanBieIDs.Contains(curCanBie.UID))
                    ).ToList();
        }

        /// <summary>
        /// GetBaseZheKouListRelatedCanBie-获取折扣模版
        /// </summary>
        /// <returns></returns>
        public List<BaseZheKouTemplate> GetBaseZheKouListRelatedCanBie()
        {
            // With no current CanBie, all templates are returned. Otherwise a template's CanBieID
            // must contain the current CanBie UID as a substring.
            BaseCanBie curCanBie = GetCurrentCanBie();
            if (object.Equals(null, curCanBie))
            {
                return GetBaseZheKouTemplateList();
            }
            return GetBaseZheKouTemplateList().Where(o => o.CanBieID.Contains(curCanBie.UID)).ToList();
        }

        /// <summary>
        /// GetSpecialZheKouListRelatedCanBie-获取指定类型折扣模版
        /// </summary>
        /// <returns></returns>
        public List<BaseZheKouTemplate> GetSpecialZheKouListRelatedCanBie(bool isMember)
        {
            BaseCanBie curCanBie = GetCurrentCanBie();
            if (object.Equals(null, curCanBie))
            {
                // Same rule as GetBaseZheKouListRelatedCanBie, limited to member-price or
                // non-member templates according to isMember.
                return GetBaseZheKouTemplateList().Where(o => o.IsHuiYuanPrice == isMember).ToList();
            }
            return GetBaseZheKouTemplateList().Where(o => o.IsHuiYuanPrice == isMember && o.CanBieID.Contains(curCanBie.UID)).ToList();
        }

        /// <summary>
        /// GetBaseZheKou-获取指定折扣方案
        /// </summary>
        /// <param name="zheKouID"></param>
        /// <returns></returns>
        public BaseZheKouTemplate GetBaseZheKou(string zheKouID)
        {
            if (string.IsNullOrWhiteSpace(zheKouID))
            {
                return null;
            }
            // Matches the local UID or the ZongBuUID and returns the first hit in cached order,
            // where member-price templates come first.
            var zheKouList = GetBaseZheKouTemplateList().Where(o => string.Equals(o.UID, zheKouID) || string.Equals(o.ZongBuUID, zheKouID)).ToList();
            if (zheKouList.Count > 0)
            {
                return zheKouList.First();
            }
            return null;
        }

        /// <summary>
        /// GetRelatedZheKouDetails-获取相关的折扣明细
        /// </summary>
        /// <param name="zheKouID"></param>
        /// <returns></returns>
        public List<BaseZheKouDetail> GetRelatedZheKouDetails(string zheKouID)
        {
            // Returns null, not an empty list, for a blank ID, so callers must check for null.
            if (string.IsNullOrWhiteSpace(zheKouID))
            {
                return null;
            }
            return GetBaseZheKouDetailList().Where(o => string.Equals(o.TemplateID, zheKouID)).ToList();
        }

        /// <summary>
        /// GetBaseZheKouCWKM-获取相关的折扣财务科目
        /// </summary>
        /// <param name="zheKouID"></param>
        /// <returns></returns>
        public List<BaseZheKouDetail> GetBaseZheKouCWKM(string zheKouID)
        {
            // Returns the same BaseZheKouDetail rows as GetRelatedZheKouDetails for the same ID,
            // including null for a blank ID.
            if (string.IsNullOrWhiteSpace(zheKouID))
            {
                return null;
            }
            return GetBaseZheKouDetailList().Where(o => string.Equals(o.TemplateID, zheKouID)).ToList();
        }

        /// <summary>
        /// GetBasePrinter-获取指定打印机
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public BasePrinter GetBasePrinter(string printerID)
        {
            if (string.IsNullOrWhiteSpace(printerID))
            {
                return null;
            }
            var printerList = GetBasePrinterList().Where(o => string.Equals(o.UID, printerID)).ToList();
            if (printerList.Count > 0)
            {
                return printerList.First();
            }
            return null;
        }

        /// <summary>
        /// GetBaseCaiWuKeMu-获取指定财务科目
        /// </summary>
        /// <param name="cwkmID"></param>
        /// <returns></returns>
        public BaseCaiWuKeMu GetBaseCaiWuKeMu(string cwkmID, bool onlyEnabled = true)
        {
            // onlyEnabled defaults to true, so NeedShouQuanCwkm, IsSpecialPayManner and
            // GetRelatedCaiWuKeMu, which call this with one argument, never see disabled subjects.
            if (string.IsNullOrWhiteSpace(cwkmID))
            {
                return null;
            }
            List<BaseCaiWuKeMu> cwkmList;
            if (onlyEnabled)
            {
                cwkmList = GetBaseCaiWuKeMuList(true).Where(o => string.Equals(o.UID, cwkmID)).ToList();
            }
            else { cwkmList = GetAllBaseCaiWuKeMuList().Where(o => string.Equals(o.UID, cwkmID)).ToList(); }
            if (cwkmList.Count > 0)
            {
                return cwkmList.First();
            }
            return null;
        }

        /// <summary>
        /// GetBaseCaiWuKeMuBaseName-根据名称获取指定财务科目
        /// </summary>
        /// <param name="cwkmName"></param>
        /// <returns></returns>
        public BaseCaiWuKeMu GetBaseCaiWuKeMuBaseName(string cwkmName)
        {
            if (string.IsNullOrWhiteSpace(cwkmName))
            {
                return null;
            }
            // Exact CWKMName match among enabled subjects; returns the first in DisplayOrder.
            var cwkmList = GetBaseCaiWuKeMuList(true).Where(o => string.Equals(o.CWKMName, cwkmName)).ToList();
            if (cwkmList.Count > 0)
            {
                return cwkmList.First();
            }
            return null;
        }

        /// <summary>
        /// GetBaseCaiWuKeMusForQianTai-获取前台财务科目
        /// </summary>
        /// <returns></returns>
        public List<BaseCaiWuKeMu> GetBaseCaiWuKeMusForQianTai()
        {

            return GetBaseCaiWuKeMuList(true).Where(o => o.IfQianTai).ToList();

        }
        /// <summary>
        /// GetQianTaiCaiWuKeMusForType-获取指定类型的前台财务科目
        /// </summary>
        /// <param name="cwkmTypeName"></param>
        /// <returns></returns>
        public List<BaseCaiWuKeMu> GetQianTaiCaiWuKeMusForType(string cwkmTypeName)
        {

            // CWKMTypeName comes from the join in GetAllBaseCaiWuKeMuList, and subjects with no
            // type have "", so passing "" selects the untyped QianTai subjects.
            return GetBaseCaiWuKeMuList(true).Where(o => o.IfQianTai && string.Equals(o.CWKMTypeName, cwkmTypeName)).ToList();

        }


        /// <summary>
        /// NeedShouQuanCwkm-财务科目是否需要授权
        /// </summary>
        /// <param name="cwkmID"></param>
        /// <returns></returns>
        public bool NeedShouQuanCwkm(string cwkmID)
        {
            // An ID that resolves to no enabled subject is treated as needing authorization
            // (true). Otherwise authorization is needed only when the subject has IfShouQuan and
            // the current user lacks the 付款方式授权 right. A null current user fails HasRight and so
            // also needs authorization.
            BaseCaiWuKeMu cwkm = GetBaseCaiWuKeMu(cwkmID);
            if (object.Equals(null, cwkm))
            {
                return true;
            }
            return cwkm.IfShouQuan && !HasRight(UserManager.CurrentUser, E_SYSTEM_RIGHT.付款方式授权);
        }



        /// <summary>
        /// GetMemberCaiWuKeMu-获取会员卡财务科目
        /// </summary>
        /// <returns></returns>
        public BaseCaiWuKeMu GetMemberCaiWuKeMu()
        {
            // && binds tighter than ||, so a subject matches when its name contains 会员卡 and it has
            // no type, or when its type name is exactly 会员卡. OrderByDescending on IfQianTai puts
            // QianTai subjects first. Returns null when nothing matches.
            return GetBaseCaiWuKeMuList(true).Where(o => o.CWKMName.Contains("会员卡") && string.IsNullOrWhiteSpace(o.CWKMTypeName) || string.Equals(o.CWKMTypeName, "会员卡")).OrderByDescending(o => o.IfQianTai).FirstOrDefault();

        }

        /// <summary>
        /// GetSpecialCaiWuKeMu-获取特定财务科目
        /// </summary>
        /// <param name="cwkmName"></param>
        /// <returns></returns>
        public BaseCaiWuKeMu GetSpecialCaiWuKeMu(string cwkmName)
        {
            if (string.IsNullOrWhiteSpace(cwkmName))
            {
                return null;
            }
            // First pass: the name equals cwkmName, and the subject either has no type or has a
            // type with that same name. If nothing matches, the second pass takes any enabled
            // subject whose type name equals cwkmName. Each pass prefers IfQianTai subjects.
            var list =
                GetBaseCaiWuKeMuList(true).Where(o => string.Equals(o.CWKMName, cwkmName) && (string.IsNullOrWhiteSpace(o.CWKMTypeName) || string.Equals(o.CWKMTypeName, cwkmName))).OrderByDescending(o => o.IfQianTai).ToList();
            if (list.Count > 0)
            {
                return list.First();
            }
            list =
                GetBaseCaiWuKeMuList(true).Where(o => string.Equals(o.CWKMTypeName, cwkmName)).OrderByDescending(o => o.IfQianTai).ToList();
            if (list.Count > 0)
            {
                return list.First();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// GetSpecialCaiWuKeMu-获取特定财务科目
        /// </summary>
        /// <param name="cwkmName"></param>
        /// <param name="cwkmTypeName"></param>
        /// <returns></returns>
        public BaseCaiWuKeMu GetSpecialCaiWuKeMu(string cwkmName, string cwkmTypeName)
        {
            if (string.IsNullOrWhiteSpace(cwkmName))
            {
                return null;
            }
            var list = new List<BaseCaiWuKeMu>();
            // With a blank type, the name must match and the subject must have no type or a type
            // name equal to the blank argument. With a type given, both name and type must match
            // exactly.
            if (string.IsNullOrWhiteSpace(cwkmTypeName))
            {
                list = GetBaseCaiWuKeMuList(true).Where(o => string.Equals(o.CWKMName, cwkmName) && (string.IsNullOrWhiteSpace(o.CWKMTypeName) || string.Equals(o.CWKMTypeName, cwkmTypeName))).OrderByDescending(o => o.IfQianTai).ToList();
            }
            else
            {
                list = GetBaseCaiWuKeMuList(true).Where(o => string.Equals(o.CWKMName, cwkmName) && string.Equals(o.CWKMTypeName, cwkmTypeName)).OrderByDescending(o => o.IfQianTai).ToList();
            }
            if (list.Count > 0)
            {
                return list.First();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// IsSpecialPayManner-是否为特定付款方式
        /// </summary>
        /// <param name="cwkuid"></param>
        /// <param name="specialName"></param>
        /// <returns></returns>
        public bool IsSpecialPayManner(string cwkuid, string specialName)
        {
            // An unknown or disabled subject is never special. When the subject's CWKMTypeID
            // resolves to a type, that type's Name is compared; otherwise the trimmed subject name
            // is compared.
            BaseCaiWuKeMu cwkm = GetBaseCaiWuKeMu(cwkuid);
            if (object.Equals(null, cwkm))
            {
                return false;
            }
            //根据财务科目中的类型主键获取财务科目类型名称
            if (string.IsNullOrWhiteSpace(cwkm.CWKMTypeID))
            {
                return string.Equals(cwkm.CWKMName.Trim(), specialName);
            }
            var type = GetBaseCaiWuKeMuType(cwkm.CWKMTypeID.Trim());
            if (!object.Equals(null, type))
            {
                return string.Equals(type.Name, specialName);
            }
            return string.Equals(cwkm.CWKMName.Trim(), specialName);
        }

        /// <summary>
        /// GetRelatedCaiWuKeMu-获取相关联的财务科目
        /// </summary>
        /// <param name="cwkmID"></param>
        /// <returns></returns>
        public BaseCaiWuKeMu GetRelatedCaiWuKeMu(string cwkmID)
        {
            if (string.IsNullOrWhiteSpace(cwkmID))
            {
                return null;
            }
            // Uses the subject's first voucher link and resolves its GuanLianCWKM among enabled
            // subjects. Returns null when there is no link or when the target is missing or
            // disabled.
            var cwkmList = GetBaseCWKMDiYongQuanList().Where(o => string.Equals(o.CWKMID, cwkmID)).ToList();
            if (cwkmList.Count <= 0)
            {
                return null;
            }
            var relatedCaiWuKeMu = GetBaseCaiWuKeMu(cwkmList.First().GuanLianCWKM);
            return relatedCaiWuKeMu;
        }

        /// <summary>
        /// GetBaseCaiWuKeMuType-获取指定财务科目类型
        /// </summary>
        /// <param name="cwkmTypeID"></param>
        /// <returns></returns>
        public BaseCaiWuKeMuType GetBaseCaiWuKeMuType(string cwkmTypeID)
        {
            if (string.IsNullOrWhiteSpace(cwkmTypeID))
            {
                return null;
            }
            var cwkmTypeList = GetBaseCaiWuKeMuTypeList().Where(o => string.Equals(o.UID, cwkmTypeID)).ToList();
            if (cwkmTypeList.Count > 0)
            {
                return cwkmTypeList.First();
            }
            return null;
        }

        /// <summary>
        /// GetBaseCaiWuKeMuTypeBaseName-根据名称获取指定财务科目类型
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public BaseCaiWuKeMuType GetBaseCaiWuKeMuTypeBaseName(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return null;
            }
            var cwkmTypeList = GetBaseCaiWuKeMuTypeList().Where(o => string.Equals(o.Name, typeName)).ToList();
            if (cwkmTypeList.Count > 0)
            {
                return cwkmTypeList.First();
            }
            return null;
        }

        /// <summary>
        /// GetBaseZhuoTai-获取指定桌台
        /// </summary>
        /// <param name="zhuoTaiID"></param>
        /// <returns></returns>
        public BaseZhuoTai GetBaseZhuoTai(string zhuoTaiID)
        {
            if (string.IsNullOrWhiteSpace(zhuoTaiID))
            {
                return null;
            }
            var ztList = GetBaseZhuoTaiList().Where(o => string.Equals(o.UID, zhuoTaiID)).ToList();
            if (ztList.Count > 0)
            {
                return ztList.First();
            }
            return null;
        }

        /// <summary>
        /// GetGroupUser-获取指定用户
        /// </summary>
        /// <param name="userUID"></param>
        /// <returns></returns>
        public SysGroupUser GetGroupUser(string userUID)
        {
            if (string.IsNullOrWhiteSpace(userUID))
            {
                return null;
            }
            var ztList = GetGroupUserList().Where(o => string.Equals(o.UID, userUID)).ToList();
            if (ztList.Count > 0)
            {
                return ztList.First();
            }
            return null;
        }

        /// <summary>
        /// GetManagerUser-获取操作员
        /// </summary>
        /// <returns></returns>
        public SysGroupUser GetManagerUser()
        {
            // The first enabled user flagged IsManager, in stored order, or null.
            var userList = GetGroupUserList().Where(o => o.IsManager).ToList();
            if (userList.Count > 0)
            {
                return userList.First();
            }
            return null;
        }

        /// <summary>
        /// GetGuestManager-获取管（一级）账户-1个
        /// </summary>
        /// <returns></returns>
        public List<SysGroupUser> GetGuestManager()
        {
            // All enabled users flagged IsGuestManager; the list may be empty.
            var userList = GetGroupUserList().Where(o => o.IsGuestManager).ToList();
            return userList;

        }

        public List<BaseZuoFaType> GetZuoFaTypeRelatedDish(string dishID)
        {
            var zuoFaTypeList = GetBaseZuoFaTypeList();
            // Joins the dish's ZuoFa links to ZuoFa types on ZuoFaTypeID. Links whose type ID is
            // '' join to the placeholder type that GetBaseZuoFaTypeList inserts; the result then
            // goes through Distinct and is ordered by Memo.
            var relatedList = (from p in GetRelatedZuoFas(dishID)
                               join r in zuoFaTypeList on p.ZuoFaTypeID equals r.UID
                               select r).ToList();
            return relatedList.Distinct().OrderBy(o => o.Memo).ToList();
        }

        /// <summary>
        /// Types that have at least one enabled ZuoFa, taken from the ZuoFa list rather than from
        /// any dish's links.
        /// </summary>
        public List<BaseZuoFaType> GetZuoFaTypeIncludeZuoFa()
        {
            var zuoFaTypeList = GetBaseZuoFaTypeList();
            var zuoFaList = GetBaseZuoFaList();
            var relatedList = (from p in zuoFaList
                               join r in zuoFaTypeList on p.ZuoFaTypeID equals r.UID
                               select r).ToList();
            return relatedList.Distinct().OrderBy(o => o.Memo).ToList();
        }

        public List<BaseZuoFa> GetZuoFaRelatedDish(string dishID, string zuoFaTypeID)
        {

            var zuoFaList = GetBaseZuoFaList();
            var relatedList = (from p in GetRelatedZuoFas(dishID)
                               join r in zuoFaList on p.ZuoFaID equals r.UID
                               select r).ToList();
            // Resolves the dish's links to ZuoFa rows, then keeps those of the given type. A blank
            // type also accepts the text "NULL", as in GetBaseZuoFaListByTypeID.
            return relatedList.Distinct().Where(o => string.Equals(o.ZuoFaTypeID, zuoFaTypeID) || (string.Equals(o.ZuoFaTypeID, "NULL", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(zuoFaTypeID))).OrderBy(o => o.Memo).ToList();
        }

        public List<BaseZuoFa> GetAllZuoFaRelatedDish(string dishID)
        {
            var zuoFaList = GetBaseZuoFaList();
            var relatedList = (from p in GetRelatedZuoFas(dishID)
                               join r in zuoFaList on p.ZuoFaID equals r.UID
                               select r).ToList();
            return relatedList.Distinct().OrderBy(o => o.Memo).ToList();
        }

        /// <summary>
        /// Every enabled ZuoFa not already linked to the dish, ordered by Memo; a dish with no
        /// links gets the whole list.
        /// </summary>
        public List<BaseZuoFa> GetAllZuoFaExcludeDishZuoFa(string dishID)
        {
            List<BaseDishZuoFa> dishZuoFaList = GetRelatedZuoFas(dishID);
            List<string> relatedDishZuoFaIDs = new List<string>();
            foreach (BaseDishZuoFa dishZuoFa in dishZuoFaList)
            {
                relatedDishZuoFaIDs.Add(dishZuoFa.ZuoFaID);
            }
            var zuoFaList = GetBaseZuoFaList().Where(o => !relatedDishZuoFaIDs.Contains(o.UID)).ToList();
            return zuoFaList.OrderBy(o => o.Memo).ToList();
        }

        public List<BaseDishZuoFa> GetBaseDishZuoFa(string dishID, bool isSpecifyZuoFaType)
        {

            List<BaseDishZuoFa> dishZuoFaList = new List<BaseDishZuoFa>();
            if (isSpecifyZuoFaType)
            {
                // true keeps links whose ZuoFaTypeID is not blank; false keeps blank ones and
                // those holding the text "NULL".
                dishZuoFaList = GetRelatedZuoFas(dishID).Where(o => !string.IsNullOrWhiteSpace(o.ZuoFaTypeID)).ToList();
            }
            else
            {
                dishZuoFaList = GetRelatedZuoFas(dishID).Where(o => string.IsNullOrWhiteSpace(o.ZuoFaTypeID) || string.Equals(o.ZuoFaTypeID, "NULL", StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
            return dishZuoFaList;
        }

        public List<BasePackageDish> GetDefaultPackageDish(string packageID)
        {
            // Members of a package with IfSelect true. GetRegularPackageDish returns the members
            // with IfSelect false, so the two together cover every member.
            return GetBasePackageDishList().Where(o => string.Equals(o.PackageID, packageID) && o.IfSelect).ToList();
        }

        public List<BasePackageDish> GetRegularPackageDish(string packageID)
        {
            return GetBasePackageDishList().Where(o => string.Equals(o.PackageID, packageID) && !o.IfSelect).ToList();
        }

        /// <summary>
        /// GetPackageReplaceDish-获取套餐换菜
        /// </summary>
        /// <param name="packageID"></param>
        /// <returns></returns>
        public HandleResult GetPackageReplaceDish(string packageID)
        {
            var result = new HandleResult();
            // Not cached: each call queries BasePackageReplaceDish joined to the replacement dish
            // and returns the raw DataTable in result.Data. Columns are aliased so each row reads
            // as a replacement: PackageDishID becomes DefaultDishID and ReplaceDishID becomes
            // DishID. packageID is escaped because it is concatenated into the SQL.
            var sqlText = "SELECT BasePackageReplaceDish.UID,BasePackageReplaceDish.PackageID,BasePackageReplaceDish.PackageDishID As DefaultDishID," +
                "BasePackageReplaceDish.ReplaceDishID AS DishID,BasePackageReplaceDish.UnitName,BasePackageReplaceDish.DishNumber,BaseDish.DishName,IFNULL(BaseDish.SpecsName,'') AS SpecsName,BasePackageReplaceDish.ZuoFaID as ZuoFaIDs,BasePackageReplaceDish.ZuoFaName as ZuoFaNames " +
                " FROM BasePackageReplaceDish INNER JOIN BaseDish ON BaseDish.UID = BasePackageReplaceDish.ReplaceDishID " +
                " WHERE BasePackageReplaceDish.PackageID = '" + EscapeSqlText(packageID) + "'";
            var orderText = "";
            // When PackageReplaceDishOrderManner is "1", rows are ordered by the replacement
            // dish's DisplayOrder, then DishCode. Otherwise no ORDER BY is added and the database
            // decides the order.
            if (string.Equals(Settings.GetSystemConfig("PackageReplaceDishOrderManner", "0"), "1"))
            {
                orderText = " ORDER BY BaseDish.DisplayOrder,BaseDish.DishCode ";
            }
            sqlText += orderText;
            // CompleteSuccess is set before the query runs, and there is no try block, so a query
            // that throws passes its exception to the caller.
            result.CompleteSuccess = true;
            result.Data = DataManager.Instance.ExecuteQueryReturnTable(sqlText);
            return result;
        }

        /// <summary>
        /// GetCurrentUserID-获取当前登录用户编号
        /// </summary>
        /// <returns></returns>
        public HandleResult GetCurrentUserID()
        {
            // Wraps UserManager.CurrentUserID in a successful HandleResult; GetCurrentUserName
            // does the same for the user's name.
            var result = new HandleResult();
            result.Data = UserManager.CurrentUserID;
            result.CompleteSuccess = true;
            return result;
        }

        /// <summary>
        /// GetCurrentUserName-获取当前登录用户姓名
        /// </summary>
        /// <returns></returns>
        public HandleResult GetCurrentUserName()
        {
            var result = new HandleResult();
            result.Data = UserManager.CurrentUserName;
            result.CompleteSuccess = true;
            return result;
        }

        /// <summary>
        /// HasLoginUserRight-获取当前登录用户权限
        /// </summary>
        /// <returns></returns>
        public HandleResult HasLoginUserRight(int rightID)
        {
            // Passes the current user's ID on, so that user must also be enabled and present in
            // GetGroupUserList.
            return HasUserRight(UserManager.CurrentUserID, rightID);
        }


        /// <summary>
        /// HasUserRight-获取指定用户权限
        /// </summary>
        /// <returns></returns>
        public HandleResult HasUserRight(string userUID, int rightID)
        {
            // There are three outcomes. An unknown user gives SetFail with a message. An exception
            // from HasRight gives SetFail with the exception's message. A missing right returns
            // the result without setting CompleteSuccess here and without calling SetFail.
            var result = new HandleResult();
            var user = GetGroupUser(userUID);
            if (object.Equals(null, user))
            {
                result.SetFail("未找到指定用户");
                return result;
            }
            try
            {
                // rightID is cast to E_SYSTEM_RIGHT without a range check. HasRight only uses its
                // integer value, so any int can be tested.
                if (HasRight(user, (E_SYSTEM_RIGHT)rightID))
                {
                    result.CompleteSuccess = true;
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.SetFail(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// HasRight-用户是否有权限
        /// </summary>
        /// <param name="userUID"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public bool HasRight(string userUID, E_SYSTEM_RIGHT right)
        {
            // An unknown or disabled user has no rights.
            var user = GetGroupUser(userUID);
            if (object.Equals(null, user))
            {
                return false;
            }
            return HasRight(user, right);
        }

        /// <summary>
        /// HasRight-用户是否有权限
        /// </summary>
        /// <param name="user"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public bool HasRight(SysGroupUser user, E_SYSTEM_RIGHT right)
        {
            if (user == null)
            {
                return false;
            }
            //操作员权限最高
            if (user.IsManager)
            {
                return true;
            }
            //先看有无该角色的权限
            var userJueSeRights = GetBaseUserJueSeList().Where(o => string.Equals(o.UserID, user.UID) && ("," + o.RightIds).Contains("," + ((int)right).ToString() + ","));
            // RightIds is a comma list. Adding a leading comma and searching for ",N," matches
            // whole IDs, which requires each ID to be followed by a comma. With RightIds "3,15,",
            // right 15 is found as ",15," inside ",3,15,", while right 5 is not. One role of the
            // user that grants the right is enough.
            if (userJueSeRights.Count() > 0)
            {
                return true;
            }
            //再看是否日后赋给该用户的权限
            var userRights = GetBaseUserRights().Where(o => string.Equals(o.UserID, user.UID) && o.RightID == (int)right).ToList();
            // Reached only when no role grants the right. The first BaseUserRight row for this
            // user and right decides the answer through IsAllow, so a deny row cannot override a
            // role grant.
            if (userRights.Count > 0)
            {
                return userRights.First().IsAllow;
            }
            return false;
        }

        /// <summary>
        /// 获取是否有折扣权限
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="zhekouid"></param>
        /// <returns></returns>
        public bool HasZheKouRight(string userID, string zhekouid)
        {
            // Not cached: every call queries BaseZheKouRight, and any row for this user and
            // template means the right is granted. Both IDs are escaped before being concatenated
            // into the SQL.
            if (string.IsNullOrWhiteSpace(userID) || string.IsNullOrWhiteSpace(zhekouid))
            {
                return false;
            }
            string sqlText = "SELECT UID FROM BaseZheKouRight with(nolock) WHERE ZheKouID = '" + EscapeSqlText(zhekouid) + "' AND UserID='" + EscapeSqlText(userID) + "'";

            DataTable result = DataManager.Instance.ExecuteQueryReturnTable(sqlText);

            if (object.Equals(null, result) || result.Rows.Count <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取是否有自由折扣权限
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool HasFreeZheKouRight(SysGroupUser user, decimal zheKouBiLi)
        {
            if (object.Equals(null, user))
            {
                return false;
            }
            // Both sides go through Formatter.GetMoneyFormatter, and the user's ZheKouBiLi must
            // not exceed the requested rate. With ZheKouBiLi 80, a request of 85 or 80 passes and
            // a request of 70 fails.
            return Formatter.GetMoneyFormatter(Convert.ToDecimal(user.ZheKouBiLi)) <= Formatter.GetMoneyFormatter(zheKouBiLi);
        }

        public bool HasFreeZheKouRightExtra(string userID, decimal zheKouBiLi)
        {
            SysGroupUser user = GetGroupUser(userID);
            if (object.Equals(null, user))
            {
                return false;
            }
            return HasFreeZheKouRight(user, zheKouBiLi);
        }

        /// <summary>
        /// 获取是否有优免权限
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool HasYouMianRight(SysGroupUser user, decimal youMianMoney, decimal orderShiJiMoney, decimal orderYouMianMoney)
        {
            if (object.Equals(null, user))
            {
                return false;
            }
            // Two limits must both hold: the fixed YouMian amount, and YouMianBiLi percent of the
            // order total (orderShiJiMoney plus orderYouMianMoney). Example: YouMian 50,
            // YouMianBiLi 10 and an order of 300 + 0 allow up to 30, so 20 passes and 40 fails on
            // the ratio.
            var hasMoney = user.YouMian >= Convert.ToDecimal(youMianMoney);
            var hasBili = Formatter.GetMoneyFormatter(Convert.ToDecimal(user.YouMianBiLi.ToString()) * (orderShiJiMoney + orderYouMianMoney) / 100) >= youMianMoney;
            return hasMoney && hasBili;
        }

        public bool HasYouMianRightExtra(string userID, decimal youMianMoney, decimal orderShiJiMoney, decimal orderYouMianMoney)
        {
            SysGroupUser user = GetGroupUser(userID);
            if (object.Equals(null, user))
            {
                return false;
            }
            return HasYouMianRight(user, youMianMoney, orderShiJiMoney, orderYouMianMoney);
        }

        /// <summary>
        /// 是否有对应的权限
        /// </summary>
        /// <param name="type"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public bool HasRightBaseType(E_RIGHT_TYPE type, E_SYSTEM_RIGHT right, object param1, object param2)
        {

            // The current user may be null. The 优免 and 折扣权限 branches check it; HasRight and
            // HasFreeZheKouRight return false for null.
            var user = UserManager.CurrentUser;
            // param1 and param2 mean different things per type: the ZheKou template ID for 折扣权限,
            // the amount and the order total for 优免, and the requested rate for 自由折扣. Unknown
            // types are denied.
            switch (type)
            {
                case E_RIGHT_TYPE.普通权限:
                    return HasRight(user, right);
                case E_RIGHT_TYPE.折扣权限:
                    if (object.Equals(null, param1))
                    {
                        return false;
                    }
                    return user != null && HasZheKouRight(user.UID, param1.ToString());
                case E_RIGHT_TYPE.优免:

                    if (object.Equals(null, param1) || object.Equals(null, param2))
                    {
                        return false;
                    }
                    decimal youMianMoney;
                    // Non-numeric text in either parameter denies the right instead of throwing.
                    bool isDecimal = decimal.TryParse(param1.ToString(), out youMianMoney);
                    if (!isDecimal)
                    {
                        return false;
                    }
                    decimal orderAmount;
                    isDecimal = decimal.TryParse(param2.ToString(), out orderAmount);
                    if (!isDecimal)
                    {
                        return false;
                    }
                    if (object.Equals(null, user))
                    {
                        return false;
                    }

                    // Same two limits as HasYouMianRight, except that param2 is taken as the full
                    // order amount rather than as the sum of two parts.
                    var hasMoney = user.YouMian >= Convert.ToDecimal(youMianMoney);
                    var hasBili = Formatter.GetMoneyFormatter(Convert.ToDecimal(user.YouMianBiLi.ToString()) * orderAmount / 100) >= youMianMoney;
                    return hasMoney && hasBili;

                case E_RIGHT_TYPE.自由折扣:

                    if (object.Equals(null, param1))
                    {
                        return false;
                    }
                    decimal zhekou;
                    isDecimal = decimal.TryParse(param1.ToString(), out zhekou);
                    if (!isDecimal)
                    {
                        return false;
                    }
                    return HasFreeZheKouRight(user, zhekou);

                default:
                    return false;
            }

        }

        /// <summary>
        /// GetXiaoFeiLeiXingDetail-获取消费类型明细
        /// </summary>
        /// <param name="xflxID"></param>
        /// <returns></returns>
        public List<BaseXiaoFeiLeiXingDetail> GetXiaoFeiLeiXingDetailExtra(string xflxID)
        {
            return GetBaseXiaoFeiLeiXingDetailList().Where(o => string.Equals(o.XFLXUID, xflxID)).ToList();
        }

        /// <summary>
        /// GetAllShowingTmlc-
        /// </summary>
        /// <returns></returns>
        public List<BaseTingMianLouCeng> GetAllShowingTmlc()
        {
            // Keeps enabled TMLC rows whose UID is not a substring of the local TMLC string, then
            // sorts them by Memo parsed as an integer (blank counts as 0) and by AddTime. A
            // non-numeric Memo makes Int32.Parse throw. GetLocalTMLCIDs is evaluated again for
            // each row.
            return GetBaseTMLCList().Where(o => o.IsEnable && !GetLocalTMLCIDs().Contains(o.UID)).OrderBy(o => string.IsNullOrWhiteSpace(o.Memo) ? 0 : Int32.Parse(o.Memo)).ThenBy(o => o.AddTime).ToList();
        }

        /// <summary>
        /// 获取本地厅面楼层方案
        /// </summary>
        /// <returns></returns>
        private string GetLocalTMLCIDs()
        {
            // Same source choice as GetLocalDishTypeIDs, using setlocaltmlc, tmlc and the TMLC
            // param, and "''" when nothing is set.
            string tmlcList = Settings.GetLocalSetting<string>("setlocaltmlc", "0") == "1" ? Settings.GetLocalSetting<string>("tmlc", "") : Settings.GetLocalParamValue("TMLC", "");
            if (string.IsNullOrWhiteSpace(tmlcList))
            {
                tmlcList = "''";
            }
            return tmlcList;
        }

        public SysUnit GetUnit(string unitName)
        {
            return GetUnitList().Where(o => string.Equals(o.UnitName, unitName)).FirstOrDefault();
        }

        /// <summary>
        /// 获取本地配置对应的打印机
        /// </summary>
        /// <returns></returns>
        public BasePrinter GetLocalPrinter()
        {
            BasePrinter printer = null;
            // Reads the per-machine localprinter setting. The value "-1" skips the direct lookup
            // and goes straight to the fallback; a missing or disabled ID also falls through,
            // because GetBasePrinter then returns null.
            string printerID = Settings.GetLocalSetting<string>("localprinter", null);
            if (printerID != "-1")
            {
                printer = Instance.GetBasePrinter(printerID);
            }
            if (object.Equals(null, printer))
            {
                var sysPrinterList = Instance.GetBasePrinterList();
                if (sysPrinterList.Count <= 0)
                {
                    return printer;
                }
                // Fallback: the first enabled printer whose DanJuList contains one of the tokens
                // 4, 5, 6 or 7, or null when none does.
                for (int k = 0; k < sysPrinterList.Count; k++)
                {
                    BasePrinter sysPrinter = sysPrinterList[k];
                    string[] printTypes = sysPrinter.DanJuList.Split(',');
                    for (int i = 0; i < printTypes.Length; i++)
                    {
                        if (printTypes[i].Equals("4") || printTypes[i].Equals("5") || printTypes[i].Equals("6") || printTypes[i].Equals("7"))
                        {
                            printer = sysPrinter;
                            break;
                        }
                    }
                    if (!object.Equals(null, printer))
                    {
                        break;
                    }
                }
            }
            return printer;
        }

        /// <summary>
        /// 获取当前沽清的商品编号
        /// </summary>
        /// <returns></returns>
        public string GetCurrentHotGuQingDishIDs()
        {
            // Builds a quoted, comma-joined ID string: dishes d1 and d2 give "'d1','d2'", and no
            // current entries give an empty string.
            var curGuQingDishes = GetCurrentGuQingList();
            if (curGuQingDishes == null || !curGuQingDishes.Any())
            {
                return string.Empty;
            }
            var curGuQingDishIds = curGuQingDishes.Select(o => o.DishID).ToList();
            return "'" + string.Join("','", curGuQingDishIds) + "'";
        }

        /// <summary>
        /// 获取当前沽清列表
        /// </summary>
        /// <returns></returns>
        public List<OrderGuQing> GetCurrentGuQingList()
        {
            // Not cached: reads every OrderGuQing row on each call, keeps those whose window
            // contains the current time (both ends inclusive) and orders them by earliest
            // GQEndTime.
            return EntityTool.GetEntityList<OrderGuQing>("").Where(o => o.GQEndTime.CompareTo(DateTime.Now) >= 0 && o.GQStartTime.CompareTo(DateTime.Now) <= 0).OrderBy(o => o.GQEndTime).ToList();
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal: a'b
            // becomes a''b, and null stays null.
            return value == null ? null : value.Replace("'", "''");
        }


    }
}
