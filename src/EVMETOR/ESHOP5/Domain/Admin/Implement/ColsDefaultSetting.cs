using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// The default column layouts of the grids: the t_sys_grid_column_setting rows of a grid flag
    /// stored without an operator. An operator's own layout is stored under their oper_id.
    /// </summary>
    public static class ColsDefaultSetting
    {
        /// <summary>
        /// The default columns of the grid in orderIndex order, as new objects on each call, so that
        /// the caller may change them; empty when the grid has no defaults.
        /// </summary>
        public static List<t_sys_grid_column_setting> Clone(string gridFlag)
        {
            if (string.IsNullOrEmpty(gridFlag))
                return new List<t_sys_grid_column_setting>();
            using (var repository = new EvmetorRepository())
            {
                return repository.t_sys_grid_column_setting.AsNoTracking()
                    .Where(c => c.flag == gridFlag && (c.operId == null || c.operId == ""))
                    .OrderBy(c => c.orderIndex)
                    .ToList();
            }
        }
    }
}
