/*
 * Holds the yearly brand target report: a row DTO whose properties are backed by private fields,
 * and a service that produces the query, totals, sort and parameters. Yearly brand targets
 * (time_type 1, plan_type 2) are joined to brand names. Actual sales sum every monthly sales row
 * of the target year whose code starts with the brand code, and completion is formatted as a
 * percentage. Department-based price data grants can narrow the brands, and a system setting picks
 * exact or short-prefix matching.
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
    public class RptBrandTargetAtBrandYearDTO : BaseReportDTO
    {

        /// <summary>
        /// Each private field backs one public property below, with no validation; yearamt and
        /// yearper read wgm and wgn.
        /// </summary>
        private string wgi;
        private string wgj;
        private string wgk;
        private System.Nullable<decimal> wgl;
        private System.Nullable<decimal> wgm;
        private string wgn;


        public string year_month
        {
            get
            {
                return wgi;
            }
            set
            {
                wgi = value;
            }
        }

        public string code_id
        {
            get
            {
                return wgj;
            }
            set
            {
                wgj = value;
            }
        }

        public string codeName
        {
            get
            {
                return wgk;
            }
            set
            {
                wgk = value;
            }
        }

        public Nullable<decimal> targetamt
        {
            get
            {
                return wgl;
            }
            set
            {
                wgl = value;
            }
        }

        public Nullable<decimal> yearamt
        {
            get
            {
                return wgm;
            }
            set
            {
                wgm = value;
            }
        }

        public string yearper
        {
            get
            {
                return wgn;
            }
            set
            {
                wgn = value;
            }
        }
    }

    public class RptBrandTargetAtBrandYearAppService : BaseReportAppService<RptBrandTargetAtBrandYearDTO>
    {
        /// <summary>
        /// A sales row is matched when the first four characters of its oper_date equal the
        /// target's year_month and its code starts with the brand code. For example, year Y and
        /// brand 02 sum all of Y's monthly rows for codes such as 02 or 0207. As for the
        /// percentage, yearamt 30000 against a target of 40000 gives 75.00%, and a zero target
        /// gives 0.00.
        /// </summary>
        private string BaseSql = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.yearamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.yearamt/a.targetamt*100))+'%'  end as yearper
                            from 
                            (
                                select a.year_month,a.code_id,b.item_brandname as codeName,a.sale_amt as targetamt,
                                isnull(
                                (	
                                    Select sum(sale_amt) 
                                    from t_rm_month_sale e
                                    where left(oper_date,4) = a.year_month and left(e.code,LEN(b.item_brand)) = b.item_brand and e.code_type = '1'
                                ),0.00) as yearamt 
                                from t_da_sale_target a
                                inner join t_bd_item_brand b on a.code_id=b.item_brand
                                where a.time_type='1' and a.plan_type='2' {0} {1}
                            )a";

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {           
            StringBuilder whereBuilder = new StringBuilder();
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // This LIKE and the @code_id parameter in GetParams depend on the same condition
                // and must change together.
                whereBuilder.Append(" and a.code_id like @code_id ");
            }
            //根据年月查询
            StringBuilder whereYearBuilder = new StringBuilder();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                // The year filter applies to the target's year_month, not directly to the sales
                // rows, which follow through the correlated subquery.
                whereYearBuilder.Append(" and a.year_month like @year_month ");
            }

            //增加权限过滤
            DataRightType dataRightType;
            string priceDataAuthListBrand;
            bool use = UsePriceDataAuthorization();
            // Both flags must be true before any permission clause is added; if either is false,
            // brands are not restricted by grants.
            bool getListBrand = CheckDataGrant(currentOperId, out dataRightType, out priceDataAuthListBrand);
            if (use == true)
            {
                if (getListBrand == true)
                {
                    // Only department grants add a clause; a brand-type grant leaves the query
                    // unchanged.
                    if (dataRightType == DataRightType.Dept)
                    {
                        //部门
                        var one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With brand_one_level_6bit set to 1, brands must be listed exactly. With
                        // the default 0, a brand passes when its first two or first one characters
                        // are in the list, so a grant of 1 admits 10, 15 and 1A.
                        if (one_level_6bit == "1")
                        {
                            whereBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", priceDataAuthListBrand);
                        }
                        else
                        {
                            // The same list fills both {0} positions, so both comparisons use the
                            // same grants.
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
            // The permission clauses land in slot {0} next to the brand filter, inside the inner
            // query's WHERE.
            string sql = string.Format(BaseSql, where, whereYear);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            return "sum(targetamt) as targetamt,sum(yearamt) as yearamt ";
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
                listSqlParam.Add(new SqlParameter("@code_id", conditions["item_brand"].ToObject<string>().Trim() + ""));
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                listSqlParam.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            
            return listSqlParam;
        }
    }
}
