/*
 * Maps GZCustomerDTO input to t_rm_gzcustomer_temp entities for the base class's create and delete
 * steps, and exports GZCustomerListDTO rows to Excel. Export picks .xls or .xlsx by row count and
 * names the file from the reportName condition. It rejects any path that leaves the server's
 * ExportFiles folder, creates that folder if absent, and returns the client-facing path.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    #region 应用服务
    public partial class GZCustomerAppService : BaseInfoAppService<GZCustomerListDTO, GZCustomerDTO, t_rm_gzcustomer_temp>
    {
        private ISysSettingService _sysSetSrv = null;
        private IOperGrantService _operGrant = null;

        public GZCustomerAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// Copies the key, branch and contact fields from the DTO. The address and the two extra
        /// fields are set to empty strings rather than left null, and branch_name is not carried
        /// over.
        /// </summary>
        protected override t_rm_gzcustomer_temp CreateEntity(GZCustomerDTO dto, string operId)
        {
            var e = new t_rm_gzcustomer_temp
            {
                branch_no = dto.branch_no,
                cust_name = dto.cust_name,
                cust_man = dto.cust_man,
                cust_tel = dto.cust_tel,
                cust_addr = "",
                cust_other1 = "",
                cust_other2 = "",
                temp_cust_no = dto.temp_cust_no
            };

            return e;
        }

        /// <summary>
        /// Only the temp_cust_no key is filled in; no other column of the returned entity is set.
        /// </summary>
        protected override t_rm_gzcustomer_temp CreateEntityForDelete(GZCustomerListDTO dto)
        {
            var e = new t_rm_gzcustomer_temp
            {
              temp_cust_no=dto.temp_cust_no
            };

            return e;
        }

        protected override void BeforeModify(t_rm_gzcustomer_temp entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }





        protected virtual string createExcel(List<GZCustomerListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // The older .xls format holds at most 65,536 rows per sheet, so 65,535 or more rows
            // switch to .xlsx. For example, 70,000 rows go through GenerateExcelXLSX and 500 rows
            // through GenerateExcel.
            bool is2007 = rows.Count() >= 65535;
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);

            var exportPath = GetServerExportPath();
            var fullPath = Path.Combine(exportPath, fileName);
            // reportName comes from the caller's conditions, so a name with segments such as ..
            // could resolve outside the export folder. Such paths are rejected before any file is
            // written.
            if (!IsInsideFolder(exportPath, fullPath))
                throw new ArgumentException("reportName");

            var columnsNew = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, columnsNew, formatters, styles, fullPath);
            else
                ExcelHelper.GenerateExcel(rows, columnsNew, formatters, styles, fullPath);
            var filePath = GetClientExportFilePath(fileName);
            return filePath;
        }


        private static bool IsInsideFolder(string baseDir, string path)
        {
            // Both paths are normalized by GetFullPath and compared case-insensitively. Appending
            // exactly one separator makes a sibling folder whose name merely starts with the same
            // text, such as ExportFiles2, fail the prefix test.
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }


        private string GetServerExportPath()
        {
            var dirPath = HttpContext.Current.Server.MapPath("~/ExportFiles");

            // On first export the folder is created and a Modify rule for the IIS_IUSRS group is
            // added with container inheritance. An existing folder is used as it is.
            if (!Directory.Exists(dirPath))
            {
                var directoryInfo = Directory.CreateDirectory(dirPath);
                var directorySecurity = new System.Security.AccessControl.DirectorySecurity();
                directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                directoryInfo.SetAccessControl(directorySecurity);
            }
            return dirPath;
        }

    }
    #endregion
}
