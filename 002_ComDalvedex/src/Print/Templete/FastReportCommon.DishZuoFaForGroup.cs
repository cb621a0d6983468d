using System.Collections.Generic;
using System.Data;
using System.Linq;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Print.Templete
{
    public partial class FastReportCommon : DanJu
    {
        /// <summary>
        /// 菜品做法按做法类型分组写入分组表（DishID、做法类型、做法），同类做法以逗号连接
        /// </summary>
        /// <param name="zuoFaIDs">做法ID，逗号分隔</param>
        /// <param name="groupTable">分组表</param>
        /// <param name="dishID">关联的菜品行ID</param>
        protected void DealWithDishZuoFaForGroup(string zuoFaIDs, DataTable groupTable, string dishID)
        {
            if (string.IsNullOrWhiteSpace(zuoFaIDs))
            {
                return;
            }
            List<string> ids = zuoFaIDs.Split(',').Select(id => id.Trim()).Where(id => id.Length > 0).ToList();
            List<BaseZuoFa> zuoFas = BaseDataHandler.Instance.GetBaseZuoFaList().Where(z => ids.Contains(z.UID)).ToList();
            Dictionary<string, string> typeNames = BaseDataHandler.Instance.GetBaseZuoFaTypeList().GroupBy(t => t.UID).ToDictionary(g => g.Key, g => g.First().TypeName);
            foreach (var group in zuoFas.GroupBy(z => z.ZuoFaTypeID ?? ""))
            {
                DataRow row = groupTable.NewRow();
                row[0] = dishID;
                row[1] = typeNames.ContainsKey(group.Key) ? typeNames[group.Key] : "做法";
                row[2] = string.Join(",", group.Select(z => z.ZuoFaName));
                groupTable.Rows.Add(row);
            }
        }
    }
}
