/*
 * Lists branch records as DTOs, each joined to the branch named in its apply_branch_no, with
 * optional trade-type filtering and paging, and appends a DY sheet number to the memo of a WeiXin
 * order bill. QueryBranches builds filter expressions, queries them sorted by branch_clsno, counts
 * the matches, then pages. UpdateWeiXinOrderState checks that the bill exists, then runs the SQL
 * text from the overridable UpdateWXOrderSql with two named parameters that text must use.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.GARRITIX;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Data.Common;
using System.Transactions;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService

    {
        public List<BranchDTO> QueryBranches(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var whereExps = CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            // paramType is read with ToObject<string>, so the stored value must be a Json.NET
            // token; a plain string fails at runtime.
            string paramType = queryParams.ContainsKey("paramType") ? ((dynamic)queryParams["paramType"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(paramType))
            {
                // This is a substring test on the parameter, so paramType "12" matches trade_type
                // "1", "2" and "12".
                whereExps.Add(e => paramType.Contains(e.trade_type));
                var isHeadOfficeSupply = _sysSetSrv.GetSystemValByVarId("hbranch_for_goods", "0", true) == "1";
                // The logged-in branch is left out only when filtering by type, outside area mode,
                // and when hbranch_for_goods is not "1".
                if (!isArea && !isHeadOfficeSupply)
                {
                    whereExps.Add(e => e.branch_no != loginBranchNo);
                }
            }
            var left = Repository.Query<t_bd_branch_info, string>(whereExps, e => e.branch_clsno, true);
            // Rows with a null or empty branch_no are dropped from the join side so they never
            // match.
            var right = Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // GroupJoin with DefaultIfEmpty is a left outer join, so a branch with no matching
            // apply branch still appears, with null apply fields.
            var leftAfter = left.GroupJoin(right, t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t, left1 }).SelectMany(joined => joined.left1.DefaultIfEmpty(), (l1, l10) => new BranchDTO()
            {
                id = l1.t.branch_no,
                name = l1.t.branch_name,
                man = l1.t.branch_man,
                tel = l1.t.branch_tel,
                apply_branch_no = l10.branch_no,
                apply_branch_name = l10.branch_name
            }
            );
            // The count is taken before paging, so total is the full match count.
            total = leftAfter.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {   //排序分页
                // pageIndex is 1-based: page 3 of size 20 skips 40 rows and takes 20. This
                // ordering by id replaces the branch_clsno order.
                leftAfter = leftAfter.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return leftAfter.ToList();
        }
        #region 微信订单

        public bool UpdateWeiXinOrderState(string wx_sheet_no,string dy_sheet_no)
        {
            var wx_sheet_no_ = wx_sheet_no;
            if (string.IsNullOrEmpty(wx_sheet_no_))
            {
                return false;
            }

            var query = from s in Repository.t_order_bill_weixin where s.sheet_no == wx_sheet_no_ select s;
            var wx_order_status = (from t in query select t).ToList();
            // No matching bill returns false without running the update.
            if (!(wx_order_status.Count > 0))
            {
                return false;
            }
            try
            {
                string sql = UpdateWXOrderSql(wx_sheet_no, dy_sheet_no);
                // A null dy_sheet_no is sent as an empty string, so nothing is appended; any SQL
                // error is caught and reported as false.
                Repository.Database.ExecuteSqlCommand(sql,
                    new SqlParameter("@dy_sheet_no", (object)dy_sheet_no ?? ""),
                    new SqlParameter("@wx_sheet_no", wx_sheet_no));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        protected virtual string UpdateWXOrderSql(string wx_sheet_no, string dy_sheet_no)
        {
            StringBuilder sb = new StringBuilder();
            // The new number is appended to the existing memo rather than replacing it.
            sb.Append(@"
				UPDATE t_order_bill_weixin SET memo=memo+@dy_sheet_no WHERE  sheet_no=  @wx_sheet_no ");
            return sb.ToString();
        }
        #endregion
    }
}
