using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One reconciliation line as shown on screen. Names prefixed out_ describe the stock-out
    /// record and in_ the stock-in record. Several of them are stored under other column names, as
    /// mapped in DZAppService.CreateDetail.
    /// </summary>
    public class DZDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseSheetDetailDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 零售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// dx数量
        /// </summary>
        public decimal? dx_qty { get; set; }
        /// <summary>
        /// al数量
        /// </summary>
        public decimal? al_qty { get; set; }
        /// <summary>
        /// 应回数量
        /// </summary>
        public decimal? should_qty { get; set; }
        /// <summary>
        /// 本次数量
        /// </summary>
        public decimal? cur_qty { get; set; }
        /// <summary>
        /// 结算单价
        /// </summary>
        public decimal? settle_price { get; set; }
        /// <summary>
        /// 结算金额
        /// </summary>
        public decimal? settle_amt { get; set; }
        /// <summary>
        /// 进价税额
        /// </summary>
        public decimal? purchase_tax { get; set; }
        /// <summary>
        /// 进价金额
        /// </summary>
        public decimal? purchase_amt { get; set; }
        /// <summary>
        /// 出库日期
        /// </summary>
        public DateTime? out_oper_date { get; set; }
        /// <summary>
        /// 出库交易类型
        /// </summary>
        public string out_trans_no { get; set; }
        /// <summary>
        /// 出库流水账流水号
        /// </summary>
        public decimal? out_flow_no { get; set; }
        /// <summary>
        /// 出库数量
        /// </summary>
        public decimal? out_qty { get; set; }
        /// <summary>
        /// 出库进价
        /// </summary>
        public decimal? out_price { get; set; }
        /// <summary>
        /// 出库进价金额
        /// </summary>
        public decimal? out_amt { get; set; }
        /// <summary>
        /// 入库单号
        /// </summary>
        public string out_voucher_no { get; set; }
        /// <summary>
        /// 进货批号
        /// </summary>
        public string in_batch_no { get; set; }
        /// <summary>
        /// 入库日期
        /// </summary>
        public DateTime? in_oper_date { get; set; }
        /// <summary>
        /// 入库交易类型
        /// </summary>
        public string in_trans_no { get; set; }
        /// <summary>
        /// 入账日期
        /// </summary>
        public DateTime? in_acc_date { get; set; }
    }
}
