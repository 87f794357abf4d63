/*
 * Carries one row of the monthly branch target report: the month, branch code and name, sales
 * target and actual, profit target and actual, and the two completion rates. Each property is a
 * plain get/set over a private backing field.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchTargetBranchMonthDTO : BaseReportDTO
    {
        private string year_monthField;

        private string code_idField;

        private string codeNameField;

        /// <summary>
        /// Amounts are nullable decimals. The actual figures pass through isnull in the query, so
        /// they arrive as 0.00 for a month with no data, while the targets come through as stored.
        /// </summary>
        private decimal? targetamtField;

        private decimal? monthamtField;

        /// <summary>
        /// The two rates are strings because the query returns them as formatted text such as
        /// '75.00%' rather than numbers, so they must be parsed before any arithmetic.
        /// </summary>
        private string monthperField;

        /// <summary>
        /// The backing field names drop the underscore, but it is the property names
        /// targetprofit_amt and profit_amt that match the query's column aliases.
        /// </summary>
        private decimal? targetprofitamtField;

        private decimal? profitamtField;

        private string profitamtperField;

        public string year_month
        {
            get
            {
                return this.year_monthField;
            }
            set
            {
                this.year_monthField = value;
            }
        }

        public string code_id
        {
            get
            {
                return this.code_idField;
            }
            set
            {
                this.code_idField = value;
            }
        }

        public string codeName
        {
            get
            {
                return this.codeNameField;
            }
            set
            {
                this.codeNameField = value;
            }
        }

        public decimal? targetamt
        {
            get
            {
                return this.targetamtField;
            }
            set
            {
                this.targetamtField = value;
            }
        }

        public decimal? monthamt
        {
            get
            {
                return this.monthamtField;
            }
            set
            {
                this.monthamtField = value;
            }
        }

        public string monthper
        {
            get
            {
                return this.monthperField;
            }
            set
            {
                this.monthperField = value;
            }
        }

        public decimal? targetprofit_amt
        {
            get
            {
                return this.targetprofitamtField;
            }
            set
            {
                this.targetprofitamtField = value;
            }
        }

        public decimal? profit_amt
        {
            get
            {
                return this.profitamtField;
            }
            set
            {
                this.profitamtField = value;
            }
        }

        public string profit_amtper
        {
            get
            {
                return this.profitamtperField;
            }
            set
            {
                this.profitamtperField = value;
            }
        }
    }
}
