/*
 * Builds the SQL text and parameters for a per-branch, per-item stock in/out summary over
 * t_im_flow, as overrides of BaseReportAppService. GetSqlString assembles a grouped SELECT with
 * five format slots: the WHERE clause, the supplier name expression, the stock quantity
 * expression, an optional stock join and an extra GROUP BY column. Each optional filter clause it
 * writes refers to a named parameter that GetParams adds under the same condition test, so the two
 * methods must be changed together. GetSumSqlString totals the output columns by alias, and
 * SupGrantFlag reads an operator's supplier grant flag.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockInOutSummaryAppService : BaseReportAppService<RptStockInOutSummaryDTO>
    {
        /// <summary>
        /// Settings service used here for the iosum_stock switch. The brand level setting further
        /// down is read through _sysSetSrv instead.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// Returns true unconditionally, which turns the base class's ReportUseHisdb option on for
        /// this report.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns SQL text only, and values for its @ placeholders come from GetParams. conditions
        /// holds the filter values as JSON tokens keyed by name. Blank values are treated as
        /// absent.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown when logged in at branch 0000 or when the branch reports
            // supplier visibility "1". Otherwise slot {1} becomes the literal '****'.
            bool supVisibleFlag = false;
            BranchService branchSrv = new BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                supVisibleFlag = true;
            }

            //添加库存数量显示
            bool showStockQty = sysSetSrv.ShowSysVarId("iosum_stock");

            // In figures come from rows with db_no '+' and out figures from rows with '-'. Each
            // average is amount divided by quantity, rounded to 4 places, and 0 when the quantity
            // sum is 0. Example: in rows of 10 at 2 and 5 at 4 give in_qty 15, in_amt 40 and
            // in_avg_price 2.6667. sale_amt is in value minus out value, priced at price for PT
            // rows and at sale_price for all others. cost_amt does the same with cost_price. The
            // supplier is the branch main supplier, matched on the first four branch characters,
            // or else the item's main_supcust.
            string sql = @"                                                           
            SELECT  b.branch_no ,
                    c.branch_name ,                    
                    a.item_no,
                    a.item_subno,
                    a.item_name,       
                    ABS(sum(case when b.db_no = '+' then b.real_qty else 0 end)) AS in_qty,
					ABS(round((case when sum(case when b.db_no = '+' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '+' then b.real_qty else 0 end) end),4)) AS in_avg_price,
                    ABS(round(sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end),4)) AS in_amt,																										                    
					ABS(sum(case when b.db_no = '-' then b.real_qty else 0 end)) AS out_qty,

					ABS(round(sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end),4)) AS out_amt,

					ABS(round((case when sum(case when b.db_no = '-' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '-' then b.real_qty else 0 end) end),4)) AS out_avg_price,   					
					(
						ABS(
                            round(
                                    sum(
                                        case when b.trans_no = 'PT' 
								        then
									        case when b.db_no = '+' 
									        then b.real_qty * b.price 
									        else 0 
									        end
								        else
									        case when b.db_no = '+' 
									        then b.real_qty * b.sale_price 
									        else 0 
									        end
								        end
                                        )
                                ,4)
                            )
						-ABS(
                            round(
                                    sum(
                                        case when b.trans_no = 'PT' 
								        then
									        case when b.db_no = '-' 
									        then b.real_qty * b.price 
									        else 0 
									        end
								        else
									        case when b.db_no = '-' 
									        then b.real_qty * b.sale_price 
									        else 0 
									        end
								        end
                                        )
                                ,4)
                            )
					) as sale_amt,

					(
						ABS(round(sum(case when b.db_no = '+' then b.real_qty * b.cost_price else 0 end),4))
						-ABS(round(sum(case when b.db_no = '-' then b.real_qty * b.cost_price else 0 end),4))
					) as cost_amt,

					a.item_size ,        
                    a.unit_no ,
                    s.supcust_no AS supcust_no ,
                    sup_name={1} ,
                    cls.item_clsno ,
                    cls.item_clsname AS item_clsname ,
                    a.item_brand ,
                    br.item_brandname AS item_brandname ,       
                    b.item_barcode ,
                    b.produce_date AS produce_date,
                    b.valid_date AS valid_date,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=a.pro_code1) as t_pro_code1,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=a.pro_code2) as pro_code2,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=a.pro_code3) as pro_code3,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=a.pro_code4) as pro_code4,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=a.pro_code5) as pro_code5,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=a.pro_code6) as pro_code6, 
                    stock_qty={2}
            FROM    t_bd_item_info a 
                    INNER JOIN t_im_flow b  with(nolock) ON b.item_no=a.item_no
                    INNER JOIN t_bd_branch_info c ON b.branch_no=c.branch_no
                    LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=a.item_clsno
                    LEFT JOIN t_bd_item_brand br ON br.item_brand=a.item_brand
                    LEFT JOIN t_bd_branch_mainsup m ON m.item_no = a.item_no and m.branch_no = left(c.branch_no,4)
                    LEFT JOIN t_bd_supcust_info s ON s.supcust_no=isnull(m.supcust_no,a.main_supcust) AND s.supcust_flag='S'
                    left join t_im_sheet_master i with(nolock) on i.trans_no = b.trans_no and b.voucher_no = i.sheet_no
                    {3} 
                    {0}
                    group by b.branch_no ,c.branch_name,a.item_no ,a.item_subno ,a.item_name,a.item_size,        
                    a.unit_no,
                    s.supcust_no,
                    sup_name,
                    cls.item_clsno ,
                    cls.item_clsname,
                    a.item_brand ,
                    br.item_brandname,       
                    b.item_barcode,
                    b.produce_date,
                    b.valid_date,
					a.pro_code1,
					a.pro_code2,
					a.pro_code3,
					a.pro_code4,
					a.pro_code5,
					a.pro_code6
                    {4}";

            // This clause is always appended first, so condition is never empty and the WHERE 1=1
            // form below is the one always produced.
            StringBuilder condition = new StringBuilder();
            condition.Append(" AND a.item_stock = '1'");

            // Each filter is appended only when its key is present and non-blank after trimming.
            // GetParams applies the identical test, so every @name written here gets a value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND b.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item number filter matches either the flow row's item_no or its sheet_item.
                // It is a prefix match because GetParams appends %.
                condition.Append(" AND (b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )");
            }            
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND s.supcust_no LIKE @supcust_no");
            }
            // The pseudo code OO_2 filters flow type OO (GetParams sends "OO") and keeps only
            // sheets whose master reason_no is 02. That is what the left join to t_im_sheet_master
            // supplies.
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim())) {
                string t = (conditions["trans_no"].ToObject<string>().Trim());
                if (t == "OO_2")
                {
                    condition.Append(" AND b.trans_no=@trans_no AND i.reason_no='02' ");
                }
                else {
                    condition.Append(" AND b.trans_no=@trans_no");
                }
                
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                condition.Append(" AND b.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }

            // Granted branch list, written straight into an IN list for area logins.
            string branchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled because the branch number is written into the SQL text
            // instead of being passed as a parameter. A null branch number becomes an empty
            // string.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");

            // Operator 1001 skips all branch scoping. An area login is limited to granted branches
            // under header 0000 that are not trade type 1. Branch 0000 gets those same header
            // conditions. A header branch sees its subordinate branches, plus itself when it is
            // trade type 1. Any other branch sees only rows whose first four branch characters
            // equal its number.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    condition.Append($" AND left(b.branch_no,4) IN({branchs}) and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        condition.Append($"  and c.branch_header='0000' and c.trade_type!='1'  ");
                    }
                    else if (IsBranchHeader(currentBranchNo))
                    {
                        condition.Append($" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='{safeBranchNo}' or ( trade_type='1' and branch_no='{safeBranchNo}')) ");
                    }
                    else
                    {
                        condition.Append($" and left(b.branch_no,4) = '{safeBranchNo}' ");
                    }
                }
            }

            #region 增加数据权限判断

            DataRightType dataRightType;
            string grantCode;
            bool usePriceDLGrant = UsePriceDataAuthorization();
            // CheckDataGrant runs even when price data authorization is off, but its result is
            // used only when authorization is on.
            bool grantResult = CheckDataGrant(currentOperId, out dataRightType, out grantCode);

            // With authorization on, a failed grant check adds 1=2, so the report returns no rows.
            // With it off, no brand or class limit applies.
            if (usePriceDLGrant)
            {
                if (grantResult)
                {
                    // grantCode goes into IN(...) as it is, so it must already be a SQL value
                    // list. With brand_one_level_6bit = "1" the whole brand code must match.
                    // Otherwise a brand passes when its first two or first one characters are in
                    // the list.
                    if (dataRightType == DataRightType.BRAND)
                    {
                        string len_str = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (len_str == "1")
                        {
                            condition.AppendFormat(" AND (a.item_brand IN({0})) ", grantCode);
                        }
                        else
                        {
                            condition.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", grantCode);
                        }
                    }
                    else if (dataRightType == DataRightType.ITEMCLS)
                    {
                        // Item class rights always use the two-character or one-character prefix
                        // match, with no setting to switch it.
                        condition.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", grantCode);
                    }
                }
                else
                {
                    condition.Append(" AND 1=2");
                }
            }

            #endregion

            string strWhere = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";

            // Slots follow the template numbering. The three stock pieces {2}, {3} and {4} switch
            // together on iosum_stock: stock_qty is not aggregated, so it needs both the join and
            // a GROUP BY entry. Without the setting, stock_qty is the constant 0.0000. Any literal
            // brace added to the template must be doubled, because the text goes through
            // string.Format.
            string result = string.Format(sql, strWhere, supVisibleFlag ? "s.sup_name" : "'****'", showStockQty ? "isnull(st.stock_qty,0.0000)" : "0.0000", showStockQty ? "LEFT JOIN t_im_branch_stock st ON b.item_no=st.item_no AND b.branch_no=st.branch_no" : "", showStockQty ? ",isnull(st.stock_qty,0.0000)" : "");

            return result;
        }

        /// <summary>
        /// Totals over the report's output aliases, so each name here must exist as an alias in the
        /// SELECT. That includes stock_qty even when it is the constant 0. Average prices are left
        /// out because summing them would be meaningless.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(out_amt) AS out_amt,SUM(in_amt) AS in_amt,SUM(stock_qty) AS stock_qty,SUM(sale_amt) AS sale_amt,SUM(cost_amt) AS cost_amt";
        }


        /// <summary>
        /// Builds the parameters that GetSqlString refers to, using the same key and blank checks.
        /// When time is given, it replaces the end bound for ranges reaching today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A token that converts to null falls back to the fixed earliest date below,
                // leaving the lower bound effectively open.
                DateTime? a = conditions["beginDate"].ToObject<DateTime?>();
                DateTime d = new DateTime(1900, 1, 1, 0, 0, 0);
                if (a.HasValue) d = a.Value;

                paramList.Add(new SqlParameter("@beginDate", d));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A null end date falls back to a far-future bound. An end date of today or later,
                // with time supplied, is replaced by time. Any other end date is pushed to
                // 23:59:59 of that day, so the whole day passes the <= comparison on oper_date.
                DateTime? a = conditions["endDate"].ToObject<DateTime?>();
                DateTime d = new DateTime(9999, 1, 1, 0, 0, 0);
                if (a.HasValue)
                {
                    if (DateTime.Compare(a.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        d = time.Value;
                    }
                    else
                    {
                        d = a.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                paramList.Add(new SqlParameter("@endDate", d));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns LIKE into a prefix match, so every branch number starting
                // with the value is included.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }     
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcustno = conditions["supcust_no"].ToObject<string>().Trim();
                // A value such as [S01]Name is cut to the text between the leading [ and the first
                // ]. It gets no wildcard, so LIKE compares that code as a whole. Any other value
                // gets a trailing % and matches as a prefix.
                if (supcustno.IndexOf('[') == 0 && supcustno.Contains('[') && supcustno.Contains(']'))
                {
                    supcustno = supcustno.Substring(1, (supcustno.IndexOf(']') - 1));
                    paramList.Add(new SqlParameter("@supcust_no", supcustno));
                }
                else
                {
                    paramList.Add(new SqlParameter("@supcust_no", supcustno + "%"));
                }
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim())) {
                // OO_2 is sent as plain OO. The reason_no restriction lives in the SQL text
                // written by GetSqlString.
                if (conditions["trans_no"].ToObject<string>().Trim() == "OO_2")
                {
                    paramList.Add(new SqlParameter("@trans_no", "OO"));
                }
                else {
                    paramList.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
                }
                
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
        protected override string GetDefaultSort()
        {
            // Sort by the item_no output column when the request gives no sort.
            string defaultSort = "item_no";
            return defaultSort;
        }
        /// <summary>
        /// Returns the operator's stored sup_grant_flag, or "0" when no operator row matches.
        /// Operator 1001 always gets "0", whatever is stored.
        /// </summary>
        public string SupGrantFlag(string CurrentOperId)
        {
            string p = "0";
            t_sys_operator t = this.Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (t != null)
            {
                p = t.sup_grant_flag;
            }
            if (CurrentOperId == "1001")
            {
                p = "0";
            }
            return p;
        }
    }
}
