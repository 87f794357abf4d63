/*
 * Builds the weighing-scale transfer report: GetSqlString assembles a query over scale transfer
 * records joined with branch, scale and item data, and GetParams supplies the values its @
 * placeholders refer to. Both read the same condition keys with the same non-blank test, so a
 * filter clause and its parameter appear together. Beyond the user's filters, the query is
 * narrowed to the operator's granted branches and, when price data authorization is on, to granted
 * item brands or classes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Scale
{
    public class WeighingScaleInfoService : BaseReportAppService<WeighingScaleInfoDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner joins drop any transfer row whose branch, scale code or item has no matching
            // record.
            var sql = @" select a.id,
			 a.branch_no, 
			 b.branch_name, 
			 a.scale_code, 
             a.item_no, 
             d.item_name, 
             c.ip_addr, 
			 a.down_flag, 
			 d.item_clsno, 
			a.oper_date, 
			a.down_date, 
			a.department_no
			 from t_bd_scale_transfer_flow  as a 
			 inner join t_bd_branch_info as b on a.branch_no = b.branch_no
			 inner join t_bd_scale_info as c on a.scale_code = c.scale_code
			 inner join t_bd_item_info as d on a.item_no = d.item_no ";

            // Collects AND clauses only; they are placed after WHERE 1=1 at the end, so any clause
            // can come first.
            var builder = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // With the exclusive upper bound, which GetParams moves one day later, the range
                // is half-open: a record at exactly the end value is excluded.
                builder.Append(" AND a.oper_date < @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND d.item_clsno LIKE @item_clsno");
            }

            var grantedBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")//非总部
            {
                // Grants compare only the first four characters of branch_no, and an empty grant
                // list adds 1=2, so the query returns no rows.
                if (!string.IsNullOrEmpty(grantedBranches))
                    builder.Append(" AND left(a.branch_no,4) IN(" + grantedBranches + ")");
                else
                    builder.Append(" AND 1=2");
            }

            DataRightType type = DataRightType.商品门店经营分类;
            string value;
            bool priceauthorization = UsePriceDataAuthorization();
            // CheckDataGrant overwrites both type and value, so the initial type assignment does
            // not affect the branches below.
            bool isGranted = CheckDataGrant(currentOperId, out type, out value);
            // When price data authorization is off, no item filter is added. When it is on but the
            // operator has no grant, 1=2 returns no rows.
            if (priceauthorization)
            {
                if (isGranted)
                {
                    if (type == DataRightType.商品门店经营分类)//门店商品经营类
                    {
                        // The brand_one_level_6bit setting defaults to "0". Only "1" selects exact
                        // brand matching; any other value matches the granted codes against a
                        // brand's first two or first one characters.
                        string one = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (one == "1")
                        {
                            builder.AppendFormat(" AND (d.item_brand IN({0})) ", value);
                        }
                        else
                        {
                            builder.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", value);
                        }
                    }
                    else if (type == DataRightType.商品类型)//商品类型
                    {
                        builder.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", value);
                    }
                }
                else
                {
                    builder.Append(" AND 1=2");
                }
            }

            // With no clause collected, the query has no WHERE at all and is limited only by the
            // joins.
            var strWhere = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            sql += strWhere;

            return sql;
        }

        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

        /// <summary>
        /// The parameter names here must match the placeholders in GetSqlString. The date
        /// parameters are always added, even when the query has no date clause.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();
            var beginTime = new DateTime(1900, 01, 01, 00, 00, 00);
            var endTime = new DateTime(9999, 01, 01, 00, 00, 00);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["beginDate"].ToObject<DateTime?>();
                if (value.HasValue)
                    beginTime = value.Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginTime));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["endDate"].ToObject<DateTime?>();
                if (value.HasValue)
                    endTime = value.Value;
                // An end date at midnight of day D becomes midnight of D+1, so the whole of day D
                // is included.
                endTime = endTime.AddDays(1);
            }
            parms.Add(new SqlParameter("@endDate", endTime));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE in GetSqlString a prefix match on branch_no.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }
    }
}
