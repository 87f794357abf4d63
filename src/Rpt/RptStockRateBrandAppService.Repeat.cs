/*
 * This part of the brand stock turnover report gives the base class its total-row expressions and
 * its default ordering. It also builds the parameters for the month filter, the day count of that
 * month and the branch prefix.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
  using System;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using Newtonsoft.Json.Linq;
  using EVMETOR.ESHOP5.Application.Core;


  /// <summary>
  /// 商品销售周转统计（按品牌）
  /// </summary>
  public class RptStockRateBrandAppService : BaseReportAppService<RptStockRateBrandDTO>
  {

    /// <summary>
    /// 合计SQL片段
    /// </summary>
    /// <returns></returns>
    protected override string GetSumSqlString()
    {

      // Average selling price for the total row is total amount over total quantity, or 0 when
      // either sum is 0.
      return @"(case  when SUM(sale_amt)=0 or SUM(sale_qty)=0 then 0 else SUM(sale_amt)/SUM(sale_qty) end) AS c_sale_avgamt,SUM(in_qty) AS in_qty,SUM(cost_amt) AS cost_amt,
SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt";

    }

    /// <summary>
    /// 默认排序字段
    /// </summary>
    /// <returns></returns>
    protected override string GetDefaultSort()
    {
      return "branch_no , item_brand";
    }

    /// <summary>
    /// 加参数
    /// </summary>
    /// <param name="conditions"></param>
    /// <returns></returns>
    protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
    {
      List<SqlParameter> lstSql = new List<SqlParameter>();


      if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
      {

        lstSql.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
        // The month is expected as yyyyMM. The year comes from the first four characters. The
        // month comes from characters five and six of lstSql[0], which is @month only because
        // @month was added first. In a leap year, month 02 gives 29 days.
        lstSql.Add(new SqlParameter("@monthdaynum", DateTime.DaysInMonth(Convert.ToInt32(conditions["month"].ToObject<string>().Trim().Substring(0, 4)), Convert.ToInt32(lstSql[0].Value.ToString().Substring(4, 2)))));
      }
      else
      {
        // @monthdaynum is always added because the query uses it even when no month is chosen. 31
        // is the fallback.
        lstSql.Add(new SqlParameter("@monthdaynum", 31));
      }
      if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
      {
        lstSql.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
      }

      return lstSql;
    }



  }
}
