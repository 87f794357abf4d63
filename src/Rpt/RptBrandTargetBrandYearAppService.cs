/*
 * Builds the SQL for a brand report comparing yearly sales and profit targets with that year's
 * accumulated actuals. GetSqlString fills a fixed query with an optional brand filter, a period
 * filter and an authorization-dependent brand restriction from the operator's data grant.
 * GetParams supplies the matching @code_id and @year_month values under identical key tests.
 * GetSumSqlString and GetDefaultSort serve the base report class for totals and ordering.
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
    //商品品牌目标达成环比（年累计值 与上年同期累计额环比）
    public class RptBrandTargetBrandYearAppService : BaseReportAppService<RptBrandTargetBrandYearDTO>
    {

        #region 重写特性

        /// <summary>
        /// 得到访问SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
          string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Yearly brand targets (time_type '1', plan_type '2') are joined to the brand table.
            // Actuals are summed where the first four characters of oper_date equal year_month.
            // Unlike the monthly brand report, items must carry exactly the target's brand code,
            // so items under longer sub-brand codes are not counted. With targetamt 2000 and
            // yearamt 1500, yearper is '75.00%'. A zero sales target gives '0.00', and a zero
            // profit target gives '100.00%'.
            string fmt = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.yearamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.yearamt/a.targetamt*100))+'%'  end as yearper
                            ,a.targetprofit_amt,a.profit_amt,
                            case when a.targetprofit_amt=0 then '100.00%' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.profit_amt/a.targetprofit_amt*100))+'%'  end as profit_amtper
                            from 
                            (
                                select a.year_month,a.code_id,b.item_brandname as codeName,a.sale_amt as targetamt,
                                isnull(
                                (	
                                    Select sum(isnull(so_amt,0) + isnull(pos_amt,0) ) 
                                    from t_da_jxc_month e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    where left(oper_date,4) = a.year_month and f.item_brand = b.item_brand
                                ),0.00) as yearamt 
                                ,a.profit_amt as targetprofit_amt,
                                isnull(
                                (	
                                    Select sum( avg_profit_amt ) 
                                    from t_da_jxc_month e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    where left(oper_date,4) = a.year_month and f.item_brand = b.item_brand
                                ),0.00) as profit_amt 
                                from t_da_sale_target a
                                inner join t_bd_item_brand b on a.code_id=b.item_brand
                                where a.time_type='1' and a.plan_type='2' {0} {1}
                            )a";
            // whereInfo becomes {0} (brand filter and data-right clause); whereTone becomes {1}
            // (period filter).
            System.Text.StringBuilder whereInfo = new System.Text.StringBuilder();
            // A blank or whitespace-only brand adds nothing; the same test in GetParams decides
            // whether @code_id exists.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereInfo.Append(" and a.code_id like @code_id ");
            }

            System.Text.StringBuilder whereTone = new System.Text.StringBuilder();
            // year_month is matched with LIKE against the target's year_month, which this query
            // also compares with four-character oper_date prefixes.
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                whereTone.Append(" and a.year_month like @year_month ");
            }

            DataRightType dataRightType;
            string gbrnrange; //商品牌

            // Both are evaluated unconditionally. A restriction is applied only when authorization
            // is enabled, the grant check passes and the right type is Specific.
            bool usePriceDataAuthorization = base.UsePriceDataAuthorization();
            bool authentication = this.CheckDataGrant(currentOperId, out dataRightType, out gbrnrange);

            if (usePriceDataAuthorization)
            {
                if (authentication)
                {
                    if (dataRightType == DataRightType.Specific)
                    {
                        // With "brand_one_level_6bit" equal to "1", brands are matched in full
                        // against the grant. With the default "0" or any other value, a brand
                        // passes if its two-character or one-character prefix is granted.
                        string option = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (option == "1")
                        {
                            // gbrnrange is inserted verbatim into IN(...) and must already be a
                            // SQL value list.
                            whereInfo.AppendFormat(" AND (b.item_brand IN({0})) ", gbrnrange);
                        }
                        else
                        {
                            whereInfo.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", gbrnrange);
                        }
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
            // Sums cover the amount columns only; the percentage strings are not aggregated.
            string sumSql = "sum(targetamt) as targetamt,sum(yearamt) as yearamt,sum(targetprofit_amt) as targetprofit_amt , sum(profit_amt) as profit_amt  ";
            return sumSql;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        /// <summary>
        /// Keys and trimming mirror GetSqlString, so each LIKE clause has a parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@code_id", conditions["item_brand"].ToObject<string>().Trim()));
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
    /// Properties follow the outer select's aliases; yearper and profit_amtper hold preformatted
    /// text.
    /// </summary>
    public class RptBrandTargetBrandYearDTO : BaseReportDTO
    {
        public String year_month { get; set; }
        public String code_id { get; set; }
        public string codeName { get; set; }
        public decimal? targetamt { get; set; }
        public decimal? yearamt { get; set; }
        public string yearper { get; set; }
        public decimal? targetprofit_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public string profit_amtper { get; set; }
    }

}
