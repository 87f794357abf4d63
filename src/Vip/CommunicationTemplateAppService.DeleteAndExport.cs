/*
 * Maps, validates, deletes and exports communication templates stored as t_vip_gt_model rows. The
 * mapping overrides copy the same seven template fields between entity and DTO, and deletion needs
 * only model_no. Export loads the filtered rows and writes them to an Excel file under the web
 * app's ExportFiles folder. It returns a relative path for the client, with the file name built
 * from the reportName condition plus a timestamp. Delete and Export catch exceptions and report
 * them through the error reference with a false result.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Web;
using System.IO;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CommunicationTemplateAppService
    {
        protected override t_vip_gt_model CreateEntity(CommunicationTemplateDTO dto, string operId)
        {
            return new t_vip_gt_model()
            {
                model_no = dto.model_no, model_name = dto.model_name,memo=dto.memo, talk_type = dto.talk_type, valid_days = dto.valid_days, status = dto.status, talk_content = dto.talk_content
            };
        }

        /// <summary>
        /// Only the key is filled in, because the delete path needs nothing else to find the rows.
        /// </summary>
        protected override t_vip_gt_model CreateEntityForDelete(CommunicationTemplateListDTO dto)
        {
            return new t_vip_gt_model()
            {
                model_no = dto.model_no
            };
        }

        /// <summary>
        /// The projection stays an IQueryable, so the field copy becomes part of the database
        /// query.
        /// </summary>
        protected override IQueryable<CommunicationTemplateListDTO> CreateBaseEntityDTO(IQueryable<t_vip_gt_model> entities)
        {
            IQueryable<CommunicationTemplateListDTO> dtos = entities.Select(e => new CommunicationTemplateListDTO()
            {
                model_no = e.model_no,
                model_name = e.model_name,
                memo=e.memo,
                talk_type = e.talk_type,
                valid_days = e.valid_days,
                status = e.status,
                talk_content= e.talk_content
            });
            return dtos;
        }

        protected override IQueryable<CommunicationTemplateDTO> CreateBaseDetailEntityDTO(IQueryable<t_vip_gt_model> entities)
        {
            IQueryable<CommunicationTemplateDTO> dtos = entities.Select(e => new CommunicationTemplateDTO()
            {
                model_no = e.model_no,
                model_name = e.model_name,
                memo = e.memo,
                talk_type = e.talk_type,
                valid_days = e.valid_days,
                status = e.status,
                talk_content = e.talk_content
            });
            return dtos;
        }


        /// <summary>
        /// Validation, removal and save run inside one database transaction. If validation fails,
        /// the transaction is rolled back and false is returned with whatever message the validator
        /// set. A null data argument throws before the try block, so it is not turned into an error
        /// message.
        /// </summary>
        public override bool Delete(CommunicationTemplateListDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                //创建 entityToDelete 对象
                t_vip_gt_model entityToDelete = this.CreateEntityForDelete(data);

                using (DbContextTransaction transaction = Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeDelete(entityToDelete, operId, operName, branchNo, branchName, ref error))
                    {
                        //如果验证失败则返回
                        transaction.Rollback();
                        return false;
                    }
                    //删除
                    this.Repository.Remove(entityToDelete);
                    // Besides the key-only entity, every stored row with a matching model_no is
                    // loaded and removed in the same save.
                    List<t_vip_gt_model> modelList = Repository.t_vip_gt_model.Where(t => t.model_no == data.model_no).ToList();
                    if (modelList.Count() > 0)
                    {
                        this.Repository.Remove(modelList);
                    }
                    this.Repository.Save();
                    // If Save throws, Commit is skipped, the transaction is disposed uncommitted,
                    // and the catch below returns the exception message.
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Any existing row with the same model_no rejects the insert. For example, a stored
        /// template numbered A01 makes a second A01 fail with the duplicate message.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_gt_model entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            int count = Repository.t_vip_gt_model.Count(x => x.model_no == entity.model_no);
            if (count > 0)
            {
                message = string.Format("模板编号[{0}]已存在！", entity.model_no);
                return false;
            }
            return true;
        }
        public virtual bool Export(List<Expression<Func<CommunicationTemplateListDTO, bool>>> exps, List<ExcelColumn> columns
            , Dictionary<string, JToken> conditions, Expression<Func<CommunicationTemplateListDTO, object>> orderBy, bool? asc
            , ref string filePath, ref string error)
        {
            try
            {
                int total = 0;
                List<CommunicationTemplateListDTO> rows = LoadData(exps, null, null, orderBy, asc, out total);

                // The check uses total rather than rows, and a zero total ends the export with a
                // no-data message before any file is created.
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                //预处理导出数据，如不同编码对应不同名称，数值为空时默认为0等
                HandleExportDatas(rows);

                // Both dictionaries stay empty, so the Excel helper gets no formatters or styles
                // from this path.
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = new Dictionary<string, string>();

                List<ExcelColumn> columns2 = columns.OrderBy(e => e.orderIndex).ToList();

                filePath = createExcel(rows, columns2, formatters, styles, conditions);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        //生成Excel
        protected virtual string createExcel(List<CommunicationTemplateListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {

            // The row count picks the format: 70000 rows sets is2007 and gives an .xlsx file,
            // while 500 rows stays .xls.
            bool is2007 = rows.Count() >= 65535;
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            // GetFileName drops any directory part, so a reportName of "sub/sales" becomes
            // "sales".
            reportName = string.IsNullOrEmpty(reportName) ? reportName : Path.GetFileName(reportName);
            string fileName = CreateFileName(reportName, is2007);
            string path = GetServerExportPath();
            string filePath = Path.Combine(path, fileName);
            string baseFullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The resolved target must lie inside the export folder, which is compared with a
            // trailing separator. Any name resolving elsewhere raises ArgumentException, which
            // Export turns into an error message.
            if (!Path.GetFullPath(filePath).StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("reportName");
            }
            List<ExcelColumn> columns2 = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX<CommunicationTemplateListDTO>(rows, columns2, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel<CommunicationTemplateListDTO>(rows, columns2, formatters, styles, filePath);
            // This is a web-relative path, not the server path the workbook was written to.
            string clientPath = GetClientExportFilePath(fileName);
            return clientPath;
        }

        //获取或创建导出目录
        private string GetServerExportPath()
        {
            //另外所在目录要对IIS赋予“修改”权限
            string path = HttpContext.Current.Server.MapPath("~/ExportFiles");
            // HttpContext.Current must be set, so this only works during a request. A newly
            // created folder gets an Allow rule giving IIS_IUSRS Modify rights that are inherited
            // by subfolders only.
            if (!Directory.Exists(path))
            {
                DirectoryInfo info = Directory.CreateDirectory(path);
                DirectorySecurity security = new DirectorySecurity();

                // Add the FileSystemAccessRule to the security settings.
                security.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS",
                    FileSystemRights.Modify, global::System.Security.AccessControl.InheritanceFlags.ContainerInherit, global::System.Security.AccessControl.PropagationFlags.InheritOnly, AccessControlType.Allow));

                // Set the new access settings.
                info.SetAccessControl(security);
            }
            return path;
        }

        //根据报表名生成带日期的Excel文件名
        private string CreateFileName(string reportName, bool is2007 = false)
        {

            string fileName = string.Empty;
            string postfix = "xls";
            if (is2007)
            {
                postfix = "xlsx";
            }

            // The name is reportName_yyyy-MM-dd_HHmmss with an .xls or .xlsx extension, taken from
            // local time. Two exports with the same name in the same second get the same file
            // name.
            fileName += string.Format("{0}_{1}" + "." + postfix, reportName, System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;
        }

        //获取导出文件后再客户端显示的相对路径
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }
    }
}
