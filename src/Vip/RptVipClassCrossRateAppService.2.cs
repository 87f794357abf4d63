using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Contract;
using EVMETOR.ESHOP5.Domain.Contract.Vip;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipClassCrossRateAppService : BaseReportAppService<RptVipClassCrossRateDTO>
    {
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;

        public RptVipClassCrossRateAppService()
        {
            _operGrant = new OperGrantService();
            _sysSet = new SysSettingService();
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            // These defaults leave the range effectively open when a date is missing, blank or
            // unparsable.
            DateTime from = new DateTime(1900, 1, 1);
            DateTime to = new DateTime(9999, 1, 1);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? nullable = conditions["beginDate"].ToObject<DateTime?>();
                if (nullable.HasValue)
                {
                    from = nullable.Value;
                }
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? nullable = conditions["endDate"].ToObject<DateTime?>();
                if (nullable.HasValue)
                {
                    DateTime value = nullable.Value;
                    DateTime now = DateTime.Now;
                    // For an end date of today or later, the bound is the supplied time, when
                    // there is one, rather than the end of that day.
                    if (DateTime.Compare(value, now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        // A past end date becomes inclusive up to 23:59:59 of that day, so times
                        // after that second on the same day are not covered.
                        to = nullable.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                    }
                }
            }
            list.Add(new SqlParameter("@from", from));
            list.Add(new SqlParameter("@to", to));
            if (conditions.ContainsKey("flag"))
            {
                // Each of these parameters is added only when its key is present in the
                // conditions.
                list.Add(new SqlParameter("@cls_len", conditions["flag"].ToObject<string>()));
            }
            if (conditions.ContainsKey("clsNo"))
            {
                // The trailing "%" turns the code into a prefix pattern, so "01" matches "01",
                // "0101" and so on.
                list.Add(new SqlParameter("@item_clsno", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("clsNo1"))
            {
                list.Add(new SqlParameter("@match_cls1", conditions["clsNo1"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("clsNo2"))
            {
                list.Add(new SqlParameter("@match_cls2", conditions["clsNo2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("clsNo3"))
            {
                list.Add(new SqlParameter("@match_cls3", conditions["clsNo3"].ToObject<string>().Trim() + "%"));
            }
            return list;
        }
        protected override string GetSPSqlString()
        {
            return "exec pr_brand_cls_cross_report @from=@from, @to=@to, @item_clsno=@item_clsno, @cls_len=@cls_len, @match_cls1=@match_cls1, @match_cls2=@match_cls2, @match_cls3=@match_cls3;";
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The rows come from a global temporary table, which SQL Server makes visible across
            // sessions.
            return "select \r\n                        cond_id,\r\n\t\t                item_clsno,\r\n\t\t                item_clsname,\r\n\t\t                vip_salenum,\r\n\t\t                vip_flownum,\r\n\t\t                cust_price,\r\n\t\t                cust_amount,\r\n\t\t                cls_salenum,\r\n\t\t                avg_salenum,\r\n\t\t                match_clsnum1,\r\n\t\t                clsnum1_tax,\r\n\t\t                match_clsnum2,\r\n\t\t                clsnum2_tax,\r\n\t\t                match_clsnum3,\r\n\t\t                clsnum3_tax\r\n\t                from ##RptVipClassCrossRate";
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "cond_id";
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryItemCls(string currentOperId, string strClsNo, string strClsQuery, int? pageIndex, int? pageSize, out int total)
        {
            // Every filter is applied with its own Where, so all of them must hold.
            var filter = new List<System.Linq.Expressions.Expression<Func<t_bd_item_cls, bool>>>();
            if (!string.IsNullOrEmpty(strClsNo.Trim()))
            {
                // A class matches its own code, or a parent code that starts with it when that
                // parent is neither null nor empty.
                filter.Add(p => p.item_clsno.Equals(strClsNo.Trim()) || (p.cls_parent.StartsWith(strClsNo.Trim()) && !(p.cls_parent == null ? "" : p.cls_parent).Equals("")));
            }
            if (!string.IsNullOrEmpty(strClsQuery.Trim()))
            {
                filter.Add(p => p.item_clsno.Contains(strClsQuery.Trim()) || p.item_clsname.Contains(strClsQuery.Trim()));
            }
            //添加权限
            bool dataRightsSelect = false;

            // Operator "1001" never gets the class data-rights path. Other operators get it only
            // when the price data authorization setting is on.
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization())
            {
                List<DataRight> operGrantList = _operGrant.GetDataRights(currentOperId.Trim());
                if (operGrantList != null && operGrantList.Count > 0)//表示该操作员指定了商品类型数据权限
                {
                    // Only the first data right decides whether class rights apply.
                    if (operGrantList[0].dataRightType == DataRightType.ClsGrantData)
                    {
                        string[] strarrpriceCtrlClsNos = operGrantList[0].typeList.ToArray();
                        dataRightsSelect = true;
                    }
                }
            }
            #region 
            //设定查询规则和输出数据的方式
            IQueryable<t_bd_item_cls> result = null;
            if (dataRightsSelect == true)
            {
                // The grant rows are cross-joined on 1 equals 1. A class is kept when its code
                // starts with the trimmed data_no of a granted row for this operator.
                result = (from j in Repository.t_bd_item_cls
                          join r in
                              (from e in Repository.t_sys_oper_data_grant
                               where e.data_grant == "1" && e.data_type == "0" && e.oper_id == currentOperId.Trim()
                               select e)
                              on 1 equals 1
                          where j.item_clsno.Substring(0, r.data_no.Trim().Length) == r.data_no.Trim()
                          select j);
                // Without both pageIndex and pageSize, total stays 0.
                total = 0;
                if (filter != null)
                {
                    filter = filter.Where(w => w != null).ToList();
                    foreach (var sel in filter)
                    {
                        result = result.Where(sel);
                    }
                }
                //总数
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    total = result.Count();
                }
                result = result.OrderBy(e => e.item_clsno);
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // pageIndex starts at 1: page 3 with size 20 skips 40 rows.
                    result = result.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
                }
            }
            else
            {
                result = Repository.Query(filter, o => o.item_clsno, true, pageIndex, pageSize, out total);
            }
            #endregion
            // Only two-character codes, the top level, are returned. This filter runs after the
            // count and paging above, so total and page size apply to the unfiltered class rows.
            IQueryable<t_bd_item_cls> rst = result.Where(c => c.item_clsno.Length == 2);
            var items = rst.Select(c => new ItemClassDTO
            {
                id = c.item_clsno,
                name = c.item_clsname,
                pid = c.cls_parent
            });
            List<ItemClassDTO> datalist = items.ToList();
            return datalist;
        }
    }
}
