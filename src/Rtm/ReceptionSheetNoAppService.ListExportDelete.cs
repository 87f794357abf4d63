/*
 * Turns travel reception records into DTOs, exports a filtered list of them to an Excel file, and
 * checks inserts and deletes. The list projection joins branch info to add a branch name, while
 * the detail projection and GetAllVipLabel leave it out. Export loads every matching row, passes
 * the rows through HandleExportDatas, and then calls createExcel. createExcel chooses xls or xlsx
 * by row count, writes the file and returns a path relative to the client. Delete runs its
 * validation and all removals inside one database transaction, and record sheets that use the
 * reception number block the delete.
 */
using Gma.QrCodeNet.Encoding;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Web;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class ReceptionSheetNoAppService
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;





        protected override IQueryable<ReceptionDTO> CreateBaseEntityDTO(IQueryable<t_rm_travel_reception> entities)
        {
            // The join uses into and DefaultIfEmpty, so it is a left join: a reception whose
            // branch_no matches no branch still appears, and its branch_name is then an empty
            // string.
            IQueryable<ReceptionDTO> result = from e in entities
                                              join bb in Repository.t_bd_branch_info on e.branch_no equals bb.branch_no into left1
                                              from branch in left1.DefaultIfEmpty()
                                              select new ReceptionDTO
                                              {
                                                  reception_no = e.reception_no,
                                                  branch_no = e.branch_no, 
                                                  branch_name = (branch == null ? "" : branch.branch_name),
                                                  memo = e.memo
                                              };
            return result;
        }

        /// <summary>
        /// 导出
        /// </summary>
        public virtual bool Export(List<Expression<Func<ReceptionDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<ReceptionDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            int totalCount;
            try
            {
                // totalCount comes from LoadData and is used only to detect an empty result.
                var rows = LoadData(exps, null, null, orderBy, asc, out totalCount);

                // With no matching rows, no file is created, filePath is left as it was and the
                // caller gets this message.
                if (totalCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // The rows pass through HandleExportDatas before they are written, so any change
                // it makes to them shows in the file.
                HandleExportDatas(rows);

                // The formatters and styles are passed empty, so no per-column formatter or style
                // is supplied from here.
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = new Dictionary<string, string>();
                // Columns are sorted by orderIndex, and that order becomes the column order in the
                // sheet.
                List<ExcelColumn> lstColumns = columns.OrderBy(e => e.orderIndex).ToList();

                filePath = createExcel(rows, lstColumns, formatters, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception during loading or writing becomes the returned error text with a
                // false result, not a thrown exception.
                error = ex.Message;
                return false;
            }
        }


        protected virtual string createExcel(List<ReceptionDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // Legacy .xls sheets hold at most 65,536 rows. Here 65,534 rows give an .xls file and
            // 65,535 or more give an .xlsx file.
            bool is2007 = rows.Count() >= 65535;
            // The reportName condition sets the file title. If it is missing, the title is
            // "report".
            string tempTitle = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string fileName = CreateFileName(tempTitle, is2007);
            string path = GetServerExportPath();
            string exportFile = Path.Combine(path, fileName);
            List<ExcelColumn> lstColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX<ReceptionDTO>(rows, lstColumns, formatters, styles, exportFile);
            else
                ExcelHelper.GenerateExcel<ReceptionDTO>(rows, lstColumns, formatters, styles, exportFile);

            string filePath = GetClientExportFilePath(fileName);

            return filePath;
        }

        /// <summary>
        /// Each character that is invalid in a file name is replaced with '_', and a timestamp down
        /// to the second is appended. For example, "a/b" with is2007 false becomes
        /// "a_b_yyyy-MM-dd_HHmmss.xls". A null or empty name skips the replacement, so the name
        /// starts with the underscore.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;

            string fileExtend = "xls";
            if (is2007)
            {
                fileExtend = "xlsx";
            }

            if (!string.IsNullOrEmpty(reportName))
            {
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    reportName = reportName.Replace(c, '_');
                }
            }

            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), fileExtend);

            return fileName;
        }
        /// <summary>
        /// 前端下载路径
        /// </summary>
        private string GetClientExportFilePath(string fileName)
        {
            // Only the file name varies: the front end downloads from this fixed relative folder.
            return "ExportFiles/" + fileName;
        }
        protected override IQueryable<ReceptionDTO> CreateBaseDetailEntityDTO(IQueryable<t_rm_travel_reception> entities)
        {
            // There is no branch join here, so branch_name keeps its default value in detail
            // results.
            IQueryable<ReceptionDTO> result = from e in entities
                                         select new ReceptionDTO
                                         {
                                             reception_no = e.reception_no,
                                             branch_no = e.branch_no,
                                             memo = e.memo
                                         };
            return result;
        }
        protected override bool ValidateBeforeInsert(t_rm_travel_reception entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // The duplicate check covers every reception row, whatever its branch. Base validation
            // runs only when no row has this reception_no.
            var list = Repository.t_rm_travel_reception.Where(l => l.reception_no == entity.reception_no);
            if (list.Count() > 0)
            {
                message = string.Format("已存在编号为【{0}】的接待单号！", entity.reception_no);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
        /// <summary>
        /// Returns every reception with no filter and no branch name.
        /// </summary>
        public List<ReceptionDTO> GetAllVipLabel()
        {
            IQueryable<ReceptionDTO> result = from t in Repository.t_rm_travel_reception
                                              select new ReceptionDTO
                                              {
                                                  reception_no = t.reception_no,
                                                  branch_no = t.branch_no,
                                                  memo = t.memo
                                              };
            return result.ToList();
        }
        public override bool Delete(ReceptionDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null argument is thrown before the try, so the caller gets an exception instead of
            // a false result.
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                var entity = CreateEntityForDelete(data);
                // The validation, both removals and the save share this transaction. If an
                // exception occurs, the using block disposes the transaction without a commit.
                using (var tran = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    // The entity built from the DTO is removed first. All stored rows with the
                    // same reception_no are then removed too, so none of them remain after the
                    // single Save.
                    Repository.Remove(entity);

                    var list_vip = Repository.t_rm_travel_reception.Where(t => t.reception_no == data.reception_no).ToList();
                    if (list_vip.Count > 0)
                    {
                        Repository.Remove(list_vip);
                    }

                    // Save runs before Commit, so the removals become permanent only once the
                    // commit succeeds.
                    Repository.Save();
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// A delete is refused when even one t_rm_record_sheet row references this reception_no.
        /// Base validation is not called here.
        /// </summary>
        protected override bool ValidateBeforeDelete(t_rm_travel_reception entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            //存在关联记录，提示
            var list2 = Repository.t_rm_record_sheet.Where(t => t.reception_no == entity.reception_no).ToList();
            if (list2.Count > 0)
            {
                message = "该接待单号下存在接待记录,禁止删除!";
                return false;
            }
            return true;
        }
    }
}
