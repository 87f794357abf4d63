/*
 * Builds the SQL for the supplier sales ranking by goods report from daily summary rows, which are
 * grouped per supplier, item and branch, with stock and price columns. GetSqlString writes two
 * variants of the same SELECT. One finds the supplier through the row's main supplier. The other
 * finds it through the branch price table. Both share one WHERE fragment that holds the user
 * filters, supplier visibility by branch, branch grants and data rights. For a directly run branch
 * the two variants are unioned and aggregated again; otherwise only the first is used. GetParams
 * supplies the @ parameters those fragments refer to, so the two methods must check the same
 * conditions.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierSaleRankingGoodsAppService : BaseReportAppService<RptSupplierSaleRankingGoodsDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The first variant links the supplier through A.main_sup. Because that join is inner,
            // rows whose main supplier has no flag 'S' record are dropped.
            StringBuilder strSql = new StringBuilder();
            // sale_qty nets sales, POS sales, returns and sends, with NULL counted as 0.
            // sale_qty_daily divides it by the inclusive day count: a single-day range divides by
            // 1, a seven-day range by 7. Since DATEDIFF counts day boundaries, the 23:59:59 end
            // does not add a day. Profit adds kb_amt2 to avg_profit_amt, and the rate is that over
            // sale_amt, or 0 when sale_amt is 0. The WHERE clause keeps only rows with some
            // non-zero activity. {0} is where the shared filter text goes.
            strSql.Append(@"SELECT 
                  D.supcust_no,
                  D.sup_name,
                  B.item_no,
                  B.item_name,
                  B.item_subno,
                  B.unit_no,
                  B.item_size,
                  B.price,
                  B.sale_price,
                  E.item_brandname AS brand_name,
                  F.item_clsname,
               
               
                  C.branch_name,
                  C.branch_no,
                  G.stock_qty,       
                  ISNULL(G.stock_qty*B.price,0) AS stock_price,
                  D.sale_way,
                  (SELECT code_name FROM t_bd_base_code WHERE type_no='SW' AND code_id=D.sale_way) AS sale_wayname,
                  (SUM(ISNULL(A.so_qty,0) + ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0)))  AS sale_qty,
                  (SUM(ISNULL(A.so_qty,0) + ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0)) / (DATEDIFF(Day,@beginDate,@endDate)+1)) AS sale_qty_daily,
                  ISNULL(SUM(ISNULL(A.so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) ),0)  AS sale_amt,
                  ---ISNULL(avg_cost_amt, 0) AS avg_cost_amt ,  
                  --ISNULL(SUM(( A.so_amt + pos_amt - pos_ret_amt ) -ISNULL(A.cost_price, 0) *( ISNULL(A.so_qty, 0) + ISNULL(pos_qty, 0)- ISNULL(pos_ret_qty, 0) + ISNULL(pos_send_qty, 0))), 0) AS avg_profitamt ,
                  --ISNULL(SUM(A.avg_profit_amt),0) AS avg_profitamt,
                  --ISNULL(SUM(A.avg_rate),0) AS avg_rate,
                  --case when ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt ),0)=0 then 0 ELSE ISNULL(SUM(A.avg_profit_amt),0) / ISNULL(SUM(A.so_amt+ pos_amt- pos_ret_amt),0) end AS avg_rate                            
                  (SUM(ISNULL(A.avg_profit_amt,0))+SUM(ISNULL(A.kb_amt2,0))) AS avg_profitamt,
                  case when ISNULL(SUM(ISNULL(A.so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) ),0)=0 then 0 ELSE (SUM(ISNULL(A.avg_profit_amt,0))+SUM(ISNULL(A.kb_amt2,0))) / ISNULL(SUM(ISNULL(A.so_amt,0)+ ISNULL(pos_amt,0)- ISNULL(pos_ret_amt,0)),0) end AS avg_rate
                             ,kb_sale_amt=SUM(ISNULL(A.kb_amt2,0))
                        FROM t_da_jxc_daysum A 
	                    left join t_bd_item_info  B ON   A.item_no = B.item_no
                      left join t_bd_item_brand E ON   B.item_brand = E.item_brand
                      left join t_bd_item_cls F   ON   B.item_clsno = F.item_clsno
                      left join t_im_branch_stock G ON B.item_no = G.item_no and left(G.branch_no,4) = A.branch_no 
                        inner join t_bd_supcust_info  D ON   A.main_sup = D.supcust_no  AND D.supcust_flag='S'
                        left join t_bd_branch_info C ON left(A.branch_no,4) = C.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) BETWEEN @beginDate AND @endDate ) {0} AND 
                        (ISNULL(A.pos_qty,0) <> 0 OR ISNULL(A.so_amt,0)<>0 OR ISNULL(A.pos_amt,0)<>0 OR ISNULL(A.pos_ret_qty,0)<>0 OR ISNULL(A.so_qty,0)<>0 OR ISNULL(A.pos_send_qty,0) <> 0 )
                        GROUP BY D.supcust_no,D.sup_name,D.sale_way,B.item_no,B.item_subno,B.unit_no,B.item_size,B.item_name,B.price,B.sale_price,E.item_brandname,F.item_clsname,C.branch_name,C.branch_no,G.stock_qty");

            // The second variant reaches the supplier through t_pc_branch_price for the row's
            // first four branch characters. Items without a branch price row, or whose price row
            // supplier is not flagged 'S', drop out.
            StringBuilder foreignStr = new StringBuilder();
            foreignStr.Append(@"SELECT 
                  D.supcust_no,
                  D.sup_name,
                  B.item_no,
                  B.item_name,
                  B.item_subno,
                  B.unit_no,
                  B.item_size,
                  B.price,
                  B.sale_price,
                  E.item_brandname AS brand_name,
                  F.item_clsname,
               
                  C.branch_name,
                  C.branch_no,
                  G.stock_qty,       
                  ISNULL(G.stock_qty*B.price,0) AS stock_price,
                  D.sale_way,
                  (SELECT code_name FROM t_bd_base_code WHERE type_no='SW' AND code_id=D.sale_way) AS sale_wayname,
                  (SUM(ISNULL(A.so_qty,0) + ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0)))  AS sale_qty,
                  (SUM(ISNULL(A.so_qty,0) + ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0)) / (DATEDIFF(Day,@beginDate,@endDate)+1)) AS sale_qty_daily,
                  ISNULL(SUM(ISNULL(A.so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) ),0)  AS sale_amt,
                  ---ISNULL(avg_cost_amt, 0) AS avg_cost_amt , 
                  --ISNULL(SUM(( A.so_amt + pos_amt - pos_ret_amt ) -ISNULL(A.cost_price, 0) *( ISNULL(A.so_qty, 0) + ISNULL(pos_qty, 0)- ISNULL(pos_ret_qty, 0) + ISNULL(pos_send_qty, 0))), 0) AS avg_profitamt ,
                  --ISNULL(SUM(A.avg_profit_amt),0) AS avg_profitamt,
                  --ISNULL(SUM(A.avg_rate),0) AS avg_rate,
                  --case when ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt ),0)=0 then 0 ELSE ISNULL(SUM(A.avg_profit_amt),0) / ISNULL(SUM(A.so_amt+ pos_amt- pos_ret_amt),0) end AS avg_rate                            
                  (SUM(ISNULL(A.avg_profit_amt,0))+SUM(ISNULL(A.kb_amt2,0))) AS avg_profitamt,
                  case when ISNULL(SUM(ISNULL(A.so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) ),0)=0 then 0 ELSE (SUM(ISNULL(A.avg_profit_amt,0))+SUM(ISNULL(A.kb_amt2,0))) / ISNULL(SUM(ISNULL(A.so_amt,0)+ ISNULL(pos_amt,0)- ISNULL(pos_ret_amt,0)),0) end AS avg_rate
                             ,kb_sale_amt=SUM(ISNULL(A.kb_amt2,0))
                        FROM t_da_jxc_daysum A 
	                    left join t_bd_item_info  B ON   A.item_no = B.item_no
                        join t_pc_branch_price P ON   B.item_no = P.item_no AND P.branch_no = left(A.branch_no,4)
                        join t_bd_supcust_info  D ON  P.supcust_no = D.supcust_no  AND D.supcust_flag='S'
                       left join t_bd_item_brand E   ON   B.item_brand = E.item_brand
                       left join t_bd_item_cls F     ON   B.item_clsno = F.item_clsno
                       left join t_im_branch_stock G ON B.item_no = G.item_no and left(G.branch_no,4) = A.branch_no 
                        left join t_bd_branch_info C ON left(A.branch_no,4) = C.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) BETWEEN @beginDate AND @endDate ) {0} AND 
                        (ISNULL(A.pos_qty,0) <> 0 OR ISNULL(A.so_amt,0)<>0 OR ISNULL(A.pos_amt,0)<>0 OR ISNULL(A.pos_ret_qty,0)<>0 OR ISNULL(A.so_qty,0)<>0 OR ISNULL(A.pos_send_qty,0) <> 0)
                        GROUP BY D.supcust_no,D.sup_name,D.sale_way,B.item_no,B.item_subno,B.unit_no,B.item_size,B.item_name,B.price,B.sale_price,E.item_brandname,F.item_clsname,C.branch_name,C.branch_no,G.stock_qty");
            // This fragment is substituted into both variants, so every condition here applies to
            // each of them alike. The pieces are added in this order: user filters, supplier
            // visibility, branch grant, then data rights.
            StringBuilder strWhere = new StringBuilder();
            //条件开始
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each condition here is guarded the same way as the matching parameter in
                // GetParams. If the two got out of step, the query would refer to an unsupplied
                // parameter.
                strWhere.Append(" AND A.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The area filter matches the branch class code of the joined branch, not the
                // branch number.
                strWhere.Append(" AND C.branch_clsno like @branch_area ");
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND D.supcust_no like @main_supcust ");
            }

            //门店只能查看本门店的销售情况----管理员不用过滤
            if (currentOperId != EshopConstants.SystemAdminId)
            {
                // Only operators other than the system administrator reach this block. It
                // restricts which suppliers show, based on d.branch_grant and the current branch's
                // record.
                var branchService = new Domain.Bas.Implement.BranchService();
                var curBranchInfo = branchService.GetBranchInfo(currentBranchNo);
                if (curBranchInfo != null)
                {
                    // The first case covers directly run branches and any branch whose header is
                    // not the ADIRECTLYBRANCHPARENT constant. Every other branch falls to the else
                    // below.
                    if (curBranchInfo.trade_type == EshopConstants.DirectlyBranchType || curBranchInfo.branch_header != EshopConstants.ADIRECTLYBRANCHPARENT)
                    {
                        // For a directly run branch the grant owner is the branch itself. For the
                        // other branches it is the branch's header.
                        var branchParent = curBranchInfo.trade_type == EshopConstants.DirectlyBranchType ? curBranchInfo.branch_no : curBranchInfo.branch_header;

                        if (curBranchInfo.trade_type == EshopConstants.DirectlyBranchType)
                        {
                            // A directly run branch always sees suppliers granted to itself. With
                            // isSupVisible "1" it also sees those granted to ALLBRANCHNO.
                            strWhere.AppendFormat(" AND ( d.branch_grant = '{0}' ", branchParent);

                            if (curBranchInfo.isSupVisible == "1")
                            {
                                strWhere.AppendFormat(" OR d.branch_grant = '{0}' ", EshopConstants.ALLBRANCHNO);
                            }

                            strWhere.Append(" )");
                        }
                        else
                        {
                            // Starting with 1=2 means this branch sees no supplier unless one of
                            // the OR terms below is added.
                            strWhere.AppendFormat(" AND ( 1=2 ");

                            if (curBranchInfo.isSupVisible == "1")
                            {
                                // A visible branch sees its parent's suppliers. It sees the
                                // ALLBRANCHNO suppliers only if the parent's own record is also
                                // marked visible.
                                strWhere.AppendFormat(" OR d.branch_grant = '{0}' ", branchParent);

                                var parentBranchInfo = branchService.GetBranchInfo(branchParent);
                                if (parentBranchInfo.isSupVisible == "1")
                                {
                                    strWhere.AppendFormat(" OR d.branch_grant = '{0}' ", EshopConstants.ALLBRANCHNO);
                                }
                            }


                            strWhere.Append(" )");
                        }
                    }
                    else
                    {
                        // A remaining branch sees the ALLBRANCHNO suppliers when it is marked
                        // visible or is itself ALLBRANCHNO. Otherwise it sees nothing.
                        if (curBranchInfo.isSupVisible == "1" || currentBranchNo == EshopConstants.ALLBRANCHNO)
                        {
                            strWhere.AppendFormat(" AND d.branch_grant = '{0}' ", EshopConstants.ALLBRANCHNO);
                        }
                        else
                        {
                            strWhere.Append($" AND 1=2 ");
                        }
                    }
                }
                else
                {
                    // An operator whose current branch has no record gets an empty report.
                    strWhere.Append(" AND 1=2 ");
                }


            }
            // The branch grant fragment for alias a is appended unchanged after the supplier
            // visibility terms.
            string grant = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(grant);

            #region 数据权限
            DataRightType rightType;
            string rightValue;
            // Data rights apply only when price data authorization is switched on. In that case an
            // operator with no right gets 1=2 and so an empty report.
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool hasRight = CheckDataGrant(currentOperId, out rightType, out rightValue);
            if (usePriceDataAuth)
            {
                if (hasRight)
                {
                    if (rightType == DataRightType.MainType)
                    {
                        // When brand_one_level_6bit is "1", the whole brand code must be in the
                        // right list. Otherwise the brand's first two or first one characters are
                        // compared. rightValue is placed inside IN(...) as it stands.
                        string brandGroupByLevel1 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandGroupByLevel1 == "1")
                            strWhere.AppendFormat(" AND (B.item_brand IN({0})) ", rightValue);
                        else //二级编码
                            strWhere.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", rightValue);
                    }
                    else if (rightType == DataRightType.GoodsType)
                    {
                        // Class rights match on the first two or first one characters of the item
                        // class code.
                        strWhere.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                    strWhere.Append(" AND 1=2");
            }
            #endregion

            // Only {0} appears in both templates, so currentBranchNo is passed as an extra
            // argument that string.Format ignores. Any literal brace added to the SQL later would
            // have to be doubled.
            var sqlStr = string.Format(strSql.ToString(), strWhere, currentBranchNo);
            var foreignSql = string.Format(foreignStr.ToString(), strWhere, currentBranchNo);
            // For a directly run branch the two variants are joined with UNION, which also removes
            // duplicate rows, so an identical row from both joins counts once. They are then
            // grouped again and summed, and the rate is rebuilt from the sums. Example: 10/100 and
            // 30/100 give 40/200 = 0.2.
            if (currentBranchTradeType == EshopConstants.DirectlyBranchType)
            {
                sqlStr = string.Format(@"SELECT supcust_no,sup_name,item_no,item_name,item_subno,unit_no,item_size,price,sale_price, brand_name,item_clsname,branch_name,branch_no,sale_way,sale_wayname,SUM(sale_qty) AS sale_qty,SUM(sale_amt)AS sale_amt,
                                    stock_qty,stock_price AS stock_price,SUM(sale_qty_daily) AS sale_qty_daily,
                                    SUM(avg_profitamt) AS avg_profitamt,case when SUM(sale_amt)=0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt
                                    FROM({0} union {1})tb group by supcust_no,sup_name,item_no,item_name,item_subno,unit_no,item_size,price,sale_price, brand_name,item_clsname,branch_name,branch_no,sale_way,sale_wayname,stock_qty,stock_price", sqlStr, foreignSql);
            }
            // For other trade types only the main-supplier variant is returned.
            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            // These are the totals over the whole result. The rate again comes from total profit
            // divided by total sales, or 0 when sales are zero.
            return "SUM(sale_qty) AS sale_qty ,SUM(sale_amt) AS sale_amt,SUM(sale_qty_daily) AS sale_qty_daily,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows order by supplier number by default.
            return "supcust_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var pars = new List<SqlParameter>();
            // These far-past and far-future defaults keep the range open when a bound is missing,
            // blank or unparsable.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                    beginDate = temp.Value;
            }
            pars.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    var estempDate = temp.Value;
                    // When the end date is today or later and a time is given, the query stops at
                    // that moment.
                    if (DateTime.Compare(estempDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // For an earlier end date the bound becomes 23:59:59 of that day, so the
                        // whole day is counted.
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            pars.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix match for the LIKE in the shared WHERE fragment.
                // For example, "01" matches branches starting "01".
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim() + "%"));
            }
          
            // The two date parameters are always returned, because both SQL variants use them in
            // the date filter and in the daily quantity.
            return pars;
        }
    }
    /// <summary>
    /// Holds one row of the report: supplier, branch, item, quantity, amount, profit, rate, stock
    /// and prices. It has no property for sale_way, sale_wayname or kb_sale_amt, although the query
    /// returns those columns.
    /// </summary>
    public class RptSupplierSaleRankingGoodsDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? avg_profitamt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? stock_price { get; set; }
        public string item_clsname { get; set; }
        public string brand_name { get; set; }
        /// <summary>
        /// Unlike the other amounts this property is not nullable, so it cannot hold a NULL value.
        /// </summary>
        public decimal sale_qty_daily { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
    }
}
