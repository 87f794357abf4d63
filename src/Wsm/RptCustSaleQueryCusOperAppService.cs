/*
 * Builds the SQL for a report that totals sales-out ('SO') and sales-return ('RI') sheets per
 * salesperson and customer, by overriding the hooks of BaseReportAppService. GetSqlString fills
 * the {0} slot of a fixed SELECT with a WHERE clause and a GROUP BY. The WHERE clause comes from
 * the request conditions, the operator's branch grants and optional brand or category data grants.
 * GetParams adds a SqlParameter for each @name that GetSqlString can emit, so both test the same
 * condition keys with the same non-blank check; change them together or a parameter goes
 * undeclared. GetSumSqlString and GetDefaultSort supply the totals row and the sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptCustSaleQueryCusOperAppService:BaseReportAppService<RptCustSaleQueryCusOperDTO>
    {
        /// <summary>
        /// Returns the complete report SQL. Each request condition that is present and not blank
        /// after trimming adds one fragment starting with " AND". The operator, branch and area
        /// arguments then decide which branches the rows may come from.
        /// </summary>
        protected override string GetSqlString(Dictionary<string,
             Newtonsoft.Json.Linq.JToken> conditions,
             string currentOperId,
             string currentBranchNo,
             string currentBranchTradeType,
             bool isAreaLogin,
             string currentAreaNo)
        {
            // Every SO figure adds and every RI figure subtracts. For example, an SO line with
            // real_qty 10 and send_qty 2 plus an RI line with real_qty 3 gives real_qty 10,
            // return_qty -3, sml_qty (10+2)-(3+0)=9 and send_qty 2. Cost uses cost_price, or
            // dbo.fn_get_avg_cost when that is null, times (real_qty+send_qty)/item_qty, where tr1
            // gives the largest item_qty for an item in combine_sta '4' combinations and 1
            // otherwise. profit_per is avg_amt divided by SO sales amount, or 0 when that amount
            // is 0. tax_amt and sub_amt_tax are always 0.
            string fromSql = @" 
              SELECT       t_wm_sheet_master.supcust_no as sup_no,  --客户编码 
                           t_bd_supcust_info.sup_name as sup_name,--客户名称   
                           t_wm_sheet_master.order_man as order_man , ---业务员编码 
                           t_sys_operator.oper_name as oper_name,---业务员名称
                           -- '' as item_no, --款号
                           -- '' as item_name,--品名  
                           -- '' as item_sub,--自编码
                           isnull(null,0) as tax_amt,
                           isnull(null,0) as sub_amt_tax,
                           sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty else 0 end) as real_qty, --销售数量
                           (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0)) else 0 end)-
                           sum(case t_wm_sheet_master.trans_no when 'RI' then (t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0)) else 0 end)) as sml_qty, --小计数量
                           sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty else 0 end)*-1 as return_qty, --退货数量 
                           sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end ) as sub_amt,--销售金额
                           (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end )-
                           sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end ))as sml_amt,--小计金额
                           sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end )*-1 as return_amt,  --退货金额
                           sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail_origin.send_qty,0)) as send_qty,  
                           sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) 
                           when 'RI' then -(isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                           sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail_origin.sub_amt - isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                           profit_per= (CASE (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end ))
                                WHEN 0 THEN 0
                                ELSE
                            (sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail_origin.sub_amt - isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) ))/(sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end ))
                                END),--'0.00%',---毛利率
		                  sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail_origin.send_qty * valid_price,0)) as send_amt 
                FROM t_wm_sheet_master left join t_wm_sheet_detail_origin on ( t_wm_sheet_detail_origin.sheet_no = t_wm_sheet_master.sheet_no )
                     left outer join t_bd_supcust_info on ( t_wm_sheet_master.supcust_no = t_bd_supcust_info.supcust_no and t_bd_supcust_info.supcust_flag = 'C' )
					 left outer join t_sys_operator on (t_wm_sheet_master.order_man =t_sys_operator.oper_id)
                    left join (  select tc.item_no,max(tc.item_qty) as item_qty 
                                from t_bd_item_info ti 
                                join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                where ti.combine_sta='4'
                                group by tc.item_no
                                ) as tr1 on t_wm_sheet_detail_origin.item_no=tr1.item_no 
                    left join t_bd_item_info on t_bd_item_info.item_no = t_wm_sheet_detail_origin.item_no 
            {0}";
            // Collects the filters and GROUP BY that replace {0}. Every fragment starts with "
            // AND" so it can follow "WHERE 1=1".
            var sqlWhereBuilder = new StringBuilder();

            // 单据类型  SO-销售出库开单  RI-销售退货入库开单
            sqlWhereBuilder.Append(" AND ( t_wm_sheet_master.trans_no = 'SO' or t_wm_sheet_master.trans_no = 'RI' ) ");
            // Only sheets whose approve_flag is '1' are counted.
            sqlWhereBuilder.Append(" AND t_wm_sheet_master.approve_flag='1'");
                       
            // 销售日期起
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The @beginDate value is added by GetParams under the same check. It is either
                // the given date or a fixed early default.
                sqlWhereBuilder.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            // 销售日期止
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            // 结算方式/销售方式
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_wm_sheet_master.pay_way = @pay_way ");
            }
            // 门店
            if(conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE combined with the '%' that GetParams appends makes this a prefix match. For
                // example, "01" matches every branch code starting with 01.
                sqlWhereBuilder.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            // 客户
            if(conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            //款号
            if(conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // This filters detail lines, so a sheet is only partly counted when some of its
                // items match the item prefix.
                sqlWhereBuilder.Append(" AND t_wm_sheet_detail_origin.item_no like @item_no");
            }
            //门店区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of the sheet's branch code with the branches
                // whose class code starts with the given area value.
                sqlWhereBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area ) ");
            }
            //客户分类
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno) ");
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Relies on t_bd_item_info, which is joined last in fromSql by item_no.
                sqlWhereBuilder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            //业务员
            if (conditions.ContainsKey("operId") && !string.IsNullOrEmpty(conditions["operId"].ToObject<string>().Trim()))
            {
                // Exact match; unlike the other code filters, GetParams adds no wildcard here.
                sqlWhereBuilder.Append(" AND t_wm_sheet_master.order_man=@operId");
            }
            // grantBranchStr is pasted straight into the SQL below, so it must already be in SQL
            // literal form. An empty result means the operator has no granted branch.
            string grantBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // The super user gets no branch restriction at all.
            if (currentOperId != GlobalMgr.SuperUserCode)
            {
                // Operators logged in at a branch other than "0000".
                if (currentBranchNo != "0000")
                {
                    // "AND 1=2" in the else branches keeps the query valid but makes it return no
                    // rows when no branch is granted.
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        //连锁总店登陆
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //门店编码前四位等于登陆门店或登陆门店隶属门店
                            sqlWhereBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") )");
                        }
                        //门店登陆
                        else
                        {
                            // A plain branch login sees only sheets whose branch code starts with
                            // its own four-character code.
                            sqlWhereBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranchStr);
                        }
                    }
                    else
                        sqlWhereBuilder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // Area login at "0000". Here grantBranchStr goes inside IN(), so it is
                    // expected to be a comma-separated list. Branches with trade_type '1' are then
                    // excluded from that list.
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        sqlWhereBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranchStr + ")");
                        sqlWhereBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sqlWhereBuilder.Append(" AND 1=2");
                }
                //总部角色
                else if (currentBranchNo == "0000")
                {
                    // At "0000" without area login, a non-empty grant is required. It is not
                    // itself used as a filter.
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        IOperGrantService operGrantService = new OperGrantService();
                        bool superGrant_flag = operGrantService.SuperGrant_flag(currentOperId);
                        // Without the super-grant flag, only branches whose header is '0000' and
                        // whose trade_type is not '1' stay visible. With the flag, no branch
                        // filter is added.
                        if (!superGrant_flag)
                        {
                            sqlWhereBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                        sqlWhereBuilder.Append(" AND 1=2");
                }
            }

            // When price data authorization is on, the operator must hold a data grant. Otherwise
            // "AND 1=2" empties the report.
            bool priceAuth = UsePriceDataAuthorization();
            DataRightType dataRightType;
            string dataGrant;
            // dataRightType and dataGrant are only read when hasGrant is true. dataGrant is
            // inserted into IN(...) as written.
            bool hasGrant = CheckDataGrant(currentOperId, out dataRightType, out dataGrant);
            ///读取系统参数中是否使用6位品牌编码
            if (priceAuth)
            {
                if (hasGrant)
                {
                    if (dataRightType == DataRightType.BrandGrant)
                    {
                        // The system value defaults to "0", which selects the prefix comparison
                        // below.
                        var is6Bit = _sysSetSrv.GetSystemValByVarId(SysVarConst.brand_one_level_6bit, "0");

                        if (is6Bit == "1")
                        {
                            // In 6-digit mode the whole brand code must be in the granted list.
                            sqlWhereBuilder.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataGrant);
                        }
                        else
                        {
                            // Otherwise a brand passes if its first two or first one characters
                            // are granted. For example, brand "A1xx" passes for grant 'A1' or 'A'.
                            sqlWhereBuilder.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataGrant);
                        }
                    }
                    // Category grants use the same one- or two-character prefix rule on
                    // item_clsno. Right types other than BrandGrant and InvGrant add no filter.
                    if (dataRightType == DataRightType.InvGrant)
                    {
                        sqlWhereBuilder.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataGrant);
                    }
                }
                else
                {
                    sqlWhereBuilder.Append(" AND 1=2");
                }
            }
          
            // The GROUP BY goes into the same builder, so it ends up after all filters. Every
            // non-aggregated column in the SELECT must appear in it.
            sqlWhereBuilder.Append("  group by t_wm_sheet_master.order_man,t_sys_operator.oper_name,t_wm_sheet_master.supcust_no,   t_bd_supcust_info.sup_name    ");
            // The builder is never empty here because the trans_no filter is always appended, so
            // the WHERE branch is always taken.
            string whereSqlStr = sqlWhereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhereBuilder.ToString()) : "";
            string sqlString = string.Format(fromSql, whereSqlStr);
            return sqlString;
        }

        /// <summary>
        /// Totals for the report. profit_per is recomputed as summed avg_amt over summed sub_amt
        /// rather than by summing row ratios. When summed sub_amt is 0 it yields 1, while the
        /// row-level column yields 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) As sml_amt,
                     SUM(sub_amt_tax) As sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) As real_qty
                    ,SUM(sub_amt) As sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) As send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) As cost_amt,
                     SUM(avg_amt) As avg_amt, (case SUM(sub_amt) when 0 then 1 else  (SUM(avg_amt)/SUM(sub_amt)) end)  As profit_per";
        }

        /// <summary>
        /// Sorts on the sup_no alias, the customer code selected in fromSql.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sup_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string,
            Newtonsoft.Json.Linq.JToken> conditions,DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            // 销售日期起
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null falls back to the fixed early default
                // below.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    _beginDate = beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", _beginDate));
            }
            // 销售日期止
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime _endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // If the end day is today or later and time is given, time becomes the upper
                    // bound. Any other end day D becomes D plus 23:59:59, so sheets dated during D
                    // are included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        _endDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parameters.Add(new SqlParameter("@endDate", _endDate));
            }
            // 结算方式/销售方式
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes the LIKE in GetSqlString a prefix match; the same applies
                // to the customer, item, area, customer class and item class values below.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            //客户
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()+"%"));
            }
            //款号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Declared explicitly as VarChar of length 40 instead of letting the type be
                // inferred from the string.
                SqlParameter parameter = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                parameter.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                parameters.Add(parameter);
            }
            //门店区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //客户分类
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //业务员
            if (conditions.ContainsKey("operId") && !string.IsNullOrEmpty(conditions["operId"].ToObject<string>().Trim()))
            {
                // Passed without a wildcard to match the "=" comparison on order_man.
                parameters.Add(new SqlParameter("@operId", conditions["operId"].ToObject<string>().Trim()));
            }
            // Parameters are matched by name, so their order in the list does not matter.
            return parameters;
        }
    }
}
