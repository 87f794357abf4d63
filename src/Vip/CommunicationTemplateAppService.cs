using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Web;
using System.Security.AccessControl;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 类名：CommunicationTemplateAppService
    /// 描述：沟通模板档案应用服务
    /// </summary>
    public class CommunicationTemplateAppService : BaseInfoAppService<CommunicationTemplateListDTO, CommunicationTemplateDTO, t_vip_gt_model>
    {
        #region 构造方法
        public CommunicationTemplateAppService()
        {

        }
        #endregion
        #region protected virtual方法
        /// <summary>
        /// 根据表单DTO创建t_vip_gt_model实体
        /// </summary>
        /// <returns></returns>
        protected override t_vip_gt_model CreateEntity(CommunicationTemplateDTO dto, string operId)
        {
            return new t_vip_gt_model
            {
                model_no = dto.model_no,
                model_name = dto.model_name,
                memo = dto.memo,
                talk_type = dto.talk_type,
                valid_days = dto.valid_days,
                status = dto.status,
                talk_content = dto.talk_content
            };
        }
        /// <summary>
        /// 根据列表DTO创建t_vip_gt_model实体
        /// </summary>
        /// <returns></returns>
        protected override t_vip_gt_model CreateEntityForDelete(CommunicationTemplateListDTO dto)
        {
            return new t_vip_gt_model
            {
                model_no = dto.model_no,
            };
        }
        /// <summary>
        /// 创建默认排序表达式
        /// 默认为按模板编码排序
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<CommunicationTemplateListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<CommunicationTemplateListDTO, object>> func = (t => t.model_no);
            return func;
        }
        #endregion
        #region 导出
        /// <summary>
        /// 导出
        /// </summary>
        public virtual Boolean Export(List<Expression<Func<CommunicationTemplateListDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<CommunicationTemplateListDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int count;
                var rows = LoadData(exps, orderBy: orderBy, asc: asc, count: out count);

                // An empty result stops here with a message, so no empty workbook is ever written.
                if (count == 0)
                {
                    error = @"没有数据导出！";
                    return false;
                }

                // Codes are replaced by display text in place, so the rows must not be reused as
                // data after this call.
                HandleExportDatas(rows);

                var formatters = new Dictionary<string, ExcelColumnFormatter>();

                var styles = new Dictionary<string, string>();

                var showColumns = columns.OrderBy(e => e.orderIndex).ToList();

                filePath = createExcel(rows, showColumns, formatters, styles, conditions);

                return true;
            }
            catch (Exception e)
            {
                // Any failure is returned as the exception message instead of being thrown, so
                // callers must check the result.
                error = e.Message;
                return false;
            }
        }
        protected virtual void HandleExportDatas(List<CommunicationTemplateListDTO> lst)
        {
            foreach (var item in lst)
            {
                // Talk type codes 0 to 4 map to phone, SMS, WeChat, QQ and e-mail; any other
                // value, including null, exports as an empty cell.
                if (item.talk_type == "0")
                    item.talk_type = "电话";
                else if (item.talk_type == "1")
                    item.talk_type = "短信";
                else if (item.talk_type == "2")
                    item.talk_type = "微信";
                else if (item.talk_type == "3")
                    item.talk_type = "QQ";
                else if (item.talk_type == "4")
                    item.talk_type = "邮件";
                else
                    item.talk_type = "";


                // Only status "1" exports as stopped; every other value, null included, exports as
                // normal.
                if (item.status == "1")
                    item.status = "停用";
                else 
                    item.status = "正常";
            }
        }
        /// <summary>
        /// Rows at or above 65535 go to an .xlsx file because the .xls format caps a sheet at 65536
        /// rows; for example 70000 rows produce report_2024-01-05_093012.xlsx.
        /// </summary>
        protected virtual string createExcel(List<CommunicationTemplateListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            //检测是否是超过65535行
            bool is2007 = rows.Count() >= 65535;

            //Excel文件名
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            // Only the file name part of the requested report name is kept, so a name holding
            // directory parts cannot place the file outside the export folder.
            reportName = Path.GetFileName(reportName);
            var fileName = CreateFileName(reportName, is2007);

            //服务器导出位置
            var filePathServer = GetServerExportPath();
            var toSavePath = Path.Combine(filePathServer, fileName);

            //生成excel
            var showColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, showColumns, formatters, styles, toSavePath);
            else
                ExcelHelper.GenerateExcel(rows, showColumns, formatters, styles, toSavePath);

            //提供给用户的文件路径
            var filePathTemp = GetClientExportFilePath(fileName);
            return filePathTemp;
        }
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string strXLS = "xls";
            if (is2007)
            {
                strXLS = "xlsx";
            }
            // The timestamp has one-second resolution, so two exports with the same report name in
            // the same second get the same file name.
            fileName += string.Format("{0}_{1}." + strXLS, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;
        }
        private string GetClientExportFilePath(string fileName)
        {
            // This is relative to the site root and matches the folder mapped from ~/ExportFiles
            // in GetServerExportPath.
            return @"ExportFiles/" + fileName;
        }
        private string GetServerExportPath()
        {
            // This needs a live HttpContext, so export works only inside a web request.
            var path = HttpContext.Current.Server.MapPath("~/ExportFiles");

            if (!Directory.Exists(path))
            {
                var di = Directory.CreateDirectory(path);

                var security = new DirectorySecurity();
                // IIS_IUSRS gets Modify on subfolders and files only; InheritOnly keeps the rule
                // off the folder itself.
                var iisFSAR = new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                security.AddAccessRule(iisFSAR);

                // SetAccessControl is run only when the folder is first created; an existing
                // folder keeps its current rights.
                di.SetAccessControl(security);
            }
            return path;
        }
        #endregion
    }
}
