/*
 * Runs the member stored-value plan workflow over t_rm_vipsave_plan and its child tables
 * t_rm_vipsave_branch (the branches a plan covers) and t_rm_vipsave_sendamt (save and send amount
 * tiers). Insert, Modify and Delete each build and validate the plan row inside one database
 * transaction, then write or replace the child rows, and reach Commit only after the last Save.
 * UpdateSheetStatus moves a plan to a new flag code and records who approved or stopped it, and
 * ValidateBeforeDelete refuses plans already at "1" or "2". The class also answers branch,
 * per-branch plan and tier queries, and exports the plan list to Excel under ~/ExportFiles.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Security.AccessControl;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipSavePlanAppService : BaseInfoAppService<VipSavePlanListDTO, VipSavePlanDTO, t_rm_vipsave_plan>
    {
        private ISysSettingService _sysSetSrv = new SysSettingService();
        /// <summary>
        /// Source of plan numbers, used by CreateEntity when a new plan arrives without one.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        public VipSavePlanAppService()
        {
        
        }
        
        /// <summary>
        /// 创建默认排序表达式
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<VipSavePlanListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<VipSavePlanListDTO, object>> exp = t => t.plan_no;
            return exp;
        }

        /// <summary>
        /// Insert uses this overload. A non-empty plan_no is kept, an empty one is replaced by a
        /// new "MS" number for branchNo, and approve_flag always starts at "0". end_date moves to
        /// 23:59:59 of its day, so D 00:00 becomes D 23:59:59, and a null end_date turns into
        /// 23:59:59 of DateTime.MinValue.
        /// </summary>
        protected t_rm_vipsave_plan CreateEntity(VipSavePlanDTO dto, string operId, string branchNo)
        {
            if (!string.IsNullOrEmpty(dto.plan_no))
            {
                return new t_rm_vipsave_plan()
                {
                    plan_no = dto.plan_no,
                    plan_name = dto.plan_name,
                    vip_type = dto.vip_type,
                    begin_date = dto.begin_date,
                    end_date = Convert.ToDateTime(dto.end_date).AddDays(1).AddSeconds(-1),
                    memo = dto.memo,
                    oper_man = operId,
                    oper_date = DateTime.Now,
                    approve_flag = "0"
                };
            }
            else
            {
                return new t_rm_vipsave_plan()
                {
                    plan_no = _sheetNoSrv.GetSheetNo("MS", branchNo),
                    plan_name = dto.plan_name,
                    vip_type = dto.vip_type,
                    begin_date = dto.begin_date,
                    end_date = Convert.ToDateTime(dto.end_date).AddDays(1).AddSeconds(-1),
                    memo = dto.memo,
                    oper_man = operId,
                    oper_date = DateTime.Now,
                    approve_flag = "0"
                };
            }
        }

        /// <summary>
        /// Modify uses this overload. plan_no and approve_flag are copied from the DTO unchanged,
        /// and begin_date must be present because .Value throws when it is null.
        /// </summary>
        protected override t_rm_vipsave_plan CreateEntity(VipSavePlanDTO dto, string operId)
        {
            return new t_rm_vipsave_plan()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                vip_type = dto.vip_type,
                begin_date = dto.begin_date.Value,
                end_date = Convert.ToDateTime(dto.end_date).AddDays(1).AddSeconds(-1),
                memo = dto.memo,
                oper_man = operId,
                oper_date = DateTime.Now,
                approve_flag = dto.approve_flag
            };
        }

        /// <summary>
        /// approve_flag is reread from the stored row, so Delete checks the saved state and not the
        /// list row. An unknown plan_no gives null, which ValidateBeforeDelete lets through.
        /// </summary>
        protected override t_rm_vipsave_plan CreateEntityForDelete(VipSavePlanListDTO dto)
        {
            return new t_rm_vipsave_plan()
            {
                plan_no = dto.plan_no,
                approve_flag = Repository.t_rm_vipsave_plan.Where(t => t.plan_no == dto.plan_no).Select(t => t.approve_flag).FirstOrDefault()
            };
        }
        public virtual bool Export(List<Expression<Func<VipSavePlanListDTO, bool>>> exps,
            List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions,
            Expression<Func<VipSavePlanListDTO, object>> orderBy, bool? asc,
            ref string filePath, ref string error)
        {
            try
            {
                int total;
                // total receives the count of matching rows that LoadData reports. Zero returns
                // false with a message instead of writing an empty file.
                List<VipSavePlanListDTO> lst = LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // This must run before createExcel, because it replaces flag codes with display
                // text in the list items themselves.
                HandleExportDatas(lst);
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = CreateExcelColumnStyleDic();
                var exportCols = columns.OrderBy(e => e.orderIndex).ToList();
                // filePath changes only on success. Any exception, including a rejected report
                // name, goes to error and the method returns false.
                filePath = createExcel(lst, exportCols, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {

            // Each style name maps to a format string. Most formats are read from system settings
            // on each call, while datetime, percent and dateNotBySetting are fixed.
            return new Dictionary<string, string>()
            {
                 {"date",base.SysSettingSrv.GetDateFormat()},
                 {"datetime","yyyy-MM-dd HH:mm:ss"},
                 {"outOfDate",base.SysSettingSrv.GetDateFormat()},
                 {"qty", base.SysSettingSrv.GetQtyFormat()},
                 {"amount", base.SysSettingSrv.GetAmountFormat()},
                 {"price", base.SysSettingSrv.GetPriceFormat()},
                 {"rate", base.SysSettingSrv.GetRateFormat()},
                 {"percent", "0.00%"},
                 {"dateNotBySetting","yyyy-MM-dd"}
            };

        }
        /// <summary>
        /// Replaces codes "0", "1" and "2" with their display text in place. Any other value, null
        /// included, is left unchanged.
        /// </summary>
        protected virtual void HandleExportDatas(List<VipSavePlanListDTO> lst)
        {
            foreach (var item in lst)
            {
                if (item.approve_flag == "0")
                {
                    item.approve_flag = "未审核";
                }
                else if (item.approve_flag == "1")
                {
                    item.approve_flag = "已审核";
                }
                else if (item.approve_flag == "2")
                {
                    item.approve_flag = "已终止";
                }

            }
        }
        protected virtual string createExcel(List<VipSavePlanListDTO> rows,
            List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters,
            Dictionary<string, string> styles,
            Dictionary<string, JToken> conditions)
        {
            // At 65535 rows the export switches to .xlsx and GenerateExcelXLSX. 65534 rows still
            // produce an .xls.
            var isv2007 = rows.Count() >= 65535;
            // Without a reportName condition the name starts with "report".
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string tmpFileName = CreateFileName(reportName, isv2007);
            string tmpPath = GetServerExportPath();
            string toCreateFile = Path.GetFullPath(Path.Combine(tmpPath, tmpFileName));
            string exportDir = Path.GetFullPath(tmpPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The resolved file's own folder must equal the export folder, compared without
            // trailing separators and ignoring case. A name that uses .., a rooted path, or a / or
            // \ that places the file in a subfolder causes the ArgumentException below, which
            // Export reports through error.
            string fileDir = (Path.GetDirectoryName(toCreateFile) ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!string.Equals(fileDir, exportDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("报表名称无效！");
            }
            var exportCols = columns.OrderBy(e => e.orderIndex).ToList();
            if (isv2007)
                ExcelHelper.GenerateExcelXLSX<VipSavePlanListDTO>(rows, exportCols, formatters, styles, toCreateFile);
            else
                ExcelHelper.GenerateExcel<VipSavePlanListDTO>(rows, exportCols, formatters, styles, toCreateFile);

            // Returns the site-relative ExportFiles/ path built from the bare file name, not the
            // server disk path.
            var filePath = GetClientExportFilePath(tmpFileName);
            return filePath;
        }
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string str2007 = "xls";
            if (is2007)
            {
                str2007 = "xlsx";
            }

            // Builds reportName, an underscore, the current time as yyyy-MM-dd_HHmmss, and the
            // extension .xls or .xlsx.
            fileName += string.Format("{0}_{1}." + str2007
               , reportName
               , DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;


        }

        private string GetClientExportFilePath(string fileName)
        {
            var fileUrl = "ExportFiles/" + fileName;
            return fileUrl;
        }

        private string GetServerExportPath()
        {
            // MapPath reads HttpContext.Current, so this works only while a request is being
            // handled.
            string path = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                DirectoryInfo dir = Directory.CreateDirectory(path);
                DirectorySecurity sec = new DirectorySecurity();
                // The IIS_IUSRS Modify rule uses container inheritance and is inherit-only. It
                // therefore applies to subfolders created later inside the new folder, not to the
                // folder itself or its files.
                sec.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dir.SetAccessControl(sec);
            }

            return path;
        }

        protected override bool ValidateBeforeInsert(t_rm_vipsave_plan entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {

            // Rejects a plan_no that is already stored, whether the caller supplied it or it was
            // just generated, before the base checks run.
            if (Repository.t_rm_vipsave_plan.Where(l => l.plan_no == entity.plan_no).Count()>0)
            {
                message = $"已存在方案号为【{entity.plan_no}】的小额储值方案！";
                return false;
            }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
        protected override bool ValidateBeforeDelete(t_rm_vipsave_plan entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Plans flagged "1" (approved) or "2" (stopped) are kept. Any other flag, null
            // included, may be deleted.
            if(entity.approve_flag=="1" || entity.approve_flag == "2")
            {
                message = $"已审核或已终止方案禁止删除！";
                return false;
            }
            return true;
        }


        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            var repo = new EvmetorRepository();
            var q = repo.t_bd_branch_info.Where(b => b.IsClose != "1" && b.trade_type != "5");
            // The area filter applies when isArea is set and areaNo is not blank. branch_clsno
            // must then start with the trimmed area code, so area "01" keeps class numbers that
            // begin with "01". Trim is called on areaNo, so it must not be null when isArea is
            // true.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                q = q.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // For a login branch other than "0000", a branch matches when the first four
                // characters of branch_no equal the login number, so "0003" matches "000301".
                // Trade type "1" also admits branches whose branch_header is the login branch and
                // every type "8" branch. Other trade types exclude types "5" and "8".
                if (loginTradeType == "1")
                {
                    q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim() || e.trade_type == "8");
                }
                else
                {
                    q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() && e.trade_type != "5" && e.trade_type != "8");
                }
            }
            else
            {
                // For login branch "0000", any operator other than "1001" sees only branches
                // headed by "0000" whose four-character prefix is not the number of a trade type
                // "1" branch. Operator "1001" keeps the list with only the closed and type "5"
                // exclusions.
                if (currentOperId != "1001")
                {
                    // The type "1" branch numbers are loaded into memory first, so Contains can be
                    // turned into a list check inside the outer query.
                    var chainStoreBranches = repo.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    q = q.Where(e => e.branch_header == "0000" && e.trade_type != "5" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                }
            }
            var filtered = q.Select(t => new BranchDTO
            {
                id = t.branch_no,
                name = t.branch_name,
                man = t.branch_man,
                tel = t.branch_tel
            });

            // The query runs here, once, and returns branch_no, branch_name, branch_man and
            // branch_tel for each remaining open branch.
            return filtered.ToList();
        }


        public List<string> GetPlanByBranchNo(string branch_no)
        {
            // Distinct removes repeats, because a plan's comma-separated branch list can add the
            // same branch more than once.
            IQueryable<string> q = Repository.t_rm_vipsave_branch.Where(t => t.branch_no == branch_no).Select(t => t.plan_no);
            return q.Distinct().ToList();
        }
        public override VipSavePlanDTO Insert(VipSavePlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null DTO throws. Every other failure returns null, with the message in error.
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The entity is built, and a new "MS" number drawn if needed, before the
                // transaction opens.
                var entity = CreateEntity(data, operId, branchNo);
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    BeforeInsert(entity, operId, operName, branchNo, branchName);
                    // If ValidateBeforeInsert fails, for example because the plan_no already
                    // exists, the transaction rolls back and the method returns null with the
                    // message in error.
                    if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    Repository.Add(entity);
                    // This first Save writes the plan row. AfterInsertDTO then adds the branch and
                    // tier rows and saves again, and both writes become permanent only at Commit.
                    // An exception before Commit leaves the using block without committing.
                    Repository.Save();
                    AfterInsert(entity, operId, operName, branchNo, branchName);
                    AfterInsertDTO(data,entity.plan_no,operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                // Runs after Commit and copies the final plan_no into the returned DTO.
                DealReturnDTOAfterInsert(data, entity, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Writes one branch row per comma-separated entry in data.branch_no and one tier row per
        /// save_amt item, all under plan_no, then saves. A null branch_no or save_amt throws, and
        /// Insert reports that through error without committing.
        /// </summary>
        protected void AfterInsertDTO(VipSavePlanDTO data,string plan_no,string operId, string operName, string branchNo, string branchName)
        {
            string strBranchNo = data.branch_no;
            // Split keeps empty pieces, so "A,,B" produces three rows and one of them has an empty
            // branch_no.
            foreach (string item in strBranchNo.Split(','))
            {
                var entityp = new t_rm_vipsave_branch();
                entityp.plan_no = plan_no;
                entityp.branch_no = item;
                Repository.Add(entityp);
            }
            foreach(VipSaveAmtDTO it in data.save_amt)
            {
                var de = new t_rm_vipsave_sendamt();
                de.plan_no = plan_no;
                de.save_amt = it.save_amt;
                de.send_amt = it.send_amt;
                Repository.Add(de);
            }
            Repository.Save();
        }
        protected override void DealReturnDTOAfterInsert(VipSavePlanDTO dto, t_rm_vipsave_plan entity, string operId, string operName, string branchNo, string branchName)
        {
            dto.plan_no = entity.plan_no;
        }
        public override VipSavePlanDTO Modify(VipSavePlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The DTO's plan_no and approve_flag are kept, so editing a plan does not reset
                // its flag to "0".
                var entity = CreateEntity(data, operId);
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    // Child rows are replaced, not merged. Every stored tier and branch row for
                    // the plan is removed, the DTO's lists are added, and one Save writes the
                    // update, removals and additions together. If anything throws before Commit,
                    // the transaction is not committed.
                    Repository.Update(entity);
                    /**
                     *修改先删除子表数据，再插入
                     */
                    List<t_rm_vipsave_sendamt> peopleSendAmountList = Repository.t_rm_vipsave_sendamt.Where(t => t.plan_no == data.plan_no).ToList();
                    if (peopleSendAmountList.Count > 0)
                    {
                        Repository.Remove(peopleSendAmountList);
                    }
                    List<t_rm_vipsave_branch> peopleBranchList = Repository.t_rm_vipsave_branch.Where(t => t.plan_no == data.plan_no).ToList();
                    if (peopleBranchList.Count > 0)
                    {
                        Repository.Remove(peopleBranchList);
                    }
                    string strBranchNo = data.branch_no;
                    foreach (string item in strBranchNo.Split(','))
                    {
                        var entityp = new t_rm_vipsave_branch();
                        entityp.plan_no = data.plan_no;
                        entityp.branch_no = item;
                        Repository.Add(entityp);
                    }
                    foreach (VipSaveAmtDTO it in data.save_amt)
                    {
                        var de = new t_rm_vipsave_sendamt();
                        de.plan_no = data.plan_no; 
                        de.save_amt = it.save_amt;
                        de.send_amt = it.send_amt;
                        Repository.Add(de);
                    }
                    Repository.Save();
                    AfterModify(entity, operId, operName, branchNo, branchName);
                    // AfterModify runs inside the transaction after the Save, so its work is
                    // committed together with the plan.
                    transaction.Commit();
                }
                DealReturnDTOAfterModify(data, entity, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
        protected override void DealReturnDTOAfterModify(VipSavePlanDTO dto, t_rm_vipsave_plan entity, string operId, string operName, string branchNo, string branchName)
        {
            dto.plan_no = entity.plan_no;
        }
        public override bool Delete(VipSavePlanListDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The stored approve_flag is read before the transaction opens.
                var entity = CreateEntityForDelete(data);
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // The plan row and all of its tier and branch rows are removed together by the
                    // single Save below, inside the transaction.
                    Repository.Remove(entity);
                    List<t_rm_vipsave_sendamt> peopleSendAmountList = Repository.t_rm_vipsave_sendamt.Where(t => t.plan_no == data.plan_no).ToList();
                    if (peopleSendAmountList.Count > 0)
                    {
                        Repository.Remove(peopleSendAmountList);
                    }
                    List<t_rm_vipsave_branch> peopleBranchList = Repository.t_rm_vipsave_branch.Where(t => t.plan_no == data.plan_no).ToList();
                    if (peopleBranchList.Count > 0)
                    {
                        Repository.Remove(peopleBranchList);
                    }
                    Repository.Save();
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public List<VipSaveAmtDTO> QueryAmtByNo(string plan_no)
        {
            // Returns the save and send amount pairs of one plan. An unknown plan_no gives an
            // empty list.
            var dw = Repository.t_rm_vipsave_sendamt.Where(t => t.plan_no == plan_no);
            return dw.Select(t => new VipSaveAmtDTO { save_amt = t.save_amt,send_amt = t.send_amt}).ToList();
        }
        /// <summary>
        /// Sets a plan's approve_flag to the given code and stamps oper_man and oper_date. Code "1"
        /// also records confirm_man and confirm_date, code "2" records stop_man and stop_date, and
        /// any other code changes only the flag and the operator fields.
        /// </summary>
        public bool UpdateSheetStatus(string plan_no, string approve_flag, string oper_id, ref string msg)
        {
            try
            {
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    // Only the first matching row is changed. No match returns false with a
                    // message asking for a refresh, and nothing is committed.
                    var peoplePlanList = Repository.t_rm_vipsave_plan.Where(t => t.plan_no == plan_no).ToList();
                    if (peoplePlanList.Count > 0)
                    {
                        var peoplePlan = peoplePlanList[0];
                        peoplePlan.approve_flag = approve_flag;
                        peoplePlan.oper_man = oper_id;
                        peoplePlan.oper_date = DateTime.Now;
                        if (approve_flag == "1")
                        {
                            peoplePlan.confirm_man = oper_id;
                            peoplePlan.confirm_date = DateTime.Now;
                        }
                        if (approve_flag == "2")
                        {
                            peoplePlan.stop_man = oper_id;
                            peoplePlan.stop_date = DateTime.Now;
                        }
                        Repository.Update(peoplePlan);
                        Repository.Save();
                        transaction.Commit();
                        return true;
                    }
                    else
                    {
                        msg = "该方案不存在，请刷新数据后重试！"; return false;
                    }
                }
            }
            catch (Exception)
            {
                // An exception returns false without setting msg, so msg keeps the value the
                // caller passed in.
                return false;
            }

        }
    }
}
