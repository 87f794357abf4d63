/*
 * Maintains package-type codes, which are kept as base-code rows tagged with type_no "PK", and
 * exports them to Excel. The overrides give the generic base service its DTO-to-row mapping for
 * saves and deletes, and a default sort by code_id. Export loads the filtered rows through
 * LoadData and passes them through the HandleExportDatas hook. createExcel then names the file,
 * keeps it inside the site's ExportFiles folder, writes it with ExcelHelper and returns the
 * relative path a browser would request.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.Security.AccessControl;
using System.Security.Principal;
using Quartz.Util;
using EVMETOR.ESHOP5.Common.Attributes;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PackageTypeAppService :
        BaseInfoAppService<PackageTypeDTO, PackageTypeDetailDTO, t_bd_base_code>
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;

        public PackageTypeAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// Each package type becomes a base-code row under type_no "PK"; operId is not copied onto
        /// the entity.
        /// </summary>
        protected override t_bd_base_code CreateEntity(PackageTypeDetailDTO dto, string operId)
        {
            var entity = new t_bd_base_code()
            {
                type_no = "PK",
                code_id = dto.code_id,
                code_name = dto.code_name,
                memo = dto.memo,
            };

            return entity;
        }

        /// <summary>
        /// Builds the same "PK" row as CreateEntity, but from the list DTO that the delete path is
        /// given.
        /// </summary>
        protected override t_bd_base_code CreateEntityForDelete(PackageTypeDTO dto)
        {
            var entity = new t_bd_base_code()
            {
                type_no = "PK",
                code_id = dto.code_id,
                code_name = dto.code_name,
                memo = dto.memo,
            };

            return entity;
        }

        /// <summary>
        /// 创建默认排序表达式
        /// </summary>
        /// <returns>默认排序表达式</returns>
        protected override Expression<Func<PackageTypeDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<PackageTypeDTO, object>> orderExp = t => t.code_id;
            return orderExp;
        }


        #region 48.套餐类型   Export

        /// <summary>
        /// Returns false with a message in error when nothing matches or any step throws. On
        /// success, filePath holds the client-relative path.
        /// </summary>
        public virtual bool Export(List<Expression<Func<PackageTypeDTO, bool>>> exps,
                                             List<ExcelColumn> columns,
                                             Dictionary<string, JToken> conditions,
                                             Expression<Func<PackageTypeDTO, object>> orderBy,
                                             bool? asc,
                                           ref string filePath,
                                           ref string error)
        {
            int resultCount;
            try
            {

                var res =
                    LoadData(exps, null, null, orderBy, asc, out resultCount);

                // An empty result returns before any file is written or the export folder is
                // created.
                if (resultCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // Empty here; subclasses can rewrite rows before they are written.
                HandleExportDatas(res);

                // This path supplies no per-column formatters or styles.
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();

                var orderedColumns = columns.OrderBy(e => e.orderIndex).ToList();

                // filePath is assigned only when the file is written; on an exception it keeps its
                // incoming value.
                filePath = createExcel(res, orderedColumns, formatters, styles, conditions);
            }
            catch (Exception xe)
            {
                error = xe.Message;
                return false;
            }
            return true;
        }

        protected virtual void HandleExportDatas(List<PackageTypeDTO> lst)
        {
        }


        protected virtual string createExcel(List<PackageTypeDTO> rows,
            List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters,
            Dictionary<string, string> styles,
            Dictionary<string, JToken> conditions)
        {
            // The row count picks the format: 70000 rows give an .xlsx file, while 1000 rows give
            // an .xls file.
            bool is2007 = rows.Count() >= 65535;
            // With no "reportName" condition the file is named after "report".
            string reportName = conditions.ContainsKey("reportName")
                      ? conditions["reportName"].ToObject<string>()
                      : "report";

            string fileName = CreateFileName(reportName, is2007);
            string serverPath = GetServerExportPath();
            // Resolving both paths first means a reportName containing "..\" lands outside the
            // folder and fails the prefix check. Export then reports the ArgumentException message
            // as error.
            string serverFullPath = Path.GetFullPath(Path.Combine(serverPath, fileName));
            string serverBasePath = Path.GetFullPath(serverPath);
            // The trailing separator stops a sibling folder such as "ExportFilesX" from passing
            // the StartsWith test.
            if (!serverBasePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                serverBasePath += Path.DirectorySeparatorChar;
            }
            if (!serverFullPath.StartsWith(serverBasePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("导出文件名无效！");
            }

            var orderedColumns = columns.OrderBy(e => e.orderIndex).ToList();

            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, orderedColumns, formatters, styles, serverFullPath);
            else
                ExcelHelper.GenerateExcel(rows, orderedColumns, formatters, styles, serverFullPath);

            string clientFilePath = GetClientExportFilePath(fileName);
            return clientFilePath;
        }

        /// <summary>
        /// 创建要生成的excel文件名
        /// </summary>
        /// <param name="is2007">是否使用2007版的excel</param>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;

            string exFileName = "xls";
            if (is2007)
            {
                exFileName = "xlsx";
            }
            // The result has the form reportName_yyyy-MM-dd_HHmmss.xls, so exports with the same
            // name in the same second share one file name.
            fileName += string.Format("{0}_{1}." + exFileName, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;
        }

        /// <summary>
        /// 构建客户端的文件路径
        /// </summary>
        /// <param name="fileName">要构建的文件名</param>
        /// <returns>客户端的下载文件</returns>
        private string GetClientExportFilePath(string fileName)
        {
            // The bare file name is appended under the same folder that GetServerExportPath maps
            // from "~/ExportFiles".
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// 取得服务器上的导出文件目录，如果该目录不存在则创建一个
        /// </summary>
        /// <returns>服务器端的导出文件目录</returns>
        private string GetServerExportPath()
        {
            // HttpContext.Current is null outside a web request, so this line throws there, and
            // Export turns that into an error.
            string serverPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            // Permissions are set only when the folder is first created; a folder that already
            // exists keeps its access rules.
            if (!Directory.Exists(serverPath))
            {
                DirectoryInfo dir = Directory.CreateDirectory(serverPath);
                var directorySecurity = new DirectorySecurity();



                // Grants IIS_IUSRS Modify rights. ContainerInherit with InheritOnly makes the rule
                // apply to subfolders, not to this folder itself or to its files.
                directorySecurity.AddAccessRule(
                    new FileSystemAccessRule(
                        "IIS_IUSRS",
                        FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit,
                        PropagationFlags.InheritOnly,
                        AccessControlType.Allow)
                    );
                dir.SetAccessControl(directorySecurity);
            }
            return serverPath;
        }

        #endregion
    }
}
