/*
 * Builds a grouped SQL report of purchase sheet lines per item and supplier, where lines on 'PI'
 * sheets count positively and lines on 'RO' sheets count negatively, together with the
 * SqlParameter list for its placeholders. GetSqlString and GetParams test the same condition keys
 * for a present, non-blank value, so each @name placeholder in the WHERE text has a matching
 * parameter. Changing one method's key checks without the other leaves a placeholder unbound or a
 * parameter unused. GetSumSqlString and GetDefaultSort are the totals and sort hooks of
 * BasePurchaseReportAppService and work on the query's column aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Report service whose rows map onto RptPurchaseItemQueryItemDTO; it fills in only the query,
    /// totals, sort and parameter hooks of its base class.
    /// </summary>
    public  class RptPurchaseItemQueryItemAppService : BasePurchaseReportAppService<RptPurchaseItemQueryItemDTO>
    {
        /// <summary>
        /// Returns the finished query text with the filter clause in the {0} slot. Condition values
        /// stay as @-placeholders, except the granted-branch list and the data-right codes, which
        /// are spliced in as text. currentBranchTradeType is not read here.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool showSupInfo = false;
            Domain.Bas.Implement.BranchService bs = new Domain.Bas.Implement.BranchService();
            // Supplier columns are shown when the branch number is "0000" or GetIsSupVisible
            // returns the string "1" for it; any other result masks them.
            if (currentBranchNo == "0000" ||  bs.GetIsSupVisible(currentBranchNo) == "1")
            {
                showSupInfo = true;
            }
            // When masked, both supplier columns are the literal '****', so the column names stay
            // the same. GROUP BY still uses the real supplier columns, so an item bought from two
            // suppliers still gives two rows, both showing '****'.
            string mainSupCus = "'****' AS main_supcust , '****' AS supcust_no, ";
            if (showSupInfo)
            {
                // With supplier data visible, the real supplier name and number fill the same two
                // column aliases.
                mainSupCus = " t_bd_supcust_info.sup_name AS main_supcust, t_bd_supcust_info.supcust_no as supcust_no, ";
            }
            // Items join to their detail lines and master sheets. Brand, class and supplier (only
            // rows with supcust_flag 'S') are LEFT JOINed, so a missing lookup yields NULL instead
            // of dropping the line. RO sums are multiplied by -1: PI real_qty 10 and RO real_qty 3
            // give pi_qty 10, return_qty -3 and sub_qty 7. Tax splits the gross amount: price
            // 11.3, qty 10 and tax 0.13 give sub_amt_tax 13 and sub_amt_notax 100. large_qty
            // divides sub_qty by purchase_spec, and sale_amt adds plus_amt to sub_amt.
            var query = @"
SELECT  t_bd_item_info.item_no ,
        t_bd_item_info.item_name ,
        t_bd_item_info.item_subno ,       
        t_bd_item_info.item_size ,
        t_bd_item_info.unit_no ,  --规格、单位    
        t_bd_item_info.sale_price ,
        t_bd_item_cls.item_clsname AS item_clsname,
        t_bd_item_brand.item_brandname AS item_brandname,  " + mainSupCus + @"
        --{1} AS main_supcust,
        --t_bd_supcust_info.sup_name AS main_supcust,
        --main_supcust = (select sup_name from t_bd_supcust_info where supcust_flag='S' and t_bd_supcust_info.supcust_no = t_pm_sheet_master.supcust_no), --供应商名称
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'PI' THEN t_pm_sheet_detail.real_qty
              ELSE 0
            END) AS pi_qty ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'RO' THEN t_pm_sheet_detail.real_qty
              ELSE 0
            END) * -1 AS return_qty ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'PI' THEN t_pm_sheet_detail.real_qty * valid_price
              ELSE 0
            END) AS pi_amt ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'RO' THEN t_pm_sheet_detail.real_qty * valid_price
              ELSE 0
            END) * -1 AS return_amt ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'PI' THEN t_pm_sheet_detail.send_qty
              ELSE -t_pm_sheet_detail.send_qty
            END) AS give_qty ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'PI' THEN t_pm_sheet_detail.send_qty * valid_price
              ELSE -t_pm_sheet_detail.send_qty * valid_price
            END) AS give_amt ,
        SUM(CASE WHEN t_pm_sheet_master.trans_no = 'PI'
                 THEN t_pm_sheet_detail.valid_price
                      * t_pm_sheet_detail.real_qty * t_pm_sheet_detail.tax
                      / ( 1 + t_pm_sheet_detail.tax )
                 WHEN t_pm_sheet_master.trans_no = 'RO'
                 THEN t_pm_sheet_detail.valid_price
                      * t_pm_sheet_detail.real_qty * t_pm_sheet_detail.tax
                      / ( 1 + t_pm_sheet_detail.tax ) * -1
                 ELSE 0
            END) AS sub_amt_tax ,
        SUM(CASE WHEN t_pm_sheet_master.trans_no = 'PI'
                 THEN t_pm_sheet_detail.valid_price
                      * t_pm_sheet_detail.real_qty 
                      / ( 1 + t_pm_sheet_detail.tax )
                 WHEN t_pm_sheet_master.trans_no = 'RO'
                 THEN t_pm_sheet_detail.valid_price
                      * t_pm_sheet_detail.real_qty
                      / ( 1 + t_pm_sheet_detail.tax ) * -1
                 ELSE 0
            END) AS sub_amt_notax ,
        SUM(CASE WHEN t_pm_sheet_master.trans_no = 'PI'
                 THEN t_pm_sheet_detail.real_qty
                      * ( t_pm_sheet_detail.sale_price
                          - t_pm_sheet_detail.valid_price )
                 WHEN t_pm_sheet_master.trans_no = 'RO'
                 THEN t_pm_sheet_detail.real_qty
                      * ( t_pm_sheet_detail.sale_price
                          - t_pm_sheet_detail.valid_price ) * -1
                 ELSE 0
            END) AS plus_amt ,        
        ( SUM(CASE t_pm_sheet_master.trans_no
                WHEN 'PI' THEN t_pm_sheet_detail.real_qty
                ELSE 0
              END) + SUM(CASE t_pm_sheet_master.trans_no
                           WHEN 'RO' THEN t_pm_sheet_detail.real_qty
                           ELSE 0
                         END) * -1
          + SUM(CASE t_pm_sheet_master.trans_no
                  WHEN 'PI' THEN t_pm_sheet_detail.send_qty
                  ELSE 0
                END) + SUM(CASE t_pm_sheet_master.trans_no
                             WHEN 'RO' THEN t_pm_sheet_detail.send_qty
                             ELSE 0
                           END) * -1 ) AS sub_qty ,
        ( SUM(CASE t_pm_sheet_master.trans_no
                WHEN 'PI' THEN t_pm_sheet_detail.real_qty
                ELSE 0
              END) + SUM(CASE t_pm_sheet_master.trans_no
                           WHEN 'RO' THEN t_pm_sheet_detail.real_qty
                           ELSE 0
                         END) * -1
          + SUM(CASE t_pm_sheet_master.trans_no
                  WHEN 'PI' THEN t_pm_sheet_detail.send_qty
                  ELSE 0
                END) + SUM(CASE t_pm_sheet_master.trans_no
                             WHEN 'RO' THEN t_pm_sheet_detail.send_qty
                             ELSE 0
                           END) * -1 )/t_bd_item_info.purchase_spec AS large_qty ,
        SUM(( CASE t_pm_sheet_master.trans_no
                WHEN 'PI' THEN t_pm_sheet_detail.real_qty
                ELSE -t_pm_sheet_detail.real_qty
              END ) * valid_price) AS sub_amt ,
        SUM(( CASE t_pm_sheet_master.trans_no
                WHEN 'PI' THEN t_pm_sheet_detail.real_qty
                ELSE -t_pm_sheet_detail.real_qty
              END ) * valid_price)
        + SUM(CASE WHEN t_pm_sheet_master.trans_no = 'PI'
                   THEN t_pm_sheet_detail.real_qty
                        * ( t_pm_sheet_detail.sale_price
                            - t_pm_sheet_detail.valid_price )
                   WHEN t_pm_sheet_master.trans_no = 'RO'
                   THEN t_pm_sheet_detail.real_qty
                        * ( t_pm_sheet_detail.sale_price
                            - t_pm_sheet_detail.valid_price ) * -1
                   ELSE 0
              END) AS sale_amt ,
           (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=t_bd_item_info.pro_code1) as pro_code1,
           (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=t_bd_item_info.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=t_bd_item_info.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=t_bd_item_info.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=t_bd_item_info.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=t_bd_item_info.pro_code6) as pro_code6        
FROM    t_bd_item_info
        INNER JOIN t_pm_sheet_detail ON t_bd_item_info.item_no = t_pm_sheet_detail.item_no
        INNER JOIN t_pm_sheet_master ON t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no
        LEFT JOIN t_bd_item_brand ON t_bd_item_brand.item_brand = t_bd_item_info.item_brand
        LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
        LEFT JOIN t_bd_supcust_info ON t_bd_supcust_info.supcust_no = t_pm_sheet_master.supcust_no --t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust 
        AND t_bd_supcust_info.supcust_flag='S'
        {0} 
        GROUP BY t_bd_item_info.item_no,t_bd_item_info.item_name, t_bd_item_info.item_subno, t_bd_item_cls.item_clsname,t_bd_item_brand.item_brandname,t_bd_supcust_info.sup_name,t_bd_item_info.sale_price,t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6,t_bd_item_info.item_size,t_bd_item_info.unit_no,t_bd_item_info.purchase_spec,t_bd_supcust_info.supcust_no ";

            // The fixed trans_no and approve_flag conditions are appended first, so sb is never
            // empty. Only approved sheets with trans_no 'PI' or 'RO' are counted.
            StringBuilder sb = new StringBuilder();
            sb.Append(@" AND ( t_pm_sheet_master.trans_no = 'PI' OR t_pm_sheet_master.trans_no = 'RO')
                              AND ( t_pm_sheet_master.approve_flag = '1' )");

            // Each optional filter is added only when its key is present and its trimmed value is
            // non-blank. A key holding JSON null gives a null string here, and Trim then throws.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_pm_sheet_master.work_date >= @beginDate ");
            }

            // Both date bounds are inclusive; GetParams stretches a past endDate to the end of
            // that day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_pm_sheet_master.work_date <= @endDate ");
            }

            // LIKE values get a trailing '%' in GetParams, so these filters match by prefix:
            // branch_no "01" matches "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_pm_sheet_master.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            // A value shaped like "[code]text" is matched exactly on the code inside the brackets;
            // any other value is a prefix match (see GetParams).
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_pm_sheet_master.supcust_no  LIKE @supcust_no");
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_pm_sheet_master.order_man LIKE @order_man");
            }

            // sheet_type is an exact comparison. Because the fixed PI/RO condition still applies,
            // any other value returns no rows.
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_pm_sheet_master.trans_no=@sheet_type");
            }

            // Matches the first four characters of the sheet's branch_no against branches whose
            // branch_clsno starts with the given value.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sb.Append(" AND LEFT(t_pm_sheet_master.branch_no,4) IN(SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno LIKE @branch_area )");
            }
            // The key is sub_no but the placeholder is @item_subno; GetParams binds that name from
            // the same key.
            if (conditions.ContainsKey("sub_no") && !string.IsNullOrEmpty(conditions["sub_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_subno LIKE @item_subno");
            }

            // The result is spliced into an IN list as raw text, so it must already be valid SQL
            // list content.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch restriction. For any other operator, an empty grant
            // list adds 1=2, so the report returns nothing rather than every branch.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(grantBranch))
                    sb.Append(" AND left(t_pm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                else
                    sb.Append(" AND 1=2");
            }

            // CheckDataGrant fills grantType and deadBreachNos through out parameters. It runs
            // even when price authorization is off, and its results are then ignored.
            var deadBreachNos = string.Empty;
            var grantType = default(DataRightType);
            var usePriceDataAuthorization = UsePriceDataAuthorization();
            var checkDataGrant = CheckDataGrant(currentOperId, out grantType, out deadBreachNos);

            // With price authorization on, an operator without a grant gets 1=2, which returns no
            // rows. Brand and ItemCls grants restrict items by the granted codes, and any other
            // grant type adds no condition.
            if (usePriceDataAuthorization)
            {
                if (checkDataGrant)
                {
                    if (grantType == DataRightType.Brand)
                    {
                        // The system value brand_one_level_6bit, which defaults to "0", switches
                        // between exact brand matching and prefix matching.
                        var brandSixBitFlag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandSixBitFlag == "1")
                        {
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", deadBreachNos);
                        }
                        else
                        {
                            // The same code list fills both IN lists, so a granted code matches a
                            // brand's first two or first one characters.
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", deadBreachNos);
                        }
                    }
                    else if (grantType == DataRightType.ItemCls)
                    {
                        // Item classes always match on prefix: a granted code '01' admits class
                        // '0105' through the two-character test.
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", deadBreachNos);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }

            }

            // Because sb always holds the fixed conditions, wherePart is always " WHERE 1=1 AND
            // ..."; the leading 1=1 lets every clause start with AND.
            var wherePart = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // The second argument fills the {1} inside an SQL comment line of the query, so every
            // format marker has an argument. Any literal brace added to the query must be doubled.
            var finalSql = string.Format(query, wherePart, "");

            return finalSql;
        }

        /// <summary>
        /// Each total reads a column alias of the grouped query, so renaming an alias there needs
        /// the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
                     SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
                     SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
                     SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
                     SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt,
                     SUM(large_qty) AS large_qty";

        }

        /// <summary>
        /// Sorts by the item_no column of the query's output.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Builds one parameter for each placeholder GetSqlString emits, using the same key tests.
        /// time, when given, becomes the upper bound for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // beginDate binds as a DateTime; the fixed fallback in the code is used only if
                // the conversion yields no value.
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate = new DateTime(1900, 01, 01, 0, 0, 0);
                if (begin.HasValue)
                    beginDate = begin.Value;
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var beginEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 01, 01, 0, 0, 0);
                if (beginEnd.HasValue)
                {                    
                    // An end date of today or later uses time when time is given, so rows up to
                    // that moment count. Otherwise the value is pushed forward by 23:59:59, so a
                    // midnight value covers its whole day. A value that already carries a time of
                    // day shifts by the same amount.
                    if (DateTime.Compare(beginEnd.Value, DateTime.Now.Date)>=0 && time!=null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = beginEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // For a value starting with '[' and containing ']', the text between index 1 and
                // the first ']' is bound without '%': "[S001]xyz" binds "S001" for an exact LIKE
                // match. Any other value gets '%' for a prefix match.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    paramList.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    paramList.Add(new SqlParameter("@supcust_no", supcust_no+"%"));
                }
               
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Unlike the other prefix parameters, item_no has an explicit VarChar type of size
                // 40 instead of one inferred from the string.
                SqlParameter p = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                p.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                paramList.Add(p);
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // sheet_type gets no '%', matching its = comparison in the query.
                paramList.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sub_no") && !string.IsNullOrEmpty(conditions["sub_no"].ToObject<string>().Trim()))
            {
                // Binds under @item_subno, the name used by GetSqlString's sub_no clause.
                paramList.Add(new SqlParameter("@item_subno",  conditions["sub_no"].ToObject<string>().Trim()+ "%"));
            }
            return paramList;
        }

        /// <summary>
        /// 指定单位编码检查供应商表中是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no,string supcust_flag)
        {
            // Returns true when t_bd_supcust_info has a row with this exact supcust_no and
            // supcust_flag, and false when none is found. A null argument is sent as an empty
            // string. All matching rows are loaded through a new EvmetorRepository and then
            // counted.
            var repo = new EvmetorRepository();
            var sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var supplyList = repo.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (supplyList.Count == 0)
            {
                return false;
            }

            return true;
        }
    }
}
