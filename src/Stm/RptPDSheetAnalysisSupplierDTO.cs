using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One row of the supplier report; the property names equal the column aliases of the report
    /// query. Amounts are decimal? because a sum whose inputs are all NULL comes back NULL, for
    /// example when no line in a group has in_price. plus_amt is counted sale value minus counted
    /// cost.
    /// </summary>
    public class RptPDSheetAnalysisSupplierDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        ///<example>XXXX</example>
        public string branch_no { get; set;}

        /// <summary>
        /// 门店名称
        /// </summary>
        ///<example>XXXX</example>
        public string branch_name { get; set;}

        /// <summary>
        /// 供应商编码
        /// </summary>
        ///<example>XXXX</example>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        ///<example>XXXX</example>
        public string sup_name { get; set;}
        /// <summary>
        /// 盘点数量
        /// </summary>
        ///<example>XXXX</example>
        public decimal? check_qty { get; set;}
        /// <summary>
        /// 盘点金额
        /// </summary>
        ///<example>XXXX</example>
        public decimal? check_amt { get; set; }

        /// <summary>
        /// 盘点金额(去税)
        /// </summary>
        ///<example>XXXX</example>
        public decimal? check_notax_amt { get; set; }

        /// <summary>
        /// 盘点销售金额
        /// </summary>
        ///<example>XXXX</example>
        public decimal? check_sale_amt { get; set; }

        /// <summary>
        /// 盘点毛利额
        /// </summary>
        ///<example>XXXX</example>
        public decimal? plus_amt { get; set; }
        /// <summary>
        /// 系统库存数量
        /// </summary>
        ///<example>XXXX</example>
        public decimal? stock_qty { get; set;}

        /// <summary>
        /// 盈亏数量
        /// </summary>
        ///<example>XXXX</example>
        public decimal? balance_qty { get; set;}

        /// <summary>
        /// 盈亏金额（成本）
        /// </summary>
        ///<example>XXXX</example>
        public decimal? balance_amt { get; set;}

        /// <summary>
        /// 盈亏金额（销售）
        /// </summary>
        ///<example>XXXX</example>
        public decimal? balance_sale_amt { get; set;}

    }
}
