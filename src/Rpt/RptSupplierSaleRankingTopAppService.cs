/*
 * Runs a supplier sales ranking over a date range and returns rows of
 * RptSupplierSaleRankingTopDTO. Query takes the SQL from GetSqlString and the parameters from
 * GetParams, then wraps that SQL in CTEs that number the rows for paging and apply an optional
 * grid filter. GetSqlString builds a TOP-N statement grouped by supplier over t_da_jxc_daysum,
 * adding filter, branch-visibility and data-right clauses to its WHERE. GetSqlString and GetParams
 * test the same condition keys in the same way, so every @name placed in the SQL has a matching
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    //供应商畅销商品排行榜查询
    public class RptSupplierSaleRankingTopAppService : BaseReportAppService<RptSupplierSaleRankingTopDTO>
    {
        /// <summary>
        /// 分页查询
        /// </summary>
        public override List<RptSupplierSaleRankingTopDTO> Query(int? beginPosition, int? endPosition, string sort,
          bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
          string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,DateTime? time)
        {
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> cmdParms = GetParams(conditions,time);
            string defaultSortField = GetDefaultSort();

            string filter = string.Empty;
            // The filter text goes through GridFilter.Checked before it is inserted as an AND
            // clause inside the numbered CTE.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
           
            // Every branch below assigns sortStr, so the default is always replaced. For example,
            // sorttype "1" gives "sale_amt desc", and a missing key or any other value gives
            // "avg_profitamt desc". This matches the ORDER BY that GetSqlString chooses, so
            // ROW_NUMBER follows the same order as TOP.
            var sortStr = defaultSortField;
            if (conditions.ContainsKey("sorttype") && conditions["sorttype"].ToObject<string>() == "0")
            {
                sortStr = "sale_qty desc ";
            }
            else if (conditions.ContainsKey("sorttype") && conditions["sorttype"].ToObject<string>() == "1")
            {
                sortStr = "sale_amt desc ";
            }
            else
            {
                sortStr = "avg_profitamt desc ";
            }

            // A caller-supplied sort is kept only if every character is a letter, digit or
            // underscore. For example, "sale_amt" is kept, while "sale_amt desc" is dropped
            // because of the space, and the sorttype order then stays.
            if (!string.IsNullOrEmpty(sort) && !sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) sort = string.Empty;
            // When a kept sort replaces sortStr, ASC or DESC is added from asc. Otherwise sortStr
            // already ends in "desc" and no direction is added.
            if (!string.IsNullOrEmpty(sort)) sortStr = sort;
            // ROW_NUMBER starts at 1 and both bounds are inclusive: beginPosition 11 and
            // endPosition 20 return rn 11 to 20. The inner statement may keep its ORDER BY inside
            // the CTE because it always begins with TOP.
            string safeSql = string.Format("WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5}", sqlString, sortStr, (!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : ""), !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // The query runs only when ToList enumerates it, and columns are mapped by name to the
            // DTO properties.
            var list = Repository.Database.SqlQuery<RptSupplierSaleRankingTopDTO>(safeSql, cmdParms.ToArray());

            var result = list.ToList();

            return result;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
           
            var privateSql = new StringBuilder();
            var privateSql2 = new StringBuilder();
            var privateSql3 = new StringBuilder();
            var privateSql4 = new StringBuilder();

            // The indexer throws KeyNotFoundException when "top" is absent. A non-numeric value
            // falls back to TOP 100, so "abc" gives TOP 100 and "20" gives TOP 20.
            string top = conditions["top"].ToObject<string>();
            int topCount;
            privateSql2.Append("SELECT  top " + (int.TryParse(top, out topCount) ? topCount.ToString() : "100") + " ");

           
            // This variant credits each daily summary row to its main supplier. sale_qty is so_qty
            // + pos_qty - pos_ret_qty + pos_send_qty, so 10 + 5 - 2 + 1 = 14. avg_profitamt adds
            // kb_amt2 to avg_profit_amt, and avg_rate divides that by sale_amt, or is 0 when
            // sale_amt sums to 0. The date is cut to yyyy-mm-dd, so any time on a day compares as
            // that day's midnight. Branch info joins on the first four characters of A.branch_no.
            // {0} is filled with the shared WHERE clauses.
            privateSql.Append(@"  B.supcust_no,
			                 B.sup_name,
                             B.sale_way,(select code_name from t_bd_base_code where type_no='SW' and code_id=B.sale_way) AS sale_wayname,
                             isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0.00) as sale_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00) as sale_amt,
                             --isnull(sum(A.avg_profit_amt),0.00) as avg_profitamt,
                              (isnull(sum(A.avg_profit_amt),0.00)+isnull(sum(isnull(A.kb_amt2,0)),0)) as avg_profitamt,
                            --ISNULL(SUM(( A.so_amt + pos_amt - pos_ret_amt ) - ( ISNULL(A.so_qty, 0) + ISNULL(pos_qty, 0)- ISNULL(pos_ret_qty, 0) + ISNULL(pos_send_qty, 0) )*ISNULL(A.cost_price, 0)), 0) AS avg_profitamt ,
                             --case when isnull(sum(A.so_amt + pos_amt - pos_ret_amt),0.00)=0 then 0 ELSE isnull(sum(A.avg_profit_amt),0.00)/ ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt),0.00) end as avg_rate,
                              case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00)=0 then 0 ELSE (isnull(sum(A.avg_profit_amt),0.00)+isnull(sum(isnull(A.kb_amt2,0)),0))/ ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00) end as avg_rate
                             ,kb_sale_amt=sum(isnull(A.kb_amt2,0))  
                        FROM  t_da_jxc_daysum A
                              left join t_bd_item_info  C on   A.item_no = C.item_no
                              inner join t_bd_supcust_info B on A.main_sup= B.supcust_no and B.supcust_flag='S'
                              left join t_bd_branch_info D on left(A.branch_no,4) =D.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                               GROUP BY B.supcust_no,B.sup_name,B.sale_way");
            // This variant credits sales to the supplier in t_pc_branch_price for the item at the
            // four-character branch. Its inner joins drop items that have no price row. Unlike the
            // first variant, it also keeps rows whose only movement is kb_amt2. It is used only
            // when currentBranchTradeType is "1".
            privateSql3.Append(@" B.supcust_no,
			                 B.sup_name,
                             B.sale_way,(select code_name from t_bd_base_code where type_no='SW' and code_id=B.sale_way) AS sale_wayname,
                             isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0.00) as sale_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00) as sale_amt,
                             --isnull(sum(A.avg_profit_amt),0.00) as avg_profitamt,
                             (isnull(sum(A.avg_profit_amt),0.00)+isnull(sum(isnull(A.kb_amt2,0)),0)) as avg_profitamt,
                             case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00)=0 then 0 ELSE (isnull(sum(A.avg_profit_amt),0.00)+isnull(sum(isnull(A.kb_amt2,0)),0))/ ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00) end as avg_rate 
                             ,kb_sale_amt=sum(isnull(A.kb_amt2,0))   
                        FROM  t_da_jxc_daysum A
                              left join t_bd_item_info  C on   A.item_no = C.item_no
                              join t_pc_branch_price P on c.item_no=p.item_no and p.branch_no = left(A.branch_no,4)
                              join t_bd_supcust_info B on p.supcust_no= B.supcust_no and B.supcust_flag='S'
                              left join t_bd_branch_info D on left(A.branch_no,4) =D.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0)
                               GROUP BY B.supcust_no,B.sup_name,B.sale_way");

            // The ORDER BY applied after TOP follows the same sorttype rule as the row numbering
            // in Query.
            if (conditions.ContainsKey("sorttype"))
            {
                if (conditions["sorttype"].ToObject<string>() == "0")
                {
                    privateSql4.Append(" order by sale_qty desc ");
                }
                else if (conditions["sorttype"].ToObject<string>() == "1")
                {
                    privateSql4.Append("  order by sale_amt desc ");
                }
                else
                {
                    privateSql4.Append("  order by avg_profitamt desc ");
                }
            }
            else
            {
                privateSql4.Append("  order by avg_profitamt desc ");
            }

            // These clauses are placed into the {0} of both SQL variants.
            var where = new StringBuilder();

            // Each optional LIKE filter is added only when its value is non-blank after trimming.
            // GetParams adds the matching parameter under the same test, with a trailing % so it
            // matches by prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND A.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND C.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND C.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                where.Append(" AND D.branch_clsno like @branch_area ");
            }

            #region 卖场权限
            // The branch-visibility clauses below are skipped entirely when currentOperId is
            // "1001". When no branch record is found, " and 1=2" is appended and the result is
            // empty.
            if (currentOperId != "1001")
            {
                var branchService = new BranchService();
                var branchInfo = branchService.GetBranchInfo(currentBranchNo);
                if (branchInfo != null)
                {


                    // Suppliers are limited by b.branch_grant when the branch's trade_type is "1"
                    // or its header is not "0000". The grant value is the branch's own number for
                    // trade_type "1", and its header otherwise.
                    if (branchInfo.trade_type == "1" || branchInfo.branch_header != "0000")
                    {
                        string branch_grant = branchInfo.trade_type == "1"
                                        ? branchInfo.branch_no
                                        : branchInfo.branch_header;
                        // For trade_type "1", suppliers granted to this branch match, plus those
                        // granted to "0000" when isSupVisible is "1".
                        if (branchInfo.trade_type == "1")
                        {
                            where.AppendFormat(" and ( b.branch_grant = '{0}' ", branch_grant);
                            if (branchInfo.isSupVisible == "1")
                            {
                                where.AppendFormat(" or b.branch_grant = '{0}' ", "0000");
                            }
                            where.Append(" )");
                        }
                        else
                        {
                            //供应商权限.供应商看到门店
                            where.AppendFormat(" and ( 1=2 ");
                            // The group starts with 1=2, so nothing matches unless isSupVisible is
                            // "1". That adds the header's grant, and the header's own isSupVisible
                            // of "1" then adds "0000" as well.
                            if (branchInfo.isSupVisible == "1")
                            {
                                where.AppendFormat(" or b.branch_grant = '{0}' ", branch_grant);
                                //供应商权限.供应商看到总部
                                var headbranchInfo = branchService.GetBranchInfo(branch_grant);
                                if (headbranchInfo.isSupVisible == "1")
                                {
                                    where.AppendFormat(" or b.branch_grant = '{0}' ", "0000");
                                }
                            }


                            where.Append(" )");
                        }


                    }
                    // 供应商权限.总部
                    else
                    {
                        // For a branch under header "0000", "0000" suppliers are shown when the
                        // branch has isSupVisible "1" or is itself "0000". Otherwise 1=2 empties
                        // the result.
                        if (branchInfo.isSupVisible == "1"
                            || currentBranchNo == "0000")
                        {
                            where.AppendFormat(" and b.branch_grant = '{0}' ", "0000");
                        }
                        else
                        {
                            where.Append(" and 1=2 ");
                        }
                    }

                }
                else
                {
                    where.Append(" and 1=2 ");
                }
            }

            // Whatever branch clause GrantByBranch returns for column a.branch_no is appended
            // after the visibility group.
            var grantErpCode = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            where.Append(grantErpCode);
            #endregion

            #region 拥有一级,二级品牌,类别详细权限

            DataRightType rightType;
            string grantPara;
            // When price data authorization is on, a successful check limits rows by brand or by
            // class, and a failed check adds AND 1=2. When it is off, no limit is added. A
            // successful check whose type is neither Brand nor Cls also adds nothing.
            bool isUsePricePriv = UsePriceDataAuthorization();
            bool isSuccess = CheckDataGrant(currentOperId, out rightType, out grantPara);
            if (isUsePricePriv)
            {
                if (isSuccess)
                {


                    if (rightType == DataRightType.Brand)
                    {
                        // grantPara is placed verbatim inside IN(...), so it must already be a
                        // list of SQL literals. With brand_one_level_6bit set to "1" the full
                        // item_brand must match. Otherwise either the first two or the first one
                        // characters must match: brand "AB12" matches grant 'AB' or 'A'. Class
                        // rights use the same two-or-one-character test on item_clsno.
                        string DBBrand6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        //品牌为6位
                        if (DBBrand6bit == "1")
                        {
                            where.AppendFormat(" AND (C.item_brand IN({0})) ", grantPara);
                        }
                        //品牌为4位 2位 1位
                        else
                        {
                            where.AppendFormat(" AND (left(C.item_brand,2) IN({0}) OR  left(C.item_brand,1) IN({0})) ", grantPara);
                        }

                    }
                    else if (rightType == DataRightType.Cls)
                    {
                        where.AppendFormat(" AND (left(C.item_clsno,2) IN({0}) OR left(C.item_clsno,1) IN({0})) ", grantPara);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }
            #endregion


            // The templates contain no braces other than {0}. A literal brace added to the SQL
            // would make string.Format throw FormatException.
            var privateMainSupSql = string.Format(privateSql.ToString(), where, currentBranchNo);
            var privatePriceSupSql = string.Format(privateSql3.ToString(), where, currentBranchNo);

            // UNION drops rows that are identical in both variants, and the outer query then sums
            // the remaining rows per supplier. avg_rate is recomputed from the sums: amount 100
            // with profit 20 plus amount 50 with profit 5 gives 25 / 150 ≈ 0.1667. TOP and ORDER
            // BY apply after this regrouping.
            if (currentBranchTradeType == "1")
            {
                privateMainSupSql = string.Format("{0} supcust_no,sup_name,sale_way,sale_wayname,SUM(sale_qty) as sale_qty,SUM(sale_amt) as sale_amt,SUM(avg_profitamt) as avg_profitamt,(case when SUM(sale_amt)=0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate,sum(kb_sale_amt) as kb_sale_amt FROM( SELECT {1} union SELECT {2})tb  group by supcust_no,sup_name,sale_way,sale_wayname {3} ", privateSql2.ToString(), privateMainSupSql, privatePriceSupSql, privateSql4.ToString());
            }
            else
            {
                // For other trade types the main-supplier query alone is used, with TOP in front
                // and ORDER BY after.
                privateMainSupSql = string.Format("{0} {1} {2} ", privateSql2.ToString(), privateMainSupSql, privateSql4.ToString());
            }
            return privateMainSupSql;
        }

        protected override string GetSumSqlString()
        {
            // The total avg_rate is worked out from the summed profit and summed amount, not by
            // adding row ratios. For example, rows of 100/20 and 300/30 give 50 / 400 = 0.125.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate,SUM(kb_sale_amt) as kb_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            // Query always replaces this empty default with a sorttype order or a caller sort.
            return  "";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var cmdParms = new List<SqlParameter>();
            // These far bounds mean that a missing or blank date leaves that end of the range
            // open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d.HasValue)
                    beginDate = d.Value;
            }
            // @beginDate is always added, because both SQL variants always use it.
            cmdParms.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d.HasValue)
                {
                    DateTime selectDate = d.Value;
                    DateTime nowDate = DateTime.Now;
                    // An end date of today or later, when time is supplied, uses time as the
                    // cutoff. Any other end date D becomes D 23:59:59.
                    if (DateTime.Compare(selectDate, nowDate.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = d.Value.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
            }
            // @endDate is always added, even when no endDate condition is given, because the
            // BETWEEN always refers to it.
            cmdParms.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and given a trailing % for a prefix LIKE, matching the
                // clause that GetSqlString adds under the same test.
                cmdParms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                cmdParms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                cmdParms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                cmdParms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return cmdParms;
        }
    }

    /// <summary>
    /// The property names match the SQL column aliases so that SqlQuery can map them. The rn and
    /// sale_way columns have no property here.
    /// </summary>
    public class RptSupplierSaleRankingTopDTO : BaseReportDTO, IKBDTO
    {
        public string supcust_no { get; set; }
        [ExportEntity(Header = "供应商名称")]
        public string sup_name { get; set; }
        [ExportEntity(Header = "联营方式")]
        public string sale_wayname { get; set; }
        [ExportEntity(Header = "销售数量")]
        public decimal? sale_qty { get; set; }
        [ExportEntity(Header = "销售金额")]
        public decimal? sale_amt { get; set; }
        [ExportEntity(Header = "毛利润金额")]
        public decimal? avg_profitamt { get; set; }
        [ExportEntity(Header = "毛利润率")]
        public decimal? avg_rate { get; set; }
        [ExportEntity(Header = "扣点销售金额")]
        public decimal? kb_sale_amt { get; set; }
    }
}
