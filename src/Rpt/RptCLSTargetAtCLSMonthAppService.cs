/*
 * Builds the SQL for a monthly report that compares each item class's sales target with its actual
 * sales for that month. The DTO holds one result row. GetSqlString fills the two placeholders of a
 * fixed query template with optional class and period filters and a permission filter, then
 * returns the finished SQL text. The filter clauses refer to the @code_id and @year_month
 * parameters instead of inlining the values.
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
    public partial class RptCLSTargetAtCLSMonthDTO
    {

        /// <summary>
        /// Backing fields for the properties below; each property name matches a column alias
        /// selected by BaseSql.
        /// </summary>
        private string wgo;
        private string wgp;
        private string wgq;
        private System.Nullable<decimal> wgr;
        private System.Nullable<decimal> wgs;
        private string wgt;


        public string year_month
        {
            get
            {
                return wgo;
            }
            set
            {
                wgo = value;
            }
        }

        public string code_id
        {
            get
            {
                return wgp;
            }
            set
            {
                wgp = value;
            }
        }

        public string codeName
        {
            get
            {
                return wgq;
            }
            set
            {
                wgq = value;
            }
        }

        public Nullable<decimal> targetamt
        {
            get
            {
                return wgr;
            }
            set
            {
                wgr = value;
            }
        }

        public Nullable<decimal> monthamt
        {
            get
            {
                return wgs;
            }
            set
            {
                wgs = value;
            }
        }

        public string monthper
        {
            get
            {
                return wgt;
            }
            set
            {
                wgt = value;
            }
        }
    }

    public partial class RptCLSTargetAtCLSMonthAppService : BaseReportAppService<RptCLSTargetAtCLSMonthDTO>
    {
        /// <summary>
        /// The inner query takes monthly targets (time_type '0', plan_type '1') joined to their
        /// class. It sums month sales whose code starts with the class number, so class "01" also
        /// counts codes "0101" and "0105"; a class with no sales gets 0.00. The outer query turns
        /// this into a percentage: 1500 sold of a 2000 target gives 75, shown as "75.00%". A zero
        /// target yields "0.00" with no sign instead of dividing by zero. Placeholders {0} and {1}
        /// sit inside the inner WHERE, so filters may use the aliases a and b.
        /// </summary>
        private string BaseSql = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.monthamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.monthamt/a.targetamt*100))+'%'  end as monthper
                            from 
                            (
                                select a.year_month,a.code_id,b.item_clsname as codeName,a.sale_amt as targetamt,
                                isnull(
                                (	
                                    Select sum(sale_amt) 
                                    from t_rm_month_sale e
                                    where e.oper_date = a.year_month and left(e.code,LEN(b.item_clsno)) = b.item_clsno and e.code_type = '0'
                                ),0.00) as monthamt 
                                from t_da_sale_target a
                                inner join t_bd_item_cls b on a.code_id=b.item_clsno
                                where a.time_type='0' and a.plan_type='1' {0} {1}
                            )a";

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder whereBuilder = new StringBuilder();
            // A blank or whitespace-only value adds no clause, so every class is reported.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" and a.code_id like @code_id ");
            }
            //根据年月查询
            StringBuilder whereYearBuilder = new StringBuilder();
            // LIKE acts as an exact match unless the bound value itself contains wildcards.
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                whereYearBuilder.Append(" and a.year_month like @year_month ");
            }

            //增加权限过滤
            DataRightType dataRightType;
            string priceDataAuthListBrand;
            bool use = UsePriceDataAuthorization();
            // This runs even when authorization is off; its outputs are used only when both flags
            // are true.
            bool getListBrand = CheckDataGrant(currentOperId, out dataRightType, out priceDataAuthListBrand);
            if (use == true)
            {
                // For brand rights, the first two or the first one characters of the class number
                // must be in priceDataAuthListBrand. That list is pasted into IN(...) as is, so it
                // must already be valid SQL list text.
                if (getListBrand == true)
                {
                    // Department rights add no restriction here.
                    if (dataRightType == DataRightType.Dept)
                    {
                        //部门
                        //程序上回去掉部门及类型；因为权限控制品牌一级，份部门及类型一定存在
                    }
                    else if (dataRightType == DataRightType.Brand)
                    {
                        //品类
                        whereBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", priceDataAuthListBrand);
                    }
                }
            }
            string where = whereBuilder.ToString();
            string whereYear = whereYearBuilder.ToString();
            // Because this is string.Format, any literal brace added to BaseSql must be doubled.
            string sql = string.Format(BaseSql, where, whereYear);
            return sql;
        }


    }
}
