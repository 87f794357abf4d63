using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One row of the class report; the names equal the query aliases. in_amt and sale_amt hold the
    /// difference quantity at cost and at sale price, while inPrice and salePrice hold the counted
    /// quantity. not_tax_inPrice plus purchase_tax_amt equals inPrice. Properties marked Hide stay
    /// out of the Excel export.
    /// </summary>
    public class RptPDSheetAnalysisClsDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set;}

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set;}

        /// <summary>
        /// 商品类型
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 小类名称
        /// </summary>
        public string item_clsname { get; set;}

        /// <summary>
        /// 盘点数量
        /// </summary>
        [ExportExcelConfig(Hide = true)]
        public decimal? stock_qty { get; set;}

        /// <summary>
        /// 盘点数量(负数)
        /// </summary>
        public decimal? check_qty { get; set; }

        /// <summary>
        /// 盘点金额（含税成本价）
        /// </summary>
        [ExportExcelConfig(Hide = true)]
        public decimal? in_amt { get; set; }

        /// <summary>
        /// 盘点金额(含税成本)
        /// </summary>
        public decimal? inPrice { get; set; }
        /// <summary>
        /// 盘点金额(无税成本)
        /// </summary>
        public decimal? not_tax_inPrice { get; set; }

        /// <summary>
        /// 税率
        /// </summary>
        [ExportExcelConfig(Hide = true)]
        public decimal? purchase_tax { get; set; }

        /// <summary>
        /// 盘点成本税额
        /// </summary>
        public decimal? purchase_tax_amt { get; set; }

        /// <summary>
        /// 盘点金额（售价）
        /// </summary>
        [ExportExcelConfig(Hide = true)]
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 盘点金额(售价)
        /// </summary>
        public decimal? salePrice { get; set; }


        /// <summary>
        /// 调价后库存数量
        /// </summary>
        [ExportExcelConfig(Hide = true)]
        public decimal? balance_qty { get; set;}
        /// <summary>
        /// 盘点后效期
        /// </summary>
        [ExportExcelConfig(Hide = true)]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [ExportExcelConfig(Hide =true)]
        public string remark { get; set;}

    }
}
