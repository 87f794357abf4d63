/*
 * Builds a goods sales-and-profit report by generating one SQL statement and its parameters for
 * the report base class. GetSqlString fills a fixed query template whose three format slots
 * receive sales filters, stock-branch filters and a main-supplier join filter. Those filters come
 * from the request conditions, the operator's stock grants, its branch grant and its data
 * authorization. GetParams supplies every parameter name the generated filters reference. Each
 * result row maps onto RptGoodSalesProfitDTO by column alias, and GetSumSqlString and
 * GetDefaultSort supply the totals row and the default ordering.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report service whose three query parts must stay in step: filters that GetSqlString adds
    /// only for a present, non-blank condition get their parameter from GetParams under the same
    /// condition, so adding a filter means changing both methods.
    /// </summary>
    public class RptGoodSalesProfitAppService : BaseReportAppService<RptGoodSalesProfitDTO>
    {
        /// <summary>
        /// Returns finished SQL text, not a parameterized template. The main query is written first
        /// with format slots {0}, {1} and {2}. The filters are collected afterwards into where,
        /// OperGrantBuilder and where1, and string.Format at the end substitutes them. The date
        /// range and all like-values are bound as parameters by GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType ,bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            string top = string.Empty;
            // A missing, blank or non-numeric top condition falls back to 100. For example, "20"
            // gives top 20 and "abc" gives top 100. Only the parsed integer's text or "100" is
            // placed into the SQL.
            if (conditions.ContainsKey("top") && !string.IsNullOrEmpty(conditions["top"].ToObject<string>().Trim()))
            {
                int topCount;
                top = int.TryParse(conditions["top"].ToObject<string>().Trim(), out topCount) ? topCount.ToString() : "100";
            }
            else
            {
                top = "100";
            }
            // The template is an interpolated string, so {{0}}, {{1}} and {{2}} come out as {0},
            // {1} and {2} for the later string.Format. Any other brace added to this SQL must be
            // doubled twice over. Slot {0} appears twice, once in the cross-joined totals subquery
            // a and once in the outer WHERE. Every condition added to where must therefore use
            // only t_da_jxc_daysum, t_bd_item_info or t_bd_item_cls, which both queries join.
            // Subquery a yields one row of overall quantity and amount for the filtered period.
            // qty_rate and amt_rate divide each item's figures by those totals, so an item selling
            // 5 of 50 units gets 0.1. avg_saleprice is amount over quantity, so 300 over 10 gives
            // 30, and 0 when quantity sums to 0. Profit adds kb_amt2 to avg_profit_amt. Slot {1}
            // filters the stock-quantity subquery, and slot {2} narrows which branch main-supplier
            // rows the left join matches.
            sqlBuilder.Append($@"SELECT  top {top} 
			                     t_bd_item_info.item_clsno,item_clsname,item_brand,item_size,unit_no,t_da_jxc_daysum.item_no,item_subno,item_name,main_supcust=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),left(t_bd_item_info.item_clsno,2) as p_item_clsno,
                                (select top 1 item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,2)) as p_item_clsname,
                                (select sum(t.stock_qty) from (select isnull(stock_qty,0) as stock_qty from t_im_branch_stock where t_im_branch_stock.item_no=t_da_jxc_daysum.item_no {{1}}) as t) as stock_qty,
		                        (case sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) when 0 
		                        then 0 else  sum(isnull(so_amt,0) + pos_amt - pos_ret_amt)  /  sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) end) as avg_saleprice,   
		                        sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) sale_qty,   
		                        sum(isnull(so_amt,0) + pos_amt - pos_ret_amt) sale_amt,
		                        sum(avg_cost_amt) avg_costamt,
		                        --sum(avg_profit_amt) avg_profitamt,
                                --(case sum(so_amt + pos_amt - pos_ret_amt) when 0 then 0 else sum(avg_profit_amt) /sum(so_amt + pos_amt - pos_ret_amt) end) as avg_rate,
                                avg_profitamt=sum(isnull(avg_profit_amt,0))+sum(isnull(kb_amt2,0)) ,
                                (case sum(isnull(so_amt,0) + pos_amt - pos_ret_amt) when 0 then 0 else (sum(isnull(avg_profit_amt,0))+sum(isnull(kb_amt2,0))) /sum(isnull(so_amt,0) + pos_amt - pos_ret_amt) end) as avg_rate,
                                kb_sale_amt=sum(isnull(kb_amt2,0)),
		                        brand_name=(select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=t_bd_item_info.item_brand),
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
		                        and code_id=t_bd_item_info.pro_code6) as pro_code6,
                                (case a.sum_sale_qty when 0 then 0 else sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty)/a.sum_sale_qty end) as qty_rate,
                                (case a.sum_sale_amt when 0 then 0 else sum(isnull(so_amt,0) + pos_amt - pos_ret_amt)/a.sum_sale_amt end) as amt_rate
                        FROM     t_da_jxc_daysum WITH ( NOLOCK ) 
                        INNER JOIN t_bd_item_info WITH ( NOLOCK ) ON t_bd_item_info.item_no = t_da_jxc_daysum.item_no
						INNER JOIN t_bd_item_cls WITH ( NOLOCK ) ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                        cross JOIN
                                 ({$"SELECT  top {top} sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) sum_sale_qty,sum(isnull(so_amt,0) + pos_amt - pos_ret_amt) sum_sale_amt "} FROM t_da_jxc_daysum with(nolock),t_bd_item_cls with(nolock),t_bd_item_info with(nolock)
                         WHERE (t_da_jxc_daysum.item_no = t_bd_item_info.item_no) and
                              (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) and
                              ( t_da_jxc_daysum.oper_date between @beginDate and @endDate ) {{0}} and 
                              (t_da_jxc_daysum.pos_qty <> 0 or t_da_jxc_daysum.pos_ret_qty<>0 or t_da_jxc_daysum.so_qty<>0 or t_da_jxc_daysum.pos_send_qty <> 0 or t_da_jxc_daysum.avg_profit_amt<>0 or t_da_jxc_daysum.kb_amt2<>0)) a
                        LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=t_da_jxc_daysum.branch_no AND bb.item_no=t_da_jxc_daysum.item_no {{2}}
						INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust) AND cc.supcust_flag='S'
                        WHERE 
                              ( t_da_jxc_daysum.oper_date between @beginDate and @endDate ) {{0}} and 
                              (t_da_jxc_daysum.pos_qty <> 0 or t_da_jxc_daysum.pos_ret_qty<>0 or t_da_jxc_daysum.so_qty<>0 or t_da_jxc_daysum.pos_send_qty <> 0 or t_da_jxc_daysum.avg_profit_amt<>0 or t_da_jxc_daysum.kb_amt2<>0) 
                         ");
            // Grouping on the resolved supplier ISNULL(bb.supcust_no, main_supcust) means one item
            // can produce several rows when its branches resolve to different suppliers.
            // a.sum_sale_qty and a.sum_sale_amt are grouped so they can be used unaggregated in
            // the select. With top, the descending profit order returns the N most profitable
            // rows.
            sqlBuilder.Append(@"GROUP BY t_bd_item_info.item_clsno,
                                 t_bd_item_cls.item_clsname,
                                 --substring(t_bd_item_info.item_clsno,1,2)  ,
                                 t_da_jxc_daysum.item_no ,   
                                 --t_da_jxc_daysum.branch_no , 
                                 t_bd_item_info.item_size,
                                 t_bd_item_info.unit_no,  
                                 t_bd_item_info.item_subno ,   
                                 t_bd_item_info.item_name,
                                 t_bd_item_info.item_brand,  
                                 --t_bd_item_info.main_supcust,
                                 t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,
                                 t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6,ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),a.sum_sale_qty,a.sum_sale_amt 
                               order by avg_profitamt desc");
            // where becomes slot {0}, applied to both the item rows and the totals. where1 becomes
            // slot {2}, inside the supplier join only.
            StringBuilder where = new StringBuilder();
            StringBuilder where1 = new StringBuilder();
            // Records whether the request filtered by branch. This decides the where1 restriction
            // below.
            bool branchFlag = false;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
                branchFlag = true;
            }
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
				where.Append(" AND t_bd_item_info.item_brand like @item_brand ");
            }

            // Keeps sales whose four-character branch prefix belongs to a branch whose class
            // number starts with the given area value.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                where.Append(" AND  left(t_da_jxc_daysum.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area ) ");
            }

			if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_bd_item_info.item_subno like @as_item_subno ");
            }
            // For current branch "0000" with no branch filter, only "0000" main-supplier rows can
            // match. Every other item falls back to its own main_supcust.
            if (currentBranchNo == "0000" && branchFlag == false)
            {
                where1.Append(" and bb.branch_no='0000' ");
            }

            // The three grant flags are read once and drive only the stock filter in slot {1}.
            // Sales rows are limited separately further down.
            var grantSrv = new Domain.Admin.Implement.OperGrantService();
            var OperGrantStockBranch = grantSrv.HasStockRight(currentOperId);
            var supperGrantOperGrant = grantSrv.HasOtherStockRight(currentOperId);
            var superGrant = grantSrv.SuperGrant_flag(currentOperId);
            StringBuilder OperGrantBuilder = new StringBuilder();
            // Operator "1001" skips the grant checks and gets only the optional branch filter on
            // stock.
            if(currentOperId!="1001")
            {
                // With neither stock grant, left(branch_no,4) like '' matches only an empty
                // prefix. That leaves no stock rows, so stock_qty comes back null.
                if (!OperGrantStockBranch && !supperGrantOperGrant)
                {
                    OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) like ''");
                }
                else
                {
                    // When a branch is requested, the first flag is needed for the operator's own
                    // branch. The second flag is needed for any other branch. Without the matching
                    // flag, stock is emptied the same way.
                    if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                    {

                        if (conditions["branch_no"].ToObject<string>().Trim() == currentBranchNo)
                        {
                            if (OperGrantStockBranch)
                            {
                                OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) like @branch_no ");
                            }
                            else
                            {
                                OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) like ''");
                            }
                        }
                        else
                        {
                            if (supperGrantOperGrant)
                            {
                                OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) like @branch_no ");
                            }
                            else
                            {
                                OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) like ''");
                            }
                        }
                    }
                    else
                    {
                        // With no branch requested, only the first flag limits stock to the
                        // operator's own branch. IsBranchHeader then adds the condition that the
                        // branch also have trade_type '1'.
                        if (OperGrantStockBranch && !supperGrantOperGrant)
                        {
                            OperGrantBuilder.AppendFormat(" AND left(t_im_branch_stock.branch_no,4) like '{0}' ", currentBranchNo);
                            if (IsBranchHeader(currentBranchNo))
                            {
                                OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) IN( select branch_no from t_bd_branch_info where  trade_type = '1') ");
                            }
                        }
                        else if (!OperGrantStockBranch && supperGrantOperGrant)
                        {
                            OperGrantBuilder.AppendFormat(" AND left(t_im_branch_stock.branch_no,4) not like '{0}' ", currentBranchNo);
                            if (!superGrant)
                            {
                                OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where  trade_type = '1') ");
                            }
                        }
                        else
                        {
                            OperGrantBuilder.Append(" ");
                            if (!superGrant)
                            {
                                OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where  trade_type = '1') ");
                            }
                        }
                    }
                }
            }
            else
            {
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) 
                {
                    OperGrantBuilder.Append(" AND left(t_im_branch_stock.branch_no,4) like @branch_no ");
                }
                else
                {
                    OperGrantBuilder.Append(" ");
                }
            }

            // The fifth argument is true here. An empty result closes every branch of the check
            // below with AND 1=2, which returns no rows.
            string BranchOperGranExpr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
			
			 // This grant filter goes into where, so it limits both the item rows and the totals.
			 // Operator "1001" is not limited.
			 if(currentOperId!="1001")
            {
               //如果是分部的操作员
                if (currentBranchNo != "0000")
                {
                    if(!string.IsNullOrEmpty(BranchOperGranExpr))
                    {
                        // For a branch header, sales come from branches whose branch_header equals
                        // the grant expression, or from the trade_type '1' branch with that
                        // number. Otherwise the sales prefix must equal the expression exactly.
                        if (IsBranchHeader(currentBranchNo))
						{
							where.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", BranchOperGranExpr);
						}
						else
						{
							where.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", BranchOperGranExpr);
						}
                    }
                    else
                        where.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)//如果是大区的操作员
                {
                    // Area logins accept the listed branches and always exclude trade_type '1'
                    // branches.
                    if(!string.IsNullOrEmpty(BranchOperGranExpr))
                    {
                        where.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", BranchOperGranExpr);
						//正常情况下客户端的大区不能进入仓库
						where.Append(@" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        where.Append(" AND 1=2");
                }
                else if(currentBranchNo=="0000") //是总部的用户不大区的
                {
                    // For "0000" without area login, the expression only has to be non-empty.
                    // Sales then exclude branches with another header and trade_type '1' branches.
                    if(!string.IsNullOrEmpty(BranchOperGranExpr))
                    {
                         where.Append(@" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        where.Append(" AND 1=2");
                }
            }

            DataRightType drType;
            string cls_brand;

            // Data authorization applies only when this setting is on. With it off, no brand or
            // class limit is added.
            bool PriceDataAuthorization = UsePriceDataAuthorization();
            //检查操作员是否在数据权限设置中设置了权限
            bool hasDataAuthorization = CheckDataGrant(currentOperId, out drType, out cls_brand);
            string data_one_level_6bit;
            if (PriceDataAuthorization)
            {
                // If the setting is on and CheckDataGrant finds no entry, AND 1=2 empties the
                // report. A grant type other than brand or class adds nothing.
                if (hasDataAuthorization)
                {
                    if (drType == DataRightType.BrandRight)
                    {
                        // With the system value "1", brands must match the granted list exactly.
                        // With any other value, an item passes when its first two or first one
                        // characters match, so a granted "A1" covers "A1xx".
                        data_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (data_one_level_6bit == "1")
                        {
                            where.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", cls_brand);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", cls_brand);
                        }
                    }
                    else if (drType == DataRightType.ClassRight)
                    {
                        where.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", cls_brand);
                    }
                }
                else //如果没有包含在其中，则不允许访问
                {
                    where.Append(" AND 1=2");
                }
            }

            // Order matters: {0} is where, {1} is OperGrantBuilder and {2} is where1, matching
            // their places in the template. StringBuilder arguments are formatted through their
            // text.
            string strExec = string.Format(sqlBuilder.ToString(), where,OperGrantBuilder,where1);
             
            return strExec;
        }

        /// <summary>
        /// Column list for the totals row, taken over the report's own aliases. avg_rate is
        /// recomputed from summed profit and sales rather than summing row rates. For example,
        /// items at 10/100 and 30/100 give 40/200 = 0.2, not 0.4.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_costamt) AS avg_costamt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt,SUM(stock_qty) AS stock_qty";
        }
        /// <summary>
        /// Matches the ORDER BY inside the generated SQL.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "avg_profitamt desc";
        }
        /// <summary>
        /// Builds the parameters that GetSqlString's SQL and filters reference. Each like-value has
        /// % appended, so it matches values starting with the given text.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parames = new List<SqlParameter>();
            // A blank or unparsable date leaves the matching bound at a fixed extreme, so an open
            // side of the range does not limit rows.
            DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0), end = new DateTime(9999, 1, 1, 0, 0, 0);//为空时取任意日期
            DateTime? tmpDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue) begin = tmpDate.Value;
            }
            parames.Add(new SqlParameter("@beginDate", begin));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tmpDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                {
                    var tmp_date = tmpDate.Value;//选择的日期
                    var dateNow = DateTime.Now;//现在的日期
                    // An end date of today or later is replaced by the supplied time when one is
                    // given. An earlier end date is stretched to 23:59:59 of that day, so the
                    // whole day's rows fall inside between.
                    if (DateTime.Compare(tmp_date, dateNow.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else {
                        end = tmpDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                   
                }
            }
            parames.Add(new SqlParameter("@endDate", end));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The same @branch_no value serves both the sales filter and the stock filter on
                // the four-character prefix.
                parames.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
			
			if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // The parameter name is @as_item_subno, not @item_subno, to match the text
                // GetSqlString appends.
                parames.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            return parames;

        }
    }

    /// <summary>
    /// One report row. Each property name equals a column alias of the generated query, so renaming
    /// an alias in the SQL requires renaming the property.
    /// </summary>
    public class RptGoodSalesProfitDTO : BaseReportDTO,IKBDTO
    {
        //商品编码
        public string item_no { get; set; }
        //商品名称
        public string item_name { get; set; }
        //商品编码
        public string item_subno { get; set; }
        //品牌
        public string item_brand { get; set; }
        //销售数量
        public decimal? sale_qty { get; set; }
        //销售额
        public decimal? sale_amt { get; set; }
        //成本额
        public decimal? avg_costamt { get; set; }
        //毛 利
        public decimal? avg_profitamt { get; set; }
        //毛 利%
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// Sales amount divided by sales quantity, or 0 when quantity sums to 0.
        /// </summary>
        public decimal? avg_saleprice { get; set; }

        //商品类别
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>
        /// The item class's first two characters, with p_item_clsname looked up for that code.
        /// </summary>
        public string p_item_clsno { get; set; }
        public string p_item_clsname { get; set; }
        /// <summary>
        /// Summed branch stock for the item under the stock grant filter. It is null when that
        /// filter leaves no stock rows.
        /// </summary>
        public decimal? stock_qty { get; set; }

        
        //品牌名称
        public string brand_name { get; set; }

        /// <summary>
        /// Copied from the item record. Both fields are also grouping columns, so they split rows
        /// only if they differ within one item.
        /// </summary>
        public string item_size { get; set; }
        public string unit_no { get; set; }
        //款包核算销售额
        public decimal? kb_sale_amt { get; set; }

        /// <summary>
        /// The item's share of the filtered total quantity and amount, as fractions. Both are 0
        /// when the matching total is 0.
        /// </summary>
        public decimal? qty_rate { get; set; }
        public decimal? amt_rate { get; set; }
    }
}
