/*
 * Carries one detail line of a business sheet as a serializable DTO, plus a comparer that matches
 * detail lines by flow_id. The DTO adds stock, sale, inbound and balance figures, a check date and
 * a memo to the inherited detail fields. Each property only reads and writes its own backing
 * field, with no validation and no derived values.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class DCDetailsDTOComparer : IEqualityComparer<DCDetailDTO>
    {
        /// <summary>
        /// Two details count as equal whenever their flow_id values match, whatever their other
        /// fields hold; a null x throws NullReferenceException because x is dereferenced before any
        /// check.
        /// </summary>
        public bool Equals(DCDetailDTO x, DCDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        /// <summary>
        /// The hash comes from the text that ToString returns for the object, not from flow_id.
        /// </summary>
        public int GetHashCode(DCDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }

    public class DCDetailDTO : BaseBusinessDetailDTO
    {
        private DateTime? _checkdate;
        /// <summary>
        /// The date is serialized through the project's own converter rather than Json.NET's
        /// default DateTime handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? check_date
        {
            get { return _checkdate; }
            set { _checkdate = value; }
        }

        private string _itembarcode;
        public string item_barcode
        {
            get { return _itembarcode; }
            set { _itembarcode = value; }
        }

        private string _memo;
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        /// <summary>
        /// The quantities and amounts are nullable, so an absent figure stays null instead of
        /// reading as zero.
        /// </summary>
        private decimal? _stockQty;
        public decimal? stock_qty
        {
            get { return _stockQty; }
            set { _stockQty = value; }
        }

        private decimal? _saleTotal;
        public decimal? sale_total
        {
            get { return _saleTotal; }
            set { _saleTotal = value; }
        }

        private decimal? _salePrice;
        public decimal? sale_price
        {
            get { return _salePrice; }
            set { _salePrice = value; }
        }

        private decimal? _inAmt;
        public decimal? in_amt
        {
            get { return _inAmt; }
            set { _inAmt = value; }
        }

        private decimal? _balanceAmt;
        public decimal? balance_amt
        {
            get { return _balanceAmt; }
            set { _balanceAmt = value; }
        }

        private decimal? _inPrice;
        public decimal? in_price
        {
            get { return _inPrice; }
            set { _inPrice = value; }
        }



        /// <summary>
        /// balance_qty is stored as given; nothing here computes it from stock_qty or in_amt.
        /// </summary>
        private decimal? _balanceqty;
        public decimal? balance_qty
        {
            get { return _balanceqty; }
            set { _balanceqty = value; }
        }
    }
}
