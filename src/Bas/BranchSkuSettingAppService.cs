/*
 * Serves branch-per-category SKU settings. It turns settings DTOs into t_bd_branchcls_sku entities
 * for the inherited insert, modify and delete operations, validates them against stored settings
 * and the category table, and exports filtered lists to Excel. An insert needs a branch and
 * category pair that is not yet configured and a category that exists, while a modify checks only
 * the category. Export loads data, runs the HandleExportDatas hook and hands off to createExcel,
 * which writes under ~/ExportFiles and returns the file's web-relative path. QueryTreeItemClass
 * lists every branch as an Id and display-name pair.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 菜单地址：编码表-门店SKU数、普通商品进销标准、自采直送商品进销标准/门店SKU设置
    /// 建立时间 :2014/6/3 15:20:45
    /// </summary>
    public class BranchSkuSettingAppService : BaseInfoAppService<BranchSkuSettingListDTO, BranchSkuSettingDTO, t_bd_branchcls_sku>
    {
        ISysSettingService _sysSetSrv = new SysSettingService();
        ISheetNoService _sheetNoSrv = new SheetNoService();
        protected override Expression<Func<BranchSkuSettingListDTO, object>> CreateDefaultOrderByExpression()
        {
            // The category code item_clsno is the sort key used as the default order.
            Expression<Func<BranchSkuSettingListDTO, object>> exp = t => t.item_clsno;
            return exp;
        }

        /// <summary>
        /// 创建实体（用于新增或修改）
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected t_bd_branchcls_sku CreateEntity(BranchSkuSettingDTO dto, string operId, string branchNo)
        {
            // The branch code is taken from the DTO, and the operator id and server local time are
            // stamped each time an entity is built.
            t_bd_branchcls_sku entity = new t_bd_branchcls_sku()
            {

                branch_no = dto.branch_no,//营运范围(自动取当前门店)编码
item_clsno = dto.item_clsno,//类别编码
sku = dto.sku,//SKU数设定
memo = dto.memo,//备注

                oper_id = operId,
                oper_date = DateTime.Now,
            };
            return entity;
        }

        protected override t_bd_branchcls_sku CreateEntity(BranchSkuSettingDTO dto, string operId)
        {
            t_bd_branchcls_sku entity = new t_bd_branchcls_sku()
            {

                branch_no = dto.branch_no,//营运范围(自动取当前门店)编码
item_clsno = dto.item_clsno,//类别编码
sku = dto.sku,//SKU数设定
memo = dto.memo,//备注

                oper_id = operId,
                oper_date = DateTime.Now,
            };
            return entity;
        }

        protected override t_bd_branchcls_sku CreateEntityForDelete(BranchSkuSettingListDTO dto)
        {
            // Only the branch and category codes are filled. ValidateBeforeInsert keeps that pair
            // unique, so it singles out one setting.
            return new t_bd_branchcls_sku()
            {
                item_clsno = dto.item_clsno,
                branch_no = dto.branch_no
            };
        }

        /// <summary>
        /// 导出 - 普通商品进销标准！生成Excel报表，返回报表文件地址
        /// </summary>
        /// <param name="exps">适用于参数formMain模式的标准搜索条件区域！</param>
        /// <param name="columns">在此指定导出哪些列，列的标题是什么，列的顺序！</param>
        /// <param name="conditions">控件传过来的数据，如查询时间、输入的条码编码等</param>
        /// <param name="orderBy">查询结果按什么进行排序</param>
        /// <param name="asc">查询结果的排序方式</param>
        /// <param name="filePath">返回的报表文件地址</param>
        /// <param name="error">出现异常时的描述</param>
        /// <returns></returns>
        public virtual bool Export(List<Expression<Func<BranchSkuSettingListDTO, bool>>> exps,
                                List<ExcelColumn> columns,
                                Dictionary<string, JToken> conditions,
                                Expression<Func<BranchSkuSettingListDTO, object>> orderBy, bool? asc,
                                ref string filePath, ref string error)
        {
            try
            {
                // Named arguments leave LoadData's other parameters at their defaults. The total,
                // not the list size, decides whether there is anything to export.
                int total = 0;
                //获取要导出的数据
                List<BranchSkuSettingListDTO> lst = LoadData(exps, orderBy: orderBy, asc: asc, totalCount: out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                //导出前对导出的数据进行处理
                HandleExportDatas(lst);

                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = this.CreateExcelColumnStyleDic();
                var sortColumns = columns.OrderBy(e => e.orderIndex).ToList();

                filePath = createExcel(lst, sortColumns, formatters, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                // Errors from loading, from the settings service or from file writing all end
                // here. The message goes back in error, the result is false, and filePath is left
                // unchanged.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 创建Excel样式字典！
        /// </summary>
        /// <returns></returns>

        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // Format strings are fetched from the settings service on every call, so a settings
            // change shows up in the next export.
            return new Dictionary<string, string>
            {
                {"date"    , SysSettingSrv.GetDateFormat()},
                {"datetime", "yyyy-MM-dd HH:mm:ss"},
                {"outOfDate", SysSettingSrv.GetDateFormat()},
                {"qty"     , SysSettingSrv.GetQtyFormat()},
                {"amount"  , SysSettingSrv.GetAmountFormat()},
                {"price"   , SysSettingSrv.GetPriceFormat()},
                {"rate"    , SysSettingSrv.GetRateFormat()},
                {"percent" , "0.00%"}, //百分比 固定为2位小数，不可改变！
                {"dateNotBySetting"  , "yyyy-MM-dd"},
            };
        }


        /// <summary>
        /// This is an extension point for subclasses; the base implementation leaves the rows
        /// untouched.
        /// </summary>
        protected virtual void HandleExportDatas(List<BranchSkuSettingListDTO> lst)
        {

        }

        protected virtual string createExcel(List<BranchSkuSettingListDTO> rows,
                                            List<ExcelColumn> columns,
                                            Dictionary<string, ExcelColumnFormatter> formatters,
                                            Dictionary<string, string> styles,
                                            Dictionary<string, JToken> conditions)
        {
            //导出文件名
            var is2007 = rows.Count() >= 65535;
            // A missing reportName falls back to report. Together with the row count above (65535
            // or more rows chooses .xlsx, fewer chooses .xls), it sets the file name.
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string fileName = this.CreateFileName(reportName, is2007);
            string filePath = GetServerExportPath();
            string combinefilePath = Path.Combine(filePath, fileName);

            var sortColumns = columns.OrderBy(e => e.orderIndex).ToList();

            if (is2007)
                ExcelHelper.GenerateExcelXLSX<BranchSkuSettingListDTO>(rows, sortColumns, formatters, styles, combinefilePath);
            else
                ExcelHelper.GenerateExcel<BranchSkuSettingListDTO>(rows, sortColumns, formatters, styles, combinefilePath);

            // Only the web-relative ExportFiles/ path is returned; the physical path stays on the
            // server.
            string clientEmptyFilePath = GetClientExportFilePath(fileName);

            return clientEmptyFilePath;
        }

        /// <summary>
        /// 按规则为报表命名！
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="is2007">如果导出数据小于65535条，则is2007为False；大于将使用xlsx格式，is2007设置为True</param>
        /// <returns></returns>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string result = string.Empty;
            string ext = "xls";
            if (is2007== true)
            {
                ext = "xlsx";
            }
            // Null or empty names skip cleaning. Either way they format as empty text, and the
            // name then begins with an underscore.
            if (!string.IsNullOrEmpty(reportName))
            {
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    // Each character from Path.GetInvalidFileNameChars becomes an underscore, so
                    // Sales:Q1 becomes Sales_Q1.
                    reportName = reportName.Replace(c, '_');
                }
            }
            // This gives reportName_yyyy-MM-dd_HHmmss.ext, with the time taken to the second.
            result += string.Format("{0}_{1}." + ext, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));

            return result;
        }
        private string GetClientExportFilePath(string fileName)
        {
            // The path is relative to the site root and matches the ~/ExportFiles folder that
            // GetServerExportPath maps.
            return "ExportFiles/" + fileName;
        }
        private string GetServerExportPath()
        {
            // The folder is resolved through HttpContext.Current, so this works only while a web
            // request is being handled.
            var path = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                DirectoryInfo info = Directory.CreateDirectory(path);
                //用户组或用户，指定此用户需要的权限；这个用户在本机器上一定真实存在
                var iisUser = "IIS_IUSRS";
                DirectorySecurity exportDir = new DirectorySecurity();
                // Modify is granted with ContainerInherit plus InheritOnly. The rule is inherited
                // by subfolders created later and does not apply to the folder itself or its
                // files.
                exportDir.AddAccessRule(new FileSystemAccessRule(iisUser,
                         FileSystemRights.Modify,
                          InheritanceFlags.ContainerInherit,
                          PropagationFlags.InheritOnly,
                          AccessControlType.Allow));
                // This runs only on first creation; an existing folder keeps whatever permissions
                // it already has.
                info.SetAccessControl(exportDir);
            }

            return path;
        }

        protected override bool ValidateBeforeInsert(t_bd_branchcls_sku entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // This is an exact match on branch and the untrimmed category code, and any existing
            // row blocks the insert.
            var dbOrders = Repository.t_bd_branchcls_sku.Where(l => l.branch_no == entity.branch_no && l.item_clsno==entity.item_clsno);
            if (dbOrders.Count() > 0)
            {
                message = string.Format("该门店下已存在此类别SKU数设置，请重新选择类别！");
                return false;
            }
            // The lookup trims the incoming code, so a code such as 01 with a trailing space still
            // finds category 01.
            t_bd_item_cls dbDto = Repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == entity.item_clsno.Trim());
            if (dbDto == null)
            {
                message = string.Format("不存在商品类别【{0}】！", entity.item_clsno.Trim());
                return false;
            }
            // The checks here pass first; the base rules run last and decide the final result.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// A modify only requires the category to exist. It returns true without running the base
        /// validation or the duplicate check.
        /// </summary>
        protected override bool ValidateBeforeModify(t_bd_branchcls_sku entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            t_bd_item_cls dbDto = Repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == entity.item_clsno.Trim());
            if (dbDto == null)
            {
                message = string.Format("不存在商品类别【{0}】！", entity.item_clsno.Trim());
                return false;
            }
            return true;
        }

        public List<BranchSkuSettingListDTO> ValidateRepeat(string branch_no, string item_clsno)
        {
            // Matches are projected into DTOs carrying only item_clsno, so an empty list means the
            // branch has no setting for that category yet.
            var query = Repository.t_bd_branchcls_sku.Where(t => t.branch_no == branch_no&&t.item_clsno== item_clsno).Select(m=>new BranchSkuSettingListDTO { item_clsno=m.item_clsno});
            return query.ToList();
        }

        public List<BranchInfoDTO> QueryTreeItemClass(Dictionary<string, JToken> conditions)
        {
            // The always-true predicate loads every branch, with branch_no as the sort key. The
            // results are materialized with ToList before Convert runs, because Convert is a plain
            // method that a query provider cannot translate.
            var branchs = Repository.Query<t_bd_branch_info, string>(e => true, e => e.branch_no, true);

            //将PO对象转换为DTO对象
            var dtos = branchs.ToList().Select(b => Convert(b)).ToList();
            return dtos;
        }

        private BranchInfoDTO Convert(t_bd_branch_info c)
        {
            // The display name is the trimmed code in brackets before the branch name, for example
            // [001]Main, while Id keeps the code untrimmed.
            BranchInfoDTO dto = new BranchInfoDTO()
            {
                Id = c.branch_no,
                Name = "[" + c.branch_no.Trim() + "]" + c.branch_name
            };
            return dto;
        }

    }
}
