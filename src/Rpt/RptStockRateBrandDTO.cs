namespace EVMETOR.ESHOP5.Application.Rpt
{
  using EVMETOR.ESHOP5.Application.Core;

  /// <summary>
  /// The property names must match the column aliases of the turnover SQL, because rows are mapped
  /// by name.
  /// </summary>
  public class RptStockRateBrandDTO : BaseReportDTO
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
    /// 商品品牌
    /// </summary>
    public string item_brand { get; set; }

    /// <summary>
    /// 商品品牌中文
    /// </summary>
    public string item_brandname { get; set; }

    /// <summary>
    /// 平均日库存
    /// </summary>
    public decimal? c_zj_stock { get; set; }

    /// <summary>
    /// 进货数量
    /// </summary>
    public decimal? in_qty { get; set; }

    /// <summary>
    /// 销售数量
    /// </summary>
    public decimal? sale_qty { get; set; }

    /// <summary>
    /// 库存周转(库存数量/日均销售量)
    /// </summary>
    public decimal? c_velocity { get; set; }

    /// <summary>
    /// 平均库存金额
    /// </summary>
    public decimal? c_avg_amt { get; set; }

    /// <summary>
    /// 平均日销售额
    /// </summary>
    public decimal? c_sale_avgamt { get; set; }

    /// <summary>
    /// 毛利额
    /// </summary>
    public decimal? c_zj { get; set; }

    /// <summary>
    /// 成本m额
    /// </summary>
    public decimal? cost_amt { get; set; }

    /// <summary>
    /// 销售额
    /// </summary>
    public decimal? sale_amt { get; set; }
  }
}
