/*
 * Lists unapproved check-init sheets with their branch names, optionally filtered by a
 * sheet-number substring and paged, and looks up sheets by exact number. Both methods build a
 * query over Repository, project each sheet-branch pair into CheckNoDTO, then run it with ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<CheckNoDTO> QueryCheckNosNew(List<string> branchNos, string query, int? pageIndex, int? pageSize, out int total)
        {
            var q = from e in Repository.t_im_check_init
                    where e.approve_flag == "0"
                    select e;

            // A null, empty or whitespace-only query applies no filter; otherwise the trimmed text
            // must appear anywhere in sheet_no.
            if (query != "" && !string.IsNullOrWhiteSpace(query))
            {
                q = q.Where(s => s.sheet_no.Contains(query.Trim()));
            }

            // Acts as an inner join, so a sheet is dropped unless its branch has a branch_info row
            // with trade_type "5" or "6".
            var cr = q.SelectMany(
                c => Repository.t_bd_branch_info.Where(s => (s.trade_type == "5" || s.trade_type == "6") && c.branch_no == s.branch_no),
                (c, b) => new CheckNoDTO
                {
                    branch_no = c.branch_no,
                    branch_name = b.branch_name,
                    sheet_no = c.sheet_no,
                    oper_range = c.oper_range,
                    check_cls = c.check_cls
                });
            // total stays 0 when either paging value is missing, and the whole result is then
            // returned unpaged.
            total = 0;
            if (pageIndex != null && pageSize != null)
            {
                total = cr.Count();
                // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes the
                // next 20.
                cr = cr.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }

            List<CheckNoDTO> list = cr.ToList<CheckNoDTO>();
            return list;
        }

        public List<CheckNoDTO> QueryCheckNoById(string checkNo)
        {
            if (checkNo != "" && !string.IsNullOrEmpty(checkNo.Trim()))
            {
                // Hyphens are removed before matching, so "AB-123" is looked up as "AB123".
                checkNo = checkNo.Replace("-", "");
                var q1 = Repository.t_im_check_init.Where(s => s.sheet_no == checkNo);

                // GroupJoin with DefaultIfEmpty forms a left outer join, so a sheet with no
                // matching branch row is still returned.
                var cr1 = q1.GroupJoin(
                        Repository.t_bd_branch_info,
                        c => c.branch_no,
                        b => b.branch_no,
                        (c, left) =>
                       new { c = c, left = left })
                     .SelectMany(
                        joined => joined.left.DefaultIfEmpty(),
                        (joined, b1) => new CheckNoDTO
                        {
                            branch_no = joined.c.branch_no,
                            branch_name = b1.branch_name,
                            sheet_no = joined.c.sheet_no,
                            oper_range = joined.c.oper_range,
                            check_cls = joined.c.check_cls
                        });
                List<CheckNoDTO> list = cr1.ToList<CheckNoDTO>();
                return list;
            }
            else
            {
                // Empty or whitespace-only input returns an empty list without querying.
                return new List<CheckNoDTO>();
            }
        }
    }
}
