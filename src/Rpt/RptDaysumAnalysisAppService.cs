/*
 * Builds the SQL for a report with one row per day, branch and item, taken from t_da_jxc_daysum.
 * It shows init, movement and settle quantities and amounts, the resolved main supplier, and
 * several derived amounts. GetSqlString returns the detail SELECT with a WHERE clause built from
 * three sources: the request conditions, the operator's branch grant and the operator's brand or
 * item-class data rights. GetParams must supply a SqlParameter for every @name that this WHERE
 * clause uses, so both methods test each condition key in the same way. GetSumSqlString lists
 * totals by the detail query's column aliases, and GetDefaultSort gives the row order.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report service for the daily summary rows; it only overrides the query, totals, sort and
    /// parameter hooks of BaseReportAppService.
    /// </summary>
    public class RptDaysumAnalysisAppService : BaseReportAppService<RptDaysumAnalysisDTO>
    {
        /// <summary>
        /// 解析查询SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The query text holds a single {0} placeholder that string.Format later replaces with
            // the WHERE clause, so the SQL must contain no other literal braces. The inner join to
            // t_bd_supcust_info keeps only rows whose resolved supplier exists there with
            // supcust_flag 'S'.
            var sb = new StringBuilder();

            // For items whose item_stock is not '1', the init and settle columns are forced to 0.
            // compute_settle_amt is settle minus (init + pi - avg_cost + mi + di - mo - do + oo);
            // with settle 100, init 80, pi 50, avg_cost 40, mi+di 10, mo+do 5 and oo 0, the inner
            // sum is 95 and the result is 5. pos_send_amt comes from the sale-flow rows with
            // sell_way 'C', summed as source_price × sale_qnty per branch, item and yyyy-mm-dd
            // date. It matches on the first four characters of the sale-flow branch, so flow
            // branch 000101 joins daysum branch 0001.
            sb.Append(@" SELECT t_da_jxc_daysum.item_no,   
                                 t_da_jxc_daysum.oper_date,   
                                 t_da_jxc_daysum.branch_no,
                                 t_bd_branch_info.branch_name,   
                                t_bd_branch_info.branch_clsno as branch_clsno,
                               ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 t_da_jxc_daysum.cost_price,   
                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.init_qty,0) else 0 end) as init_qty,   
                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.init_amt,0) else 0 end) as init_amt,   
                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.init_amt2,0) else 0 end) as init_amt2,   
                                 t_da_jxc_daysum.avg_cost_amt,   
                                 --t_da_jxc_daysum.avg_profit_amt,   
                                 (isnull(t_da_jxc_daysum.avg_profit_amt,0)+isnull(t_da_jxc_daysum.kb_amt2,0)) as avg_profit_amt, 
                                 isnull(t_da_jxc_daysum.pi_qty,0) as pi_qty,   
                                 isnull(t_da_jxc_daysum.pi_amt,0) as pi_amt,   
                                 isnull (t_da_jxc_daysum.so_qty,0) as so_qty,   
                                 isnull(t_da_jxc_daysum.so_amt,0) as so_amt,   
                                 isnull(t_da_jxc_daysum.mi_qty,0) + isnull(t_da_jxc_daysum.di_qty,0) as mi_qty,   
                                 isnull(t_da_jxc_daysum.mi_amt,0) + isnull(t_da_jxc_daysum.di_amt,0) as mi_amt,   
                                 isnull(t_da_jxc_daysum.mo_qty,0) + isnull(t_da_jxc_daysum.do_qty,0)  as mo_qty,   
                                 isnull(t_da_jxc_daysum.mo_amt,0) + isnull(t_da_jxc_daysum.do_amt,0) as mo_amt,   
                                 isnull(t_da_jxc_daysum.pos_qty,0) as pos_qty,   
                                 isnull(t_da_jxc_daysum.pos_amt,0) as pos_amt,   
                                 isnull(t_da_jxc_daysum.pos_ret_qty,0) as pos_ret_qty,   
                                 t_da_jxc_daysum.pos_ret_amt,   
                                 isnull(t_da_jxc_daysum.pos_send_qty,0) as pos_send_qty,   
                                 isnull(e.giv_amt,0)  as  pos_send_amt,   
                                 isnull(t_da_jxc_daysum.oo_qty,0) as oo_qty,   
                                 t_da_jxc_daysum.oo_amt,   
                                  (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.settle_qty,0) else 0 end) as settle_qty,
                                  isnull(t_da_jxc_daysum.cost_change_amt,0) as cost_change_amt,   
                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.settle_amt,0) else 0 end) as settle_amt,   
                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.settle_amt2,0) else 0 end) as settle_amt2, 
                                compute_settle_amt=(case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.settle_amt,0) else 0 end)- ((case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.init_amt,0) else 0 end)+isnull(t_da_jxc_daysum.pi_amt,0) - isnull(t_da_jxc_daysum.avg_cost_amt,0) 
                                +(isnull(t_da_jxc_daysum.mi_amt,0) + isnull(t_da_jxc_daysum.di_amt,0))- (isnull(t_da_jxc_daysum.mo_amt,0) + isnull(t_da_jxc_daysum.do_amt,0)) + isnull(t_da_jxc_daysum.oo_amt,0)),  
                                (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.settle_amt,0) else 0 end) /(1+t_bd_item_info.purchase_tax) as nosettle_amt,--不含税结存成本金额
                                 (Case t_da_jxc_daysum.offline_flag when '1' then '有离线跨天上传数据' else '' end ) as offline_memo,
                                 t_bd_item_info.sale_price,   
                                 t_bd_item_info.item_name,   
                                 main_supcust=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),
                                 sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,t_bd_item_info.main_supcust), 'S')),
                                 t_bd_item_info.item_clsno ,
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno),
                                 t_bd_item_info.purchase_tax ,
                                 isnull(t_da_jxc_daysum.pi_amt,0)/(1+isnull(t_bd_item_info.purchase_tax,0)) as pi_amt_notax,
			                     t_bd_item_info.item_brand,
                                 brand_name=(select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=t_bd_item_info.item_brand),
                                 --t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6
                (select code_name from dbo.t_bd_base_code where type_no = 'S1'
                and code_id=t_bd_item_info.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=t_bd_item_info.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3'
                and code_id=t_bd_item_info.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=t_bd_item_info.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=t_bd_item_info.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6'
                and code_id=t_bd_item_info.pro_code6) as pro_code6             
                ,sale_total = (ISNULL(t_da_jxc_daysum.so_amt,0) + ISNULL(t_da_jxc_daysum.pos_amt,0) - ISNULL(t_da_jxc_daysum.pos_ret_amt,0))  --销售合计列
                ,kb_sale_amt=isnull(t_da_jxc_daysum.kb_amt2,0)
                FROM    t_da_jxc_daysum WITH ( NOLOCK )
			            INNER JOIN t_bd_item_info WITH ( NOLOCK ) ON t_da_jxc_daysum.item_no = t_bd_item_info.item_no
                        INNER JOIN t_bd_branch_info WITH ( NOLOCK ) ON t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no 
                        left join  
			                        (
				                        select branch_no,item_no,convert(char(10),oper_date,120) oper_date,sum(source_price * sale_qnty) giv_amt
				                        from t_rm_saleflow
				                        where sell_way = 'C'
				                        group by branch_no,item_no,convert(char(10),oper_date,120)
			                        ) e  on t_da_jxc_daysum.item_no = e.item_no and  t_da_jxc_daysum.oper_date = e.oper_date and  t_da_jxc_daysum.branch_no =  left(e.branch_no ,4)
                        LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=t_da_jxc_daysum.branch_no AND bb.item_no=t_da_jxc_daysum.item_no
						INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust) AND cc.supcust_flag='S'
                        {0} ");

         
          
            // Every predicate here starts with " AND", which relies on the "Where 1=1" prefix
            // added at the end.
            var wheresql = new StringBuilder();
            //查询条件
            if (conditions.ContainsKey("beginDate") && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                wheresql.Append(" AND t_da_jxc_daysum.oper_date>=@beginDate");
            }
           

            // Compared against the @endDate value from GetParams, which may carry a time of day
            // rather than midnight.
            if (conditions.ContainsKey("endDate") && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                wheresql.Append(" AND t_da_jxc_daysum.oper_date <= @endDate");
            }
           
            // Exact brand match; unlike the other text filters below, GetParams adds no wildcard
            // to this value.
            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                wheresql.Append(" AND t_bd_item_info.item_brand = @item_brand");
            }
            
            // The LIKE filters below receive their value with a trailing % from GetParams, so they
            // match by prefix: branch_no "01" becomes "01%".
            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                wheresql.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                wheresql.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_no") && (!string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())))
            {
                wheresql.Append(" AND t_da_jxc_daysum.item_no like @item_no");
            }
                      
            // Filters on the supplier resolved through t_bd_branch_mainsup, or on the item's own
            // main_supcust when that table has no row for the item.
            if (conditions.ContainsKey("sup_no") && (!string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                wheresql.Append(" AND cc.supcust_no like @sup_no");
            }
            // A null branch class is treated as an empty string, so it matches only an empty or
            // all-wildcard prefix.
            if (conditions.ContainsKey("branch_area") && (!string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                wheresql.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area");
            }

            //要过的门店
            string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction at all. For any other operator, the grant
            // fragment is pasted into the SQL text as returned, not passed as a parameter.
            if (currentOperId != "1001")
            {
                // When the branch is not "0000", branch_no's first four characters must equal the
                // grant fragment. An empty grant adds "1=2", which returns no rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchSql))
                    {
                        wheresql.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", grantBranchSql);
                    }
                    else
                    {
                        wheresql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranchSql))
                    {
                        wheresql.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", grantBranchSql);
                    }
                    else
                    {
                        wheresql.Append(" AND 1=2");
                    }
                }
            }

            //商品权限服务
            DataRightType dataRightType;
            // Comma-separated keys from CheckDataGrant, inserted directly into the IN(...) lists
            // below.
            string dataKeys;
            // Item data rights are applied only when UsePriceDataAuthorization returns true;
            // otherwise the brand and class filters are skipped whatever CheckDataGrant returns.
            var cp = UsePriceDataAuthorization();
            var authResult = CheckDataGrant(currentOperId, out dataRightType, out dataKeys);

            //登入帐户有品牌或者柜组权限
            if (cp)
            {
                // When rights are enabled but the check fails, "1=2" empties the report.
                if (authResult)
                {
                    //品牌权限
                    if (dataRightType == DataRightType.MisDataRightBrand)
                    {
                        // Reads the system value brand_one_level_6bit, defaulting to "0", to
                        // decide how the brand keys are compared.
                        var brandOneLevelSwitch = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With "1", the full brand code must be in the key list.
                        if (brandOneLevelSwitch == "1")
                        {
                            wheresql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataKeys);
                        }
                        else
                        {
                            // Otherwise a brand matches when its first two or first one characters
                            // are in the key list; brand A105 passes with key A1.
                            wheresql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataKeys);
                        }
                    }
                    else if (dataRightType == DataRightType.MisDataRightItemClass)
                    {
                        // Item classes match by their first two or first one characters in the
                        // same way. Right types other than brand and item class add no filter.
                        wheresql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataKeys);
                    }
                }
                else
                {
                    wheresql.Append(" AND 1=2");
                }
            }

            // With no predicates, the placeholder becomes empty and the query has no WHERE clause.
            string sqlWhere = wheresql.Length > 0 ? string.Format("Where 1=1 {0}", wheresql.ToString()) : "";
            var sql = string.Format(sb.ToString(), sqlWhere);

            return sql;

        }

        /// <summary>
        /// 解析求和SQL
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Totals refer to the detail query's aliases, so renaming a column in GetSqlString
            // requires the same rename here. Init and settle columns, prices and nosettle_amt are
            // not summed.
            return @"
                     SUM(pi_qty) AS pi_qty,
                     SUM(pi_amt) AS pi_amt,
                     SUM(so_qty) AS so_qty,
                     SUM(so_amt) AS so_amt,
                     SUM(mi_qty) AS mi_qty,
                     SUM(mi_amt) AS mi_amt,
                     SUM(mo_qty) AS mo_qty,
                     SUM(mo_amt) AS mo_amt,
                     SUM(pos_qty) AS pos_qty,
                     SUM(pos_amt) AS pos_amt,
                     SUM(pos_ret_qty) AS pos_ret_qty,
                     SUM(pos_ret_amt) AS pos_ret_amt,
                     SUM(pos_send_qty) AS pos_send_qty,
                     SUM(pos_send_amt) AS pos_send_amt,
                     SUM(oo_qty) AS oo_qty,
                     SUM(oo_amt) AS oo_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     SUM(cost_change_amt) AS cost_change_amt,
                     SUM(compute_settle_amt) as compute_settle_amt,
                     SUM(sale_total) as sale_total,
                     SUM(kb_sale_amt) as kb_sale_amt";
        }

        /// <summary>
        /// 指定默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows sort by date, then item; within one date and item, the order of branches is not
            // set here.
            return "oper_date asc,item_no asc";
        }

        /// <summary>
        /// 其他参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Both date parameters are always added, with wide defaults, even when the request
            // leaves them out.
            var list = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);//设置查询条件的默认值
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);//设置查询条件的默认值

            if (conditions.ContainsKey("beginDate") && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                // A token that has text but converts to null leaves the default in place.
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue) beginDate = temp.Value;
            }
            list.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    DateTime tempendDate = temp.Value;
                    // If the end date is today or later and the caller passes a time, that time
                    // becomes the upper bound, so the report stops at that moment.
                    if (DateTime.Compare(tempendDate, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the bound moves to 23:59:59 of the chosen day, so rows stamped
                        // later that day are still included.
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            list.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The trailing % turns the LIKE filter in GetSqlString into a prefix match.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && (!string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            
            if (conditions.ContainsKey("sup_no") && (!string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                list.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && (!string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            // The list holds both dates plus one entry for each filter condition that passed the
            // presence-and-non-blank test.
            return list;
        }
    }
}
