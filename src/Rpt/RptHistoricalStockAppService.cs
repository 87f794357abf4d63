/*
 * Builds the SQL and the parameters for a historical stock report over the daily summary table
 * t_da_jxc_daysum, giving one row per item and branch. GetSqlString joins two SELECTs with UNION
 * ALL. The first totals the movements inside the date range. The second carries forward items that
 * had rows before the range but none inside it. Request filters, branch grants and optional brand
 * or category rights are added to WHERE builders and dropped into the {0} and {1} slots. GetParams
 * must declare a parameter for every filter GetSqlString adds, so both methods test the same
 * condition keys with the same empty checks.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 历史库存查询
    /// </summary>
    public class RptHistoricalStockAppService : BaseReportAppService<RptHistoricalStockDTO>
    {
        /// <summary>
        /// Returns the full report query as text. Free-form user values only reach it as
        /// @-parameters, while grantSql and grantNos from the permission helpers are pasted into
        /// the text as they are. Each condition is added only when its key is present and its value
        /// is non-blank after trimming.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The query holds two format slots. {0} takes the WHERE and GROUP BY for the in-range
            // part, and {1} takes those for the carried-forward part.
            StringBuilder sql_new = new StringBuilder();
            // The in-range part groups daily rows by item, branch and purchase_tax. Opening values
            // come from the row on the group's earliest date, and closing values and cost_price
            // come from the row on its latest date. Movement columns are summed, so transfers add
            // the mi and di pairs (mo and do on the out side), and retail nets returns and adds
            // sends. settle_amt_notax divides the closing amount by 1 plus purchase_tax, so 113 at
            // a tax of 0.13 gives 100. compute_settle_amt adds up, day by day, the recorded
            // closing amount minus the amount rebuilt from the other columns.
            sql_new.Append(@"SELECT a.branch_no,   
                         a.item_no,   
                         max(b.item_subno)as item_subno,   
                         max(c.branch_clsno) as branch_clsno,
                         max(d.branch_clsname) as branch_clsname,
                         max(b.item_name) as item_name, 
                         max(b.item_clsno) as item_clsno,
                         max(b.main_supcust) as main_supcust,
                         item_sup_flag = (case max(b.item_sup_flag) when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
                         cost_price=(select cost_price from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                         init_qty=(select init_qty from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=min(a.oper_date)), 
                         init_amt=(select init_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=min(a.oper_date)), 
                         init_amt2=(select init_amt2 from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=min(a.oper_date)), 
                         sum(a.pi_qty ) as pi_qty,
                         sum(a.pi_amt ) as pi_amt,
                         sum(a.so_qty) as so_qty,
                         sum(a.so_amt) as so_amt,
	                 	sum(mi_qty + di_qty) as  mi_qty,   
	                 	sum(isnull(mi_amt,0) + isnull(di_amt,0)) as mi_amt ,
	                 	sum(a.oo_qty) as  oo_qty,   
	                 	sum(a.oo_amt) as oo_amt ,  
	                 	sum(a.avg_cost_amt) as avg_cost_amt ,   
	                 	sum(a.avg_profit_amt) as  avg_profit_amt, 
                        settle_qty=(select settle_qty from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),  
                        settle_amt=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),  
                        settle_amt2=(select settle_amt2 from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),   
	  	                settle_amt_notax=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date))/(1+isnull(b.purchase_tax,0)),

                         sum(mo_qty + do_qty) as  mo_qty,   
	                 	 sum(isnull(mo_amt,0) + isnull(do_amt,0)) as mo_amt ,  
                         sum(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) as pos_qty, 
                         sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0)) as pos_amt,
	                     adj_amt = sum(a.cost_change_amt),
                        compute_settle_amt=sum(a.settle_amt- (a.init_amt+a.pi_amt - a.avg_cost_amt +(a.mi_amt+a.di_amt) - (a.mo_amt+a.do_amt) + a.oo_amt)),
                         max(e.sup_name) as sup_name,
                         max(g.item_clsname) as item_clsname,
                         max(f.item_brandname) as brand_name,
                         max(c.branch_name) as branch_name   
                        FROM t_da_jxc_daysum a
                        left join t_bd_item_info b on a.item_no=b.item_no
	                    left join t_bd_branch_info c on a.branch_no=c.branch_no
	                    left join t_bd_branch_area d on c.branch_clsno=d.branch_clsno
	                    left join t_bd_supcust_info e on (e.supcust_no=b.main_supcust and e.supcust_flag='S')
	                    left join t_bd_item_brand f on f.item_brand=b.item_brand
	                    left join t_bd_item_cls g on g.item_clsno=b.item_clsno
                        {0} ");
            // The carried-forward part takes the group's latest day before the range. Its closing
            // quantity and amounts fill both the opening and the closing columns, and every
            // movement column is a literal zero. The row therefore shows unchanged stock for an
            // item with no activity in the range.
            sql_new.Append(@"  union all SELECT a.branch_no,   
                        a.item_no,   
                        max(b.item_subno)as item_subno,   
                        max(c.branch_clsno) as branch_clsno,
                        max(d.branch_clsname) as branch_clsname,
                        max(b.item_name) as item_name, 
                        max(b.item_clsno) as item_clsno,
                        max(b.main_supcust) as main_supcust,
                        item_sup_flag = (case max(b.item_sup_flag) when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
                        cost_price=(select cost_price from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                        init_qty=(select settle_qty from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                        init_amt=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                        init_amt2=(select settle_amt2 from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                        0.00 as pi_qty,
                        0.00 as pi_amt,
                        0.00 as so_qty,
                        0.00 as so_amt,
	  	                0.00 as  mi_qty,   
	  	                0.00 as mi_amt ,
	  	                0.00 as  oo_qty,   
	  	                0.00 as oo_amt ,  
	  	                0.00 as avg_cost_amt ,   
	  	                0.00 as  avg_profit_amt, 
                        settle_qty=(select settle_qty from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),  
                        settle_amt=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),  
                        settle_amt2=(select settle_amt2 from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),   
	  	                settle_amt_notax=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date))/(1+isnull(b.purchase_tax,0)),
                        0.00 as  mo_qty,   
	  	                0.00 as mo_amt ,  
                        0.00 as pos_qty, 
                        0.00 as pos_amt,
	                    adj_amt = 0.00,
                        compute_settle_amt=0.00,
                        max(e.sup_name) as sup_name,
                        max(g.item_clsname) as item_clsname,
                        max(f.item_brandname) as brand_name,
                        max(c.branch_name) as branch_name   
                        FROM t_da_jxc_daysum a
                        left join t_bd_item_info b on a.item_no=b.item_no
	                    left join t_bd_branch_info c on a.branch_no=c.branch_no
	                    left join t_bd_branch_area d on c.branch_clsno=d.branch_clsno
	                    left join t_bd_supcust_info e on (e.supcust_no=b.main_supcust and e.supcust_flag='S')
	                    left join t_bd_item_brand f on f.item_brand=b.item_brand
	                    left join t_bd_item_cls g on g.item_clsno=b.item_clsno
                        {1}");

            // branchWhere1 filters the in-range part and branchWhere3 filters the carried-forward
            // part. Most filters are appended to both so the two halves cover the same items and
            // branches.
            StringBuilder branchWhere1 = new StringBuilder();//门店或门店组
            // branchWhere2 is the WHERE for the correlated NOT EXISTS lookup, aliased j. It ties j
            // to the outer row's item and branch, then adds the date range.
            StringBuilder branchWhere2 = new StringBuilder();
            StringBuilder branchWhere3 = new StringBuilder();//门店或门店组

            branchWhere2.Append(" AND a.item_no=j.item_no");
            branchWhere2.Append(" AND a.branch_no=j.branch_no");

            //时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin date splits the halves. The first keeps rows on or after it, j checks
                // the range, and the carried-forward half keeps only rows strictly before it. With
                // no begin date, the carried-forward half has no date bound.
                branchWhere1.Append(" AND a.oper_date>=@beginDate");
                branchWhere2.Append(" AND j.oper_date >= @beginDate");
                branchWhere3.Append(" AND a.oper_date < @beginDate");
            }
            // The end date limits only the in-range half and the j lookup. Rows before the begin
            // date are below it anyway.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                branchWhere1.Append(" AND a.oper_date<=@endDate");
                branchWhere2.Append(" AND j.oper_date<=@endDate");
            }

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // These are prefix matches, because GetParams appends '%' to the value. Branch
                // "01" becomes "01%" and matches every branch code starting with 01.
                branchWhere1.Append(" AND a.branch_no like @branch_no");
                branchWhere3.Append(" AND a.branch_no like @branch_no");
            }

            //商品大类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                branchWhere1.Append(" AND  b.item_clsno like @item_clsno");
                branchWhere3.Append(" AND  b.item_clsno like @item_clsno");
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                branchWhere1.Append(" AND a.item_no like @item_no");
                branchWhere3.Append(" AND a.item_no like @item_no");
            }

            //供应商
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                branchWhere1.Append(" AND b.main_supcust like @sup_no");
                branchWhere3.Append(" AND b.main_supcust like @sup_no");
            }

            //门店大类
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                branchWhere1.Append(" AND c.branch_clsno like @branch_area");
                branchWhere3.Append(" AND c.branch_clsno like @branch_area");
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                branchWhere1.Append(" AND  b.item_brand like @item_brand");
                branchWhere3.Append(" AND  b.item_brand like @item_brand");
            }

            //只有专卖店和加盟店才有门店权限
            string grantSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" skips both branch-grant blocks below. For every other operator, the
            // conditions from the first block and the second block are both ANDed into the filter.
            if (currentOperId != "1001")
            {
                // For a login branch other than "0000", the first four characters of branch_no
                // must equal the granted value.
                if (currentBranchNo != "0000")
                {

                    if (!string.IsNullOrEmpty(grantSql))
                    {

                        branchWhere1.AppendFormat(" AND left(a.branch_no,4)={0}",grantSql);
                        branchWhere3.AppendFormat(" AND left(a.branch_no,4)={0}", grantSql);
                      
                    }
                    else
                    {
                        // "1=2" is always false. An operator with no grant therefore gets an empty
                        // report instead of an unfiltered one.
                        branchWhere1.Append(" AND 1=2");
                        branchWhere3.Append(" AND 1=2");
                    }
                }

                // For a "0000" login with area login, the first four characters of branch_no must
                // be in the granted list.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantSql))
                    {
                        branchWhere1.AppendFormat(" AND left(a.branch_no,4) IN({0})",grantSql);
                        branchWhere3.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantSql);
                    }
                    else
                    {
                        branchWhere1.Append(" AND 1=2");
                        branchWhere3.Append(" AND 1=2");
                    }
                }
            }

            // This second pass adds a finer branch condition on top of the prefix test above.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantSql))
                    {
                        //总部类门店总览数据
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a branch that IsBranchHeader reports as a header, all branches
                            // under that header are allowed, plus the granted branch itself when
                            // its trade_type is '1'.
                            branchWhere1.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                            branchWhere3.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                        }
                        else//门店数据
                        {
                            // For any other branch, only that exact branch_no is allowed.
                            branchWhere1.Append(" AND a.branch_no=" + grantSql);
                            branchWhere3.Append(" AND a.branch_no=" + grantSql);
                        }
                    }
                    else
                    {
                        branchWhere1.Append(" AND 1=2");
                        branchWhere3.Append(" AND 1=2");
                    }
                }

                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantSql))
                    {
                        // For an area login at "0000", the granted value is used as an IN list of
                        // whole branch numbers.
                        branchWhere1.Append(" AND a.branch_no IN(" + grantSql + ")");
                        branchWhere3.Append(" AND a.branch_no IN(" + grantSql + ")");
                    }
                    else
                    {
                        branchWhere1.Append(" AND 1=2");
                        branchWhere3.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantSql))
                    {
                        // For a plain "0000" login, branches whose branch_header is anything other
                        // than '0000' are excluded. grantSql here only decides whether rows are
                        // allowed at all.
                        branchWhere1.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                        branchWhere3.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                    {
                        branchWhere1.Append(" AND 1=2");
                        branchWhere3.Append(" AND 1=2");
                    }
                }
            }


            DataRightType dataRightType;
            string grantNos;

            // Brand or category rights are applied only when the price data authorization switch
            // is on. With the switch on and no grant found, the report comes back empty.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();

            // CheckDataGrant gives the kind of right and grantNos, which is spliced into IN(...)
            // as is.
            bool CheckDataGrantResult = CheckDataGrant(currentOperId, out dataRightType, out grantNos);

            if (usePriceDataAuthorization)
            {
                if (CheckDataGrantResult)//是否有品牌类别权限
                {
                    if (dataRightType == DataRightType.DataBrandRight)//品牌
                    {
                        // The system value "brand_one_level_6bit" decides how brands are compared.
                        // "1" means an exact match on item_brand. Any other value, with "0" as the
                        // default, compares the first two or the first one characters against the
                        // granted codes.
                        string isOneLevelBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (isOneLevelBrand == "1")
                        {
                            branchWhere1.AppendFormat(" AND (b.item_brand IN({0})) ", grantNos);
                            branchWhere3.AppendFormat(" AND (b.item_brand IN({0})) ", grantNos);
                        }
                        else
                        {
                            branchWhere1.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantNos);
                            branchWhere3.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantNos);

                        }
                    }


                    if (dataRightType == DataRightType.DataItemCatrgoryRight)//类别
                    {
                        // A category right works like the prefix form of the brand rule. A granted
                        // code matches when it equals the first two or the first one characters of
                        // item_clsno.
                        branchWhere1.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", grantNos);
                        branchWhere3.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", grantNos);
                    }


                }
                else
                {
                    branchWhere1.Append(" AND 1=2");
                    branchWhere3.Append(" AND 1=2");
                }
            }

            // Both halves group by purchase_tax as well as item and branch, so settle_amt_notax
            // can use b.purchase_tax without an aggregate.
            branchWhere1.Append(" group by a.item_no,a.branch_no,b.purchase_tax ");

            // branchWhere2 always holds the item and branch join, so whereSql1 always starts with
            // "Where 1=1". The lookup is never left without a condition.
            string whereSql1 = (branchWhere2.Length > 0) ? string.Format("Where 1=1 {0}", branchWhere2.ToString()) : "";

            // The NOT EXISTS keeps an item and branch in the carried-forward half only when it has
            // no daily row in the range. This stops the same pair from coming back from both
            // halves.
            branchWhere3.Append(" AND not exists(select top 1 1 from t_da_jxc_daysum j  " + whereSql1 + " )");
            branchWhere3.Append(" group by a.item_no,a.branch_no,b.purchase_tax ");

            // Both builders end with a GROUP BY, so they are never empty. "Where 1=1" lets every
            // appended condition start with AND.
            string whereSql = (branchWhere1.Length > 0) ? string.Format("Where 1=1 {0}", branchWhere1.ToString()) : "";

            string whereSql3 = (branchWhere3.Length > 0) ? string.Format("Where 1=1 {0}", branchWhere3.ToString()) : "";

            // string.Format fills {0} and {1}. The SQL text has no other braces, so no escaping is
            // needed.
            string sql = string.Format(sql_new.ToString(), whereSql, whereSql3);

            return sql;
        }
        /// <summary>
        /// Returns the total expressions for the report's numeric columns. Text columns, cost_price
        /// and adj_amt are not part of it.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(init_qty) AS init_qty,
                     SUM(init_amt) AS init_amt,
                     SUM(init_amt2) AS init_amt2,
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
                     SUM(oo_qty) AS oo_qty,
                     SUM(oo_amt) AS oo_amt,
                     SUM(settle_qty) AS settle_qty,
                     SUM(settle_amt) AS settle_amt,
                     SUM(settle_amt2) AS settle_amt2,
                     SUM(avg_cost_amt) AS avg_cost_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,  SUM(settle_amt_notax) AS settle_amt_notax,
                     SUM(compute_settle_amt) AS compute_settle_amt";
        }
        /// <summary>
        /// Rows are sorted by item code in ascending order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }
        /// <summary>
        /// Builds the parameter list that matches GetSqlString. Each filter parameter is added
        /// under the same key check, because a placeholder in the SQL with no parameter would make
        /// the query fail, and a parameter with no placeholder is simply unused.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameterlist = new List<SqlParameter>();

            // These fixed far-past and far-future defaults keep @beginDate and @endDate always
            // declared, even when no date was entered.
            DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime enddate = new DateTime(9999, 1, 1, 0, 0, 0);

            //时间
            DateTime? tempdate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tempdate = conditions["beginDate"].ToObject<DateTime?>();
                if (tempdate.HasValue)
                    begindate = tempdate.Value;
            }

            // @beginDate is added on every call, whether or not the SQL uses it.
            parameterlist.Add(new SqlParameter("@beginDate", begindate));


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tempdate = conditions["endDate"].ToObject<DateTime?>();
                if (tempdate.HasValue)
                {
                    var now = DateTime.Now;
                    // If the end date is today or later and a time was passed in, that moment is
                    // used as the upper bound.
                    if (DateTime.Compare(tempdate.Value, now.Date) >= 0 && time.HasValue)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        // Otherwise the end date is moved to 23:59:59 of the same day. An end date
                        // at midnight would then still include every row dated that day.
                        now = tempdate.Value;
                        now = now.AddHours(23);
                        now = now.AddMinutes(59);
                        now = now.AddSeconds(59);
                        enddate = now;
                    }
                }
            }

            // @endDate is added on every call, whether or not the SQL uses it.
            parameterlist.Add(new SqlParameter("@endDate", enddate));

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and '%' is appended, which turns the LIKE in GetSqlString
                // into a prefix match. The same pattern repeats for each filter below.
                parameterlist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品大类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameterlist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameterlist.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //供应商
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                parameterlist.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            //门店大类
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameterlist.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameterlist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // Holds the two date parameters, plus one parameter for each non-blank filter
            // condition.
            return parameterlist;
        }
    }
}
