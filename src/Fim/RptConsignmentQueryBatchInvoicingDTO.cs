/*
 * Holds one row of a consignment batch invoicing report as a plain data object that derives from
 * BaseReportDTO. Each public snake_case property reads and writes one private camelCase field
 * directly, with no validation, conversion or computation in either direction, so whatever a
 * caller assigns is exactly what later readers get. Identity and description values are strings,
 * the operation date is a nullable DateTime, and every quantity, price, amount and rate is a
 * nullable decimal, so an unset value stays null rather than turning into zero. No setter depends
 * on another, so properties can be assigned in any order.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// None of the properties declared here override or refer to members of BaseReportDTO; they
    /// only add fields on top of it.
    /// </summary>
    public class RptConsignmentQueryBatchInvoicingDTO : BaseReportDTO
    {
        /// <summary>
        /// No constructor or initializer sets these fields, so a new instance reports null for
        /// every property until a caller assigns it.
        /// </summary>
        private string branchNo;
        private string branchName;
        private string supcustNo;
        private string supcustName;
        private string itemClsno;
        private string itemClsname;
        private string itemNo;
        private string itemName;
        private string batchNo;
        /// <summary>
        /// Nullable so a row without an operation date can be represented; callers must check
        /// HasValue before reading Value, which throws InvalidOperationException when empty.
        /// </summary>
        private Nullable<System.DateTime> operDate;
        /// <summary>
        /// C# lifted arithmetic carries null through, so in_qty 5 plus a null out_qty gives null,
        /// not 5, unless the caller substitutes zero with GetValueOrDefault or the ?? operator.
        /// </summary>
        private Nullable<decimal> settleQty;
        private Nullable<decimal> settlePrice;
        private Nullable<decimal> settleAmt;
        private Nullable<decimal> inQty;
        private Nullable<decimal> inAmt;
        private Nullable<decimal> outQty;
        private Nullable<decimal> outAmt;
        private Nullable<decimal> saleQty;
        private Nullable<decimal> saleAmt;
        private Nullable<decimal> costAmt;
        private Nullable<decimal> avgProfitAmt;
        private Nullable<decimal> avgRate;
        private Nullable<decimal> moQty;
        private Nullable<decimal> moAmt;
        private Nullable<decimal> roQty;
        private Nullable<decimal> roAmt;
        private string transNo;
        private string supcustSaleWay;
        private Nullable<decimal> purchaseSpec;
        private string unitNo;
        private string itemSize;
        private string productArea;
        private Nullable<decimal> purchaseTax;
        private Nullable<decimal> dxSettleQty;
        private Nullable<decimal> dxUnsettleQty;
        private string paidFlag;

        /// <summary>
        /// Each property is a straight pass-through to its field. Reflection-based tools such as
        /// serializers or data binders see the public underscore names rather than the field names,
        /// so renaming a property changes that visible name even though the field stays the same.
        /// </summary>
        public string branch_no
        {
            get
            {
                return this.branchNo;
            }
            set
            {
                this.branchNo = value;
            }
        }

        public string branch_name
        {
            get
            {
                return this.branchName;
            }
            set
            {
                this.branchName = value;
            }
        }

        public string supcust_no
        {
            get
            {
                return this.supcustNo;
            }
            set
            {
                this.supcustNo = value;
            }
        }

        public string supcust_name
        {
            get
            {
                return this.supcustName;
            }
            set
            {
                this.supcustName = value;
            }
        }

        public string item_clsno
        {
            get
            {
                return this.itemClsno;
            }
            set
            {
                this.itemClsno = value;
            }
        }

        public string item_clsname
        {
            get
            {
                return this.itemClsname;
            }
            set
            {
                this.itemClsname = value;
            }
        }

        public string item_no
        {
            get
            {
                return this.itemNo;
            }
            set
            {
                this.itemNo = value;
            }
        }

        public string item_name
        {
            get
            {
                return this.itemName;
            }
            set
            {
                this.itemName = value;
            }
        }

        public string batch_no
        {
            get
            {
                return this.batchNo;
            }
            set
            {
                this.batchNo = value;
            }
        }

        /// <summary>
        /// Stored as assigned, including its DateTimeKind; the getter does no time-zone or
        /// date-only conversion.
        /// </summary>
        public Nullable<System.DateTime> oper_date
        {
            get
            {
                return this.operDate;
            }
            set
            {
                this.operDate = value;
            }
        }

        /// <summary>
        /// Not checked for sign or range; negative, zero and very large values are stored
        /// unchanged.
        /// </summary>
        public Nullable<decimal> settle_qty
        {
            get
            {
                return this.settleQty;
            }
            set
            {
                this.settleQty = value;
            }
        }

        public Nullable<decimal> settle_price
        {
            get
            {
                return this.settlePrice;
            }
            set
            {
                this.settlePrice = value;
            }
        }

        /// <summary>
        /// Kept independently of settle_qty and settle_price. Setting a quantity of 3 and a price
        /// of 2.50 does not make this 7.50; it stays whatever was last assigned, or null if it was
        /// never set.
        /// </summary>
        public Nullable<decimal> settle_amt
        {
            get
            {
                return this.settleAmt;
            }
            set
            {
                this.settleAmt = value;
            }
        }

        public Nullable<decimal> in_qty
        {
            get
            {
                return this.inQty;
            }
            set
            {
                this.inQty = value;
            }
        }

        public Nullable<decimal> in_amt
        {
            get
            {
                return this.inAmt;
            }
            set
            {
                this.inAmt = value;
            }
        }

        public Nullable<decimal> out_qty
        {
            get
            {
                return this.outQty;
            }
            set
            {
                this.outQty = value;
            }
        }

        public Nullable<decimal> out_amt
        {
            get
            {
                return this.outAmt;
            }
            set
            {
                this.outAmt = value;
            }
        }

        public Nullable<decimal> sale_qty
        {
            get
            {
                return this.saleQty;
            }
            set
            {
                this.saleQty = value;
            }
        }

        public Nullable<decimal> sale_amt
        {
            get
            {
                return this.saleAmt;
            }
            set
            {
                this.saleAmt = value;
            }
        }

        public Nullable<decimal> cost_amt
        {
            get
            {
                return this.costAmt;
            }
            set
            {
                this.costAmt = value;
            }
        }

        /// <summary>
        /// Not derived here from sale_amt and cost_amt; a caller that changes either of those must
        /// also set this value if the row should stay consistent.
        /// </summary>
        public Nullable<decimal> avg_profit_amt
        {
            get
            {
                return this.avgProfitAmt;
            }
            set
            {
                this.avgProfitAmt = value;
            }
        }

        /// <summary>
        /// Stored exactly as given, with no scale attached, so whether it holds a fraction or a
        /// percentage is decided entirely by whoever assigns it.
        /// </summary>
        public Nullable<decimal> avg_rate
        {
            get
            {
                return this.avgRate;
            }
            set
            {
                this.avgRate = value;
            }
        }

        /// <summary>
        /// The mo_ and ro_ pairs follow the same pattern as the in_, out_ and sale_ pairs: a
        /// quantity and an amount held separately, with no link enforced between them.
        /// </summary>
        public Nullable<decimal> mo_qty
        {
            get
            {
                return this.moQty;
            }
            set
            {
                this.moQty = value;
            }
        }

        public Nullable<decimal> mo_amt
        {
            get
            {
                return this.moAmt;
            }
            set
            {
                this.moAmt = value;
            }
        }

        public Nullable<decimal> ro_qty
        {
            get
            {
                return this.roQty;
            }
            set
            {
                this.roQty = value;
            }
        }

        public Nullable<decimal> ro_amt
        {
            get
            {
                return this.roAmt;
            }
            set
            {
                this.roAmt = value;
            }
        }

        /// <summary>
        /// Any string is accepted, including empty or null; no format is checked.
        /// </summary>
        public string trans_no
        {
            get
            {
                return this.transNo;
            }
            set
            {
                this.transNo = value;
            }
        }

        /// <summary>
        /// Free-form string with no fixed set of values here, so code that branches on it must
        /// handle values it does not recognize, as well as null.
        /// </summary>
        public string supcust_sale_way
        {
            get
            {
                return this.supcustSaleWay;
            }
            set
            {
                this.supcustSaleWay = value;
            }
        }

        /// <summary>
        /// Held as a nullable decimal, so fractional values are allowed; nothing here relates it to
        /// unit_no or to any quantity.
        /// </summary>
        public Nullable<decimal> purchase_spec
        {
            get
            {
                return this.purchaseSpec;
            }
            set
            {
                this.purchaseSpec = value;
            }
        }

        public string unit_no
        {
            get
            {
                return this.unitNo;
            }
            set
            {
                this.unitNo = value;
            }
        }

        public string item_size
        {
            get
            {
                return this.itemSize;
            }
            set
            {
                this.itemSize = value;
            }
        }

        public string product_area
        {
            get
            {
                return this.productArea;
            }
            set
            {
                this.productArea = value;
            }
        }

        public Nullable<decimal> purchase_tax
        {
            get
            {
                return this.purchaseTax;
            }
            set
            {
                this.purchaseTax = value;
            }
        }

        /// <summary>
        /// The class does not require dx_settle_qty and dx_unsettle_qty to add up to any other
        /// quantity; each is set on its own and may be null while the other has a value.
        /// </summary>
        public Nullable<decimal> dx_settle_qty
        {
            get
            {
                return this.dxSettleQty;
            }
            set
            {
                this.dxSettleQty = value;
            }
        }

        public Nullable<decimal> dx_unsettle_qty
        {
            get
            {
                return this.dxUnsettleQty;
            }
            set
            {
                this.dxUnsettleQty = value;
            }
        }

        /// <summary>
        /// Held as a string rather than a bool, so there is no fixed set of allowed values in this
        /// class; callers comparing against it must decide how to treat null, empty or unexpected
        /// values.
        /// </summary>
        public string paid_flag
        {
            get
            {
                return this.paidFlag;
            }
            set
            {
                this.paidFlag = value;
            }
        }
    }
}
