/*
 * Supplies query pieces for two target-versus-actual reports keyed by code_id and year_month, one
 * monthly and one yearly. Each service turns the incoming filter dictionary into SQL parameters
 * and adds a parameter only when its key is present with non-blank text. Both services name
 * code_id as the default sort, and the monthly service also gives the sum columns for its totals
 * row.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptCLSTargetAtCLSMonthDTO : BaseReportDTO
    {
        private string _year_month;


        private string _code_id;


        private string _codeName;


        /// <summary>
        /// Target and actual amounts are nullable decimals, so a row can carry null instead of zero
        /// when either side has no value.
        /// </summary>
        private decimal? _targetamt;


        private decimal? _monthamt;


        /// <summary>
        /// The monthly ratio is held as text, not as a number.
        /// </summary>
        private string _monthper;



    }

    public partial class RptCLSTargetAtCLSMonthAppService
    {

        protected override string GetSumSqlString()
        {
            // Only the two amount columns are totalled; the text ratio column has no sum.
            return "sum(targetamt) as targetamt , sum(monthamt) as monthamt ";
        }


        protected override string GetDefaultSort()
        {


            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions , DateTime? time)
        {



            List<SqlParameter> LStSqlPas = new List<SqlParameter>();




            // The item_clsno filter is sent under the name @code_id, trimmed but otherwise as
            // typed, with no wildcard added.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                LStSqlPas.Add(new SqlParameter("@code_id", conditions["item_clsno"].ToObject<string>().Trim()));
            }







            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                // year_month is passed through as trimmed text, with no date parsing.
                LStSqlPas.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }






            return LStSqlPas;
        }
    }

    public partial class RptCLSTargetAtCLSYearDTO : BaseReportDTO
    {
        private string _year_month;


        private string _code_id;


        private string _codeName;


        private decimal? _targetamt;


        private decimal? _yearamt;
        

        private string _yearper;
        
    }
    public partial class RptCLSTargetAtCLSYearAppService
    {


        protected override string GetDefaultSort()
        {


            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {







            List<SqlParameter> LStSqlPas = new List<SqlParameter>();



            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The yearly report appends % to the class code, so 01 is sent as 01%, a prefix
                // pattern, unlike the monthly report.
                LStSqlPas.Add(new SqlParameter("@code_id", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                // As in the monthly report, year_month goes through as trimmed text.
                LStSqlPas.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }







            return LStSqlPas;
        }
    }
}
