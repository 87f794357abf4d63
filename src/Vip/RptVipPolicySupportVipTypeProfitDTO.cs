/*
 * Holds one row of values as five public properties, each a plain get/set over its own private
 * field, with no validation or computation, on top of whatever BaseReportDTO supplies.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPolicySupportVipTypeProfitDTO : BaseReportDTO
    {
        private string _card_type;
        private int _count;
        /// <summary>
        /// These two amounts are nullable, so an unset amount stays null instead of reading as
        /// zero; count and num are plain ints and default to 0.
        /// </summary>
        private decimal? _total_amt;
        private decimal? _prof_amt;
        private int _num;

        public string card_type
        {
            get { return this._card_type; }
            set { this._card_type = value; }
        }
        public int count
        {
            get { return this._count; }
            set { this._count = value; }
        }

        public decimal? total_amt
        {
            get { return this._total_amt; }
            set { this._total_amt = value; }
        }
        public decimal? prof_amt
        {
            get { return this._prof_amt; }
            set { this._prof_amt = value; }
        }
        public int num
        {
            get { return this._num; }
            set { this._num = value; }
        }
    }
}
