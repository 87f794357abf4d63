namespace EVMETOR.ESHOP5.Application.Rpt
{
  using EVMETOR.ESHOP5.Application.Core;

  /// <summary>
  /// One row per store and top-level product class. The property names must match the column
  /// aliases of the report SQL so that rows can be mapped.
  /// </summary>
  public class RptSaleSummaryBranchBigClassDTO : BaseReportDTO, IKBDTO
  {

    /// <summary>
    /// 门店编码
    /// </summary>
    public string branch_no { get; set; }

    /// <summary>
    /// 门店名称
    /// </summary>
    public string branch_name { get; set; }
    /// <summary>
    /// 商品大类编码
    /// </summary>
    public string item_clsno { get; set; }
    /// <summary>
    /// 商品大类名称
    /// </summary>
    public string item_clsname { get; set; }
    /// <summary>
    /// 销售数量
    /// </summary>
    public decimal? so_qty { get; set; }
    /// <summary>
    /// 销售总额
    /// </summary>
    public decimal? so_amt { get; set; }
    /// <summary>
    /// 成本总额
    /// </summary>
    public decimal? avg_cost_amt { get; set; }
    /// <summary>
    /// 毛利总额
    /// </summary>
    public decimal? avg_profit_amt { get; set; }
    /// <summary>
    /// 毛利率
    /// </summary>
    public decimal? avg_rate { get; set; }
    /// <summary>
    /// 销售占比
    /// </summary>
    public decimal? sale_rate { get; set; }
    /// <summary>
    /// 不含税销售金额
    /// </summary>
    public decimal? not_tax_amt { get; set; }
    /// <summary>
    /// 不含税成本金额
    /// </summary>
    public decimal? not_tax_cost_amt { get; set; }

    /// <summary>
    /// 卡包促销金额
    /// </summary>
    public decimal? kb_sale_amt { get; set; }
  }
}
