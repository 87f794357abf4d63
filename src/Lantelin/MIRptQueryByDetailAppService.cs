/*
 * Lists MI sheet lines for the report base class: one row per detail line, joined with its sheet
 * master and item. Names, amounts and the combined item's figures come from subqueries.
 * GetSqlString inserts optional WHERE clauses through string.Format placeholders, and GetParams
 * adds the matching parameters. Both test the same keys (branch_no, billstatus, item_clsno,
 * item_no) with the same non-blank check, so each clause and its parameter appear together. Begin
 * and end dates are always parameters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// MI单据明细查询应用层服务
    /// </summary>
    public class MIRptQueryByDetailAppService : BaseReportAppService<MIRptQueryByDetailDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();


        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlStrTemp = "";
            StringBuilder strSql = new StringBuilder();
            // sub_amt falls back to real_qty*valid_price when the stored sub_amt is 0, so 3 units
            // at 2.50 give 7.50. com_sale_amt multiplies com_item_qty by one branch price row
            // looked up with the first four characters of the sheet's branch_no, so branch 010203
            // uses prices of branch 0102.
            strSql.Append(
                        @"                                      
                    SELECT 
                    RTRIM(t_ms_sheet_master.sheet_no) AS sheet_no ,
                    t_ms_sheet_master.branch_no ,
                    branch_name = ( SELECT  branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   branch_no = t_ms_sheet_master.branch_no
                                  ) ,
                    t_ms_sheet_master.approve_flag ,
                    t_ms_sheet_master.oper_date ,
                    oper_name = ( SELECT TOP 1
                                        oper_name
                              FROM      t_sys_operator
                              WHERE     oper_id = t_ms_sheet_master.oper_id
                            ) ,
                    t_ms_sheet_master.confirm_man ,
                    confirm_name = ( SELECT TOP 1
                                        oper_name
                                 FROM   t_sys_operator
                                 WHERE  oper_id = t_ms_sheet_master.confirm_man
                               ) ,
                    RTRIM(t_ms_sheet_detail.item_no) AS item_no ,
                    t_bd_item_info.item_name ,
                    t_ms_sheet_detail.real_qty ,
                    t_ms_sheet_detail.valid_price ,
                    (CASE WHEN t_ms_sheet_detail.sub_amt = 0 THEN t_ms_sheet_detail.real_qty * t_ms_sheet_detail.valid_price ELSE t_ms_sheet_detail.sub_amt END) AS sub_amt,
                    (t_ms_sheet_detail.real_qty * t_ms_sheet_detail.sale_price) AS sale_amt,
                    t_ms_sheet_detail.memo ,
                    t_ms_sheet_master.work_date ,
                    RTRIM(t_ms_sheet_master.comb_item_no) AS comb_item_no ,
                    comb_item_name  = ( SELECT    item_name
                                  FROM      t_bd_item_info 
                                  WHERE     item_no = t_ms_sheet_master.comb_item_no
                                ) ,
                    t_ms_sheet_master.com_item_qty ,
                    t_ms_sheet_master.price AS com_price ,
                    (t_ms_sheet_master.com_item_qty * t_ms_sheet_master.price) as com_amt,
                    t_ms_sheet_master.com_item_qty  * (select TOP 1 sale_price from dbo.t_pc_branch_price where item_no= comb_item_no and branch_no=LEFT(t_ms_sheet_master.branch_no,4)) AS com_sale_amt 
            FROM    t_bd_item_info ,
                    t_ms_sheet_detail ,
                    t_ms_sheet_master
            WHERE   ( t_bd_item_info.item_no = t_ms_sheet_detail.item_no )
                    AND ( t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no )
                    AND ( t_ms_sheet_master.trans_no = 'MI')
                    AND t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                    AND      @endDate
                    AND (t_ms_sheet_master.branch_no LIKE '{1}' {0})
                 {2}
                 {3}
                 {4}
                    ");

            sqlStrTemp = strSql.ToString();
            // Each optional clause stays empty unless its condition is present and non-blank after
            // trimming. GetParams uses the same test to add the parameter, so changing one without
            // the other leaves a clause with no parameter, or a parameter with no clause.
            string strBranchNo = "";
            string strItemClsno = "";
            string strItemNo = "";
            string billStatus = "";

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strBranchNo = @"  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                billStatus = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strItemClsno = @"  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strItemNo = @"  AND t_ms_sheet_detail.item_no LIKE  @item_no";
            }

            // Operator 1001 has its branch cleared, so the branch pattern becomes % and sheets of
            // every branch are listed.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }

            // Placeholder order matters. {0} adds the branch_no clause inside the same parentheses
            // as the current-branch test, and {1} is the current branch prefix with single quotes
            // doubled so it stays a valid literal. {2} to {4} append the class, item and status
            // clauses. For branch 01 with branch_no chosen the test reads (branch_no LIKE '01%'
            // AND branch_no LIKE @branch_no), so both prefixes must match.
            string strSqlResult = string.Format(sqlStrTemp, strBranchNo, (currentBranchNo ?? "").Replace("'", "''") + "%", strItemClsno, strItemNo, billStatus);

            return strSqlResult;
        }


        /// <summary>
        /// dc_amt and sale_amt are both SUM(sale_amt), so the two totals are always equal; the
        /// names must match the query's column aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(sale_amt) AS dc_amt,SUM(sale_amt) AS sale_amt ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Without dates these far-apart bounds stay in place and the BETWEEN test admits every
            // sheet.
            DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? datetiTemp;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                datetiTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (datetiTemp.HasValue)
                    bDate = datetiTemp.Value;
            }
            parms.Add(new SqlParameter("@beginDate", bDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                datetiTemp = conditions["endDate"].ToObject<DateTime?>();
                if (datetiTemp.HasValue)
                {
                    DateTime tempEnd = datetiTemp.Value;
                    DateTime tempNow = DateTime.Now;
                    // An end date of today or later uses time when time has a value; earlier
                    // dates, or a missing time, run to 23:59:59 of the chosen day so that whole
                    // day is covered.
                    if (DateTime.Compare(tempEnd, tempNow.Date) >= 0 && time.HasValue)
                    {
                        eDate = time.Value;
                    }
                    else
                    {
                        eDate = datetiTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", eDate));


            // Optional values become prefix patterns by appending %, so billstatus 1 becomes 1%
            // and item_no 690 becomes 690%. Unlike the two dates, these parameters are added only
            // when GetSqlString also emits their clause.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }

            return parms;
        }



        protected override string GetDefaultSort()
        {
            return "oper_date";
        }
    }
}
