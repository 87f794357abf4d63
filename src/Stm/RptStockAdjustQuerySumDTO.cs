/*
 * Holds one row of the stock-adjustment summary report: item code, sub-code, name, size and unit,
 * outbound and inbound quantities and amounts with their combined totals, and the reason name.
 * Each public property reads and writes its own private backing field with no checks. The property
 * names match the column aliases produced by RptStockAdjustQuerySumGroupAppService's query and the
 * keys of its sum dictionary.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店商品盘点查询
    /// </summary>
    public class RptStockAdjustQuerySumDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        private string _itemNo;
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no
        {
            get { return _itemNo; }
            set { _itemNo = value; }
        }

        /// <summary>
        /// 子编码
        /// </summary>
        private string _itemSubno;
        /// <summary>
        /// 子编码
        /// </summary>
        public string item_subno
        {
            get { return _itemSubno; }
            set { _itemSubno = value; }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        private string _itemName;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get { return _itemName; }
            set { _itemName = value; }
        }

        /// <summary>
        /// 规格
        /// </summary>
        private string _itemSize;
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size
        {
            get { return _itemSize; }
            set { _itemSize = value; }
        }

        /// <summary>
        /// 单位
        /// </summary>
        private string _unitNo;
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no
        {
            get { return _unitNo; }
            set { _unitNo = value; }
        }

        /// <summary>
        /// Sum of real_qty times -1 over detail rows whose master db_no is '-'. Nullable, so a row
        /// can carry no value instead of zero.
        /// </summary>
        private decimal? _cRealQty;
        //出库数量
        public decimal? Creal_qty
        {
            get { return _cRealQty; }
            set { _cRealQty = value; }
        }
        /// <summary>
        /// Sum of real_qty over rows whose db_no is '+', with no sign change.
        /// </summary>
        private decimal? _rRealQty;
        //入库数量
        public decimal? Rreal_qty
        {
            get { return _rRealQty; }
            set { _rRealQty = value; }
        }
        /// <summary>
        /// The query computes it as the negated '-' quantity plus the '+' quantity. For example,
        /// outbound real_qty -5 and inbound 3 give Creal_qty 5, Rreal_qty 3 and real_qty 8.
        /// </summary>
        private decimal? _realQty;
        //数量
        public decimal? real_qty
        {
            get { return _realQty; }
            set { _realQty = value; }
        }

        /// <summary>
        /// Sum of real_qty times (valid_price times -1) over '-' rows. For example, real_qty -2 at
        /// valid_price 10 gives 20.
        /// </summary>
        private decimal? _cSubAmt;
        //出库金额
        public decimal? Csub_amt
        {
            get { return _cSubAmt; }
            set { _cSubAmt = value; }
        }
        /// <summary>
        /// Sum of real_qty times valid_price over '+' rows.
        /// </summary>
        private decimal? _rSubAmt;
        //入库金额
        public decimal? Rsub_amt
        {
            get { return _rSubAmt; }
            set { _rSubAmt = value; }
        }
        /// <summary>
        /// Combined amount: the '-' amount plus the '+' amount, summed the same way as real_qty.
        /// </summary>
        private decimal? _subAmt;
        //金额
        public decimal? sub_amt
        {
            get { return _subAmt; }
            set { _subAmt = value; }
        }

        /// <summary>
        /// 原因
        /// </summary>
        private string _reason;
        /// <summary>
        /// 原因
        /// </summary>
        public string reason
        {
            // Code name looked up from the reason number. The query fills it with '无' when the
            // reason is null or has no matching code.
            get { return _reason; }
            set { _reason = value; }
        }
    }
}
