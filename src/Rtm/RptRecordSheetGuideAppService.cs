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
using EVMETOR.ESHOP5.Application.Admin;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Guide records per sheet; default order and export follow the same pattern as the reception
    /// sheet service.
    /// </summary>
    public class RptRecordSheetGuideAppService : BaseInfoAppService<RptRecordSheetGuideListDTO, RptRecordSheetGuideDTO, t_rm_record_sheet_guide>
    {
        /// <summary>
        /// Created at construction; _sheetNoSrv is never assigned in this class.
        /// </summary>
        ISysSettingService _sysSetSrv = new SysSettingService();

        ISheetNoService _sheetNoSrv;
        protected override Expression<Func<RptRecordSheetGuideListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<RptRecordSheetGuideListDTO, object>> _orderKey = t => t.record_no;
            return _orderKey;
        }

        /// <summary>
        /// Only record number, guide number and other fee are copied; no operator or time stamp is
        /// set here.
        /// </summary>
        protected override t_rm_record_sheet_guide CreateEntity(RptRecordSheetGuideDTO dto, string operId)
        {
            var entity = new t_rm_record_sheet_guide
            {
                record_no = dto.record_no,
                guide_no = dto.guide_no,

                other_fee = dto.other_fee
            };
            return entity;
        }

        /// <summary>
        /// Delete builds from the list DTO with the same three fields as create.
        /// </summary>
        protected override t_rm_record_sheet_guide CreateEntityForDelete(RptRecordSheetGuideListDTO dto)
        {
            var entity = new t_rm_record_sheet_guide
            {
                record_no = dto.record_no,
                guide_no = dto.guide_no,

                other_fee = dto.other_fee
            };
            return entity;
        }

        #region 导出excel
        /// <summary>
        /// Any exception, including a rejected report name, is returned through error, and the
        /// method returns false.
        /// </summary>
        public virtual bool Export(
            List<Expression<Func<RptRecordSheetGuideListDTO, bool>>> exps,
            List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions,
            Expression<Func<RptRecordSheetGuideListDTO, object>> orderBy,
            bool? asc,
            ref string filePath, ref string error)
        {
            int total = 0;
            try
            {
                // Null paging loads every filtered row at once.
                var lst = LoadData(exps, null, null, orderBy, asc, out total);
                // Zero rows means no file is written and filePath is untouched.
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // Empty hook; subclasses may change rows before they are written.
                HandleExportDatas(lst);

                var formatters = new Dictionary<string, ExcelColumnFormatter>();

                var styles = new Dictionary<string, string>();

                // Columns are sorted by orderIndex here and again in createExcel, so direct
                // callers of createExcel get sorted columns too.
                var cols = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(lst, cols, formatters, styles, conditions);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        protected virtual void HandleExportDatas(List<RptRecordSheetGuideListDTO> lst)
        {
        }

        protected virtual string createExcel(List<RptRecordSheetGuideListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // 65535 rows or more switch to the xlsx writer to stay within the xls row limit.
            var is2007 = rows.Count() >= 65535;
            // Client-supplied name is placed into the file name unchecked until the path check
            // below.
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);

            string path = GetServerExportPath();
            string savePath = ResolveExportFilePath(path, fileName);

            var cols = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007) ExcelHelper.GenerateExcelXLSX(rows, cols, formatters, styles, savePath);
            else ExcelHelper.GenerateExcel(rows, cols, formatters, styles, savePath);

            string clientExportFilePath = GetClientExportFilePath(fileName);
            return clientExportFilePath;
        }

        /// <summary>
        /// Second-level timestamp; exports with the same report name in one second reuse one file
        /// name.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string extension = "xls";
            if (is2007)
            {
                extension = "xlsx";
            }
            fileName += String.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extension);
            return fileName;
        }

        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// A trailing separator is added to the base before the prefix compare, so a path escaping
        /// the export folder via ".." is rejected.
        /// </summary>
        private static string ResolveExportFilePath(string basePath, string fileName)
        {
            string baseFull = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("报表名称无效！");
            }
            return fullPath;
        }

        /// <summary>
        /// Depends on HttpContext.Current, which is null outside a request.
        /// </summary>
        private string GetServerExportPath()
        {
            string path = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                // ACL is applied only when the folder is first created; the rule inherits to
                // subfolders only.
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
