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
    /// <summary>
    /// Application service for the temporary credit customer register: builds entities from DTOs,
    /// orders by temp_cust_no by default and exports rows to Excel files under the server's
    /// ExportFiles folder.
    /// </summary>
    public class GZCustomerAppService : BaseInfoAppService<GZCustomerListDTO, GZCustomerDTO, t_rm_gzcustomer_temp>
    {
        private ISysSettingService _sysSetSrv = null;
        private IOperGrantService _operGrant = null;

        public GZCustomerAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// Address and the two "other" fields are always stored as empty strings, whatever the DTO
        /// holds.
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
        /// Only temp_cust_no is filled, so the delete is keyed on that value alone.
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

        protected override Expression<Func<GZCustomerListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<GZCustomerListDTO, object>> expression = e => e.temp_cust_no;

            return expression;
        }

        /// <summary>
        /// Returns false with a message when no rows match or anything throws; on success filePath
        /// holds the client-relative path of the new file.
        /// </summary>
        public virtual bool Export(List<Expression<Func<GZCustomerListDTO,bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<GZCustomerListDTO,object>> orderBy, bool? asc, ref string filePath, ref string error)
        {            
            try
            {
                var total = 0;
                // Passing null for the two paging arguments loads every matching row, not one
                // page.
                var rows = this.LoadData(exps, null, null, orderBy, asc, out total);
                // The check uses the reported total rather than rows.Count.
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(rows);
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();
                var columnsNew = columns.OrderBy(e => e.orderIndex).ToList();

                filePath = createExcel(rows, columnsNew, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        protected virtual void HandleExportDatas(List<GZCustomerListDTO> lst)
        {
           
        }


        /// <summary>
        /// Rows at 65535 or more go to .xlsx; fewer use the older .xls writer.
        /// </summary>
        protected virtual string createExcel(List<GZCustomerListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            bool is2007 = rows.Count() >= 65535;
            // reportName comes from the request conditions and becomes part of the file name, so
            // it is checked against the export folder below.
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);

            var exportPath = GetServerExportPath();
            var fullPath = Path.Combine(exportPath, fileName);
            // Rejects a reportName that resolves outside the export folder, such as one containing
            // "..\".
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

        /// <summary>
        /// Example: "report" at 14:05:09 on a given day gives "report_yyyy-MM-dd_140509.xls"; two
        /// exports in the same second with the same name collide.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            var fileName = string.Empty;

            var preFixStr = "xls";
            if (is2007)
            {
                preFixStr = "xlsx";
            }

            fileName += string.Format("{0}_{1}." + preFixStr, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));

            return fileName;
        }

        /// <summary>
        /// The trailing separator stops a sibling like "ExportFilesX" from matching "ExportFiles";
        /// comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// Needs a live HttpContext, so it cannot run outside a web request.
        /// </summary>
        private string GetServerExportPath()
        {
            var dirPath = HttpContext.Current.Server.MapPath("~/ExportFiles");

            if (!Directory.Exists(dirPath))
            {
                // On first creation the IIS_IUSRS group is granted Modify, inherited by subfolders
                // only.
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
