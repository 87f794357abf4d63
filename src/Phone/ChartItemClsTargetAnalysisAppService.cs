/*
 * Builds a one-row query comparing item-class targets with actual results. GetSqlString picks one
 * of four fixed queries by target_type (target_year or otherwise) and target_category ("2" for
 * profit amounts, anything else for sales amounts), then fills its `{0}` slot with the class and
 * period filters. GetParams binds the matching @year_month and, when given, @itemcls_id. Both
 * methods test itemcls_id the same way, so @itemcls_id is bound exactly when the SQL uses it. The
 * outer SELECT sums target_amt and sale_amt over all matching target rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public class ChartItemClsTargetAnalysisAppService : BasePhoneReportAppService<ChartItemClsTargetAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder sb = new StringBuilder();
            sql = "";
            // Without target_type, sql stays empty and string.Format returns an empty string,
            // while GetParams throws for the same input. target_category is read through the
            // indexer, so it must be present whenever target_type is.
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string target_category = conditions["target_category"].ToObject<string>().Trim();
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // Yearly targets (time_type '1') match sales whose oper_date starts with the
                    // year_month value. The correlated subquery sums t_rm_month_sale rows with
                    // code_type '0' whose code starts with the target's class number (class 01
                    // also counts code 0103), and isnull turns no sales into 0.00.
                    sql = @"SELECT SUM(target_amt) AS target_amt,SUM(sale_amt) AS sale_amt from(
select a.year_month,a.code_id,b.item_clsname as cls_name,a.sale_amt as target_amt,
    isnull(
    (	
        Select sum(sale_amt) 
        from t_rm_month_sale e with(nolock)
        where left(oper_date,4) = a.year_month and left(e.code,LEN(b.item_clsno)) = b.item_clsno and e.code_type = '0'
    ),0.00) as sale_amt 
    from t_da_sale_target a with(nolock)
    inner join t_bd_item_cls b with(nolock) on a.code_id=b.item_clsno
    where a.time_type='1' and a.plan_type='1'  {0}) ss";
                    if (target_category == "2")
                    {
                        // Category "2" reads the target from profit_amt and the actual value from
                        // avg_profit_amt in t_da_jxc_month, matched by item class prefix through
                        // t_bd_item_info.
                        sql = @"SELECT SUM(target_amt) AS target_amt,SUM(sale_amt) AS sale_amt from(
     select a.year_month,a.code_id,b.item_clsname as cls_name,a.profit_amt as target_amt,
    isnull(
    (	
        Select sum(avg_profit_amt ) 
        from t_da_jxc_month e
        inner join t_bd_item_info f with(nolock) on e.item_no=f.item_no
        where left(oper_date,4) = a.year_month and left(f.item_clsno,LEN(b.item_clsno)) = b.item_clsno
    ),0.00) as sale_amt 
    from t_da_sale_target a with(nolock)
    inner join t_bd_item_cls b with(nolock) on a.code_id=b.item_clsno
    where a.time_type='1' and a.plan_type='1' {0}) SS";
                    }

                }
                else //目标类型非年
                {
                    sql = @"SELECT SUM(target_amt) AS target_amt,SUM(sale_amt) AS sale_amt from(select a.year_month,a.code_id,b.item_clsname as cls_name,a.sale_amt as target_amt,
    isnull(
    (	
        Select sum(sale_amt) 
        from t_rm_month_sale e with(nolock)
        where e.oper_date = a.year_month and left(e.code,LEN(b.item_clsno)) = b.item_clsno and e.code_type = '0'
    ),0.00) as sale_amt 
    from t_da_sale_target a with(nolock)
    inner join t_bd_item_cls b with(nolock) on a.code_id=b.item_clsno
    where a.time_type='0' and a.plan_type='1' {0}) SS";
                    if (target_category == "2")
                    {
                        // Here oper_date is rebuilt as its first four characters, a hyphen, then
                        // characters five and six before it is compared with year_month. The
                        // monthly sales query compares oper_date directly.
                        sql = @"SELECT SUM(target_amt) AS target_amt,SUM(sale_amt) AS sale_amt from(select a.year_month,a.code_id,b.item_clsname as cls_name,a.profit_amt as target_amt,
    isnull(
    (	
        Select sum(avg_profit_amt) 
        from t_da_jxc_month e with(nolock)
        inner join t_bd_item_info f with(nolock) on e.item_no=f.item_no
        where (left(e.oper_date,4)+'-'+substring(e.oper_date,5,2)) = a.year_month and left(f.item_clsno,LEN(b.item_clsno)) = b.item_clsno
    ),0.00) as sale_amt 
    from t_da_sale_target a with(nolock)
    inner join t_bd_item_cls b with(nolock) on a.code_id=b.item_clsno
    where a.time_type='0' and a.plan_type='1' {0}) SS";
                    }
                }
            }
            if (conditions.ContainsKey("itemcls_id") && !string.IsNullOrEmpty(conditions["itemcls_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.code_id=@itemcls_id ");
            }
            // The period filter is appended on every path, so every query built here needs
            // @year_month.
            sb.Append(" AND a.year_month=@year_month ");
            string newSql = string.Format(sql, sb);
            return newSql;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameter = new List<SqlParameter>();
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // Yearly targets bind the year condition and other types bind the month
                    // condition. The chosen key must exist, and the value is bound as an
                    // eight-character VarChar.
                    parameter.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
                }
                else
                {
                    parameter.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
                }
            }
            else {
                throw new Exception("请选择要查询的目标类型！");
            }
            //商品类别
            if (conditions.ContainsKey("itemcls_id") && !string.IsNullOrEmpty(conditions["itemcls_id"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@itemcls_id", conditions["itemcls_id"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return parameter;
        }

        protected override string GetDefaultSort() { return string.Empty; }

    }
}
