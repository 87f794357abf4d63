using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The item categories that become the amount columns of the branch daily reconciliation
    /// reports: the top-level categories (the first two characters of the item's category, as the
    /// reports' queries join them) of the items sold between the two times, in code order.
    /// </summary>
    internal static class RptBranchDailyTableItemCls
    {
        public static List<t_bd_item_cls> Query(EvmetorRepository repository, DateTime beginDate, DateTime endDate)
        {
            const string sql = @"SELECT d.* FROM t_bd_item_cls d
WHERE d.item_clsno IN (SELECT SUBSTRING(b.item_clsno,1,2) FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no=b.item_no
                       WHERE a.oper_date BETWEEN @beginDate AND @endDate)
ORDER BY d.item_clsno";
            return repository.Database.SqlQuery<t_bd_item_cls>(sql, new SqlParameter("@beginDate", beginDate), new SqlParameter("@endDate", endDate)).ToList();
        }
    }

    public partial class RptBranchDailyDetailTableAppService
    {
        private List<t_bd_item_cls> QueryItemCls(DateTime beginDate, DateTime endDate)
        {
            return RptBranchDailyTableItemCls.Query(Repository, beginDate, endDate);
        }
    }

    public partial class RptBranchDailySummaryTableAppService
    {
        private List<t_bd_item_cls> QueryItemCls(DateTime beginDate, DateTime endDate)
        {
            return RptBranchDailyTableItemCls.Query(Repository, beginDate, endDate);
        }
    }
}
