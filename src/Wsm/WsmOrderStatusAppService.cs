/*
 * Builds the SQL behind a report of approved 'SS' sheets, one row per sheet item, with status,
 * validity, shipped and unshipped quantities, amounts and item codes, for the base report class to
 * run. GetSqlString writes the statement with named placeholders, and GetParams supplies their
 * values. Each filter is added by both methods under the same test, so the two must stay in step.
 * The row set is then narrowed by the operator's granted branches and, when enabled, by brand or
 * category data rights. GetSumSqlString and GetDefaultSort refer to column aliases that the SELECT
 * defines.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Fills in the query, totals, sort and parameter hooks of BaseReportAppService for the order
    /// status report.
    /// </summary>
    public class WsmOrderStatusAppService: BaseReportAppService<WsmOrderStatusDTO>
    {
        /// <summary>
        /// Returns the full SELECT with its WHERE clause put in place of the {0} after the FROM
        /// list. The FROM list is a comma cross join, so every join condition lives in the WHERE
        /// text built here.
        /// </summary>
        protected override String GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // order_qty and unreal_qty come from the split t_wm_sheet_detail rows, while the other
            // amounts come from t_wm_sheet_detail_origin. valid_flag compares the first 10
            // characters of style-121 text, which sort as dates, so the time of day is ignored.
            // complete_rate returns 0 when real_qty is 0, so it never divides by zero.
            string sql =
                @"SELECT item_clsno = t_bd_item_info.item_clsno, 
                     item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno),
		             branch_no = t_wm_sheet_master.branch_no,
                     branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = t_wm_sheet_master.branch_no),
                     sheet_no = t_wm_sheet_master.sheet_no, 
                     order_status = (case order_status when '0' then '未出货' when '1' then '部分出货' when '2' then '已完成' else '已终止' end), 
                     valid_date = t_wm_sheet_master.valid_date, 
                     valid_flag = (case when convert(varchar(10),t_wm_sheet_master.valid_date,121) >= convert(varchar(10),getdate(),121) then '有效' else '过期' end),
		             supcust_no = t_wm_sheet_master.supcust_no,
                     supcust_name = (select sup_name from t_bd_supcust_info where supcust_flag='C' and t_bd_supcust_info.supcust_no = t_wm_sheet_master.supcust_no),
                     item_no = t_wm_sheet_detail_origin.item_no,   
                     item_subno = t_bd_item_info.item_subno,
                     item_name = t_bd_item_info.item_name,  
                     --出货数量 	取拆分后的表	     
                     order_qty = isnull(t_wm_sheet_detail.order_qty,0),     
 
                     send_qty = isnull(t_wm_sheet_detail_origin.send_qty,0),  
                     order_amt = t_wm_sheet_detail_origin.order_qty*t_wm_sheet_detail_origin.valid_price,   
                     real_qty = t_wm_sheet_detail_origin.real_qty,   
                     real_amt = t_wm_sheet_detail_origin.real_qty*t_wm_sheet_detail_origin.valid_price,
   
                     --未出货数量 	取拆分后的表
                     unreal_qty = isnull(t_wm_sheet_detail.real_qty - t_wm_sheet_detail.order_qty,0),     

                     unreal_amt = (t_wm_sheet_detail_origin.real_qty-t_wm_sheet_detail_origin.order_qty)*t_wm_sheet_detail_origin.valid_price,
                     complete_rate = (case  t_wm_sheet_detail_origin.real_qty when 0 then 0 else t_wm_sheet_detail_origin.order_qty/t_wm_sheet_detail_origin.real_qty end),
                     time =  t_wm_sheet_master.work_date,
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
                    pro_code7 = t_bd_item_info.pro_code7,
                    pro_code8 = t_bd_item_info.pro_code8,
                    pro_code9 = t_bd_item_info.pro_code9
               FROM  t_bd_item_info,   
                     t_wm_sheet_detail_origin,   
                     t_wm_sheet_master  ,t_wm_sheet_detail	{0}";

            // Collects WHERE fragments that each start with AND, so their order does not matter.
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // These joins and the approved 'SS' restriction are always appended, so the builder is
            // never empty when the WHERE clause is formed.
            builder.Append(
                @" AND t_wm_sheet_detail_origin.sheet_no = t_wm_sheet_master.sheet_no AND
                             t_bd_item_info.item_no = t_wm_sheet_detail_origin.item_no AND
                             t_wm_sheet_master.trans_no = 'SS' AND  
                             t_wm_sheet_master.approve_flag='1'");

             
            //拆分后的数量需要显示下去  
            builder.Append(@"  AND t_wm_sheet_detail.sheet_no=t_wm_sheet_detail_origin.sheet_no
                                AND t_wm_sheet_detail.item_no=t_wm_sheet_detail_origin.item_no  ");

            // A filter applies only when its key is present and its value is not blank after
            // trimming. GetParams repeats the same test, so the SQL never names a parameter that
            // was not supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                builder.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                builder.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            // These LIKE filters become prefix matches, because GetParams adds a trailing "%". For
            // example, branch_no "01" matches "0101" and "012".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                builder.Append(" AND t_wm_sheet_master.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                builder.Append(" AND t_wm_sheet_master.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<String>().Trim()))
            {
                builder.Append(" AND t_wm_sheet_master.sheet_no LIKE @sheet_no");
            }


            // Gets the granted branch text used below. It is put straight into the SQL, so its
            // form must fit an equality test or an IN list.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Branch scoping is skipped entirely when the operator id is "1001". Every branch of
            // this check that finds an empty grant appends "1=2", which returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(branchNo))
                    {
                        // For a header branch, the first four characters of the sheet branch must
                        // belong to a branch headed by the grant, or equal it when that branch has
                        // trade_type '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            builder.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {
                            builder.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + branchNo);
                        }
                    }
                    else
                        builder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!String.IsNullOrEmpty(branchNo))
                    {
                        // With area login under "0000", the grant is used as an IN list, and
                        // branches with trade_type '1' are still removed.
                        builder.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + branchNo + ")");
                        builder.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        builder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!String.IsNullOrEmpty(branchNo))
                    {
                        // Under "0000" without area login, the grant text is only checked for
                        // emptiness. Rows are kept unless their branch has a header other than
                        // '0000' or has trade_type '1'.
                        builder.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        builder.Append(" AND 1=2");
                }
            }

            // 支持品牌或者类别数据授权
            Domain.Admin.Contract.DataRightType dataType;
            // Filled by CheckDataGrant with the list that is put inside the IN(...) filters below.
            string rightValue;
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant is called even when data authorization is off, but its results are
            // used only inside the next block.
            bool isDataGrant = CheckDataGrant(currentOperId, out dataType, out rightValue);

            // When authorization is on and the operator has no grant, "1=2" hides every row. A
            // grant whose type is neither Brand nor ItemCls adds no filter.
            if (usePriceDataAuthorization) // 启用类别数据授权
            {
                if (isDataGrant) //存在授权
                {
                    if (dataType == Domain.Admin.Contract.DataRightType.Brand) //品牌数据授权
                    {
                        // The system value "brand_one_level_6bit" defaults to "0". Only "1"
                        // selects an exact brand match. Any other value matches on the first one
                        // or two brand characters.
                        string branchNoSub = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (branchNoSub == "1")
                        {
                            builder.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            // {0} appears twice in this format string, so the same list is tested
                            // against both the two-character and the one-character prefix.
                            builder.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", rightValue);
                        }
                    }
                    else if (dataType == Domain.Admin.Contract.DataRightType.ItemCls) //类别数据授权
                    {
                        // Categories always match on a one- or two-character prefix of item_clsno.
                        // For example, a granted "01" matches category "0105".
                        builder.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else //不存在数据授权
                {
                    builder.Append(" AND 1=2");
                }
            }

            // "1=1" lets every fragment start with AND.
            String whereClause = builder.Length > 0 ? String.Format(" WHERE 1=1 {0}", builder.ToString()) : "";

            string totalSql = String.Format(sql, whereClause);
            return totalSql;
        }


        /// <summary>
        /// Returns the totals row over aliases from the SELECT. The amount fields order_amt and
        /// unreal_amt are not summed, but real_amt is.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,
                     SUM(order_qty) AS order_qty,SUM(unreal_qty) AS unreal_qty,SUM(send_qty) AS send_qty";
        }

        /// <summary>
        /// Sorts by the branch_no alias of the SELECT.
        /// </summary>
        protected override String GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds the values for the placeholders that GetSqlString adds, under the same key and
        /// non-blank tests. `time` affects only the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // If the value converts to null, a fixed early date is used, so the lower bound
                // still admits all older rows.
                DateTime? dtStart = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtValue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtStart.HasValue)
                    dtValue = dtStart.Value;

                paramList.Add(new SqlParameter("@beginDate", dtValue));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? dtEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime dtValue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEnd.HasValue)
                {
                    // An end date of today or later, given a `time`, is replaced by that time. An
                    // earlier day instead runs to 23:59:59 of that day, so the whole day is
                    // included.
                    if (DateTime.Compare(dtEnd.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtValue = time.Value;
                    }
                    else
                    {
                        dtValue = dtEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                paramList.Add(new SqlParameter("@endDate", dtValue));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                // Trims the value and appends "%", turning the LIKE in the SQL into a starts-with
                // match.
                paramList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<String>().Trim() + "%"));
            }

            // Returns the list in an order that does not match the SQL. This is fine because the
            // parameters are matched by name.
            return paramList;
        }
    }
}
