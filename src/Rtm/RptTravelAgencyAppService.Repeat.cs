/*
 * Provides the service behind travel agency maintenance and export on top of BaseInfoAppService.
 * It maps agency DTOs to t_bd_travel_agency entities for create and delete, supplies agency_no as
 * the sort key, and rejects an edit that makes an agency its own parent. Export loads the filtered
 * rows and orders the requested columns by orderIndex. It then calls createExcel, which picks .xls
 * or .xlsx by row count, writes under the site's ExportFiles folder, creating it on first use, and
 * returns a client-relative path. Two Convert overloads turn class and agency rows into labels of
 * the form "[code]name".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Col;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Security.AccessControl;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTravelAgencyAppService : BaseInfoAppService<RptTravelAgencyListDTO, RptTravelAgencyDTO, t_bd_travel_agency>
    {
        private ISysSettingService _sysSetSrv = new SysSettingService();
        protected override Expression<Func<RptTravelAgencyListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Sorting by code places a child right after its parent, because a child's code begins
            // with its parent's code. For example, "0001" sorts before "00010001", which sorts
            // before "0002".
            Expression<Func<RptTravelAgencyListDTO, object>> exp = t => t.agency_no;
            return exp;
        }
        protected t_bd_travel_agency CreateEntity(RptTravelAgencyDTO dto, string operId,string branchNo)
        {
            // Stamps the operator id and the current local server time. DTO display names such as
            // agency_cls_name or pay_name are not copied, and parent_agency_no is stored as
            // parent_agency. The branchNo argument plays no part in the mapping.
            var newEntity = new t_bd_travel_agency()
            {
                agency_name = dto.agency_name,
                agency_cls_no = dto.agency_cls_no,
                agency_no = dto.agency_no,
                province_no = dto.province_no,
                memo = dto.memo,
                address = dto.address,
                contact_person = dto.contact_person,
                phone = dto.phone,
                oper_id = operId,
                oper_date = DateTime.Now,
                bank_name = dto.bank_name,
                bank_address = dto.bank_address,
                bank_cardno = dto.bank_cardno,
                pay_way = dto.pay_way,
                parent_agency = dto.parent_agency_no
            };

            return newEntity;
        }

        protected override t_bd_travel_agency CreateEntity(RptTravelAgencyDTO dto, string operId)
        {
            // Same mapping as the three-argument overload above, without the branch argument.
            var newEntity = new t_bd_travel_agency()
            {
                agency_name = dto.agency_name,
                agency_cls_no = dto.agency_cls_no,
                agency_no = dto.agency_no,
                province_no = dto.province_no,
                memo = dto.memo,
                address = dto.address,
                contact_person = dto.contact_person,
                phone = dto.phone,
                oper_id = operId,
                oper_date = DateTime.Now,
                bank_name = dto.bank_name,
                bank_address = dto.bank_address,
                bank_cardno = dto.bank_cardno,
                pay_way = dto.pay_way,
                parent_agency = dto.parent_agency_no
            };

            return newEntity;
        }

        protected override t_bd_travel_agency CreateEntityForDelete(RptTravelAgencyListDTO dto)
        {
            // Only the key is filled in, so anything that reads other fields from this entity sees
            // their default values.
            var entity = new t_bd_travel_agency
            {
                agency_no = dto.agency_no,
            };

            return entity;
        }

        //导出功能
        public virtual bool Export(List<Expression<Func<RptTravelAgencyListDTO, bool>>> exps,
            List<ExcelColumn> columns, Dictionary<string, JToken> conditions,
            Expression<Func<RptTravelAgencyListDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int total;
                // The two nulls are passed straight to LoadData; total is its out count, and a
                // count of 0 ends the export with a message instead of creating an empty file.
                var lst = LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // Virtual hook that runs before writing, so a subclass can change rows in place;
                // here it does nothing.
                HandleExportDatas(lst);
                // An empty formatter map, so columns are written using only the style strings
                // below.
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = CreateExcelColumnStyleDic();
                // LINQ OrderBy is stable, so columns with equal orderIndex keep the order the
                // caller gave.
                List<ExcelColumn> columnsList = columns.OrderBy(e => e.orderIndex).ToList();

                // filePath is only assigned on success; on the false paths, the ref value the
                // caller passed in is left unchanged.
                filePath = createExcel(lst, columnsList, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from loading or writing is turned into a false result, with its
                // message passed back through error.
                error = ex.Message;
                return false;
            }
        }
        //设置excel中列的格式
        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // Maps style keys to format strings: date, outOfDate, qty, amount, price and rate come
            // from system settings on each call, while datetime, percent and dateNotBySetting are
            // fixed.
            return new Dictionary<string, string>
            {{"date", base.SysSettingSrv.GetDateFormat()}, {"datetime", "yyyy-MM-dd HH:mm:ss"}, {"outOfDate",  base.SysSettingSrv.GetDateFormat() },
            {"qty", base.SysSettingSrv.GetQtyFormat() }, {"amount", base.SysSettingSrv.GetAmountFormat()}, {"price", base.SysSettingSrv.GetPriceFormat() },
            {"rate",  base.SysSettingSrv.GetRateFormat() },{"percent", "0.00%"}, {"dateNotBySetting", "yyyy-MM-dd"}
        };
        }
        //导出之前的准备和处理
        protected virtual void HandleExportDatas(List<RptTravelAgencyListDTO> lst)
        {
        }
        //生成excel文件
        protected virtual string createExcel(List<RptTravelAgencyListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters,
             Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // The .xls format caps a sheet at 65,536 rows, so at 65,535 rows or more the .xlsx
            // writer is used. For example, 70,000 rows produce .xlsx, and 1,000 rows produce .xls.
            var is2007 = rows.Count() >= 65535;
            // Falls back to "report" when the conditions lack a reportName entry.
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);

            var dir = GetServerExportPath();
            var filePath = Path.Combine(dir, fileName);
            var columnsList = columns.OrderBy(e => e.orderIndex).ToList();

            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, columnsList, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel(rows, columnsList, formatters, styles, filePath);
            // The file is written to the mapped server folder, but the caller receives only
            // "ExportFiles/<name>", which is relative to the site root.
            var clientFilePath = GetClientExportFilePath(fileName);
            return clientFilePath;
        }
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            var fileName = string.Empty;
            // Each character that Path.GetInvalidFileNameChars reports is replaced with '_', so
            // "a/b" becomes "a_b".
            if (!string.IsNullOrEmpty(reportName))
            {
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    reportName = reportName.Replace(c, '_');
                }
            }
            var extention = "xls";
            if (is2007)
            {
                extention = "xlsx";
            }
            // Produces "<name>_<yyyy-MM-dd_HHmmss>.<ext>". Two exports with the same name in the
            // same second therefore get the same file name.
            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extention);
            return fileName;
        }
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }
        private string GetServerExportPath()
        {
            // Needs a live HttpContext, because the folder is found by mapping ~/ExportFiles
            // against the current request's server.
            var dir = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(dir))
            {
                var dirInfo = Directory.CreateDirectory(dir);
                var dirSecurity = new DirectorySecurity();
                // With ContainerInherit and InheritOnly, this Modify rule for IIS_IUSRS is marked
                // for subfolders created inside the directory rather than for the directory's own
                // entry. It is applied only when the folder is first created.
                dirSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSecurity);
            }
            return dir;
        }
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        protected override bool ValidateBeforeModify(t_bd_travel_agency entity, string operId,string operName,string branchNo,string branchName,ref string message)
        {
            
            // Only self-reference is rejected. An empty parent passes, and no lookup checks that
            // the parent exists. The method returns true without consulting the base class.
            if(!string.IsNullOrEmpty(entity.parent_agency))
            {
                if(entity.parent_agency==entity.agency_no)
                {
                    message="上级旅行社编号不能与旅行社编号相同！";
                    return false;
                }
            }
            
            return true;
        }
        //转换旅行社分类
        private AgencyClsDTO Convert(t_bd_travel_agency_cls c)
        {
            // agency_cls_no must be non-null because it is trimmed. A parent code that is null,
            // blank or the literal "NULL" becomes "", which marks a root node.
            var dto = new AgencyClsDTO()
            {
                agency_cls_no = c.agency_cls_no,
                agency_cls_name = "[" + c.agency_cls_no.Trim() + "]" + c.agency_cls_name,
                parent_cls_no = c.parent_cls_no == null || c.parent_cls_no.Trim() == "" || c.parent_cls_no.Trim() == "NULL" ? "" : c.parent_cls_no
            };
            return dto;
        }
        //转换旅行社信息
        private AgencyDTO Convert(t_bd_travel_agency c)
        {
            // agency_no must be non-null because it is trimmed for the label; parent_agency is
            // passed through unchanged, including null.
            var dto = new AgencyDTO()
            {
                agency_no = c.agency_no,
                agency_name = "[" + c.agency_no.Trim() + "]" + c.agency_name,
                parent_agency = c.parent_agency
            };
            return dto;
        }
        //判断编号中是否含有字母
        public bool IsHavingAlp(string agency_no)
        {
            // True if the code holds at least one ASCII Latin letter anywhere; for example, "A001"
            // gives true and "0001" gives false. Regex.Match throws on a null input.
            string patten = "[A-Za-z]";
            Match isAlp = Regex.Match(agency_no, patten);
            return isAlp.Success; //匹配
        }
    }
}
