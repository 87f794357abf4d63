/*
 * Builds the sales summary per branch and per top-level item class. GetSqlString assembles a query
 * over the daily ledger table. GetParams supplies the values its fragments and date range
 * reference. GetSumSqlString and GetDefaultSort give the base class the total-row expressions and
 * the default ordering. HandleExportDatas then adds each row's share of total sales. A filter
 * fragment and its parameter are keyed off the same condition name and the same non-blank test, so
 * the two always appear together. HandleExcelColumnStyleDic registers a percent format under
 * formatSaleRate.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using System.Linq;
  using Newtonsoft.Json.Linq;
  using EVMETOR.ESHOP5.Application.Core;
  using System;


  /// <summary>
  /// 门店大类销售汇总表
  /// </summary>
  public class RptSaleSummaryBranchBigClassAppService : BaseReportAppService<RptSaleSummaryBranchBigClassDTO>
  {
    protected override bool ReportUseHisdb
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// 查询SQL
    /// </summary>
    /// <param name="conditions"></param>
    /// <param name="currentOperId"></param>
    /// <param name="currentBranchNo"></param>
    /// <param name="currentBranchTradeType"></param>
    /// <param name="isAreaLogin"></param>
    /// <param name="currentAreaNo"></param>
    /// <returns></returns>
    protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
    {
      // Item fragments go into {0}, the inner join on B, and branch fragments into {1}, the inner
      // join on C. Because both joins are inner, those extra ON terms drop rows just as WHERE
      // terms would. Supplier fragments go into {2} in the WHERE clause. Rows are grouped by the
      // first two characters of the class code, so class 010203 is reported under 01. Net sales
      // are so_amt + pos_amt - pos_ret_amt. Quantity also adds pos_send_qty. Gross rate is profit
      // (including kb_amt2) over net sales, or 0 when net sales are 0: profit 20 on sales 100
      // gives 0.2.
      string format = @"SELECT left(B.item_clsno,2) as item_clsno,dbo.fn_get_cls_name(left(B.item_clsno,2)) as item_clsname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                            isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,c.branch_no,c.branch_name,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0)/ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             isnull(sum((isnull(a.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(a.sale_tax,b.sale_tax))),0) as not_tax_amt,  --不含税销售金额
                             sum(a.avg_cost_amt/(1+isnull(a.purchase_tax,b.purchase_tax))) as not_tax_cost_amt   --不含税成本金额
                             ,isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A with(nolock)  
	                         inner join t_bd_item_info  B with(nolock) on   A.item_no = B.item_no {0} 
		                          inner join t_bd_branch_info C with(nolock) on C.branch_no = A.branch_no {1} 
                             left join t_bd_item_cls  D with(nolock) on   B.item_clsno = D.item_clsno
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {2}
                              and (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                        GROUP BY left(B.item_clsno,2),c.branch_no,c.branch_name";
      // jxcSB collects item filters for {0}, orgSB branch filters for {1} and supSB supplier
      // filters for {2}. Each fragment starts with AND so that it can follow the existing join or
      // WHERE terms.
      System.Text.StringBuilder jxcSB = new System.Text.StringBuilder();
      System.Text.StringBuilder orgSB = new System.Text.StringBuilder();
      System.Text.StringBuilder supSB = new System.Text.StringBuilder();

      // Every LIKE here is matched against a parameter that GetParams builds with a trailing %, so
      // codes match by prefix. Class 01 matches 0101 and 0102.
      if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
        jxcSB.Append(" AND B.item_clsno like @item_clsno");
      if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
      {
        jxcSB.Append(" AND B.item_brand like @item_brand ");
      }
      // The permission fragments from the base class are appended unconditionally after the user's
      // own item filters. Both end up in the join on B.
      string jxcGrant = this.GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
      jxcSB.Append(jxcGrant);
      string bigClassGrant = this.GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
      jxcSB.Append(bigClassGrant);

      // branch_area is compared against the branch's class code, not its branch number.
      if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
        orgSB.Append(" AND C.branch_clsno like @branch_area ");
      string orgGrant = this.GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
      orgSB.Append(orgGrant);
      if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
        orgSB.Append(" AND C.branch_no like @branch_no");
      if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
        supSB.Append(" AND A.main_sup like @sup_no ");
      if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
        supSB.Append(" AND A.item_sup_flag like @sale_way ");
      if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
      {
        // Keeps rows whose branch code, cut to its first four characters, is a branch number with
        // the chosen trade_type. GetParams binds @trade_type from divOrganizationType under the
        // same check.
        orgSB.Append(" AND LEFT(ISNULL(C.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
      }
      // The placeholders must stay in this order, because {0}, {1} and {2} sit at fixed places in
      // the format string.
      string sqlStr =
      string.Format(format
          , jxcSB.ToString()
          , orgSB.ToString()
          , supSB.ToString());

      return sqlStr;
    }

    /// <summary>
    /// 合计SQL片段
    /// </summary>
    /// <returns></returns>
    protected override string GetSumSqlString()
    {
      // The total row recomputes the gross rate from summed profit and summed sales instead of
      // adding up the row rates. Rows with 10 of 50 and 30 of 50 give 40/100 = 0.4 in total, not
      // 0.8.
      return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt";
    }

    /// <summary>
    /// 默认排序字段
    /// </summary>
    /// <returns></returns>
    protected override string GetDefaultSort()
    {
      // Sorts by the two-character class code produced by the query.
      return "item_clsno";
    }

    /// <summary>
    /// 得到参数
    /// </summary>
    /// <param name="conditions"></param>
    /// <returns></returns>
    protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
    {
      List<SqlParameter> lst = new List<SqlParameter>();

      // With no dates given, the range runs from 1900-01-01 to 9999-01-01, which leaves the date
      // filter effectively open.
      DateTime beginDate = new System.DateTime(1900, 1, 1);
      DateTime endDate = new System.DateTime(9999, 1, 1);
      if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
      {
        DateTime? beginDateT = conditions["beginDate"].ToObject<DateTime?>();
        if (beginDateT != null)
        {
          beginDate = (DateTime)beginDateT;
        }
      }
      lst.Add(new SqlParameter("@beginDate", beginDate));
      if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
      {
        DateTime? endDateT = conditions["endDate"].ToObject<DateTime?>();
        if (endDateT != null)
        {
          DateTime endDateL = (DateTime)endDateT;
          DateTime now = DateTime.Now;
          // When the end day is today or later and the caller passes time, that moment becomes the
          // upper bound. Otherwise the end day is extended to 23:59:59. The query compares day
          // strings, which are converted back to datetimes at midnight, so a row on the end day
          // itself still falls inside the range.
          if (DateTime.Compare(endDateL, now.Date) >= 0 && time != null)
          {
            endDate = (DateTime)time;
          }
          else
          {
            endDate = ((DateTime)endDateT).AddHours(23).AddMinutes(59).AddSeconds(59);
          }

        }
      }
      lst.Add(new SqlParameter("@endDate", endDate));
      if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
      {
        lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
      }
      if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
      {
        lst.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
      }
      if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
      {
        string supCon = conditions["sup_no"].ToObject<string>().Trim();
        // A value that starts with '[' and contains ']' is read as a bracketed code. Only the text
        // between the first '[' and the first ']' is used, with no wildcard, so [S01]Name matches
        // supplier S01 exactly. Any other value matches by prefix.
        if (supCon.IndexOf('[') == 0 && supCon.Contains('[') && supCon.Contains(']'))
        {
          supCon = supCon.Substring(1, supCon.IndexOf(']') - 1);
          lst.Add(new SqlParameter("@sup_no", supCon));
        }
        else
        {
          lst.Add(new SqlParameter("@sup_no", supCon + "%"));
        }
      }
      if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
      {
        lst.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
      }
      if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
      {
        lst.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
      }
      if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
      {
        lst.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
      }
      if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
      {
        // trade_type is bound exactly as entered, without a wildcard, because the SQL compares it
        // with =.
        lst.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
      }
      return lst;
    }

    /// <summary>
    /// 处理数据格式
    /// </summary>
    /// <param name="lst"></param>
    protected override void HandleExportDatas(List<RptSaleSummaryBranchBigClassDTO> lst)
    {
      // Share of sales is each row's so_amt divided by the sum of so_amt over the exported rows:
      // 30 of a total of 120 gives 0.25. A zero total gives 0 for every row. A row whose so_amt is
      // null gets a null share.
      base.HandleExportDatas(lst);
      var so_amt_zj = lst.Sum(c => c.so_amt);
      foreach (var item in lst)
      {
        item.sale_rate = so_amt_zj == 0 ? 0m : item.so_amt / so_amt_zj;
      }
    }

    /// <summary>
    /// 用供应商编码查出供应商数据，若为空则返回false，反之返回ture
    /// </summary>
    /// <param name="supcust_no"></param>
    /// <param name="supcust_flag"></param>
    /// <returns></returns>
    private bool checkSupplyNo(string supcust_no, string supcust_flag)
    {
      var rp = new Infrastructure.Repositories.EvmetorRepository();
      string sqlstr = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
      var data = rp.Database.SqlQuery<Entity.t_bd_supcust_info>(sqlstr,
        new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
        new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
      if (data.Count == 0)
      {
        return false;
      }
      return true;
    }

    protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
    {
      base.HandleExcelColumnStyleDic(dic);
      // The key is added only when the base call has not already set it, so a base value wins. A
      // share of 0.25 is then shown as 25.00%.
      if (!dic.Keys.Contains("formatSaleRate"))
      {
        dic.Add("formatSaleRate", "0.00%");
      }
    }

  }
}
