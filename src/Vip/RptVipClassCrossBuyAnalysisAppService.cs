/*
 * Supplies the VIP class cross-buy report. GetSPParams and GetSPSqlString build a call to
 * pr_brandcls_gmst_cross_report from a date window, a class length, and class and branch prefixes.
 * GetSqlString then reads rows from a global temporary table, which GetDefaultSort orders by
 * branch. QueryItemCls separately lists two-character item classes filtered by code or name,
 * paged, and, under price data authorization, narrowed to the class prefixes granted to the
 * operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipClassCrossBuyAnalysisAppService : BaseReportAppService<RptVipClassCrossBuyAnalysisDTO>
    {
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;

        public RptVipClassCrossBuyAnalysisAppService()
        {
            _operGrant = new OperGrantService();
            _sysSet = new SysSettingService();   
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            DateTime fromTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime toTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp != null)
                    fromTime = temp.Value;
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp != null)
                {
                    DateTime dt = DateTime.Now;
                    // A current or future end date becomes the caller's cutoff time when given.
                    // Otherwise the day is extended to its last second; for example, an end date
                    // at 00:00:00 becomes 23:59:59.
                    if (DateTime.Compare(temp.Value, dt.Date) >= 0 && time != null)
                    {
                        toTime = time.Value;
                    }
                    else
                    {
                        toTime = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }                   
                }
            }
            paras.Add(new SqlParameter("@from", fromTime));
            paras.Add(new SqlParameter("@to", toTime));
            if (conditions.ContainsKey("flag"))
            {
                // flag is sent untrimmed as string text for the class length.
                paras.Add(new SqlParameter("@cls_len", conditions["flag"].ToObject<string>()));
            }
            else
            {
                paras.Add(new SqlParameter("@cls_len", DBNull.Value));
            }

            if (conditions.ContainsKey("clsNo"))
            {
                paras.Add(new SqlParameter("@item_clsno",conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paras.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }
            if (conditions.ContainsKey("branchNo"))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                paras.Add(new SqlParameter("@branch_no", DBNull.Value));
            }
            return paras;
        }

        protected override string GetSPSqlString()
        {
            return "exec pr_brandcls_gmst_cross_report @from=@from, @to=@to, @branch_no=@branch_no, @item_clsno=@item_clsno, @cls_len=@cls_len;";
        }

        /// <summary>
        /// Selects a fixed column list, matching RptVipClassCrossBuyAnalysisDTO, from the ## global
        /// temporary table; none of the arguments change it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return @"select 
                        cond_id, branch_no, branch_name, item_clsno, item_clsname, top_main_num,
		                top_1, top_2, top_3, top_4, top_5,
		                top1_percent,top2_percent,top3_percent,top4_percent,top5_percent,
		                top1_item_clsno, top2_item_clsno, top3_item_clsno, top4_item_clsno, top5_item_clsno,
		                top1_item_clsname, top2_item_clsname, top3_item_clsname, top4_item_clsname, top5_item_clsname
	                from ##RptVipClassCrossBuyAnalysis"; 
        }

        protected override string GetSumSqlString()
        {
            return string.Empty; 
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Returns a page of classes with two-character codes as id/name/pid items. strClsNo and
        /// strClsQuery must be non-null because both are trimmed; blank values add no filter. On
        /// the grant-restricted path, total is the unpaged count only when both pageIndex and
        /// pageSize are given, and 0 otherwise.
        /// </summary>
        public List<ItemClassDTO> QueryItemCls(string currentOperId, string strClsNo, string strClsQuery, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_item_cls, bool>>> where = new List<System.Linq.Expressions.Expression<Func<t_bd_item_cls, bool>>>();
            bool clsDatagrant = false;
            // Matches the class itself, or any class whose non-empty cls_parent starts with the
            // code. With the length-2 filter below, only two-character classes survive either way.
            if (!string.IsNullOrEmpty(strClsNo.Trim()))
            {
                where.Add(p => p.item_clsno.Equals(strClsNo.Trim()) || (p.cls_parent.StartsWith(strClsNo.Trim()) && (p.cls_parent == null ? "" : p.cls_parent).Equals("") == false));
            }
            if (!string.IsNullOrEmpty(strClsQuery.Trim()))
            {
                where.Add(p => p.item_clsno.Contains(strClsQuery.Trim()) || p.item_clsname.Contains(strClsQuery.Trim()));
            }
            where.Add(p => p.item_clsno.Length == 2);

            // The grant restriction applies only when the operator is not "1001", price data
            // authorization is on, and the first data-right entry has type DataRightType.指定. Any
            // other first entry leaves the unrestricted query.
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization())
            {
                var oper_data_grant = _operGrant.GetDataRights(currentOperId.Trim());
                if (oper_data_grant != null && oper_data_grant.Count > 0)
                {
                    if (oper_data_grant[0].dataRightType == DataRightType.指定)
                    {
                        oper_data_grant[0].typeList.ToArray();
                        clsDatagrant = true;
                    }
                }
            };

            IQueryable<t_bd_item_cls> res = null;
            if (clsDatagrant)
            {
                // Pairs every class with each of the operator's grant rows having data_grant "1"
                // and data_type "0". It keeps classes whose code begins with the row's trimmed
                // data_no; for example, grant "01" keeps class "01". A class matched by two rows,
                // such as "0" and "01", appears twice, and an operator with no such rows gets no
                // classes.
                var oper_data_grant = Repository.t_sys_oper_data_grant.AsQueryable().Where(e => e.data_grant == "1" && e.data_type == "0" && e.oper_id == currentOperId.Trim());
                var query = Repository.t_bd_item_cls.AsQueryable().SelectMany(j => oper_data_grant, (j, r) => new { j = j, r = r }).Where(j0 => j0.j.item_clsno.Substring(0, j0.r.data_no.Trim().Length) == j0.r.data_no.Trim()).Select(j => j.j);

                total = 0;
                if (where != null)
                {
                    where = where.Where(w => w != null).ToList();
                    foreach (var item in where)
                    {
                        query = query.Where(item);
                    }
                }
                if (pageIndex != null && pageSize != null)
                {
                    // Counted after the filters but before ordering and paging, so total is the
                    // full filtered size.
                    total = query.Count();
                }
                query = query.OrderBy(e => e.item_clsno);

                if (pageIndex != null && pageSize != null)
                {
                    // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes
                    // rows 41 to 60.
                    query = query.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }
                res = query;
            }
            else
            {
                // Hands filtering by the same expression list, ordering on item_clsno, paging and
                // total to Repository.Query.
                res = Repository.Query<t_bd_item_cls, string>(where, e => e.item_clsno, true, pageIndex, pageSize, out total);
            }
            // Only two-character codes are returned; the same filter is also applied before paging
            // and counting.
            var l = res.Where(c => c.item_clsno.Length == 2).Select(c => new ItemClassDTO
            {
                id = c.item_clsno,
                name = c.item_clsname,
                pid = c.cls_parent
            });
            // Materializes the result; on the grant-restricted path this is where the composed,
            // paged query executes.
            List<ItemClassDTO> result = l.ToList();

            return result;
        }
    }
}
