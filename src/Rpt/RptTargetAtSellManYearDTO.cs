/*
 * Holds one row of a yearly salesman target report, with the same fields as the monthly row except
 * that yearper takes the place of monthper.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Core;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetAtSellManYearDTO : BaseReportDTO
    {

        public string year_month
        {
            get;
            set;
        }
        public string code_id
        {
            get;
            set;
        }
        public string codeName
        {
            get;
            set;
        }
        public decimal? targetamt
        {
            get;
            set;
        }
        public decimal? yearamt
        {
            get;
            set;
        }
        /// <summary>
        /// Like the other numeric fields, the ratio is nullable and stays null when no value is
        /// supplied.
        /// </summary>
        public decimal? yearper
        {
            get;
            set;
        }

        public string branch_no
        {
            get;
            set;
        }


        public string branch_name
        {
            get;
            set;
        }
    }
}
