/*
 * Looks up internal-debt and branch data for delivery orders, as part of the DOAppService partial
 * class. GetInternalPayFlowInfoDTO runs one raw SQL batch for a branch's unsettled internal
 * balance, its limit minus that balance, and the balance left on the branch's previous DO sheet.
 * GetInternalPayBranch reads the branch record joined to its apply branch through LINQ.
 * GetSpecPriceForReferenceInfo fills a special sale price from a scalar SQL function. Each method
 * cuts the branch number to its first four characters before querying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Transactions;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Common;
using Gma.QrCodeNet.Encoding.Web;
using Gma.QrCodeNet.Encoding;
using System.Drawing;
using EVMETOR.ESHOP5.AutoMapper;

namespace EVMETOR.ESHOP5.Application.GARRITIX {
	/// <summary>
	/// 配送单业务逻辑类。
	/// </summary>
	public partial class DOAppService  {
        /// <summary>
        /// 获取来往欠款Model
        /// </summary>
        /// <returns></returns>
        public InternalPayDTO GetInternalPayFlowInfoDTO(string branch_no,string sheet_no,ref string message)
        {
            InternalPayDTO anw;
            try
            {
                // Keeps the first four characters, so "000123" becomes "0001"; an empty value
                // stays empty, and a shorter non-empty one makes Substring throw, which the catch
                // below turns into a null result.
                branch_no = branch_no.Length > 0 ? branch_no.Substring(0, 4) : branch_no;
                //来往欠款
                InternalPayDTO internalpayDTO = new InternalPayDTO();
                StringBuilder sbSql = new StringBuilder();
                // The base CTE sums should_amt minus already_amt, with nulls as 0, over unsettled
                // flow rows for the branch. The do CTE takes the given sheet's work_date, or the
                // current date when the sheet is missing. The sn CTE finds the latest DO sheet for
                // the branch before that date. The ys CTE sums what is still open on that sheet's
                // voucher. Left joins from t_bd_branch_info keep a row for a branch with no flows,
                // with zeros. For example, pi_limited 5000 and fm_amt 1200 give ys_amt 3800.
                sbSql.Append(
                        @"
                    ;with base as
                    (
                        SELECT
                            isnull(sum((CASE WHEN (should_amt IS NULL) THEN cast(0 as decimal(18)) ELSE should_amt END) -
                            (CASE WHEN (already_amt IS NULL) THEN cast(0 as decimal(18)) ELSE already_amt END)),0) as ys_amt,
                            supcust_no
                        FROM t_fm_internal_flow as f with (nolock)
                        WHERE 1=1
                            AND f.should_amt<>f.already_amt
                            and f.supcust_no like @branch_no
                        group by supcust_no
                    ),
                    do as
                    (
                        select top 1 isnull(max(work_date),getdate()) as work_date
                        from t_im_sheet_master
                        where sheet_no = @sheet_no
                        order by work_date desc
                    ),
                    sn as
                    (
                        select top 1 sheet_no
                        from t_im_sheet_master as sm
                        where sm.work_date < ( select work_date from do )
                        and trans_no = 'DO' and d_branch_no=@branch_no
                        order by work_date desc
                    ),
                    ys as (
                        select isnull(sum((CASE WHEN (should_amt IS NULL) THEN cast(0 as decimal(18)) ELSE should_amt END) -
                        (CASE WHEN (already_amt IS NULL) THEN cast(0 as decimal(18)) ELSE already_amt END)),0) as last_amt,
                        f.supcust_no, f.voucher_no as sheet_no
                        from t_fm_internal_flow as f where f.voucher_no = (select top 1 sheet_no from sn)
                        group by f.supcust_no, f.voucher_no
                    )
                    select
                        isnull(ys.last_amt,0) as last_amt,
                        isnull(pi_limited,0) as pi_limited,
                        isnull(f.ys_amt,0) as fm_amt,
                        (isnull(pi_limited,0) - isnull(f.ys_amt,0)) as ys_amt,
                        isnull(f.supcust_no,'') as branch_no, isnull(ys.sheet_no,'') as sheet_no,
                        b.trade_type as curr_trade_type
                    from
                        t_bd_branch_info as b left join base as f on b.branch_no = f.supcust_no left join ys on f.supcust_no = ys.supcust_no
                    where b.branch_no = @branch_no
                ");
                // The varchar sizes 6 and 20 bound the branch and sheet parameters.
                var list = Repository.QueryReadUncommitted<InternalPayDTO>(sbSql.ToString(),
                        new SqlParameter("@branch_no", branch_no) { SqlDbType = SqlDbType.VarChar, Size = 6 },
                        new SqlParameter("@sheet_no", sheet_no) { SqlDbType = SqlDbType.VarChar, Size = 20 }
                    );
                // A branch missing from t_bd_branch_info yields no row, and the method returns an
                // empty DTO rather than null.
                if (list != null && list.Count > 0)
                {                    
                    internalpayDTO = list.First();                    
                }
                anw = internalpayDTO;
            }
            catch (Exception ex)
            {
                // Failures come back as a null result with the exception text in message, so
                // callers must check both.
                message = ex.Message;
                anw = null;
            }
            return anw;
        }

        /// <summary>
        /// 获得单位
        /// </summary>
        /// <returns></returns>
        public InternalPayBranch GetInternalPayBranch(string branch_no,ref string message) {
            // Blank or whitespace input returns null, while a null argument throws at Trim.
            if (string.IsNullOrEmpty(branch_no.Trim()))
                return null;
            // Uses the same four-character cut as the flow query, so both methods look up the same
            // branch key.
            branch_no = branch_no.Length > 0 ? branch_no.Substring(0, 4) : branch_no;
            var whereLambda = new List<Expression<Func<t_bd_branch_info, bool>>>();
            whereLambda.Add(it => it.branch_no == branch_no);
            
            var q = Repository.Query(whereLambda, o => o.branch_clsno, true);
            // The left join on apply_branch_no keeps branches that have no apply branch, leaving
            // their apply fields null; right-side rows with an empty or null branch_no are
            // excluded from matching.
            var j = from l in q
                    join r in Repository.t_bd_branch_info
                    .Where(s=>s.branch_no!="" && s.branch_no!=null) on l.apply_branch_no equals r.branch_no into left1
                    from l1 in left1.DefaultIfEmpty()
                    select new InternalPayBranch
                    {
                        id = l.branch_no,
                        name = l.branch_name,
                        man = l.branch_man,
                        tel = l.branch_tel,
                        apply_branch_no =l1.branch_no,
                        apply_branch_name = l1.branch_name,
                        branch_clsno = l.branch_clsno,
                        curr_trade_type = l.trade_type
                    };
             
            var t = j.ToList();
            InternalPayBranch lit = new InternalPayBranch();
            // No match returns a new empty InternalPayBranch, so null means only blank input.
            if (t != null && t.Count > 0)
            {                
                lit = t.First();
            }
            return lit;
        }
        
		/// <summary>
		/// Passes the item number and the first four characters of the branch number to
		/// dbo.fn_get_spec_price. An empty result sets the price to 0.
		/// </summary>
		public override void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams) {
            try
            {
                var list = Repository.QueryReadUncommitted<decimal>(@"select dbo.fn_get_spec_price(@item_no,@branch_no)",
                    new SqlParameter("@item_no", SqlDbType.VarChar, 20) { Value = itemNo },
                    new SqlParameter("@branch_no", SqlDbType.VarChar, 8) { Value =branchNo.Substring(0,4) });
                obj.spec_saleprice = list.Count > 0 ? list[0] : 0;

            }
            catch(Exception ex)
            {
                // Unlike the two methods above, this one does not report errors through a message;
                // it rethrows them to the caller.
                throw ex;
            }
        }
    }
}
