/*
 * Answers questions about a branch from t_bd_branch_info, stock from t_im_branch_stock and area
 * member types through VipService. Every method opens and disposes its own EvmetorRepository,
 * trims the number it is given, and returns null or false for a blank number without reaching the
 * database. GetIsSupVisible, IsExisits and IsExisitsCenter build on GetBranchInfo and compare its
 * flags after trimming them.
 */
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Bas.Implement
{
    /// <summary>
    /// Branches from t_bd_branch_info, stock from t_im_branch_stock.
    /// </summary>
    public class BranchService : IBranchService
    {
        public t_bd_branch_info GetBranchInfo(string branchNo)
        {
            if (string.IsNullOrWhiteSpace(branchNo))
                return null;
            string no = branchNo.Trim();
            using (var repository = new EvmetorRepository())
            {
                // AsNoTracking returns an entity the disposed context does not track; the match is
                // exact on the trimmed number.
                return repository.t_bd_branch_info.AsNoTracking().FirstOrDefault(e => e.branch_no == no);
            }
        }

        public string GetIsSupVisible(string branchNo)
        {
            t_bd_branch_info branch = GetBranchInfo(branchNo);
            return branch == null || branch.isSupVisible == null ? string.Empty : branch.isSupVisible.Trim();
        }

        public bool IsVipOnly(string branchNo)
        {
            if (string.IsNullOrWhiteSpace(branchNo))
                return false;
            using (var repository = new EvmetorRepository())
            {
                // Reads just the one column; no row or a null flag both give false.
                string flag = repository.Database.SqlQuery<string>(
                    "SELECT isviponly FROM t_bd_branch_info WHERE branch_no = @branch_no",
                    new SqlParameter("@branch_no", branchNo.Trim())).FirstOrDefault();
                return flag != null && flag.Trim() == "1";
            }
        }

        public bool IsExistsAreaVipType(string branchNo)
        {
            if (string.IsNullOrWhiteSpace(branchNo))
                return false;
            using (var repository = new EvmetorRepository())
            {
                // Shares this repository with VipService.AreaVipTypes and is true when it returns
                // at least one type.
                return VipService.AreaVipTypes(repository, branchNo.Trim()).Count > 0;
            }
        }

        public decimal? GetBranchStock(string itemNo, string branchNo)
        {
            if (string.IsNullOrWhiteSpace(itemNo) || string.IsNullOrWhiteSpace(branchNo))
                return null;
            string item = itemNo.Trim();
            string branch = branchNo.Trim();
            using (var repository = new EvmetorRepository())
            {
                // Adds up every matching row; Sum over a nullable column returns null when no row
                // matches.
                return repository.t_im_branch_stock.Where(e => e.item_no == item && e.branch_no == branch)
                    .Sum(e => e.stock_qty);
            }
        }

        public bool IsExisits(string branchNo)
        {
            t_bd_branch_info branch = GetBranchInfo(branchNo);
            // A null IsClose counts as open, so only a trimmed "1" makes an existing branch count
            // as missing.
            return branch != null && (branch.IsClose ?? string.Empty).Trim() != "1";
        }

        public bool IsExisitsCenter(string branchNo)
        {
            t_bd_branch_info branch = GetBranchInfo(branchNo);
            return branch != null && (branch.trade_type ?? string.Empty).Trim() == "2";
        }
    }
}
