/*
 * Queries stock-check sheets that are not yet approved, with approve_flag "0", and returns them as
 * CheckNoDTO rows that carry their branch name. Both methods run the same query: an optional
 * branch-prefix filter, an optional sheet-number search, a join to branches with trade type 5 or
 * 6, then optional paging. The query stays deferred until Count or ToList runs it.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region 获取盘点单号信息
        public List<CheckNoDTO> QueryCheckNos(List<string> branchNos, string query, int? pageIndex, int? pageSize, out int total)
        {

            var dbCheckNo = from c in Repository.t_im_check_init
                            where c.approve_flag == "0"
                            select c;

            if (branchNos != null && branchNos.Count() > 0)
            {
                // Branch numbers are compared by their first four characters, so the list entry
                // "0001" matches the branch_no "00010002".
                dbCheckNo = dbCheckNo.Where(s => branchNos.Contains(s.branch_no.Substring(0, 4)));
            }

            // A query made only of whitespace counts as no search, so all sheets are kept.
            if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(query.Trim()))
            {
                dbCheckNo = dbCheckNo.Where(s => s.sheet_no.Contains(query.Trim()));
            }
            // The join is written as a cross product with an equality filter, and it also drops
            // sheets whose branch has another trade type.
            var certDtos = from c in dbCheckNo
                           from b in Repository.t_bd_branch_info
                           where (b.trade_type == "5" || b.trade_type == "6") && c.branch_no == b.branch_no
                           select new CheckNoDTO
                           {
                               branch_no = c.branch_no,
                               branch_name = b.branch_name,
                               sheet_no = c.sheet_no,
                               oper_range=c.oper_range,
                               check_cls=c.check_cls
                           };

            // Total is set only when paging is requested, and stays 0 for an unpaged call, even
            // one that returns rows.
            total = 0;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = certDtos.Count();
                // pageIndex counts from 1: page 3 with size 10 skips 20 rows and takes 10.
                certDtos = certDtos.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return certDtos.ToList();
            }
        #endregion

        #region 移动端获取盘点单号信息
        public List<CheckNoDTO> MQueryCheckNos(List<string> branchNos, string query, int? pageIndex, int? pageSize, out int total)
        {

            var dbCheckNo = from c in Repository.t_im_check_init
                            where c.approve_flag == "0"
                            select c;

            if (branchNos != null && branchNos.Count() > 0)
            {
                dbCheckNo = dbCheckNo.Where(s => branchNos.Contains(s.branch_no.Substring(0, 4)));
            }

            if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(query.Trim()))
            {
                dbCheckNo = dbCheckNo.Where(s => s.sheet_no.Contains(query.Trim()));
            }
            var certDtos = from c in dbCheckNo
                           from b in Repository.t_bd_branch_info
                           where (b.trade_type == "5" || b.trade_type == "6") && c.branch_no == b.branch_no
                           select new CheckNoDTO
                           {
                               branch_no = c.branch_no,
                               branch_name = b.branch_name,
                               sheet_no=c.sheet_no,
                               oper_range = c.oper_range,
                               check_cls = c.check_cls
                           };

            total = 0;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = certDtos.Count();
                // Paging works the same way as in QueryCheckNos.
                certDtos = certDtos.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return certDtos.ToList();
        }
        #endregion
    

    }
}
