/*
 * Implements the travel agency master-data service on BaseInfoAppService. It maps DTOs to
 * t_bd_travel_agency entities, validates inserts and edits, finds agencies that clash by phone,
 * name or code, lists classes and agencies for trees, and exports filtered lists to Excel. Insert
 * validation runs in a fixed order: code check or generation, then the parent prefix, then the
 * duplicate, class and province checks, and finally the base check. Export loads rows through
 * LoadData and hands sorted columns to createExcel. createExcel writes under ~/ExportFiles and
 * returns a client-relative path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.IO;
using System.Web;
using System.Security.AccessControl;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTravelAgencyAppService : BaseInfoAppService<RptTravelAgencyListDTO, RptTravelAgencyDTO, t_bd_travel_agency>
    {
        private ISysSettingService _sysSetSrv = new SysSettingService();
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        #region spi_ext
        //框架
        protected override Expression<Func<RptTravelAgencyListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Child codes begin with the parent's code, so this ordering places each child after
            // its parent. For example, "0001" sorts before "00010001", which sorts before "0002".
            Expression<Func<RptTravelAgencyListDTO, object>> orderBy = t => t.agency_no; // orderBy
            return orderBy;
        }

        //crud
        protected t_bd_travel_agency CreateEntity(RptTravelAgencyDTO dto, string operId, string branchNo)
        {
            // Stamps the operator id and the current local server time. Display-only DTO fields
            // such as agency_cls_name, province_name and pay_name are not copied, and
            // parent_agency_no becomes parent_agency. branchNo is not read.
            var entity = new t_bd_travel_agency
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
                bank_name=dto.bank_name,
                bank_address=dto.bank_address,
                bank_cardno=dto.bank_cardno,
                pay_way=dto.pay_way,
                parent_agency=dto.parent_agency_no
    
            };
            return entity;
        }

        //crud
        protected override t_bd_travel_agency CreateEntity(RptTravelAgencyDTO dto, string operId)
        {
            // This override has the same mapping as the three-argument overload, without the
            // branch argument.
            var entity = new t_bd_travel_agency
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
            return entity;
        }
        protected override t_bd_travel_agency CreateEntityForDelete(RptTravelAgencyListDTO dto)
        {
            // Carries only the key; every other field of the entity stays at its default.
            var entity = new t_bd_travel_agency()
            {
                agency_no = dto.agency_no
            };
            return entity;
        }

        /// <summary>
        /// 导出excel
        /// </summary>
        /// <param name="columns">excel列</param>
        /// <param name="conditions">excel抬头</param>
        public virtual bool Export(List<Expression<Func<RptTravelAgencyListDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<RptTravelAgencyListDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int total;
                // The two nulls are passed straight to LoadData. total is its out count, and 0
                // makes the method return false with a message instead of writing an empty
                // workbook.
                var rows = LoadData(exps, null, null, orderBy, asc, out total);
                if (total==0)
                {
                    error = "没有数据导出！";
                    return false;
                }                
                // A virtual hook for adjusting rows in place before they are written; the base
                // version is empty.
                this.HandleExportDatas(rows);

                // Left empty, so createExcel formats cells only through the style strings.
                var exportConfigTpl = new Dictionary<string, ExcelColumnFormatter>();
                var styleTpl = CreateExcelColumnStyleDic();

                // LINQ OrderBy is stable, so columns that share an orderIndex keep the caller's
                // order.
                var columns2 = columns.OrderBy(e => e.orderIndex).ToList();
                // filePath is assigned only on this success path; on the false paths, the ref
                // value the caller passed in is left unchanged.
                filePath = this.createExcel(rows, columns2, exportConfigTpl, styleTpl, conditions);

                return true;
            }
            catch(Exception exc)
            {
                // Any failure while loading or writing is reported as false plus the exception
                // message, never rethrown.
                error = exc.Message;
                return false;
            }
        }

        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // date, outOfDate, qty, amount, price and rate are read from system settings on each
            // call, so a settings change shows up in the next export; the other three formats are
            // fixed.
            return new Dictionary<string, string>
            {
                { "date",this.SysSettingSrv.GetDateFormat() },
                { "datetime", "yyyy-MM-dd HH:mm:ss" },
                { "outOfDate", this.SysSettingSrv.GetDateFormat() },
                { "qty", this.SysSettingSrv.GetQtyFormat() },
                { "amount", this.SysSettingSrv.GetAmountFormat() },
                { "price", this.SysSettingSrv.GetPriceFormat() },
                { "rate", this.SysSettingSrv.GetRateFormat() },
                { "percent", "0.00%" },
                { "dateNotBySetting", "yyyy-MM-dd" }
            };
        }

        /// <summary>
        /// Receives the loaded list itself, so an override can change rows in place before they are
        /// written.
        /// </summary>
        protected virtual void HandleExportDatas(List<RptTravelAgencyListDTO> lst)
        {

        }

        protected virtual string createExcel(
            List<RptTravelAgencyListDTO> rows, 
            List<ExcelColumn> columns, 
            Dictionary<string, ExcelColumnFormatter> formatters, 
            Dictionary<string, string> styles, 
            Dictionary<string, JToken> conditions)
        {
            // The .xls format caps a sheet at 65,536 rows, so 65,535 rows or more switch to the
            // .xlsx writer. For example, 70,000 rows produce .xlsx, and 1,000 rows produce .xls.
            var is2007 = rows.Count() >= 65535;

            // Uses "report" as the base name when conditions has no reportName key.
            var rptName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fName = this.CreateFileName(rptName, is2007);
            var serverPath = this.GetServerExportPath();
            var filePath = Path.Combine(serverPath, fName);


            // Export has already sorted these columns, so on that path this second sort leaves the
            // order unchanged.
            var columns2 = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, columns2, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel(rows, columns2, formatters, styles, filePath);
            // The caller gets "ExportFiles/<name>", relative to the site root, rather than the
            // physical path that was written.
            var filePath2 = this.GetClientExportFilePath(fName);
            return filePath2;
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string strX = string.Empty;
            string extension = "xls";
            if (is2007)
            {
                extension = "xlsx";
            }
            // For example, "Daily/List" becomes "Daily_List_<yyyy-MM-dd_HHmmss>.xls". A null name
            // formats as empty, giving "_<timestamp>.xls". Two exports with the same name in the
            // same second collide.
            strX += string.Format("{0}_{1}." + extension, ToFileNamePart(reportName), DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));

            return strX;
        }

        private static string ToFileNamePart(string name)
        {
            // A null or empty name is returned as is; the caller's string.Format then renders it
            // as empty text.
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            var invalid = Path.GetInvalidFileNameChars();
            // Replaces each character listed by Path.GetInvalidFileNameChars with '_' one by one,
            // so the result has the same length as the input.
            var chars = name.Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray();
            return new string(chars);
        }

        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }
        private string GetServerExportPath()
        {
            // Requires a current HttpContext; the physical folder comes from mapping ~/ExportFiles
            // against the running site.
            string path = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                DirectoryInfo info = Directory.CreateDirectory(path);

                DirectorySecurity dSecurity = new DirectorySecurity();
                // Runs only when the folder is first created. ContainerInherit with InheritOnly
                // marks this Modify rule for IIS_IUSRS for subfolders rather than for the folder's
                // own entry.
                dSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));

                info.SetAccessControl(dSecurity);
            }
            return path;
        }

        #region save
        /// <summary>
        /// The order matters: the code is checked or generated first, then the parent prefix is
        /// added, and only then is the duplicate test made, so that test sees the final code.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_bd_travel_agency entity, string operId, string operName, string branchNo, string branchName,
            ref string message)
        {
            //当没有填写编号的时候，自动进行生成 
            if (string.IsNullOrEmpty(entity.agency_no)==false && entity.agency_no.Length != 4)
            {
                // The length test runs before the parent prefix is added, so the user always
                // supplies just the four-character suffix; for example, "12" is rejected and
                // "0012" is accepted.
                message = "请输入4位长度的旅行社编码！";
                return false;
            }
            if(string.IsNullOrEmpty(entity.agency_no))
            {
                // Reads every agency code; the descending order does not affect the result,
                // because the numbers are sorted again below.
                List<string> list = Repository.t_bd_travel_agency.OrderByDescending(s => s.agency_no).Select(s => s.agency_no).ToList();
                List<int> ilist = new List<int>();
                foreach (string str1 in list)
                {
                    // Codes with Latin letters are skipped, so "A001" never feeds the next number.
                    if (IsHavingAlp(str1) == false)
                    {
                        // Only the last four characters count, so the child code "00010012"
                        // contributes "0012", and a code shorter than four, such as "15", is used
                        // whole.
                        string num = str1.Length >= 4 ? str1.Substring(str1.Length - 4, 4) : str1;
                        ilist.Add(SIConverter.TryInt(num));
                    }
                }
                if (ilist.Count > 0)
                {
                    // Sorts in descending order so that ilist[0] is the largest number seen.
                    ilist.Sort((x, y) => -x.CompareTo(y));
                    // Adds one and pads to four digits: a maximum of 12 gives "0013". PadLeft
                    // never truncates, so 9999 gives "10000".
                    entity.agency_no = (ilist[0] + 1).ToString().PadLeft(4, '0');
                }
                else
                {
                    // With no numeric codes at all, numbering starts at "0001".
                    entity.agency_no = "0001";
                }

            }
            if (!string.IsNullOrEmpty(entity.parent_agency))
            {
                var parentAgency = this.Repository.t_bd_travel_agency.Where(l => l.agency_no == entity.parent_agency);
                // The parent must already exist as a full code; otherwise the insert is refused
                // before the code is changed.
                if (parentAgency.Count() == 0)
                {
                    message = string.Format("上级旅行社【{0}】不存在！", entity.parent_agency);
                    return false;
                }
                // Prefixes the parent's code, so parent "0001" and suffix "0003" give "00010003".
                // Grandchildren therefore grow by four characters per level.
                entity.agency_no = entity.parent_agency + entity.agency_no;
            }
            //判断新记录Key是否重复
            var agency = this.Repository.t_bd_travel_agency.Where(l => l.agency_no == entity.agency_no);
            // Checks the final, possibly prefixed, code against existing rows.
            if (agency.Count() > 0)
            {
                message = string.Format("已存在编号为【{0}】的旅行社！", entity.agency_no);
                return false;
            }
            //判断类别是否正确
            var agencyCls = Repository.t_bd_travel_agency_cls.FirstOrDefault(t => t.agency_cls_no == entity.agency_cls_no.Trim());
            // agency_cls_no must be non-null because it is trimmed; the lookup compares the
            // trimmed text with stored class codes.
            if (agencyCls == null)
            {
                message = string.Format("不存在旅行社类别【{0}】！", entity.agency_cls_no.Trim());
                return false;
            }
            //判断省份是否正确
            var province = Repository.t_bd_province_info.FirstOrDefault(t => t.province_no == entity.province_no.Trim());
            // province_no must be non-null for the same reason; a missing province stops the
            // insert with a message naming it.
            if (province == null)
            {
                message = string.Format("不存在省份【{0}】！", entity.province_no.Trim());
                return false;
            }

            // Only after all local checks pass does the base validation run and decide the result.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeModify(t_bd_travel_agency entity, string operId, string operName, string branchNo, string branchName,
            ref string message)
        {
            // Only an agency listed as its own parent is rejected. No existence check is made for
            // the parent, and the base validation is not called.
            if (!string.IsNullOrEmpty(entity.parent_agency))
            {
                if (entity.parent_agency == entity.agency_no)
                {
                    message = "上级旅行社编号不能与旅行社编号相同！";
                    return false;
                }
            }
            return true;
        }
        #endregion


        public List<RptTravelAgencyListDTO> ValidatePhoneOrName(string phone,string agency_name,string agency_no)
        {

            // Matches any agency with the same phone, name or code. The phone test is skipped for
            // an empty string, so agencies with blank phones do not all match each other. Only
            // agency_no is filled in each result.
            var retVal = this.Repository.t_bd_travel_agency
                .Where(t =>
                    (t.phone == phone && t.phone!="") ||
                    t.agency_name == agency_name || t.agency_no==agency_no)
                .Select(m => new RptTravelAgencyListDTO
                {
                    agency_no=m.agency_no
                }).ToList();
                return retVal;
        
        }

        #region 树形
        public List<AgencyClsDTO> QueryTreeItemClass(Dictionary<string, JToken> conditions)
        {
            var repo = this.Repository;

            Expression<Func<t_bd_travel_agency_cls, bool>> exp = e => true;

            // The filter matches every class, and agency_cls_no is the sort key; the conditions
            // argument is not read.
            var q = repo.Query(exp, e => e.agency_cls_no, true);

            // Rows are loaded first, so Convert runs in memory on the fetched entities.
            var list = q.ToList().Select(b => Convert(b)).ToList();

            return list;
        }
        /// <summary>
        /// Labels each node as "[code]name". A parent code that is null, blank or the literal
        /// "NULL" becomes "", which marks a root. agency_cls_no must be non-null because it is
        /// trimmed.
        /// </summary>
        private AgencyClsDTO Convert(t_bd_travel_agency_cls c)
        {
            AgencyClsDTO dto = new AgencyClsDTO()
            {
                agency_cls_no = c.agency_cls_no,
                agency_cls_name = "[" + c.agency_cls_no.Trim() + "]" + c.agency_cls_name,
                parent_cls_no = (c.parent_cls_no == null || c.parent_cls_no.Trim() == "" || c.parent_cls_no.Trim() == "NULL" ? "" : c.parent_cls_no)                
            };

            return dto;
        }
        public List<AgencyDTO> QueryTreeItem(Dictionary<string, JToken> conditions)
        {
            var repo = this.Repository;

            Expression<Func<t_bd_travel_agency, bool>> exp = e => true;

            // Loads every agency ordered by code; the conditions argument is not read.
            var q = repo.Query(exp, e => e.agency_no, true);

            var list = q.ToList().Select(b => Convert(b)).ToList();

            return list;
        }
        /// <summary>
        /// The label is "[trimmed code]name"; parent_agency is copied unchanged, including null.
        /// </summary>
        private AgencyDTO Convert(t_bd_travel_agency c)
        {
            AgencyDTO dto = new AgencyDTO()
            {
                agency_no = c.agency_no,
                agency_name = "[" + c.agency_no.Trim() + "]" + c.agency_name,
                parent_agency = c.parent_agency
            };

            return dto;
        }
        #endregion

        /// <summary>
        /// True when the code holds any ASCII Latin letter. Insert numbering uses this test to skip
        /// codes such as "A001". Regex.Match throws when given null.
        /// </summary>
        public bool IsHavingAlp(string agency_no)
        {
            var pattern = @"[A-Za-z]";
            var match = Regex.Match(agency_no, pattern);
            return match.Success;
        }
        #endregion

    }
}
