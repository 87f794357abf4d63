/*
 * Builds a commission report per branch and item class. One grouped SQL query sums signed sale
 * money and person_num per branch and class, then multiplies them by a rate and a per-person price
 * that are passed in as parameters. GetSqlString fills the query's only {0} slot with optional
 * filter fragments, and GetParams binds the parameters those fragments name. A filter added to one
 * method must therefore be added to the other under the same condition. The DTO's property names
 * match the select's column aliases.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchExtractClassAppService : BaseReportAppService<RptBranchExtractClassDTO>
    {
        /// <summary>
        /// Returns the query text with the WHERE fragments chosen from conditions. Each fragment
        /// starts with AND, so any subset of them can follow the fixed 1 = 1, and only parameter
        /// names go into the text. The inner query groups by record_no and person_num, so a
        /// record's person_num is counted once for each item class it has sale rows in. The
        /// operator, branch and area arguments are not used here.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query gives one row per record and class. sell_way A adds sale_money and B
            // subtracts it; any other value gives null, which sum ignores, and isnull turns an
            // empty group into 0. The distinct payflow subquery joins each flow to a record once,
            // so sale_money is not multiplied by duplicate payment rows. Example: A 100 and B 30
            // give 70. A rate of 0.02 then gives 1.4, and 5 persons at price 2 give 10, so
            // all_extract_amt is 11.4.
            const string sqlFormat = @"select branch_no,branch_name,item_clsno,item_clsname,sum(sale_amt) as sale_amt,@extract_rate as extract_rate,sum(sale_amt)*@extract_rate as sale_extract_amt,
sum(person_num) as person_num,@person_price as person_price,sum(person_num)*@person_price as person_extract_amt,sum(sale_amt)*@extract_rate+sum(person_num)*@person_price as all_extract_amt  
from (
select s.record_no,b.branch_no,b.branch_name,cls.item_clsno,cls.item_clsname,isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0) as sale_amt,
s.person_num
--@person_price as person_price,isnull(sum(s.person_num)*@person_price,0) as person_extract_amt,
--(isnull(isnull(sum(sf.sale_money),0)*@extract_rate,0)+isnull(sum(s.person_num)*@person_price,0)) as all_extract_amt 
from t_rm_record_sheet s
left join t_bd_branch_info b on b.branch_no = s.branch_no
left join (select distinct record_no, flow_no from t_rm_payflow) p on p.record_no = s.record_no
left join t_rm_saleflow sf on sf.flow_no = p.flow_no 
left join t_bd_item_info i on i.item_no = sf.item_no
left join t_bd_item_cls cls on cls.item_clsno = i.item_clsno
where 1 = 1 {0}
group by b.branch_no,b.branch_name,cls.item_clsno,cls.item_clsname,s.record_no,s.person_num
) t
group by branch_no,branch_name,item_clsno,item_clsname ";

            StringBuilder conditionContent = new StringBuilder();
            // A key counts as set only when it is present and non-blank after trimming. GetParams
            // uses the same test, so each fragment and its parameter appear together.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionContent.Append(" AND b.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The filter is on a left-joined column, so sale rows with no matching item are
                // dropped whenever an item class is given.
                conditionContent.Append(" AND i.item_clsno like @item_clsno ");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds apply to s.recept_date and are inclusive.
                conditionContent.Append(" AND s.recept_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionContent.Append(" AND s.recept_date <= @endDate");
            }
            string sqlString = string.Format(sqlFormat, conditionContent);
            return sqlString;
        }

        /// <summary>
        /// Aggregate list for the totals row. The rate and price columns are left out.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(person_num) AS person_num,SUM(sale_extract_amt) AS sale_extract_amt,SUM(person_extract_amt) AS person_extract_amt,SUM(sale_amt) AS sale_amt,SUM(all_extract_amt) AS all_extract_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            ret.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // If the end date is today or later and time is given, the range stops at that
                    // moment. Any other end date is stretched to 23:59:59 of its day. When time is
                    // null, today also gets 23:59:59.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            ret.Add(new SqlParameter("@endDate", endDate));   
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes LIKE a prefix match: an input of 01 matches 01, 010 and 0123.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // @extract_rate and @person_price are always added because the select list uses them
            // whatever the filters. When they are absent, the parameter is created with a type
            // and a database null value.
            if (conditions.ContainsKey("extract_rate") && !string.IsNullOrEmpty(conditions["extract_rate"].ToObject<string>().Trim()))
            {
                // The value multiplies the sums in the select. In the else branch the parameter is
                // null, so sale_extract_amt and all_extract_amt come out null as well.
                ret.Add(new SqlParameter("@extract_rate", conditions["extract_rate"].ToObject<decimal>()));
            }
            else
            {
                ret.Add(new SqlParameter("@extract_rate", SqlDbType.BigInt) { Value = DBNull.Value });
            }
            if (conditions.ContainsKey("person_price") && !string.IsNullOrEmpty(conditions["person_price"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@person_price", conditions["person_price"].ToObject<decimal>()));
            }
            else {
                ret.Add(new SqlParameter("@person_price", SqlDbType.BigInt) { Value = DBNull.Value });
            }
            return ret;
        }
    }
    /// <summary>
    /// One report row. Amounts are nullable decimals, while person_num is a non-nullable int.
    /// </summary>
    public class RptBranchExtractClassDTO : BaseReportDTO
    {
        private string _branch_no;

        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        private string _branch_name;

        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }
        private string _item_clsno;

        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }
        private string _item_clsname;

        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }
        private decimal? _sale_amt;

        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }
        private decimal? _sale_extract_amt;

        public decimal? sale_extract_amt
        {
            get { return _sale_extract_amt; }
            set { _sale_extract_amt = value; }
        }
        private int _person_num;

        public int person_num
        {
            get { return _person_num; }
            set { _person_num = value; }
        }
        private decimal? _person_price;

        public decimal? person_price
        {
            get { return _person_price; }
            set { _person_price = value; }
        }
        private decimal? _person_extract_amt;

        public decimal? person_extract_amt
        {
            get { return _person_extract_amt; }
            set { _person_extract_amt = value; }
        }
        private decimal? _all_extract_amt;

        public decimal? all_extract_amt
        {
            get { return _all_extract_amt; }
            set { _all_extract_amt = value; }
        }
        private decimal? _extract_rate;

        public decimal? extract_rate
        {
            get { return _extract_rate; }
            set { _extract_rate = value; }
        }
    }
}
