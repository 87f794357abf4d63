/*
 * Builds the SQL text and parameters for a report of approved purchase-return ('RO') sheets,
 * totalled per main supplier and two-character item class. GetSqlString turns the conditions
 * dictionary and the operator's branch and data grants into a WHERE clause. GetParams then
 * supplies a value for each placeholder that clause uses, and both methods test the same keys with
 * the same non-blank check so they stay in step. GetSumSqlString gives the totals row and
 * GetDefaultSort the sort column. Supplier names are masked unless the login is head office or a
 * branch allowed to see suppliers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurchaseROItemQuerySupplyAppService : BasePurchaseReportAppService<RptPurchaseROItemQuerySupplyDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, String currentOperId, String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, string currentAreaNo)
        {
            // Decides what fills placeholder {1}: the real a.sup_name for head office "0000" or a
            // branch whose GetIsSupVisible returns "1", and the literal '****' for any other
            // branch.
            bool isSuphqLogin = false;
            var bll = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService();
            if (currentBranchNo == "0000" || bll.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSuphqLogin = true;
            }
            // {0} receives the whole WHERE clause, which also holds the join conditions because
            // FROM is a comma list. Sums are negated, so a stored real_qty of -10 is reported as
            // 10. tax_ro_amt removes tax before negating: -10 × 11.3 / (1 + 0.13) × -1 = 100.
            // Grouping stays on a.sup_name even when the name is masked.
            var sqlTemplate = @"SELECT c.supcust_no,--主供应商编号
                            {1} as sup_name, --供应商名称
                            --t_pm_sheet_detail.item_no as item_no,
                            left(t_bd_item_info.item_clsno,2) as item_clsno, --商品类别
                            item_clsname=(select top 1 item_clsname from t_bd_item_cls where item_flag='0' and item_clsno=left(t_bd_item_info.item_clsno,2)),--类别名称
                            sum(case c.trans_no when 'RO' then t_pm_sheet_detail.real_qty else 0 end)*-1 as return_qty,   --退货数量
                            sum(case c.trans_no when 'RO' then t_pm_sheet_detail.real_qty * valid_price else 0 end )*-1 as return_amt,--退货金额
                            sum(case c.trans_no when 'RO' then t_pm_sheet_detail.send_qty else 0 end)*-1 as send_qty,  --退货赠品数量
                            sum(case c.trans_no when 'RO' then t_pm_sheet_detail.send_qty * valid_price else 0 end )*-1 as send_amt, --退货赠送金额
                            sum(case c.trans_no when 'RO' then t_pm_sheet_detail.real_qty * valid_price/ (1 + t_pm_sheet_detail.tax)*-1 else 0 end ) as tax_ro_amt
                       FROM t_bd_item_info ,
                             t_bd_supcust_info a,   
                             t_pm_sheet_detail ,    
                             t_pm_sheet_master c 
                      {0}
                       group by c.supcust_no,a.sup_name,left(t_bd_item_info.item_clsno,2) 
                          ";

            StringBuilder sb = new StringBuilder();

            // Join conditions start with AND because they are appended after " WHERE 1=1 ". They
            // also keep only RO sheets, suppliers flagged 'S' and approved sheets.
            sb.Append(@" AND ( t_pm_sheet_detail.sheet_no = c.sheet_no ) and  
                             ( c.supcust_no = a.supcust_no ) and  
	                         ( t_pm_sheet_detail.item_no = t_bd_item_info.item_no ) and
                             (c.trans_no = 'RO') AND a.supcust_flag = 'S' and 
                             ( c.approve_flag='1')
                    
                          ");

            // Each optional filter is added only when its key exists and the trimmed value is
            // non-blank. GetParams uses the same test, so every placeholder added here gets a
            // matching parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(@"  AND c.work_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.branch_no LIKE @branch_no");
            }


            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND t_bd_item_info.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose branch's first four characters name a branch whose class code
                // starts with the area value.
                sb.Append(@" AND LEFT(c.branch_no,4) IN(SELECT branch_no FROM t_bd_branch_info WHERE  branch_clsno like @branch_area )");
            }
            // Operator "1001" skips the branch restriction. Any other operator is limited to the
            // granted branch list, which is inserted into the SQL text as it is. An empty list
            // appends 1=2, so the report returns no rows.
            var familyBranchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (!String.IsNullOrEmpty(familyBranchList))
                    sb.Append(" AND left(c.branch_no,4) IN(" + familyBranchList + ")");
                else sb.Append(" AND 1=2");
            }

            DataRightType dataType;
            string dataValue;

            // Applies only when price data authorization is on. A grant limits rows by brand or by
            // class. No grant appends 1=2 and returns nothing. dataValue is placed directly inside
            // IN(...).
            bool grantCtrl = UsePriceDataAuthorization();
            bool hasGrant = CheckDataGrant(currentOperId, out dataType, out dataValue);
            if (grantCtrl)
            {
                if (hasGrant)
                {
                    if (dataType == DataRightType.商品品牌)
                    {
                        // With setting "1" the full brand code must be in the list. Otherwise the
                        // first two or first one characters are matched, so brand "0312" passes
                        // for a grant of '03' or '0'.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataValue);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataValue);
                        }
                    }
                    else if (dataType == DataRightType.商品类别)
                    {
                        // Class grants match on the first two or the first one characters of the
                        // item class, in the same way as brands.
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataValue);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            string filter = "";

            // The join conditions are always appended, so sb is never empty and the WHERE clause
            // is always built.
            if (sb.Length > 0)
                filter = string.Format(" WHERE 1=1 {0}", sb.ToString());

            var rawSql = string.Format(sqlTemplate, filter,isSuphqLogin?"a.sup_name" : "'****'");
            return rawSql;
        }

        protected override string GetSumSqlString()
        {
            // These are totals over the grouped result columns. tax_ro_amt is not totalled.
            return @"SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt    
                   ";
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        /// <summary>
        /// time stands in for the end bound when the chosen end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that converts to null falls back to the start of 1900.
                DateTime? tempDateTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime value1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDateTime != null)
                    value1 = tempDateTime.Value;
                parms.Add(new SqlParameter("@beginDate", value1));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A past end date becomes 23:59:59 of that day, so the whole day is included. A
                // date of today or later uses time when it is given. A null conversion keeps the
                // far-future default.
                var tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime value2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDateTime != null)
                {
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        value2 = time.Value;
                    }
                    else
                    {
                        value2 = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", value2));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var recep_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value shaped like "[S001]name" becomes exactly "S001", which LIKE without a
                // wildcard matches exactly. Any other value becomes a prefix match such as "S0%".
                if (recep_no.IndexOf('[') == 0 && recep_no.Contains('[') && recep_no.Contains(']'))
                {
                    recep_no = recep_no.Substring(1, recep_no.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", recep_no));
                }
                else
                {
                    parms.Add(new SqlParameter("@supcust_no", recep_no + "%"));
                }

            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no is sent as VarChar(40), and the appended '%' counts toward that length.
                SqlParameter item_no = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                item_no.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                parms.Add(item_no);
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }
    }
}
