/*
 * Two report services for a new-member evaluation report, one grouped by branch and one by
 * salesman, both run the stored procedure pr_vip_new_judge and read the global temporary table
 * ##RptVipNewEvaluationAnalysis into RptVipNewEvaluationAnalysisDTO rows. Their GetSPParams bodies
 * are identical except for the fixed @main_id value, 1 for the branch service and 2 for the
 * salesman service, so a change to how conditions are read must be made in both. GetSPSqlString
 * names eight parameters, and GetSPParams binds NULL for any that no condition supplied. Both sort
 * by branch_no and return no sum expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipNewEvaluationAnalysisForBranchAppService : BaseReportAppService<RptVipNewEvaluationAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo,bool isAreaLogin,string currentAreaNo)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            // A beginDate that is absent, empty or only whitespace skips this block, and the
            // default loop below then sends @q_begdate as NULL.
            if (conditions.ContainsKey("beginDate")&& !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempValue = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback for non-blank text that still converts to a null DateTime?; the range
                // then starts at the earliest date the code allows.
                DateTime start = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempValue.HasValue)
                    start = tempValue.Value;
                spParams.Add(new SqlParameter("@q_begdate", start));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempValue = conditions["endDate"].ToObject<DateTime?>();
                // Matching fallback for the upper bound when the non-blank text converts to null.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempValue.HasValue)
                {
                    // When the chosen end day is today or later and a time was passed in, that
                    // exact moment ends the range. Otherwise the day is stretched to its last
                    // second, so an end day D is sent as D 23:59:59 and sales from anywhere on D
                    // still match.
                    if (tempValue.Value >= DateTime.Now.Date && time.HasValue)
                        end = time.Value;
                    else
                        end = tempValue.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                spParams.Add(new SqlParameter("@q_enddate", end));
            }
            // Age bounds are sent as trimmed strings. A key that is present but blank is sent as
            // an empty string, not NULL, unlike the date conditions.
            if (conditions.ContainsKey("sectionBegin"))
            {
                spParams.Add(new SqlParameter("@baby_age", conditions["sectionBegin"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sectionEnd"))
            {
                spParams.Add(new SqlParameter("@baby_endage", conditions["sectionEnd"].ToObject<string>().Trim()));
            }
            // The trailing % makes the branch number a prefix pattern. For example "01" is sent as
            // "01%", and an empty value becomes "%".
            if (conditions.ContainsKey("branchNo"))
            {
                spParams.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim()+"%"));
            }
            // Same prefix rule for the salesman id: "S1" is sent as "S1%".
            if (conditions.ContainsKey("saleId"))
            {
                spParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim()+"%"));
            }
            // The temp table name is passed exactly as received, without trimming.
            if (conditions.ContainsKey("tempTable"))
            {
                spParams.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));
            }
            // Binds NULL for each of the seven condition parameters not added above. The exec text
            // references every one of them, and SQL Server rejects a batch that uses an undeclared
            // variable.
            foreach (string name in new[] { "@q_begdate", "@q_enddate", "@branch_no", "@sale_id", "@baby_age", "@baby_endage", "@temp_table" })
                if (!spParams.Any(p => p.ParameterName == name))
                    spParams.Add(new SqlParameter(name, DBNull.Value));
            // Added after the loop and with no condition, which is why @main_id is not in the
            // default list.
            spParams.Add(new SqlParameter("@main_id", "1"));//门店评估表
            return spParams;
        }
        protected override string GetSPSqlString()
        {
            // The batch refers to all eight parameters. GetSPParams sends NULL for any of them
            // whose condition is missing or blank.
            return "exec pr_vip_new_judge @q_begdate=@q_begdate, @q_enddate=@q_enddate, @branch_no=@branch_no, @sale_id=@sale_id, @baby_age=@baby_age, @baby_endage=@baby_endage, @main_id=@main_id,@temp_table=@temp_table;";
        }

        /// <summary>
        /// Reads the global temp table with no WHERE clause. Its seventeen columns match the DTO
        /// properties name for name, which is how rows map onto RptVipNewEvaluationAnalysisDTO.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            return @"select 
                        branch_no,
                        branch_name,
                        section_id,
                        section_name,
                        vip_num,
                        one90,
                        two90, 
                        three90,
                        one30,
                        two30,
                        three30,
                        one3060,
                        two3060,
                        three3060,
                        one3090,
                        two3090,
                        three3090
                    from ##RptVipNewEvaluationAnalysis";
        }
        /// <summary>
        /// Empty here, where the overview report supplies SUM columns in this method.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Rows are ordered by branch number when no other sort is requested.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }
    }

 
    /// <summary>
    /// Salesman variant. It reads the same temp table and columns as the branch variant, and it
    /// also sorts by branch_no.
    /// </summary>
    public class RptVipNewEvaluationAnalysisForSalemanAppService : BaseReportAppService<RptVipNewEvaluationAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempValue = conditions["beginDate"].ToObject<DateTime?>();
                DateTime start = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempValue.HasValue)
                    start = tempValue.Value;
                spParams.Add(new SqlParameter("@q_begdate", start));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempValue = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempValue.HasValue)
                {
                    // Same end-date rule as the branch service. An end day of today or later with
                    // a supplied time uses that time; any other day runs to 23:59:59.
                    if (tempValue.Value >= DateTime.Now.Date && time.HasValue)
                        end = time.Value;
                    else
                        end = tempValue.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                spParams.Add(new SqlParameter("@q_enddate", end));
            }
            if (conditions.ContainsKey("sectionBegin"))
            {
                spParams.Add(new SqlParameter("@baby_age", conditions["sectionBegin"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sectionEnd"))
            {
                spParams.Add(new SqlParameter("@baby_endage", conditions["sectionEnd"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branchNo"))
            {
                // Prefix pattern, as in the branch service; an empty value matches every branch.
                spParams.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId"))
            {
                spParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("tempTable"))
            {
                spParams.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));
            }
            // Ensures every name in the exec text is bound, sending NULL for conditions that were
            // not given.
            foreach (string name in new[] { "@q_begdate", "@q_enddate", "@branch_no", "@sale_id", "@baby_age", "@baby_endage", "@temp_table" })
                if (!spParams.Any(p => p.ParameterName == name))
                    spParams.Add(new SqlParameter(name, DBNull.Value));
            spParams.Add(new SqlParameter("@main_id", "2"));//营业员评估表
            return spParams;
        }
        protected override string GetSPSqlString()
        {
            return "exec pr_vip_new_judge @q_begdate=@q_begdate, @q_enddate=@q_enddate, @branch_no=@branch_no, @sale_id=@sale_id, @baby_age=@baby_age, @baby_endage=@baby_endage, @main_id=@main_id,@temp_table=@temp_table;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return @"select 
                        branch_no,
                        branch_name,
                        section_id,
                        section_name,
                        vip_num,
                        one90,
                        two90, 
                        three90,
                        one30,
                        two30,
                        three30,
                        one3060,
                        two3060,
                        three3060,
                        one3090,
                        two3090,
                        three3090
                    from ##RptVipNewEvaluationAnalysis";
        }
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }
    }

    /// <summary>
    /// Row shape shared by both evaluation services: branch and section identity, a member count,
    /// and twelve integer counters. The counter names cross one, two and three with the suffixes
    /// 90, 30, 3060 and 3090. Numeric fields start at 0 and strings at null until set.
    /// </summary>
    public class RptVipNewEvaluationAnalysisDTO : BaseReportDTO
    {
        private string _branch_noField;
        private string _branch_nameField;
        private string _section_idfield;
        private string _section_namefield;
        private int _vip_num;
        private int _one90;
        private int _two90;
        private int _three90;
        private int _one30;
        private int _two30;
        private int _three30;
        private int _one3060;
        private int _two3060;
        private int _three3060;
        private int _one3090;
        private int _two3090;
        private int _three3090;

        public string branch_no
        {
            get { return _branch_noField; }
            set { _branch_noField = value; }
        }
        public string branch_name
        {
            get { return _branch_nameField; }
            set { _branch_nameField = value; }
        }
        public string section_id
        {
            get { return _section_idfield; }
            set { _section_idfield = value; }
        }

        public string section_name
        {
            get { return _section_namefield; }
            set { _section_namefield = value; }
        }
        public int vip_num
        {
            get { return _vip_num; }
            set { _vip_num = value; }
        }
        public int one90
        {
            get { return _one90; }
            set { _one90 = value; }
        }
        public int two90
        {
            get { return _two90; }
            set { _two90 = value; }
        }
        public int three90
        {
            get { return _three90; }
            set { _three90 = value; }
        }
        public int one30
        {
            get { return _one30; }
            set { _one30 = value; }
        }
        public int two30
        {
            get { return _two30; }
            set { _two30 = value; }
        }
        public int three30
        {
            get { return _three30; }
            set { _three30 = value; }
        }
        public int one3060
        {
            get { return _one3060; }
            set { _one3060 = value; }
        }
        public int two3060
        {
            get { return _two3060; }
            set { _two3060 = value; }
        }
        public int three3060
        {
            get { return _three3060; }
            set { _three3060 = value; }
        }
        public int one3090
        {
            get { return _one3090; }
            set { _one3090 = value; }
        }
        public int two3090
        {
            get { return _two3090; }
            set { _two3090 = value; }
        }
        public int three3090
        {
            get { return _three3090; }
            set { _three3090 = value; }
        }
    }
}
