/*
 * Builds a per-item stock-adjustment summary over approved sheets whose trans_no is 'OO'. Outbound
 * ('-') and inbound ('+') quantities and amounts are totalled for each item and its descriptive
 * fields, with no branch, reason or tax columns. GetSqlString fills the {0} slot of a fixed SELECT
 * with optional LIKE filters, branch-visibility clauses and brand or category data-right clauses.
 * GetParams supplies the matching @ parameters and the date bounds. GetSumSqlString and
 * GetDefaultSort give the totals row and the default sort.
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

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockAdjustQuerySumAppService : BaseReportAppService<RptStockAdjustQuerySumDTO>
    {
        /// <summary>
        /// Returns the report SQL. Filter values travel as parameters from GetParams, while branch
        /// numbers and data-right lists are written into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();

            // '-' lines are negated. A '-' line of 3 at 10 gives Creal_qty -3 and Csub_amt -30,
            // while a '+' line of 5 at 10 gives Rreal_qty 5 and Rsub_amt 50; the net is real_qty 2
            // and sub_amt 20. The branch table is joined only so that the branch clauses can use
            // h.
            sql.Append(@"SELECT 
                        a.item_no,b.item_name,b.item_subno,b.item_size,b.unit_no,
                        SUM(case when m.db_no='-' then (a.real_qty*-1) else 0 end) as Creal_qty, --出库数量
                        SUM(case when m.db_no='-' then (a.real_qty*(a.valid_price*-1)) else 0 end) as Csub_amt, --出库金额
                        SUM(case when m.db_no='+' then a.real_qty else 0 end) as Rreal_qty, --入库数量
                        SUM(case when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end) as Rsub_amt, --入库金额
                        SUM((case when m.db_no='-' then a.real_qty*-1 else 0 end) + (case when m.db_no='+' then a.real_qty else 0 end)) as real_qty,--汇总数量
                        sum((case when m.db_no='-' then (A.real_qty*(A.valid_price*-1)) else 0 end) + (case when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end)) as sub_amt--汇总金额
                        FROM 
                        t_im_sheet_detail a,
                        t_im_sheet_master m,
                        t_bd_item_info b,
                        t_bd_branch_info h
                        WHERE a.item_no = b.item_no and  
	                          a.sheet_no = m.sheet_no and
                              left(m.branch_no,4)= h.branch_no and 
                              m.approve_flag = 1 and
	                          m.trans_no = 'OO' and
	                          m.work_date between @beginDate and @endDate 
                              {0}
                              group by A.item_no,B.item_name,B.item_subno,B.item_size,B.unit_no ");
            // Fragments all begin with AND and land after the date range in the WHERE clause.
            StringBuilder sb = new StringBuilder();

            // Each filter needs a present, non-blank value. GetParams uses the identical test, so
            // the two lists must stay in step.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND m.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no like @item_no");
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND m.order_man like @order_man ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno like @item_clsno ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_brand like @item_brand ");
            }

            //门店操作屏蔽其他门店数据
            string areaBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" bypasses all branch restrictions. areaBranchs is used only for area
            // logins.
            if (currentOperId != "1001")//此操作员不受区域影响
            {
                if (isAreaLogin)
                {
                    // Restricts rows to the granted branch list, inserted verbatim, and to
                    // branches headed by '0000' whose trade_type is not '1'.
                    sb.Append(string.Format(@" AND left(m.branch_no,4) IN({0}) and h.branch_header='0000' and h.trade_type!='1' ", areaBranchs));
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        IOperGrantService os = new OperGrantService();
                        bool superGrant = os.SuperGrant_flag(currentOperId);
                        // At branch "0000", only operators without the super grant are limited to
                        // the '0000'-headed, non-'1' branches.
                        if (!superGrant)
                        {
                            sb.Append(@"  and h.branch_header='0000' and h.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        // Quotes are doubled because the value is concatenated into SQL literals.
                        // A header branch sees the branches it heads, plus itself when its
                        // trade_type is '1'; other branches see only their own four-character
                        // prefix.
                        string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //检索门店，如果权限是配货中心则查看管辖的门店销售情况
                            sb.Append(@" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + @"' or ( trade_type='1' and branch_no='" + safeBranchNo + @"')) ");
                        }
                        else
                        {
                            sb.Append(@" and left(m.branch_no,4) = '" + safeBranchNo + @"' ");
                        }
                    }
                }
            }

            //加入品牌和大中类权限过滤
            //start
            DataRightType scope;
            string rightData;
            bool isOn = UsePriceDataAuthorization();
            bool exop = CheckDataGrant(currentOperId, out scope, out rightData);
            // With data authorization on, an operator lacking a grant gets AND 1=2 and no rows. A
            // Brand or Category grant filters by exact or one- or two-character prefix, and
            // rightData must already be an SQL value list.
            if (isOn)
            {
                if (exop)
                {
                    if (scope == DataRightType.Brand)
                    {
                        string sBitValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);//品牌层级设置
                        if (sBitValue == "1")//一级品牌
                        {
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", rightData);
                        }
                        else//二级品牌
                        {
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rightData);
                        }
                    }
                    else if (scope == DataRightType.Category)
                    {
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rightData);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            //end
            string sql_executed = string.Format(sql.ToString(), sb);
            return sql_executed;
        }

        protected override string GetSumSqlString()
        {
            // Totals-row aggregates; each alias matches a column produced by the SELECT.
            return "SUM(Creal_qty) AS Creal_qty,SUM(Csub_amt) AS Csub_amt,SUM(Rreal_qty) AS Rreal_qty,SUM(Rsub_amt) AS Rsub_amt,SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by item number unless the caller chooses another sort.
            return "item_no";
        }

        /// <summary>
        /// Date bounds are added on every call, with the defaults above when a value is missing,
        /// blank or null. An end date of today or later with a time point uses that time; any other
        /// end date runs to 23:59:59 of that day.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);//开始时间默认值
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d != null)
                    beginDate = d.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d != null)
                {
                    DateTime d1 = d.Value;
                    DateTime now = DateTime.Now;
                    if (DateTime.Compare(d1, now.Date) >= 0 && time != null)
                        endDate = time.Value;
                    else
                        endDate = d.Value.AddHours(23).AddMinutes(59).AddSeconds(59);

                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));

            // Each filter parameter gets a trailing % so it matches by prefix. For example,
            // item_no "69" matches every item number starting with 69.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
    }
}
