/*
 * Builds a per-item sales report for a date range. GetSqlString assembles a T-SQL query that
 * groups daily sales summaries by item, adds supplier, class, brand, attribute names and live
 * stock, and computes average price, profit, margin and each item's share of the filtered totals.
 * GetParams supplies the matching date parameters and prefix-match parameters. The query text
 * carries three markers filled at the end: {0} holds the sales-row filters from the request and
 * from the operator's branch, area and brand or class rights; {1} holds the stock subquery's
 * branch rights; {2} holds the supplier-override join condition. GetSumSqlString and
 * GetDefaultSort give the totals row and the default order, RptGoodSalesAmtDTO holds one result
 * row by column name, and RptGoodSalesGridColumnCtrl adds the amount, cost, profit, share and
 * stock columns that the operator's price rights allow.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The BaseReportAppService base consumes the query, parameters, totals expression and default
    /// sort. GetSqlString and GetParams must stay in step: each filter that names a parameter is
    /// appended only under the same condition test that adds that parameter.
    /// </summary>
    public class RptGoodSalesAmtAppService : BaseReportAppService<RptGoodSalesAmtDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            string top = string.Empty;
            if (conditions.ContainsKey("top") && !String.IsNullOrEmpty(conditions["top"].ToObject<string>().Trim()))
            {
                int topCount;
                // Row limit for the outer query. A trimmed non-negative integer is used as is and
                // anything else falls back to 100: "25" gives TOP 25, "-3" or "abc" gives TOP 100,
                // and "0" gives TOP 0, an empty report. Only the re-formatted integer is
                // concatenated into the text.
                top = int.TryParse(conditions["top"].ToObject<string>().Trim(), out topCount) && topCount >= 0 ? topCount.ToString() : "100";
            }
            else
            {
                top = "100";
            }
            // Single quotes are doubled because this branch number is spliced into quoted literals
            // in the stock filter below rather than passed as a parameter. A null branch becomes
            // an empty string here.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            sb.Append(@"SELECT  top " + top + " ");
            // Sales quantity is so_qty + pos_qty - pos_ret_qty + pos_send_qty, and sales amount is
            // so_amt (null as 0) + pos_amt - pos_ret_amt. avg_saleprice is amount over quantity,
            // e.g. 300 over 60 gives 5, and 0 when quantity sums to 0. Profit adds kb_amt2 to
            // avg_profit_amt, and avg_rate is that profit over amount. qty_rate and amt_rate
            // divide by the totals from subquery a, so 250 out of 1000 gives amt_rate 0.25.
            // stock_qty sums branch stock narrowed by {1} and is null when no stock row passes.
            sb.Append(@"
			                     t_bd_item_info.item_clsno,item_clsname,item_brand,item_size,unit_no,t_da_jxc_daysum.item_no,item_subno,item_name,main_supcust=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),left(t_bd_item_info.item_clsno,2) as p_item_clsno,
                                (select top 1 item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,2)) as p_item_clsname,
                                (select sum(t.stock_qty) from (select isnull(stock_qty,0) as stock_qty from t_im_branch_stock where t_im_branch_stock.item_no=t_da_jxc_daysum.item_no {1}) as t) as stock_qty,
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
                                 (");
            // Subquery a returns one aggregate row of total quantity and amount over the same date
            // range, {0} filters and non-zero activity test as the outer WHERE. The share columns
            // are therefore fractions of the filtered report total rather than of all sales. The
            // row is cross joined to every detail row.
            sb.Append(@"SELECT  top " + top + " sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) sum_sale_qty,sum(isnull(so_amt,0) + pos_amt - pos_ret_amt) sum_sale_amt ");
            sb.Append(@" FROM t_da_jxc_daysum with(nolock) ,t_bd_item_cls with(nolock) ,t_bd_item_info with(nolock)  WHERE (t_da_jxc_daysum.item_no = t_bd_item_info.item_no) and
                              (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) and
                              ( t_da_jxc_daysum.oper_date between @beginDate and @endDate ) {0} and 
                              (t_da_jxc_daysum.pos_qty <> 0 or t_da_jxc_daysum.pos_ret_qty<>0 or t_da_jxc_daysum.so_qty<>0 or t_da_jxc_daysum.pos_send_qty <> 0 or t_da_jxc_daysum.avg_profit_amt<>0 or t_da_jxc_daysum.kb_amt2<>0)");

            // bb is a LEFT JOIN, so items without a per-branch supplier override fall back to
            // main_supcust. Because {2} sits in its ON clause, limiting bb to branch '0000'
            // changes only which supplier is picked and drops no sales rows. The INNER JOIN to cc
            // keeps only rows whose resolved supplier exists with supcust_flag 'S'. The WHERE
            // repeats the range and {0}, and skips days on which every quantity, profit and
            // kb_amt2 is zero.
            sb.Append(@") a
                        LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=t_da_jxc_daysum.branch_no AND bb.item_no=t_da_jxc_daysum.item_no {2}
						INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust) AND cc.supcust_flag='S'
                        WHERE 
                              ( t_da_jxc_daysum.oper_date between @beginDate and @endDate ) {0} and 
                              (t_da_jxc_daysum.pos_qty <> 0 or t_da_jxc_daysum.pos_ret_qty<>0 or t_da_jxc_daysum.so_qty<>0 or t_da_jxc_daysum.pos_send_qty <> 0 or t_da_jxc_daysum.avg_profit_amt<>0 or t_da_jxc_daysum.kb_amt2<>0) 
                         ");
            // Every non-aggregated select column must be grouped, including the resolved supplier
            // and the two totals from a, which are the same on every row. branch_no is not
            // grouped, so each item's sales from all allowed branches merge into one row. The
            // ORDER BY uses the sale_amt alias, matching GetDefaultSort.
            sb.Append(@"GROUP BY t_bd_item_info.item_clsno,
                                 t_bd_item_cls.item_clsname,
                                 --substring(t_bd_item_info.item_clsno,1,2)  ,
                                 t_da_jxc_daysum.item_no , 
                                 t_bd_item_info.item_size,
                                 t_bd_item_info.unit_no,  
                                 --t_da_jxc_daysum.branch_no ,   
                                 t_bd_item_info.item_subno ,   
                                 t_bd_item_info.item_name,
                                 t_bd_item_info.item_brand,  
                                 --t_bd_item_info.main_supcust,
                                 t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,
                                 t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6,ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),a.sum_sale_qty,a.sum_sale_amt
                               order by sale_amt desc");

            // sbtemp fills both {0} markers, sbStock fills {1} and sbmain fills {2}. hasBranch
            // records whether a branch was chosen, so that head-office queries can default to
            // head-office supplier overrides.
            StringBuilder sbtemp = new StringBuilder();
            StringBuilder sbmain = new StringBuilder();
            bool hasBranch = false;
            //门店权限
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch, class, brand, area and short-code filters use LIKE with parameters
                // that GetParams ends with %, so each is a prefix match. For example, "01" for
                // item_clsno matches every class starting with 01.
                sbtemp.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
                hasBranch = true;
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbtemp.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbtemp.Append(" AND t_bd_item_info.item_brand like @item_brand ");
            }
            //区域
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sales rows whose branch number's first four characters equal a branch
                // whose class prefix-matches @branch_area.
                sbtemp.Append(" AND  left(t_da_jxc_daysum.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area ) ");
            }
            //商品短码
            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbtemp.Append(" AND t_bd_item_info.item_subno like @as_item_subno ");
            }
            //查询总店数据  门店选项为空
            if (currentBranchNo == "0000" && !hasBranch)
            {
                // When a head-office operator leaves the branch empty, only supplier overrides
                // recorded for branch '0000' are used.
                sbmain.Append(" and bb.branch_no='0000' ");
            }

            //门店或区域门店权限
            OperGrantService _operGrantService = new OperGrantService();
            bool isMyBranchRight = _operGrantService.HasStockRight(currentOperId);
            bool isOtherBranchRight = _operGrantService.HasOtherStockRight(currentOperId);
            // These three rights shape only the stock filter: the own-branch stock right, the
            // other-branch stock right, and a flag that, when set, keeps trade type '1' branches
            // in the stock sum.
            bool isPOSForm = _operGrantService.SuperGrant_flag(currentOperId);
            StringBuilder sbStock = new StringBuilder();
            // Operator 1001 skips the rights matrix and gets only the branch choice applied to
            // stock.
            if (currentOperId != "1001")
            {
                if (!isMyBranchRight && !isOtherBranchRight)
                {
                    // Without either stock right, the stock sum is limited to rows whose
                    // four-character branch prefix is empty, so stock_qty comes back null for any
                    // non-empty branch number.
                    sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) like ''");
                }
                else
                {
                    if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                    { //选择了门店
                        // A chosen branch equal to the operator's own needs the own-branch right,
                        // and any other branch needs the other-branch right. Lacking the needed
                        // right gives the empty-prefix filter. Having it reuses @branch_no as a
                        // prefix on the stock branch.
                        if (conditions["branch_no"].ToObject<string>().Trim() == currentBranchNo)
                        {
                            if (isMyBranchRight)
                            {
                                sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) like @branch_no ");
                            }
                            else
                            {
                                sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) like ''");
                            }
                        }
                        else
                        {
                            if (isOtherBranchRight)
                            {
                                sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) like @branch_no ");
                            }
                            else
                            {
                                sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) like ''");
                            }
                        }
                    }
                    else
                    {
                        // With no branch chosen, the result depends on the rights held. Own right
                        // only limits stock to the operator's branch prefix, narrowed to trade
                        // type '1' branches when IsBranchHeader is true. Other right only excludes
                        // the own branch. Both rights leave stock unrestricted apart from the
                        // trade type '1' exclusion.
                        if (isMyBranchRight && !isOtherBranchRight)
                        {
                            sbStock.AppendFormat(" AND left(t_im_branch_stock.branch_no,4) like '{0}' ", safeBranchNo);
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) IN( select branch_no from t_bd_branch_info where  trade_type = '1') ");
                            }
                        }
                        else if (!isMyBranchRight && isOtherBranchRight)
                        {
                            sbStock.AppendFormat(" AND left(t_im_branch_stock.branch_no,4) not like '{0}' ", safeBranchNo);
                            // Trade type '1' branches are dropped from the stock sum unless the
                            // operator has the super grant flag.
                            if (!isPOSForm)
                            {
                                sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where  trade_type = '1') ");
                            }
                        }
                        else
                        {
                            sbStock.Append(" ");
                            if (!isPOSForm)
                            {
                                sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where  trade_type = '1') ");
                            }
                        }
                    }
                }
            }
            else
            {
                if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    // Operator 1001 sees stock for the chosen branch prefix, or for all branches
                    // when none is chosen.
                    sbStock.Append(" AND left(t_im_branch_stock.branch_no,4) like @branch_no ");
                }
                else
                {
                    sbStock.Append(" ");
                }

            }
            //全局区域权限
            string strAreaNos = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // strAreaNos comes from GetGrantBranch and is spliced as raw SQL: as a single value in
            // the header and branch cases, and inside IN(...) for area logins. An empty value
            // appends 1=2, which returns no rows. Operator 1001 skips this whole block.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(strAreaNos))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a branch header, sales come from branches under that header,
                            // plus from the header itself when its trade type is '1'. Otherwise
                            // only the granted branch is kept.
                            sbtemp.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", strAreaNos);
                        }
                        else
                        {
                            sbtemp.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", strAreaNos);
                        }
                    }
                    else
                        sbtemp.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(strAreaNos))
                    {
                        sbtemp.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", strAreaNos);
                        // Area logins at head office see only the granted branches, with trade
                        // type '1' branches excluded.
                        sbtemp.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sbtemp.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // A plain head-office login drops branches that have a header other than
                    // '0000' or trade type '1'. strAreaNos is only checked for emptiness here.
                    if (!string.IsNullOrEmpty(strAreaNos))
                        sbtemp.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    else
                        sbtemp.Append(" AND 1=2");
                }
            }
            //单品牌或类别权限，比如采购只能看自身品牌，供商只能看自己的商品资料
            DataRightType rigntype = DataRightType.PopedomClass; //默认类别权限
            string rfnos = string.Empty;                         //权限给出的品牌或类别范围
            //放开售价权限
            bool bPopedomSaleprice = this.UsePriceDataAuthorization();
            // Brand or class data rights apply only when UsePriceDataAuthorization returns true.
            // CheckDataGrant reports whether a grant exists, its kind, and rfnos, the allowed
            // codes spliced into IN lists. With the setting on and no grant, 1=2 empties the
            // report.
            bool bHasPopedom = this.CheckDataGrant(currentOperId, out rigntype, out rfnos);
            if (bPopedomSaleprice)
            {
                if (bHasPopedom)
                {
                    if (rigntype == DataRightType.PopedomBrand)
                    {
                        string brand_2bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When system value brand_one_level_6bit is "1", brands must match a
                        // granted code exactly. Otherwise the first one or two characters of the
                        // brand are compared, so a short granted code covers every brand beneath
                        // it.
                        if (brand_2bit == "1")
                        {
                            sbtemp.AppendFormat(@" AND (t_bd_item_info.item_brand IN({0})) ", rfnos);
                        }
                        else
                        {
                            sbtemp.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", rfnos);
                        }
                    }
                    else if (rigntype == DataRightType.PopedomClass)
                    {
                        // Class rights match the first one or two characters of the class number
                        // against the granted codes.
                        sbtemp.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", rfnos);
                    }
                }
                else
                {
                    sbtemp.Append(" AND 1=2");
                }
            }
            // sbtemp goes into both {0} markers, sbStock into {1} and sbmain into {2}. Each
            // StringBuilder is formatted through its ToString.
            string sqlstr = string.Format((sb.ToString()), sbtemp, sbStock, sbmain);
            return sqlstr;
        }

        protected override string GetSumSqlString()
        {
            // Totals-row expressions over the detail columns. avg_rate is recomputed as total
            // profit over total amount rather than summed: profits 10 and 30 on amounts of 100
            // each give 0.2, not 0.4. The share columns get no total.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_costamt) AS avg_costamt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt,SUM(stock_qty) AS stock_qty";
        }

        protected override string GetDefaultSort()
        {
            // Matches the ORDER BY that GetSqlString writes.
            return "sale_amt desc"; //default sorting
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // @beginDate and @endDate are always added, with far-past and far-future defaults when
            // a value is missing or does not convert to a date. Each prefix parameter is added
            // only when its condition is non-empty, the same test GetSqlString uses to emit the
            // filter that names it.
            List<SqlParameter> listSP = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            //时间处理
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin date is used as given, including any time part.
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            listSP.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    DateTime endTime = dt.Value;
                    DateTime now = DateTime.Now;
                    // If the end date is today or later and the caller passes time, the range is
                    // capped at that time. Otherwise 23:59:59 is added so the whole day counts:
                    // day D becomes D 23:59:59. A time already present on the end date is added to
                    // rather than replaced.
                    if (DateTime.Compare(endTime, now.Date) >= 0 && time.HasValue)//当然是查询今天，那么endDate==开始时间
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);//将日期修改为23:59:59
                    }
                }
            }
            listSP.Add(new SqlParameter("@endDate", endDate));
            //门店权限
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // @branch_no is shared by the sales filter and the stock filter, and the trailing
                // % makes both prefix matches.
                listSP.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                listSP.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listSP.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //门店区域
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                listSP.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //商品短码 item_subno
            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // Named @as_item_subno to match the filter text in GetSqlString.
                listSP.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            return listSP;
        }
    }

    /// <summary>
    /// One report row, whose property names match the query's column aliases such as sale_amt,
    /// avg_rate and amt_rate, each backed by a private field. The numeric values are nullable, so
    /// NULL results such as stock_qty with no matching stock stay null.
    /// </summary>
    public class RptGoodSalesAmtDTO : BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        private string item_no1;

        public string item_no
        {
            get { return item_no1; }
            set { item_no1 = value; }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        private string item_name1;

        public string item_name
        {
            get { return item_name1; }
            set { item_name1 = value; }
        }


        /// <summary>
        /// 商品短码
        /// </summary>
        private string item_subno1;

        public string item_subno
        {
            get { return item_subno1; }
            set { item_subno1 = value; }
        }

        /// <summary>
        /// 品牌名称
        /// </summary>
        private string item_brandname1;

        public string item_brandname
        {
            get { return item_brandname1; }
            set { item_brandname1 = value; }
        }

        private decimal? sale_qty1;

        public decimal? sale_qty
        {
            get { return sale_qty1; }
            set { sale_qty1 = value; }
        }

        private decimal? sale_amt1;

        public decimal? sale_amt
        {
            get { return sale_amt1; }
            set { sale_amt1 = value; }
        }

        private decimal? avg_costamt1;

        public decimal? avg_costamt
        {
            get { return avg_costamt1; }
            set { avg_costamt1 = value; }
        }

        private decimal? avg_profitamt1;

        public decimal? avg_profitamt
        {
            get { return avg_profitamt1; }
            set { avg_profitamt1 = value; }
        }

        /// <summary>
        /// Profit divided by sales amount as a fraction, 0 when the amount is 0.
        /// </summary>
        private decimal? avg_rate1;

        public decimal? avg_rate
        {
            get { return avg_rate1; }
            set { avg_rate1 = value; }
        }

        private decimal? avg_saleprice1;

        public decimal? avg_saleprice
        {
            get { return avg_saleprice1; }
            set { avg_saleprice1 = value; }
        }

        private string item_clsno1;

        public string item_clsno
        {
            get { return item_clsno1; }
            set { item_clsno1 = value; }
        }

        private string item_clsname1;

        public string item_clsname
        {
            get { return item_clsname1; }
            set { item_clsname1 = value; }
        }

        private string p_item_clsno1;

        public string p_item_clsno
        {
            get { return p_item_clsno1; }
            set { p_item_clsno1 = value; }
        }

        private string p_item_clsname1;

        public string p_item_clsname
        {
            get { return p_item_clsname1; }
            set { p_item_clsname1 = value; }
        }

        private decimal? stock_qty1;

        public decimal? stock_qty
        {
            get { return stock_qty1; }
            set { stock_qty1 = value; }
        }

        private string item_brand1;

        public string item_brand
        {
            get { return item_brand1; }
            set { item_brand1 = value; }
        }

        private string brand_name1;

        public string brand_name
        {
            get { return brand_name1; }
            set { brand_name1 = value; }
        }

        /// <summary>
        /// 规格
        /// </summary>
        private string item_size1;

        public string item_size
        {
            get { return item_size1; }
            set { item_size1 = value; }
        }

        /// <summary>
        /// 单位
        /// </summary>
        private string unit_no1;

        public string unit_no
        {
            get { return unit_no1; }
            set { unit_no1 = value; }
        }


        /// <summary>
        /// 返点额
        /// </summary>
        private decimal? kb_sale_amt1;

        public decimal? kb_sale_amt
        {
            get { return kb_sale_amt1; }
            set { kb_sale_amt1 = value; }
        }


        /// <summary>
        /// This item's quantity as a fraction of the filtered total quantity.
        /// </summary>
        private decimal? qty_rate1;

        public decimal? qty_rate
        {
            get { return qty_rate1; }
            set { qty_rate1 = value; }
        }

        /// <summary>
        /// This item's amount as a fraction of the filtered total amount.
        /// </summary>
        private decimal? amt_rate1;

        public decimal? amt_rate
        {
            get { return amt_rate1; }
            set { amt_rate1 = value; }
        }

    }


    #region 报表列表列设置
    /// <summary>
    /// Adjusts the report grid for one operator after the base processing. The live stock column is
    /// always appended, and the amount, share, cost and profit columns are appended according to
    /// price rights.
    /// </summary>
    public class RptGoodSalesGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Every new column copies flag from cols[0], so cols must be non-empty after the base call
        /// or the indexing throws.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, System.Collections.Generic.List<Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService _priceSrv = new OperGrantService();
            var mrSaleAmtCol = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            var mrSaleMarginOfProfitCol = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "amt_rate",
                title = "占总销售金额比率",
                width = 150,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

           
            var salecostAmtCol = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_costamt",
                title = "销售成本",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            var grossAmtCol = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_profitamt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            var stockQtyCol = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "stock_qty",
                title = "实时库存",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                editable = "1",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 99,
                operId = ""
            };
            // Stock is added regardless of price rights. Its orderIndex of 99 is above the 6 to 9
            // used by the money columns.
            cols.Add(stockQtyCol);
            var wpriceLvTypes = _priceSrv.GetPriceRights(operId);
            // SeeALLRights adds all four money columns. Otherwise MR adds sales amount and its
            // share, and WholePrice adds cost and profit. Without WholePrice, any existing
            // kb_sale_amt column is also removed.
            if (wpriceLvTypes.Contains(PriceGrantType.SeeALLRights))
            {
                cols.Add(mrSaleAmtCol);
                cols.Add(salecostAmtCol);
                cols.Add(grossAmtCol);
                cols.Add(mrSaleMarginOfProfitCol);
            }
            else
            {
                if (wpriceLvTypes.Contains(PriceGrantType.MR))//零售价
                {
                    cols.Add(mrSaleAmtCol);
                    cols.Add(mrSaleMarginOfProfitCol);
                }
                if (wpriceLvTypes.Contains(PriceGrantType.WholePrice))
                {
                    cols.Add(salecostAmtCol);
                    cols.Add(grossAmtCol);
                }
                else
                {
                    var col = cols.Find(c => c.field == "kb_sale_amt");
                    if (col != null)
                        cols.Remove(col);
                }
            }
            
        }
    }

    #endregion
}
