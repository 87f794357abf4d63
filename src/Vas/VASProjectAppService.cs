/*
 * Serves listing, detail, creation, deletion and Excel export of payment detail items keyed by
 * Trans_no, mapping t_is_payment_detail records to two DTO shapes for the base app service. List
 * rows are joined to payment info so they show the payment name and a yes/no refund text. Detail
 * and create paths copy raw field values both ways. Export loads the filtered rows, passes them
 * through a virtual hook, writes an .xls or .xlsx file under the site's ExportFiles folder and
 * returns a relative path. Inserts are refused when the Trans_no already exists.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Linq.Expressions;
using System.Collections.Concurrent;

namespace EVMETOR.ESHOP5.Application.Vas
{
    /// <summary>
    /// 运营类型参数设置
    /// </summary>
    public class VASProjectAppService : BaseInfoAppService<VASProjectListDTO, VASProjectDTO, t_is_payment_detail>
    {
        private ISysSettingService _sysSetSrv = new SysSettingService();

        protected override IQueryable<VASProjectListDTO> CreateBaseEntityDTO(IQueryable<t_is_payment_detail> entities)
        {
            // This is an inner join on the payment-way code, so a record whose Pay_way has no
            // matching payment info row does not appear in the list. Pay_way receives the payment
            // name for display, and pay_way_code keeps the raw code.
            return entities.Join(Repository.t_bd_payment_info, e => e.Pay_way, pmt => pmt.pay_way, (e, pmt) => new VASProjectListDTO
            {
                Pay_way = pmt.pay_name,
                Trans_no = e.Trans_no,
                Trans_name = e.Trans_name,
                Df_Price = e.Df_Price,
                memo = e.memo,
                num1 = e.num1,
                other1=e.other1,
                ret_amount_flag = e.ret_amount_flag == "0" ? "否" : "是",
                pay_way_code=e.Pay_way
            });
        }

        protected override Expression<Func<VASProjectListDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => t.Trans_no;
        }

        protected override IQueryable<VASProjectDTO> CreateBaseDetailEntityDTO(IQueryable<t_is_payment_detail> entities)
        {
            // Unlike the list projection, Pay_way and ret_amount_flag stay raw here, so an edited
            // DTO can go straight back through CreateEntity.
            return entities.Select(e => new VASProjectDTO
            {
                Pay_way=e.Pay_way,
                Trans_no = e.Trans_no,
                Trans_name = e.Trans_name,
                Df_Price = e.Df_Price,
                memo = e.memo,
                num1 = e.num1,
                other1 = e.other1,
                ret_amount_flag = e.ret_amount_flag,
            });
        }

        protected override t_is_payment_detail CreateEntity(VASProjectDTO dto, string operId)
        {
            return new t_is_payment_detail
            {
                Pay_way= dto.Pay_way,
                Trans_no = dto.Trans_no,
                Trans_name = dto.Trans_name,
                Df_Price = dto.Df_Price,
                memo = dto.memo,
                num1 = dto.num1,
                other1 = dto.other1,
                ret_amount_flag=dto.ret_amount_flag
            };
        }

        /// <summary>
        /// Only Trans_no is copied, and every other field stays at its default.
        /// </summary>
        protected override t_is_payment_detail CreateEntityForDelete(VASProjectListDTO dto)
        {
            return new t_is_payment_detail
            {
                Trans_no = dto.Trans_no
            };
        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="exps"></param>
        /// <param name="columns"></param>
        /// <param name="conditions"></param>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Export(List<Expression<Func<VASProjectListDTO, bool>>> exps, List<ExcelColumn> columns,
     Dictionary<string, JToken> conditions, Expression<Func<VASProjectListDTO, object>> orderBy,
     bool? asc, ref string filePath, ref string error)
        {
            // Any exception, including the invalid report name error thrown in createExcel, is
            // turned into a false result with its message in error.
            try
            {
                var totalCount = 0;
                // The two null arguments come after the filter list, and the total row count is
                // returned through the out parameter.
                var rows = LoadData(exps, null, null, orderBy, asc, out totalCount);
                if (totalCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // Runs before the file is built, so an override can change the rows in place and
                // they are written as changed.
                HandleExportDatas(rows);
                // Empty formatter and style maps are passed, so cells are written without
                // column-specific formatting here.
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();

                var sortedColumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(rows, sortedColumns, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        protected virtual void HandleExportDatas(List<VASProjectListDTO> lst)
        {
        }

        protected virtual string createExcel(List<VASProjectListDTO> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // The file format is chosen by row count. For example, 70000 rows give .xlsx and 1000
            // rows give .xls, which keeps large exports clear of the older format's row limit.
            bool is2007 = rows.Count() >= 65535 ? true : false;
            // Falls back to "report" when the conditions carry no reportName.
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);
            var serverPath = GetServerExportPath();
            var path = System.IO.Path.GetFullPath(System.IO.Path.Combine(serverPath, fileName));
            // The trailing separator is added so that a sibling folder sharing the name prefix,
            // such as ExportFiles2, does not pass the StartsWith test.
            var basePath = System.IO.Path.GetFullPath(serverPath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            // Rejects any report name whose combined, fully resolved path lands outside the export
            // folder.
            if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("报表名称无效！");
            }
            var sortedColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, sortedColumns, formatters, styles, path);
            else
                ExcelHelper.GenerateExcel(rows, sortedColumns, formatters, styles, path);
            // The caller receives the web-relative path, not the server disk path.
            var filePath = GetClientExportFilePath(fileName);
            return filePath;
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            var fileName = string.Empty;
            var suffix = "xls";
            if (is2007)
            {
                suffix = "xlsx";
            }
            // Produces names such as report_yyyy-MM-dd_HHmmss.xls. Two exports with the same name
            // in the same second get the same file name.
            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), suffix);
            return fileName;
        }
        private string GetClientExportFilePath(string fileName)
        {
            // Relative to the site root, matching the ~/ExportFiles folder mapped on the server
            // side.
            return "ExportFiles/" + fileName;
        }
        /// <summary>
        /// Needs HttpContext.Current, so it only works while an ASP.NET request is in progress.
        /// </summary>
        private string GetServerExportPath()
        {
            //创建文件夹
            string path = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(path))
            {
                var di = System.IO.Directory.CreateDirectory(path);
                System.Security.AccessControl.DirectorySecurity ds = new System.Security.AccessControl.DirectorySecurity();
                // ContainerInherit with InheritOnly makes the Modify rule apply to subfolders
                // created later, not to the folder itself or to files.
                ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS",
                    System.Security.AccessControl.FileSystemRights.Modify,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit,
                    System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow
                    ));//IIS_IUSRS
                di.SetAccessControl(ds);
            }
            return path;
        }
        protected override bool ValidateBeforeInsert(t_is_payment_detail entity, string operId,
     string operName, string branchNo, string branchName, ref string message)
        {
            // Trans_no is the duplicate key checked here, and the match is done by a query against
            // the table before the base checks run.
            var res = Repository.t_is_payment_detail.Where(l => l.Trans_no == entity.Trans_no);
            if (res.Count() > 0)
            {
                message = string.Format("已存在编码为【{0}】的增值子项！", entity.Trans_no);
                return false;
            }
            // Only a new Trans_no reaches the base validation, which can still refuse the insert.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
    }
}
