/*
 * Holds one detail row as a plain data carrier. Each snake_case public property reads and writes
 * its own private backing field with no checks or conversion, so the object only stores what its
 * caller sets.
 */
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class DivisionOfGoodsDetailDTO
    {
        /// <summary>
        /// Non-nullable decimals such as this one and stockQty read as 0 until set, while the
        /// string fields read as null.
        /// </summary>
        private decimal flowId;
        private string barcodeNo;
        private string itemNo;
        private string itemName;
        private decimal stockQty;
        private string statusValue;
        private string branchNo;
        private string branchName;
        /// <summary>
        /// These three quantities are nullable, so null (never set) stays distinct from an explicit
        /// 0.
        /// </summary>
        private decimal? dyStockQty;
        private decimal? btQty;
        private decimal? dyQty;

        /// <summary>
        /// Public names use snake_case, so any code binding these properties by name must use
        /// flow_id, not the private field names.
        /// </summary>
        public decimal flow_id
        {
            get => flowId;
            set => flowId = value;
        }
        public string barcode_no
        {
            get => barcodeNo;
            set => barcodeNo = value;
        }
        public string item_no
        {
            get => itemNo;
            set => itemNo = value;
        }
        public string item_name
        {
            get => itemName;
            set => itemName = value;
        }
        public decimal stock_qty
        {
            get => stockQty;
            set => stockQty = value;
        }
        public string status
        {
            get => statusValue;
            set => statusValue = value;
        }
        public string branch_no
        {
            get => branchNo;
            set => branchNo = value;
        }
        public string branch_name
        {
            get => branchName;
            set => branchName = value;
        }
        public decimal? dy_stock_qty
        {
            get => dyStockQty;
            set => dyStockQty = value;
        }
        public decimal? bt_qty
        {
            get => btQty;
            set => btQty = value;
        }
        /// <summary>
        /// Like every setter here, this accepts any value, including negatives or null, without
        /// validation.
        /// </summary>
        public decimal? dy_qty
        {
            get => dyQty;
            set => dyQty = value;
        }
    }
}
