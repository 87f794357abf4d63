/*
 * Holds the monthly brand target report: a row DTO backed by private fields, and a service that
 * builds the query, totals, sort and parameters. Each monthly brand target with plan_type 2 is
 * joined to its brand name. Actual sales are that month's sales rows whose code starts with the
 * brand code, and completion is shown as a percentage. When price data authorization is on and the
 * operator's grant is department-based, brands are further limited to the granted list, with the
 * matching rule chosen by a system setting.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBrandTargetAtBrandMonthDTO : BaseReportDTO
    {

        /// <summary>
        /// Each private field backs exactly one public property below. The properties are plain get
        /// and set, with no checks.
        /// </summary>
        private string wgc;
        private string wgd;
        private string wge;
        private System.Nullable<decimal> wgf;
        private System.Nullable<decimal> wgg;
        private string wgh;


        public string year_month
        {
            get
            {
                return wgc;
            }
            set
            {
                wgc = value;
            }
        }

        public string code_id
        {
            get
            {
                return wgd;
            }
            set
            {
                wgd = value;
            }
        }

        public string codeName
        {
            get
            {
                return wge;
            }
            set
            {
                wge = value;
            }
        }

        public Nullable<decimal> targetamt
        {
            get
            {
                return wgf;
            }
            set
            {
                wgf = value;
            }
        }

        public Nullable<decimal> monthamt
        {
            get
            {
                return wgg;
            }
            set
            {
                wgg = value;
            }
        }

        public string monthper
        {
            get
            {
                return wgh;
            }
            set
            {
                wgh = value;
            }
        }
    }

    public class RptBrandTargetAtBrandMonthAppService : BaseReportAppService<RptBrandTargetAtBrandMonthDTO>
    {
        /// <summary>
        /// In this query template, slot {0} takes the brand filter and the permission clauses, and
        /// slot {1} takes the month filter. Brands match sales codes by prefix: brand 01 counts
        /// sales codes 01 and 0105 but not 1001. A zero target gives the text 0.00, and missing
        /// sales give 0.00.
        /// </summary>
        private string BaseSql = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.monthamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.monthamt/a.targetamt*100))+'%'  end as monthper
                            from 
                            (
                                select a.year_month,a.code_id,b.item_brandname as codeName,a.sale_amt as targetamt,
                                isnull(
                                (	
                                    Select sum(sale_amt) 
                                    from t_rm_month_sale e
                                    where e.oper_date = a.year_month  and  left(e.code,LEN(b.item_brand)) = b.item_brand  and e.code_type = '1'
                                ),0.00) as monthamt 
                                from t_da_sale_target a
                                inner join t_bd_item_brand b on a.code_id=b.item_brand
                                where a.time_type='0' and a.plan_type='2' {0} {1}
                            )a";

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder whereBuilder = new StringBuilder();
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // This LIKE uses @code_id, which GetParams adds only under this same condition, so
                // the two checks must stay identical.
                whereBuilder.Append(" and a.code_id like @code_id ");
            }
            //根据年月查询
            StringBuilder whereYearBuilder = new StringBuilder();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                whereYearBuilder.Append(" and a.year_month like @year_month ");
            }

            //增加权限过滤
            DataRightType dataRightType;
            string priceDataAuthListBrand;
            // CheckDataGrant runs even when authorization is off, but its outputs are used only
            // when both flags are true.
            bool use = UsePriceDataAuthorization();
            bool getListBrand = CheckDataGrant(currentOperId, out dataRightType, out priceDataAuthListBrand);
            if (use == true)
            {
                if (getListBrand == true)
                {
                    // Only department grants add a clause. A brand-type grant leaves the query
                    // unchanged, so such operators see every brand that passes the other filters.
                    if (dataRightType == DataRightType.Dept)
                    {
                        //部门
                        var one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // The setting brand_one_level_6bit defaults to 0. When it is 1, the brand
                        // code must appear in the granted list exactly. Otherwise a brand
                        // qualifies if its first two or first one characters appear, so a grant of
                        // 03 admits brands 03, 0301 and 0399.
                        if (one_level_6bit == "1")
                        {
                            // The granted list is spliced verbatim into IN(...), so it must
                            // already be a comma-separated list of SQL literals.
                            whereBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", priceDataAuthListBrand);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", priceDataAuthListBrand);
                        }
                    }
                    else if (dataRightType == DataRightType.Brand)
                    {
                        //品类
                        //程序上回去掉平台和品类；因为权限控制品牌一级，平台和品类一定存在
                    }
                }
            }
            string where = whereBuilder.ToString();
            string whereYear = whereYearBuilder.ToString();
            // The SQL is formatted last, after every clause has been appended to the two builders.
            string sql = string.Format(BaseSql, where, whereYear);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            return "sum(targetamt) as targetamt , sum(monthamt) as monthamt";
        }
        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listSqlParam = new List<SqlParameter>();
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                listSqlParam.Add(new SqlParameter("@code_id", conditions["item_brand"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                listSqlParam.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return listSqlParam;
        }
    }
}
