/*
 * Builds the SQL text and parameters for a report on approved purchase sheets with trans_no 'PO'.
 * The report has one row per item and sheet, with ordered and received quantities, amounts, tax
 * and margin. GetSqlString assembles a WHERE clause from the filter conditions, the operator's
 * branch grants and the item data rights, then places it into a grouped SELECT. GetParams supplies
 * a value for each placeholder in that clause, GetSumSqlString supplies the total columns and
 * GetDefaultSort the ordering. Both methods test each filter key the same way, so a placeholder
 * appears in the SQL exactly when its parameter is created.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptArrivalRateAppService : BaseReportAppService<RptArrivalRateDTO>
    {
        #region override method

        /// <summary>
        /// 构造基础SQL
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot takes the whole WHERE clause between the FROM list and GROUP BY.
            // real_rat divides summed order_qty by summed real_qty and returns 0 when that sum is
            // 0, which avoids a divide by zero. tax_amt takes the tax out of a tax-inclusive
            // amount: 10 at 11.3 with tax 0.13 gives 113 × 0.13 / 1.13 = 13. plus_amt is real_qty
            // × (sale_price − valid_price), so 10 × (15 − 11.3) = 37. The class name and the six
            // pro_code names come from lookups run for each row.
            string bodyFormat = @"SELECT ltrim(rtrim(t_pm_sheet_detail.item_no)) as item_no,t_pm_sheet_master.sheet_no,t_pm_sheet_master.valid_date,
                                    a.item_subno, a.item_clsno, 
                                    item_clsname = (select item_clsname from t_bd_item_cls 
                                    where t_bd_item_cls.item_clsno = a.item_clsno),
                                    a.item_name,  t_pm_sheet_master.supcust_no,  
                                    dbo.fn_get_sup_name(t_pm_sheet_master.supcust_no,'S') as sup_name ,
                                    a.purchase_tax, a.sale_price, sum(t_pm_sheet_detail.real_qty) as real_qty,  
                                    sum(t_pm_sheet_detail.real_qty*t_pm_sheet_detail.valid_price) as real_amt,
                                    sum(t_pm_sheet_detail.order_qty) as order_qty,
                                    (case sum(t_pm_sheet_detail.real_qty) when 0 then 0
                                    else (sum(t_pm_sheet_detail.order_qty))/
                                    sum(t_pm_sheet_detail.real_qty)end) as real_rat,
                                    sum(t_pm_sheet_detail.order_qty*t_pm_sheet_detail.valid_price) as order_amt,
                                    sum(t_pm_sheet_detail.real_qty - t_pm_sheet_detail.order_qty) as unreal_qty, sum((t_pm_sheet_detail.real_qty-t_pm_sheet_detail.order_qty)*t_pm_sheet_detail.valid_price) as unreal_amt,--未到货金额
                                    sum(t_pm_sheet_detail.real_qty * t_pm_sheet_detail.valid_price * t_pm_sheet_detail.tax / (1 + t_pm_sheet_detail.tax)) as tax_amt, 
                                    sum(t_pm_sheet_detail.real_qty * (t_pm_sheet_detail.sale_price - t_pm_sheet_detail.valid_price)) as plus_amt, 
                                    (select code_name from t_bd_base_code where type_no = 'S1' and code_id=a.pro_code1) as pro_code1,
                                    (select code_name from t_bd_base_code where type_no = 'S2' and code_id=a.pro_code2) as pro_code2,  
                                    (select code_name from t_bd_base_code where type_no = 'S3' and code_id=a.pro_code3) as pro_code3,  
                                    (select code_name from t_bd_base_code where type_no = 'S4' and code_id=a.pro_code4) as pro_code4,  
                                    (select code_name from t_bd_base_code where type_no = 'S5' and code_id=a.pro_code5) as pro_code5,  
                                    (select code_name from t_bd_base_code where type_no = 'S6' and code_id=a.pro_code6) as pro_code6     
                            FROM t_bd_item_info a,   
                            t_pm_sheet_detail,   
                            t_pm_sheet_master
                            {0}
    
                            group by t_pm_sheet_detail.item_no, t_pm_sheet_master.sheet_no,t_pm_sheet_master.valid_date,
                                             a.item_subno,
                                             a.item_clsno,
                                             a.item_name,   
                                             t_pm_sheet_master.supcust_no,   
                                             a.purchase_tax,   
                                             a.sale_price,
                                             pro_code1,
		                                     pro_code2,
		                                     pro_code3,
		                                     pro_code4,
		                                     pro_code5,
		                                     pro_code6
                           ";


            // The join and the PO/approved conditions are appended first and always, each starting
            // with AND, so every later fragment can also start with AND after the WHERE 1=1
            // prefix.
            var paramSql = new StringBuilder();
            paramSql.Append(@" AND   ( t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no ) and  
                                    ( a.item_no = t_pm_sheet_detail.item_no ) and 
                                    ( t_pm_sheet_master.trans_no = 'PO') AND  
                                    ( t_pm_sheet_master.approve_flag='1')


                            ");
            // A filter is added only when its key exists and its trimmed text is non-empty.
            // GetParams repeats the same test, so a placeholder and its SqlParameter must be
            // changed together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                paramSql.Append(@"  AND t_pm_sheet_master.work_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND t_pm_sheet_master.work_date <= @endDate ");
            }
            // GetParams adds a trailing % to the LIKE values, which makes them prefix matches:
            // supplier "S01" matches every supplier number that starts with S01.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND t_pm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND t_pm_sheet_detail.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND a.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND t_pm_sheet_master.sheet_no like @sheet_no");
            }
            if (conditions.ContainsKey("valid_date") && !string.IsNullOrEmpty(conditions["valid_date"].ToObject<string>().Trim()))
            {
                // GetParams moves the given day to 23:59:59, so this <= comparison includes that
                // whole day.
                paramSql.Append(@" AND t_pm_sheet_master.valid_date <= @valid_date ");
            }
            //过滤已终止
            if (conditions.ContainsKey("orderStop") && !string.IsNullOrEmpty(conditions["orderStop"].ToObject<string>().Trim()))
            {
                // Here any non-empty orderStop value, "0" included, adds the order_status <> 3
                // exclusion; the brand report adds it only when the key is absent, empty or "0".
                paramSql.Append(@" AND t_pm_sheet_master.order_status <> 3");
            }
            //连锁总部权限
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction. For any other operator, the restriction
            // applies only when the branch number is "0000" or the login is an area login.
            if (currentOperId != "1001")
            {
                if (currentBranchNo == "0000" || (currentBranchNo != "0000" && isAreaLogin))
                {
                    // The grant list is inserted as text into IN(...) and compared with the first
                    // four characters of branch_no. An empty list adds 1=2, so the report returns
                    // no rows rather than rows for every branch.
                    if (!string.IsNullOrEmpty(grantBranch))
                        paramSql.Append(" AND left(t_pm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                    else
                        paramSql.Append(" AND 1=2");
                }
            }


            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType drType;
            string dataRightVals;
            // Data rights apply only when price data authorization is on. A failed CheckDataGrant
            // then adds 1=2, a brand or class right limits items to dataRightVals, and any other
            // right type adds nothing.
            bool isOpenPriceDataAut = this.UsePriceDataAuthorization();
            if (isOpenPriceDataAut)//开启数据权限
            {
                bool daFlag = this.CheckDataGrant(currentOperId, out drType, out dataRightVals);
                if (daFlag)
                {
                    if (drType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ItemBrand)
                    {
                        string brand_one_level_6bit = string.Empty;
                        brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When brand_one_level_6bit is "1", a brand must be in the list exactly.
                        // Otherwise a brand passes if its first two or its first one character is
                        // listed, so a listed 01 admits brand 0123.
                        if (brand_one_level_6bit == "1")
                        {
                            paramSql.AppendFormat(" AND (a.item_brand IN({0})) ", dataRightVals);
                        }
                        else
                        {
                            paramSql.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataRightVals);
                        }
                    }
                    else if (drType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ItemClass)
                    {
                        // Item classes are matched the same way, by their first two or their first
                        // one character.
                        paramSql.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataRightVals);

                    }
                }
                else
                {
                    paramSql.Append(" AND 1=2");
                }
            }

            // The join conditions are always appended, so this test always takes the WHERE branch.
            string selectForSearch = paramSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", paramSql.ToString()) : "";
            string sqlString = string.Format(bodyFormat, selectForSearch);
            return sqlString;
        }

        /// <summary>
        /// Each SUM names a column alias of the main query, so a column renamed there must be
        /// renamed here; real_rat is not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(plus_amt) AS plus_amt,
                       SUM(tax_amt) AS tax_amt,SUM(order_qty) AS order_qty,SUM(order_amt) AS order_amt,
                       SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt
                    ";
        }

        protected override string GetDefaultSort()
        {
            // item_no is the trimmed item number that the main query returns.
            return @"item_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramVals = new List<SqlParameter>();
            DateTime? sqlDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If conversion yields null, the fixed early date is used, which leaves no lower
                // bound in effect.
                sqlDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime today = new DateTime(1900, 1, 1, 0, 0, 0);
                if (sqlDate != null) today = (DateTime)sqlDate;
                paramVals.Add(new SqlParameter("@beginDate", today));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If conversion yields null, the fixed far date is used, which leaves no upper
                // bound in effect.
                sqlDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime today = new DateTime(9999, 1, 1, 0, 0, 0);
                if (sqlDate != null)
                {
                    DateTime sqltime = (DateTime)sqlDate;
                    // A day before today becomes 23:59:59 of that day. Today or a later day
                    // becomes the caller's time when one is given, and 23:59:59 of that day when
                    // time is null.
                    if (DateTime.Compare(sqltime, DateTime.Now.Date) >= 0 && time != null)
                    {
                        today = time.Value;
                    }
                    else
                        today = ((DateTime)sqlDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramVals.Add(new SqlParameter("@endDate", today));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Supplier, sheet, item and class values are trimmed and given a trailing %, the
                // prefix pattern that the LIKE filters expect.
                paramVals.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paramVals.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramVals.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramVals.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("valid_date") && !string.IsNullOrEmpty(conditions["valid_date"].ToObject<string>().Trim()))
            {
                sqlDate = conditions["valid_date"].ToObject<DateTime?>();
                // A converted date moves to 23:59:59 of its day to match the <= filter; a null
                // result is passed to the parameter unchanged.
                if (sqlDate != null) sqlDate = ((DateTime)sqlDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                paramVals.Add(new SqlParameter("@valid_date", sqlDate));
            }
            return paramVals;
        }


        #endregion
    }
}
