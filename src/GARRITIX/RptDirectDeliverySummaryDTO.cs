using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
  /// <summary>
  /// One summary row per branch pair and item. Amount and quantity names follow the same mo_
  /// (outbound) and mi_ (inbound) prefixes used in the SQL sums.
  /// </summary>
  public   class RptDirectDeliverySummaryDTO: BaseReportDTO
    {
        /// <summary>
        /// 对方机构编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 对方机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 本部机构编号
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 本部机构名称
        /// </summary>
        public string d_branch_name { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 明细商品编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 规格尺寸
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 数量单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 销售总额
        /// </summary>
        public decimal? sale_total { get; set; }

        /// <summary>
        /// 出库金额合计
        /// </summary>
        public decimal? mosale_total { get; set; }

        /// <summary>
        /// 入库金额合计
        /// </summary>
        public decimal? misale_total { get; set; }

        /// <summary>
        /// 出库数量
        /// </summary>
        public decimal? mo_qty { get; set; }
        /// <summary>
        /// 出库数量
        /// </summary>
        public decimal? mo_large_qty { get; set; }
        /// <summary>
        /// 出库金额
        /// </summary>
        public decimal? mo_amt { get; set; }
        /// <summary>
        /// 出库未税金额
        /// </summary>
        public decimal? notax_mo_amt { get; set; }
        /// <summary>
        /// 入库数量
        /// </summary>
        public decimal? mi_qty { get; set; }
        /// <summary>
        /// 入库数量
        /// </summary>
        public decimal? mi_large_qty { get; set; }
        /// <summary>
        /// 入库金额
        /// </summary>
        public decimal? mi_amt { get; set; }
        /// <summary>
        /// 入库未税金额
        /// </summary>
        public decimal? notax_mi_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
        /// <summary>
        /// 柜台
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 物理货位
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 冷库
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 季度
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }
       /// <summary>
       /// 分解佣金
       /// </summary>
        public decimal? settlement_amt { get; set; }
    }
}
