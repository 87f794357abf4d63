using System;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// Sheet numbers from the counters of t_sys_sheetno_flow, through the procedure pr_get_sheetno
    /// that the services calling the database directly use as well. The counter is taken on its
    /// own connection and committed at once, so a sheet that is not saved leaves a gap rather
    /// than holding the counter locked.
    /// </summary>
    public class SheetNoService : ISheetNoService
    {
        public string GetSheetNo(string sheetType, string branchNo)
        {
            if (string.IsNullOrWhiteSpace(sheetType))
                throw new ArgumentNullException("sheetType");
            if (string.IsNullOrWhiteSpace(branchNo))
                throw new ArgumentNullException("branchNo");
            var sheetNo = new SqlParameter("@v_no", SqlDbType.VarChar, 20) { Direction = ParameterDirection.Output };
            using (var repository = new EvmetorRepository())
            {
                repository.Database.ExecuteSqlCommand("EXEC dbo.pr_get_sheetno @sheet_id, @branch_no, @v_no OUTPUT",
                    new SqlParameter("@sheet_id", SqlDbType.VarChar, 2) { Value = sheetType.Trim() },
                    new SqlParameter("@branch_no", SqlDbType.VarChar, 20) { Value = branchNo.Trim() },
                    sheetNo);
            }
            string value = sheetNo.Value as string;
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException(string.Format("单据号生成失败：{0}/{1}", sheetType, branchNo));
            return value;
        }
    }
}
