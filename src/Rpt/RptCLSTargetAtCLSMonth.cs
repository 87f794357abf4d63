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
    /// <summary>
    /// Row of the monthly target report: one department's target for the month, its sales so far
    /// and the achievement rate.
    /// </summary>
    public class RptCLSTargetAtCLSMonthDTO : BaseReportDTO
    {
        private string _year_month;

        /// <summary>
        /// 月份
        /// </summary>
        public string year_month
        {
            get { return _year_month; }
            set { _year_month = value; }
        }

        private string _code_id;

        /// <summary>
        /// 部門
        /// </summary>
        public string code_id
        {
            get { return _code_id; }
            set { _code_id = value; }
        }

        private string _codeName;

        /// <summary>
        /// 部門
        /// </summary>
        public string codeName 
        {
            get { return _codeName; }
            set { _codeName = value; }
        }

        private decimal? _targetamt;

        /// <summary>
        /// 部門當月目標金額
        /// </summary>
        public decimal? targetamt
        {
            get { return _targetamt; }
            set { _targetamt = value; }
        }

        private decimal? _monthamt;

        /// <summary>
        /// 部門當月累計銷售
        /// </summary>
        public decimal? monthamt
        {
            get { return _monthamt; }
            set { _monthamt = value; }
        }

        /// <summary>
        /// The achievement rate is carried as text, so its format is set wherever the row is
        /// filled, not here.
        /// </summary>
        private string _monthper;

        /// <summary>
        /// 月銷售達成率
        /// </summary>
        public string monthper 
        {
            get { return _monthper; }
            set { _monthper = value; }
        }


    }

    /// <summary>
    /// Builds the parameters for the monthly department target report; the query text comes from
    /// the base report service.
    /// </summary>
    public class RptCLSTargetAtCLSMonthAppService : BaseReportAppService<RptCLSTargetAtCLSMonthDTO>
    {

        protected override string GetSumSqlString()
        {
            // Only the amount columns are summed for the totals row; the rate is text and cannot
            // be added.
            return "sum(targetamt) as targetamt , sum(monthamt) as monthamt ";
        }


        protected override string GetDefaultSort()
        {


            return "code_id";
        }

        /// <summary>
        /// A filter that is missing or blank after trimming adds no parameter, so the list can be
        /// empty when the user sets nothing.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions , DateTime? time)
        {



            List<SqlParameter> LStSqlPas = new List<SqlParameter>();




            // The department filter arrives as item_clsno and is passed as @code_id with an exact
            // value, unlike the yearly report, which adds a trailing %.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                LStSqlPas.Add(new SqlParameter("@code_id", conditions["item_clsno"].ToObject<string>().Trim()));
            }







            // year_month is passed through trimmed, with no check of its format.
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                LStSqlPas.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }






            return LStSqlPas;
        }
    }

    /// <summary>
    /// Row of the yearly target report; year_month holds the year, per its summary.
    /// </summary>
    public class RptCLSTargetAtCLSYearDTO : BaseReportDTO
    {
        private string _year_month;

        /// <summary>
        /// 年份
        /// </summary>
        public string year_month
        {
            get { return _year_month; }
            set { _year_month = value; }
        }

        private string _code_id;

        /// <summary>
        /// 部門
        /// </summary>
        public string code_id
        {
            get { return _code_id; }
            set { _code_id = value; }
        }

        private string _codeName;

        /// <summary>
        /// 部門名稱
        /// </summary>
        public string codeName
        {
            get { return _codeName; }
            set { _codeName = value; }
        }

        private decimal? _targetamt;

        /// <summary>
        /// 部門年度目標金額
        /// </summary>
        public decimal? targetamt
        {
            get { return _targetamt; }
            set { _targetamt = value; }
        }

        private decimal? _yearamt;
        
        /// <summary>
        /// 部門本年累計銷售
        /// </summary>
        public decimal? yearamt
        {
            get { return _yearamt; }
            set { _yearamt = value; }
        }

        private string _yearper;
        
        /// <summary>
        /// 年度銷售達成率
        /// </summary>
        public string yearper
        {
            get { return _yearper; }
            set { _yearper = value; }
        }
    }
    /// <summary>
    /// Same as the monthly service, but it sums yearamt instead of monthamt.
    /// </summary>
    public class RptCLSTargetAtCLSYearAppService : BaseReportAppService<RptCLSTargetAtCLSYearDTO>
    {
        protected override string GetSumSqlString()
        {
            return " sum(targetamt) as targetamt,sum(yearamt) as yearamt";
        }


        protected override string GetDefaultSort()
        {


            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {







            List<SqlParameter> LStSqlPas = new List<SqlParameter>();



            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The trailing % makes @code_id a prefix pattern, so "12" yields "12%" and matches
                // every department code starting with 12.
                LStSqlPas.Add(new SqlParameter("@code_id", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                LStSqlPas.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }







            return LStSqlPas;
        }
    }
}
