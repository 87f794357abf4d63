/*
 * Holds one detail line of a LliaoOut document on top of BaseBusinessDetailDTO, with the same
 * members as LliaoBackDetailDTO: nullable quantities, prices and amounts, bom_no, branch_no and
 * produce_date.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoOutDetailDTO:BaseBusinessDetailDTO
    {
        /// <summary>
        /// Nullable decimals leave an unset quantity or price as null rather than zero, so sums
        /// over these lines must handle null.
        /// </summary>
        public virtual decimal? order_qty
        {
            set;
            get;
        }

        public virtual decimal? orgi_price
        {
            set;
            get;
        }

        public virtual decimal? valid_price
        {
            set;
            get;
        }

        public virtual decimal? send_qty
        {
            set;
            get;
        }


        public virtual decimal? sale_price
        {
            set;
            get;
        }

        public virtual decimal? come_num
        {
            set;
            get;
        }

        public virtual string bom_no
        {
            get;
            set;
        }

        public virtual string branch_no
        {
            set;
            get;
        }

        public virtual DateTime? produce_date
        {
            get;
            set;
        }


        /// <summary>
        /// not_tax_amt and sale_total are non-virtual, unlike the members above.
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
