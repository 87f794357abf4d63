/*
 * Builds the SQL for a report comparing monthly sales and profit targets per item class with that
 * month's actuals. GetSqlString fills a fixed query with an optional class filter, a period filter
 * and, under price data authorization, a class restriction from the operator's data grant.
 * GetParams provides @code_id and @year_month using the same key tests, so clauses and parameters
 * appear together. GetSumSqlString and GetDefaultSort supply totals and default ordering to the
 * base report class.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data.SqlClient;
using System.Transactions;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Contract;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    //课类目标达成环比（月累计值 与上月累计额环比）
    public class RptCLSTargetCLSMonthAppService : BaseReportAppService<RptCLSTargetCLSMonthDTO>
    {

        #region 重写特性

        /// <summary>
        /// 得到访问SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
          string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Monthly class targets (time_type '0', plan_type '1') are joined to the class table.
            // Actuals match items whose class code starts with the target class, so class "01"
            // includes "0102". oper_date is turned into "YYYY-MM" from its first six characters
            // and must equal year_month. A zero sales target shows '0.00'; a zero profit target
            // shows '100.00%'; otherwise, for example, profit 300 against target 400 shows
            // '75.00%'.
            string fmt = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.monthamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.monthamt/a.targetamt*100))+'%'  end as monthper
                            ,a.targetprofit_amt,a.profit_amt,
                            case when a.targetprofit_amt=0 then '100.00%' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.profit_amt/a.targetprofit_amt*100))+'%'  end as profit_amtper
                            from 
                            (
                                select a.year_month,a.code_id,b.item_clsname as codeName,a.sale_amt as targetamt,
                                isnull(
                                (	
                                    Select sum(isnull(so_amt,0) + isnull(pos_amt,0) ) 
                                    from t_da_jxc_month e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    where (left(e.oper_date,4)+'-'+substring(e.oper_date,5,2)) = a.year_month and left(f.item_clsno,LEN(b.item_clsno)) = b.item_clsno
                                ),0.00) as monthamt 
                                ,a.profit_amt as targetprofit_amt,
                                isnull(
                                (	
                                    Select sum( avg_profit_amt ) 
                                    from t_da_jxc_month e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    where (left(e.oper_date,4)+'-'+substring(e.oper_date,5,2)) = a.year_month and left(f.item_clsno,LEN(b.item_clsno)) = b.item_clsno
                                ),0.00) as profit_amt 
                                from t_da_sale_target a
                                inner join t_bd_item_cls b on a.code_id=b.item_clsno
                                where a.time_type='0' and a.plan_type='1' {0} {1}
                            )a";
            // whereInfo goes into {0} (class filter and grant clause), whereTone into {1} (period
            // filter).
            System.Text.StringBuilder whereInfo = new System.Text.StringBuilder();
            // The class code is read from "item_clsno" and matched against the target's code_id; a
            // blank value adds no clause.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // LIKE matching: exact unless the caller supplies wildcards.
                whereInfo.Append(" and a.code_id like @code_id ");
            }

            System.Text.StringBuilder whereTone = new System.Text.StringBuilder();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                whereTone.Append(" and a.year_month like @year_month ");
            }

            DataRightType dataRightType;
            // Filled by CheckDataGrant with the granted class codes.
            string gbrnrange; //课类

            // Both checks always run. Only the Area right type, with authorization enabled and a
            // successful grant check, adds a restriction; Specific and all other outcomes leave
            // classes unrestricted.
            bool usePriceDataAuthorization = base.UsePriceDataAuthorization();
            bool authentication = this.CheckDataGrant(currentOperId, out dataRightType, out gbrnrange);

            if (usePriceDataAuthorization)
            {
                if (authentication)
                {
                    if (dataRightType == DataRightType.Specific)
                    {

                    }
                    else if (dataRightType == DataRightType.Area)
                    {
                        // A class passes when its first two or first one characters appear in
                        // gbrnrange, which is inserted verbatim and must be a ready SQL value
                        // list.
                        whereInfo.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", gbrnrange);
                    }
                }
            }

            string whereSqlInfo = whereInfo.ToString();
            string whereSqlTone = whereTone.ToString();

            string result = string.Format(fmt, whereSqlInfo, whereSqlTone);
            return result;
        }


        /// <summary>
        /// 获取sum语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Totals cover the amount columns; the percentage columns are text.
            string sumSql = "sum(targetamt) as targetamt , sum(monthamt) as monthamt,sum(targetprofit_amt) as targetprofit_amt , sum(profit_amt) as profit_amt  ";
            return sumSql;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@code_id", conditions["item_clsno"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return parameters;
        }

        #endregion

    }

    /// <summary>
    /// Properties mirror the outer select's aliases; monthper and profit_amtper are preformatted
    /// strings.
    /// </summary>
    public class RptCLSTargetCLSMonthDTO : BaseReportDTO
    {
        public String year_month { get; set; }
        public String code_id { get; set; }
        public String codeName { get; set; }
        public decimal? targetamt { get; set; }
        public decimal? monthamt { get; set; }
        public string monthper { get; set; }
        public decimal? targetprofit_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public string profit_amtper { get; set; }
    }
}
