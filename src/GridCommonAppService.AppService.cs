using System;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application
{
    public partial class GridCommonAppService
    {
        /// <summary>The app services of the application that can be made without arguments.</summary>
        private static readonly Lazy<Type[]> AppServiceTypes = new Lazy<Type[]>(() =>
            typeof(GridCommonAppService).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(BaseAppService).IsAssignableFrom(t)
                            && t.Namespace != null && t.Namespace.StartsWith("EVMETOR.ESHOP5.Application.", StringComparison.Ordinal)
                            && t.GetConstructor(Type.EmptyTypes) != null)
                .ToArray());

        /// <summary>
        /// The app service behind a grid, asked whether its grid shows the item or member property
        /// columns: a sheet grid's flag names its sheet ("POGrid", "POQueryGrid" -> POAppService),
        /// a report grid's flag its report ("RptSaleFlow" -> RptSaleFlowAppService), in any module.
        /// null when no service stands behind the flag.
        /// </summary>
        private BaseAppService GetAppSerByGridFlag(string gridFlag)
        {
            if (string.IsNullOrWhiteSpace(gridFlag)) return null;
            string name = Regex.Replace(gridFlag.Trim(), "(QueryGrid|GridQuery|Grid)$", string.Empty);
            string[] candidates = { name + "AppService", name + "Appservice", gridFlag.Trim() + "AppService" };
            Type type = AppServiceTypes.Value.FirstOrDefault(t => candidates.Contains(t.Name));
            return type == null ? null : (BaseAppService)Activator.CreateInstance(type);
        }
    }
}
