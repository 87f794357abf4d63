/*
 * Holds one detail row of an order, with quantities, prices, formula, store, production date and
 * untaxed amount, plus an equality comparer for these rows. The comparer treats two rows as equal
 * when their flow_id values match, and it builds hashes from each object's string form. Both types
 * only carry data and compute nothing from their fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIDetailsDTOComparer : IEqualityComparer<MIDetailDTO>
    {
        /// <summary>
        /// Equality rests on flow_id alone and ignores every other field, so two rows with the same
        /// flow_id but different order_qty or sale_price compare equal.
        /// </summary>
        public bool Equals(MIDetailDTO x, MIDetailDTO y)
        {
            return x.flow_id
            == y.flow_id;
        }
        /// <summary>
        /// The hash comes from obj.ToString(), not from the flow_id field that Equals compares.
        /// </summary>
        public int GetHashCode(MIDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
    public class MIDetailDTO : BaseBusinessDetailDTO
    {

        /// <summary>
        /// Each property below wraps a private nullable field with no checks, so null stands for a
        /// value never set and any value, negative included, is stored as given; virtual lets a
        /// derived type override the accessors.
        /// </summary>
        private decimal? _order_qty;
        /// <summary>
        /// 数量
        /// </summary>
        public virtual decimal? order_qty
        {
            get { return _order_qty; }
            set { _order_qty = value; }
        }

        private decimal? _orgi_price;
        /// <summary>
        /// 原始价格
        /// </summary>
        public virtual decimal? orgi_price
        {
            get { return _orgi_price; }
            set { _orgi_price = value; }
        }

        private decimal? _valid_price;
        /// <summary>
        /// 有税价款
        /// </summary>
        public virtual decimal? valid_price
        {
            get { return _valid_price; }
            set { _valid_price = value; }
        }

        private decimal? _send_qty;
        /// <summary>
        /// 已发数量
        /// </summary>
        public virtual decimal? send_qty
        {
            get { return _send_qty; }
            set { _send_qty = value; }
        }

        private decimal? _sale_price;
        /// <summary>
        /// 销售价
        /// </summary>
        public virtual decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }

        private decimal? _come_num;
        /// <summary>
        /// 来货数量
        /// </summary>
        public virtual decimal? come_num
        {
            get { return _come_num; }
            set { _come_num = value; }
        }

        private string _bom_no;
        /// <summary>
        /// 配方
        /// </summary>
        public virtual string bom_no
        {
            get { return _bom_no; }
            set { _bom_no = value; }
        }

        private string _branch_no;
        /// <summary>
        /// 门店
        /// </summary>
        public virtual string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        private DateTime? _produce_date;
        /// <summary>
        /// 生产日期
        /// </summary>
        public virtual DateTime? produce_date
        {
            get { return _produce_date; }
            set { _produce_date = value; }
        }

        /// <summary>
        /// 不含税总金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// sale_total is a plain nullable auto-property; nothing here derives it from sale_price
        /// and order_qty, so whoever fills the row must set it.
        /// </summary>
        public decimal? sale_total { get; set; }


    }
}
