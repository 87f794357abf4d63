/*
 * Holds one detail line of a LliaoBack document on top of BaseBusinessDetailDTO: quantities,
 * prices, amounts, bom_no, branch_no and produce_date, each a plain auto-property with no logic
 * between them.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoBackDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// Every numeric member is decimal?, so an unset quantity or price reads as null rather
        /// than zero, and callers doing sums must handle null first.
        /// </summary>
        public virtual decimal? order_qty
        {
            set;
            get;
        }

        public virtual decimal? orgi_price
        {
            get;
            set;
        }

        public virtual decimal? valid_price
        {
            get;
            set;
        }

        public virtual decimal? send_qty
        {
            get;
            set;
        }


        public virtual decimal? sale_price
        {
            get;
            set;
        }

        public virtual decimal? come_num
        {
            get;
            set;
        }

        public virtual string bom_no
        {
            get;
            set;
        }

        public virtual string branch_no
        {
            get;
            set;
        }

        public virtual DateTime? produce_date
        {
            get;
            set;
        }


        /// <summary>
        /// Unlike the members above, not_tax_amt and sale_total are not virtual, so a subclass or
        /// proxy cannot override them.
        /// </summary>
        public decimal? not_tax_amt
        {
            set;
            get;
        }


        public decimal? sale_total
        {
            set;
            get;
        }
    }
}
