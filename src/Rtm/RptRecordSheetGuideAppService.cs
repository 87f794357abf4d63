/*
 * Sets the default sort and the export path helpers for record sheet guide listings served through
 * the shared base-info service. Listings use record_no as the default ordering key. A file name
 * becomes a server path through GetServerExportPath and ResolveExportFilePath. It becomes a client
 * link through GetClientExportFilePath, and both point at the same ExportFiles folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptRecordSheetGuideAppService : BaseInfoAppService<RptRecordSheetGuideListDTO, RptRecordSheetGuideDTO, t_rm_record_sheet_guide>
    {

        protected override Expression<Func<RptRecordSheetGuideListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<RptRecordSheetGuideListDTO, object>> _orderKey = t => t.record_no;
            return _orderKey;
        }



        #region 导出excel




        private string GetClientExportFilePath(string fileName)
        {
            // Relative URL with a forward slash, matching the ~/ExportFiles folder mapped on the
            // server; the name is appended as given.
            return "ExportFiles/" + fileName;
        }

        private static string ResolveExportFilePath(string basePath, string fileName)
        {
            // Same containment test as for the server path: the base gets exactly one trailing
            // separator. The combined, normalized path must then start with it, ignoring case, or
            // an InvalidOperationException is thrown.
            string baseFull = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("报表名称无效！");
            }
            return fullPath;
        }

        private string GetServerExportPath()
        {
            string path = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                // The folder is created only when missing, and the access rule below is applied
                // only at creation, not to an existing folder.
                var info = Directory.CreateDirectory(path);
                System.Security.AccessControl.DirectorySecurity dirSecurity = new System.Security.AccessControl.DirectorySecurity();
                dirSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                info.SetAccessControl(dirSecurity);
            }

            return path;
        }
        #endregion
    }
}
