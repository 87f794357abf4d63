/*
 * Holds one detail line of a business sheet on top of the fields inherited from
 * BaseBusinessDetailDTO: nullable order, sent and arrived quantities, original, valid and sale
 * prices, BOM and branch codes, a production date and two amounts. MCDetailsDTOComparer lets a
 * HashSet or LINQ Distinct treat two detail lines as the same when their flow_id values are equal.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Equality is decided by flow_id alone, so two lines with different prices or quantities but
    /// the same flow_id count as duplicates.
    /// </summary>
    public class MCDetailsDTOComparer : IEqualityComparer<MCDetailDTO>
    {
        public bool Equals(MCDetailDTO x, MCDetailDTO y)
        {
            // Neither argument is null-checked, so passing a null detail throws a
            // NullReferenceException when flow_id is read.
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(MCDetailDTO obj)
        {
            // The hash comes from the string returned by the object's ToString, not from flow_id.
            return obj.ToString().GetHashCode();
        }
    }

    public class MCDetailDTO : BaseBusinessDetailDTO
    {
        private decimal? _orderQty;
        public virtual decimal? order_qty
        {
            get { return _orderQty; }
            set { _orderQty = value; }
        }
        private decimal? _orgiPrice;
        public virtual decimal? orgi_price
        {
            get { return _orgiPrice; }
            set { _orgiPrice = value; }
        }
        private decimal? _validPrice;
        public virtual decimal? valid_price
        {
            get { return _validPrice; }
            set { _validPrice = value; }
        }
        private decimal? _sendQty;
        public virtual decimal? send_qty
        {
            get { return _sendQty; }
            set { _sendQty = value; }
        }
        private decimal? _salePrice;
        public virtual decimal? sale_price
        {
            get { return _salePrice; }
            set { _salePrice = value; }
        }
        private decimal? _comeNum;
        public virtual decimal? come_num
        {
            get { return _comeNum; }
            set { _comeNum = value; }
        }
        private string _bomNo;
        public virtual string bom_no
        {
            get { return _bomNo; }
            set { _bomNo = value; }
        }
        private string _branchNo;
        public virtual string branch_no
        {
            get { return _branchNo; }
            set { _branchNo = value; }
        }
        private DateTime? _produceDate;
        public virtual DateTime? produce_date
        {
            get { return _produceDate; }
            set { _produceDate = value; }
        }
        /// <summary>
        /// 未含税金额
        /// </summary>
        private decimal? _notTaxAmt;
        /// <summary>
        /// Unlike the properties above, not_tax_amt and sale_total are not virtual, so a derived
        /// class cannot override them.
        /// </summary>
        public decimal? not_tax_amt
        {
            get { return _notTaxAmt; }
            set { _notTaxAmt = value; }
        }

        /// <summary>
        /// 零售金额
        /// </summary>
        private decimal? _saleTotal;
        public decimal? sale_total
        {
            get { return _saleTotal; }
            set { _saleTotal = value; }
        }
    }
}
