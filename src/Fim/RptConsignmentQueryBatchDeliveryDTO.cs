/*
 * Describes one row of a consignment goods stock report queried by batch number, extending
 * BaseReportDTO with store, supplier, item, item class, document, batch, date and money columns.
 * Every member is a public property over its own private backing field, with no logic in either
 * accessor, so values are stored and returned unchanged. Text columns are strings, while
 * quantities, prices, amounts and dates are nullable so that a row can hold null separately from
 * zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 代销商品进销存查询(按商品批号查询)
    /// </summary>
    public class RptConsignmentQueryBatchDeliveryDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names use a lower-case underscore form such as branch_no, and each backing
        /// field has an underscore-prefixed camel-case name. The fields are private, so code
        /// outside this class sees only the property names.
        /// </summary>
        private string _branchNo;
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branch_no { get { return _branchNo; } set { _branchNo = value; } }

        private string _branchName;
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get { return _branchName; } set { _branchName = value; } }

        private string _supcustNo;
        /// <summary>
        /// 供应商代码
        /// </summary>
        public string supcust_no { get { return _supcustNo; } set { _supcustNo = value; } }

        private string _supcustName;
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name { get { return _supcustName; } set { _supcustName = value; } }

        private string _itemNo;
        /// <summary>
        /// 商品代码
        /// </summary>
        public string item_no { get { return _itemNo; } set { _itemNo = value; } }

        private string _itemName;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get { return _itemName; } set { _itemName = value; } }

        /// <summary>
        /// A null out_qty is distinct from a zero quantity. Nothing here computes out_amt from
        /// out_qty and out_price or checks that the three agree.
        /// </summary>
        private decimal? _outQty;
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? out_qty { get { return _outQty; } set { _outQty = value; } }

        private decimal? _outPrice;
        /// <summary>
        /// 价格
        /// </summary>
        public decimal? out_price { get { return _outPrice; } set { _outPrice = value; } }

        private decimal? _outAmt;
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? out_amt { get { return _outAmt; } set { _outAmt = value; } }

        private string _flowNo;
        /// <summary>
        /// 单据编号
        /// </summary>
        public string flow_no { get { return _flowNo; } set { _flowNo = value; } }

        private string _batchNo;
        /// <summary>
        /// 批号
        /// </summary>
        public string batch_no { get { return _batchNo; } set { _batchNo = value; } }

        /// <summary>
        /// The backing field is named _supcustSallWay while the property is supcust_sale_way. The
        /// two spellings differ, so search by the property name when tracing where this value is
        /// set.
        /// </summary>
        private string _supcustSallWay;
        /// <summary>
        /// 供应商销售方式
        /// </summary>
        public string supcust_sale_way { get { return _supcustSallWay; } set { _supcustSallWay = value; } }

        /// <summary>
        /// oper_date and tot_date are separate nullable dates, and either may be null independently
        /// of the other.
        /// </summary>
        private System.DateTime? _operDate;
        /// <summary>
        /// 日期
        /// </summary>
        public System.DateTime? oper_date { get { return _operDate; } set { _operDate = value; } }

        private string _transNo;
        /// <summary>
        /// 经手人
        /// </summary>
        public string trans_no { get { return _transNo; } set { _transNo = value; } }

        private System.DateTime? _totDate;
        /// <summary>
        /// 进货日期
        /// </summary>
        public System.DateTime? tot_date { get { return _totDate; } set { _totDate = value; } }

        /// <summary>
        /// cost_amt, avg_profit_amt and avg_rate are stored exactly as given. This class does not
        /// enforce any relation among them, such as profit being amount minus cost.
        /// </summary>
        private decimal? _costAmt;
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get { return _costAmt; } set { _costAmt = value; } }

        private decimal? _avgProfitAmt;
        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? avg_profit_amt { get { return _avgProfitAmt; } set { _avgProfitAmt = value; } }

        private decimal? _avgRate;
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_rate { get { return _avgRate; } set { _avgRate = value; } }

        private string _itemClsNo;
        /// <summary>
        /// 商品类别代码
        /// </summary>
        public string item_clsno { get { return _itemClsNo; } set { _itemClsNo = value; } }

        private string _itemClsName;
        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string item_clsname { get { return _itemClsName; } set { _itemClsName = value; } }

        /// <summary>
        /// purchase_spec is numeric while item_size is free text, so these two size columns cannot
        /// be compared directly.
        /// </summary>
        private decimal? _purchaseSpec;
        /// <summary>
        /// 包装规格
        /// </summary>
        public decimal? purchase_spec { get { return _purchaseSpec; } set { _purchaseSpec = value; } }

        private string _unitNo;
        /// <summary>
        /// 计价单位
        /// </summary>
        public string unit_no { get { return _unitNo; } set { _unitNo = value; } }

        private string _itemSize;
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get { return _itemSize; } set { _itemSize = value; } }

        private string _productArea;
        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get { return _productArea; } set { _productArea = value; } }

        /// <summary>
        /// purchase_tax is set independently of cost_amt, and this class derives neither value from
        /// the other.
        /// </summary>
        private decimal? _purchaseTax;
        /// <summary>
        /// 进项成本
        /// </summary>
        public decimal? purchase_tax { get { return _purchaseTax; } set { _purchaseTax = value; } }
    }
}
