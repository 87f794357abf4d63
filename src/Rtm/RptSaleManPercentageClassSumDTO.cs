/*
 * Holds one report row of sales and deduction figures keyed by store, salesperson and item class,
 * and inherits its shared report members from BaseReportDTO. Each value is a private backing field
 * behind a snake_case property, so the property names line up with SQL column aliases such as
 * dpfm_amt, deduct_amt and break_amt that the item detail report query produces. The class has no
 * logic of its own, so any derived figure must be computed before the row is filled.
 */
using System.Xml.Serialization;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManPercentageClassSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        private string _branchNo;
        public string branch_no { get => _branchNo; set => _branchNo = value; }


        /// <summary>
        /// 门店名称
        /// </summary>
        private string _branchName;
        public string branch_name { get => _branchName; set => _branchName = value; }

        /// <summary>
        /// 营业员编号
        /// </summary>
        private string _saleMan;
        public string sale_man { get => _saleMan; set => _saleMan = value; }

        /// <summary>
        /// 营业员名称
        /// </summary>
        private string _saleName;
        public string sale_name { get => _saleName; set => _saleName = value; }

        /// <summary>
        /// 类别编号
        /// </summary>
        private string _itemClsno;
        public string item_clsno { get => _itemClsno; set => _itemClsno = value; }

        /// <summary>
        /// 类别名称
        /// </summary>
        private string _itemClsname;
        public string item_clsname { get => _itemClsname; set => _itemClsname = value; }


        /// <summary>
        /// 销售数量
        /// </summary>
        private decimal? _saleQty;
        /// <summary>
        /// The decimal amounts are nullable, so a missing value stays null instead of becoming
        /// zero, and code that totals them must treat null on its own terms.
        /// </summary>
        public decimal? sale_qty { get => _saleQty; set => _saleQty = value; }

        /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? _saleMoney;
        public decimal? sale_money { get => _saleMoney; set => _saleMoney = value; }

        /// <summary>
        /// 扣点金额
        /// </summary>
        private decimal? _dpfmAmt;
        /// <summary>
        /// In the item detail query the column with this name is deduct_amt plus break_amt, so 30
        /// of deduction and 20 of split gives 50.
        /// </summary>
        public decimal? dpfm_amt { get => _dpfmAmt; set => _dpfmAmt = value; }

        /// <summary>
        /// 扣点比例
        /// </summary>
        private decimal? _rate;
        /// <summary>
        /// In the item detail query the matching column is deduct_amt divided by sale_money, and it
        /// is forced to 0 when sale_money is 0; 30 over 500 gives 0.06.
        /// </summary>
        public decimal? rate { get => _rate; set => _rate = value; }

        /// <summary>
        /// 销售利润
        /// </summary>
        private decimal? _profitAmt;
        public decimal? profit_amt { get => _profitAmt; set => _profitAmt = value; }


        /// <summary>
        /// 销售利润比例
        /// </summary>
        private decimal? _profitRate;
        /// <summary>
        /// The item detail query computes its profit rate as profit divided by sales money, and
        /// sets it to 0 when sales are zero or null.
        /// </summary>
        public decimal? profit_rate { get => _profitRate; set => _profitRate = value; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        private decimal? _sendQty;
        public decimal? send_qty { get => _sendQty; set => _sendQty = value; }


        /// <summary>
        /// 退货数量
        /// </summary>
        private decimal? _returnQty;
        public decimal? return_qty { get => _returnQty; set => _returnQty = value; }


        /// <summary>
        /// 提成数量
        /// </summary>
        private decimal? _deductQty;
        public decimal? deduct_qty { get => _deductQty; set => _deductQty = value; }


        /// <summary>
        /// 成本价
        /// </summary>
        private decimal? _costPrice;
        public decimal? cost_price { get => _costPrice; set => _costPrice = value; }


        /// <summary>
        /// POS机扣点
        /// </summary>
        private decimal? _posDctAmt;
        public decimal? pos_dct_amt { get => _posDctAmt; set => _posDctAmt = value; }


        /// <summary>
        /// 扣点
        /// </summary>
        private decimal? _deductAmt;
        public decimal? deduct_amt { get => _deductAmt; set => _deductAmt = value; }


        /// <summary>
        /// 分成
        /// </summary>
        private decimal? _breakAmt;
        public decimal? break_amt { get => _breakAmt; set => _breakAmt = value; }


    }
}
