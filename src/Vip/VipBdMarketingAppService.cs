/*
 * Manages marketing plans that are stored as one master row, keyed by plan_no, plus certificate
 * rows that share that plan_no. It lets callers create, edit, delete, approve, stop, list and
 * export these plans. Insert, Modify and Delete first build entities from DTOs, then open a
 * database transaction, run the matching hook and validator, write master and certificate rows,
 * save once and commit; any exception becomes the error out-parameter. The approve_flag string
 * carries the plan's state: new and edited plans get "0", ApproveSheet moves "0" or empty to "1",
 * and StopSheet moves "1" to "2". Export loads every matching plan, relabels its flags and writes
 * an .xls or .xlsx file into a web folder, returning a site-relative path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Uses t_vip_bd_plan_master as the base entity, while the overrides below handle the
    /// certificate rows in t_vip_bd_plan_cert by hand.
    /// </summary>
    public class VipBdMarketingAppService : BaseInfoAppService<VipBdMarketingDTO, VipBdMarketingDetailDTO, t_vip_bd_plan_master>
    {
        protected ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// Supplies the new plan numbers requested in CreateNewMaster.
        /// </summary>
        protected ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Creates concrete service instances directly, so every instance of this service holds its
        /// own helpers.
        /// </summary>
        public VipBdMarketingAppService()
            : base()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
        }

        /// <summary>
        /// Runs inside the Insert transaction, just before validation. It stamps the operator and
        /// the current time again, although CreateNewMaster already set both.
        /// </summary>
        protected override void BeforeInsert(t_vip_bd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override void BeforeModify(t_vip_bd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        protected override Expression<Func<VipBdMarketingDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists fall back to ordering by plan number when the caller gives no order.
            Expression<Func<VipBdMarketingDTO, object>> orderby = t => t.plan_no;
            return orderby;
        }


        public override VipBdMarketingDetailDTO Insert(VipBdMarketingDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The plan number is taken from the sheet-number service before any transaction
                // opens, so the certificate rows built next can carry it.
                var master = CreateNewMaster(data,operId,branchNo);
                List<VipBdMarketingCertDTO> detailDtos = data.detail;
                //把明细DTO转成相应的实体，方便后续操作
                var details = new List<t_vip_bd_plan_cert>();
                // A null or empty detail list is allowed and gives a plan with no certificate
                // rows.
                if (detailDtos != null && detailDtos.Count() > 0)
                    details = detailDtos.Select(t => CreateDetails(t, master.plan_no)).ToList();
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    //插入前，进行插入校验
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    // When validation fails nothing has been written yet, and the validator fills
                    // error.
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }
                    //插入主表数据
                    this.Repository.Add(master);
                 
                    //插入子表数据
                    if (details != null && details.Count() > 0)
                    {
                        this.Repository.Add(details);
                    }
                    // Master and certificate rows reach the database in one Save, so the commit
                    // covers both or neither.
                    this.Repository.Save();
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    transaction.Commit();

                }
                // Copies the generated plan_no and the operator stamps back into the incoming DTO,
                // and that same DTO is returned to the caller.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                // Any exception is reported through error with a null result instead of being
                // thrown, including one from a null end_date in CreateNewMaster.
                error = ex.Message;
                return null;
            }

        }

        public override VipBdMarketingDetailDTO Modify(VipBdMarketingDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {

                // The rebuilt master resets approve_flag to "0" and keeps oper_man and oper_date
                // from the DTO, so an edited plan has to be approved again.
                var master = CreateUpdateMaster(data);
                List<VipBdMarketingCertDTO> detailDtos = data.detail;
                //把dtos转成相应的实体，方便后续操作
                var details = new List<t_vip_bd_plan_cert>();
                var removeEntities = new List<t_vip_bd_plan_cert>();
                // Certificates are replaced as a whole: every stored row for the plan is read
                // before the transaction opens and removed, then the rows built from the DTO are
                // added.
                if (detailDtos != null && detailDtos.Count() > 0)
                    details = detailDtos.Select(t => CreateDetails(t, master.plan_no)).ToList();

                //修改前，先查询出数据库中原有的子表实体
                removeEntities = this.Repository.t_vip_bd_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    //修改前，进行修改校验
                    BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;

                    }
                    //更新主表数据
                    this.Repository.Update(master);
                    //删除原有的子表数据
                    if (removeEntities != null && removeEntities.Count() > 0)
                        this.Repository.Remove(removeEntities);
                    //插入子表数据
                    if (details != null && details.Count() > 0)
                    {
                        this.Repository.Add(details);
                    }
                    // The master update, the removals and the re-inserts are saved together; if
                    // Save throws, the commit is skipped and the catch reports the message.
                    this.Repository.Save();
                    AfterModify(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }
                DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                return data;

            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Removes the plan and all of its certificate rows by plan_no, the only DTO field used
        /// here.
        /// </summary>
        public override bool Delete(VipBdMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                //创建需要删除的实体
                var entity = CreateEntityForDelete(data);
                //查询需要删除的子表数据
                List<t_vip_bd_plan_cert> detailEntities = this.Repository.t_vip_bd_plan_cert.Where(t => t.plan_no == data.plan_no).ToList(); ;

                using (var transaction = this.Repository.Database.BeginTransaction())
                    {
                        // On failure nothing has been removed yet, so the rollback only ends the
                        // transaction.
                        if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                        {
                            transaction.Rollback();
                            return false;
                        }

                        //删除主表数据
                        this.Repository.Remove(entity);
                        //删除子表数据
                        this.Repository.Remove(detailEntities);
                        // The master stub and the certificate list are removed in the same Save.
                        this.Repository.Save();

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

        /// <summary>
        /// Loads the stored plan by number, checks that it is still unapproved, then writes the
        /// approved state, the approver and the time in one saved update.
        /// </summary>
        public virtual bool ApproveSheet(VipBdMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // If no plan has this number, master is null and the validator's read of
                // approve_flag throws; the catch then returns false with the exception message.
                var master = this.Repository.t_vip_bd_plan_master.FirstOrDefault(t=>t.plan_no == data.plan_no);
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeApprove(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    var entity = CreateApproveMaster(master,operId);
                    this.Repository.Update(entity);
                    this.Repository.Save();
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

        /// <summary>
        /// Passes a null, empty or "0" flag; "1" (approved) and "2" (stopped) are refused with a
        /// message.
        /// </summary>
        protected virtual bool ValidateBeforeApprove(t_vip_bd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!string.IsNullOrEmpty(entity.approve_flag) && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }

            return true;
        }


        /// <summary>
        /// Follows the same flow as ApproveSheet, but only an approved plan can be stopped.
        /// </summary>
        public virtual bool StopSheet(VipBdMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                var master = this.Repository.t_vip_bd_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    var entity = CreateStopMaster(master, operId);
                    this.Repository.Update(entity);
                    this.Repository.Save();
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

        protected virtual bool ValidateBeforeStop(t_vip_bd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only "1" passes, so a null or empty flag also fails.
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }

            return true;
        }



        /// <summary>
        /// Builds a fresh unapproved master and requests its number from the sheet-number service
        /// with "BD" and the branch number.
        /// </summary>
        public virtual t_vip_bd_plan_master CreateNewMaster(VipBdMarketingDetailDTO dto, string operId,string branchNo)
        {
            if (dto == null) return null;
            // end_date keeps only the DTO's calendar day and is set to 23:59:59, so the plan
            // covers all of its last day. A null end_date throws InvalidOperationException from
            // .Value. The trip through ToShortDateString and DateTime.Parse uses the current
            // culture in both steps.
            return new t_vip_bd_plan_master()
            {
                plan_no = _sheetNoSrv.GetSheetNo("BD",branchNo),
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.vip_type,
                chk_amt = dto.chk_amt,
                chk_acc = dto.chk_acc,
                chk_cert = dto.chk_cert,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt
            };
        }
        /// <summary>
        /// Runs after commit, so the DTO receives the plan_no actually stored, together with the
        /// operator's id, name and stamp time.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(VipBdMarketingDetailDTO dto, t_vip_bd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// Builds a separate master from the DTO with the same 23:59:59 end-date rule as
        /// CreateNewMaster, and plan_no must match the stored row that Modify updates.
        /// </summary>
        public virtual t_vip_bd_plan_master CreateUpdateMaster(VipBdMarketingDetailDTO dto)
        {
            if (dto == null) return null;
            return new t_vip_bd_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                vip_type = dto.vip_type,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                send_amt = dto.send_amt,
                send_acc = dto.send_acc,
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man
            };
        }

        /// <summary>
        /// Changes the entity loaded in ApproveSheet in place and returns the same instance; a null
        /// master gives null.
        /// </summary>
        public virtual t_vip_bd_plan_master CreateApproveMaster(t_vip_bd_plan_master master, string operId)
        {
            if (master == null) return null;
            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// Changes the loaded entity in place to the stopped state "2" and records who stopped it
        /// and when.
        /// </summary>
        public virtual t_vip_bd_plan_master CreateStopMaster(t_vip_bd_plan_master master, string operId)
        {
            if (master == null) return null;
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }
        /// <summary>
        /// Each certificate row is linked to its plan only through plan_no, and a null DTO gives a
        /// null element in the resulting list.
        /// </summary>
        public virtual t_vip_bd_plan_cert CreateDetails(VipBdMarketingCertDTO detailDto, string plan_no)
        {
            if (detailDto == null) return null;
            return new t_vip_bd_plan_cert()
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num
            };
        }

        /// <summary>
        /// Returns a blank entity with no DTO values copied, because Insert and Modify build their
        /// masters with CreateNewMaster and CreateUpdateMaster.
        /// </summary>
        protected override t_vip_bd_plan_master CreateEntity(VipBdMarketingDetailDTO dto, string operId)
        {
            t_vip_bd_plan_master entity = new t_vip_bd_plan_master();
            return entity;
        }

        /// <summary>
        /// Sets only the key, which is all that Delete needs to remove the master.
        /// </summary>
        protected override t_vip_bd_plan_master CreateEntityForDelete(VipBdMarketingDTO dto)
        {
            return new t_vip_bd_plan_master()
            {
                plan_no = dto.plan_no
            };
        }

        protected override bool ValidateBeforeInsert(t_vip_bd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Lists a plan's certificates with amount and type taken from the coupon base table. The
        /// inner join drops certificate rows that have no matching cert_code there. Type "2" maps
        /// to 折扣券, "1" maps to 领用券, and any other value maps to 代金券.
        /// </summary>
        public virtual List<VipBdMarketingCertDTO> LoadCodeDetail(string planNo, int? pageIndex, int? pageSize, out int total)
        {
            var q = from t in this.Repository.t_vip_bd_plan_cert
                    join g in this.Repository.t_rm_giftcert_baseinfo on t.cert_code equals g.cert_code
                    where t.plan_no == planNo
                    select new { t, g };

          var q1 = q.Select(t => new VipBdMarketingCertDTO()
            {
                cert_code = t.t.cert_code,
                cert_amt = t.g.cert_amt,
                cert_type = t.g.cert_type == "2" ? "折扣券" :t.g.cert_type == "1" ?  "领用券" : "代金券",
                send_num = t.t.send_num
            });
           
            // total counts all joined rows for the plan before paging is applied.
            total = q1.Count();

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex starts at 1: pageIndex 3 with pageSize 20 skips 40 rows and returns
                // rows 41 to 60, ordered by the type label and then the code.
                return q1.OrderBy(t => new { t.cert_type, t.cert_code }).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
            }
            else
            {
                return q1.OrderBy(t => new { t.cert_type, t.cert_code }).ToList();
            }
        }

        /// <summary>
        /// Lists coupon types that are currently usable and not yet sent, filtered by free text,
        /// with paging and a total count.
        /// </summary>
        public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            var con = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
            // query must not be null, because Trim is called on it before any check.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                string cpType = "";
                // The typed text is matched as a piece of the type name, so "代金" or "券" selects
                // "0". Text that matches no name leaves cpType empty, and the clause can still
                // match by code or memo.
                if ("代金券".Contains(query.Trim())) cpType = "0";
                else if ("领用券".Contains(query.Trim())) cpType = "1";
                else if ("折扣券".Contains(query.Trim())) cpType = "2";
                con.Add(e=>e.cert_code.Contains(query.Trim())||e.memo.Contains(query.Trim())||e.cert_type.Equals(cpType));
            }
            // Uses midnight today, so a coupon whose end_date falls later today is still included.
            var dtNow = DateTime.Parse(DateTime.Now.ToShortDateString() + " 00:00:00");
            // && binds tighter than ||, so a coupon with validity_type "1" must be within its
            // dates, while validity_type "2" passes whatever its dates are.
            con.Add(e => e.validity_type == "1" && e.begin_date <= dtNow && e.end_date >= dtNow || e.validity_type == "2");
            con.Add(e => e.send_status == "0");
            // Only coupons with a gen_type "1" or "3" setting are kept, each once, before paging
            // and total are applied.
            var genset = this.Repository.t_rm_giftcert_genset;
            con.Add(e => genset.Any(s => s.cert_code == e.cert_code && (s.gen_type == "1" || s.gen_type == "3")));
            // Orders by cert_code, and the repository's Query applies the page arguments and sets
            // total.
            var q = this.Repository.Query<t_rm_giftcert_baseinfo, string>(con, e => e.cert_code, true, pageIndex, pageSize, out total);
            var q1 = from e in q
                     select new CouponTypeDTO()
                     {
                         // Type codes are trimmed before mapping, and any value other than "0",
                         // "1" or "2" is shown as an unknown type.
                         id = e.cert_code,
                         name = e.cert_type.Trim()=="0" ? "代金券" : e.cert_type.Trim()=="1" ? "领用券" : e.cert_type.Trim()=="2" ? "折扣券" : "未知券类型",
                         memo = e.memo,
                         cert_amt = e.cert_amt
                     };
            return q1.ToList();
        }

        /// <summary>
        /// Exports all plans matching the filters into a spreadsheet, and returns false with a
        /// message when nothing matches or writing fails.
        /// </summary>
        public virtual bool Export(List<Expression<Func<VipBdMarketingDTO, bool>>> exps, List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions, Expression<Func<VipBdMarketingDTO, object>> orderBy, bool? asc,
            ref string filePath, ref string error)
        {
            int total;
            try
            {

                // Null page arguments load every matching plan, and total is what catches the
                // empty case.
                var lst = LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // Replaces the status flags in the loaded DTOs with display text before writing.
                HandleExportDatas(lst);

                //列格式化
                //注意key值要和ExcelColumn.style一致，从而形成key-value。
                Dictionary<string, ExcelColumnFormatter> fieldFormatter = new Dictionary<string, ExcelColumnFormatter>();
                //样式
                Dictionary<string, string> styles = CreateExcelColumnStyleDic();

                //按清单指定的顺序排序
                var cs = columns.OrderBy(e => e.orderIndex).ToList();
                // fieldFormatter is passed empty, so no column gets a custom formatter, and only
                // the date styles apply.
                filePath = createExcel(lst, cs, fieldFormatter, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Any approve_flag other than "0" is shown as approved, and any stop_flag other than "0"
        /// as stopped.
        /// </summary>
        protected virtual void HandleExportDatas(List<VipBdMarketingDTO> lst)
        {
            foreach (var vipBdMarketingDTO in lst)
            {
                vipBdMarketingDTO.approve_flag = vipBdMarketingDTO.approve_flag == "0" ? "未审核" : "已审核";
                vipBdMarketingDTO.stop_flag = vipBdMarketingDTO.stop_flag == "0" ? "未终止" : "已终止";
            }
        }

        /// <summary>
        /// The "date" style follows the system date-format setting, while "datetime" uses a fixed
        /// pattern.
        /// </summary>
        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            //样式
            //注意key值要和ExcelColumn.style一致，从而形成key-value
            return new Dictionary<string, string>(){
                { "date", base.SysSettingSrv.GetDateFormat()},
                { "datetime", "yyyy-MM-dd HH:mm:ss"}
            };
        }

        /// <summary>
        /// Writes rows to a file under the server export folder and returns the matching client
        /// path.
        /// </summary>
        protected virtual string createExcel(List<VipBdMarketingDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            //是否是2007excel相关trick
            bool is2007 = rows.Count() >= 65535;
            // reportName falls back to "report" when the key is missing. Sets of 65535 rows or
            // more are written as .xlsx, because an .xls sheet holds at most 65536 rows.
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            //生成文件名
            string fileName = CreateFileName(reportName, is2007);
            //服务端路径
            string ServerPath = GetServerExportPath();
            //服务端文件路径
            string filePath = Path.Combine(ServerPath, fileName);
            // Sorts the columns by orderIndex again, so callers other than Export get the same
            // column order.
            var cs = columns.OrderBy(e => e.orderIndex).ToList();

            if (is2007)
                ExcelHelper.GenerateExcelXLSX<VipBdMarketingDTO>(rows, cs, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel<VipBdMarketingDTO>(rows, cs, formatters, styles, filePath);

            //客户端路径
            string clientPath = GetClientExportFilePath(fileName);
            // The returned path is relative to the site and points into the same ExportFiles
            // folder that the file was written to.
            return clientPath;
        }

        /// <summary>
        /// Replaces each character that is not allowed in a file name, so a reportName of
        /// "Plan/List" becomes "Plan_List", then appends the timestamp and extension. A null report
        /// name yields a name that starts with "_".
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string name = string.Empty;
            if (!string.IsNullOrEmpty(reportName))
            {
                reportName = string.Join("_", reportName.Split(Path.GetInvalidFileNameChars()));
            }
            string extension = "xls";
            if (is2007)
            {
                extension = "xlsx";
            }
            name += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extension);//日期格式化类型 
            return name;
        }

        //获取浏览器端下载路径
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        //获取服务器端下载路径，如没有就创建
        private string GetServerExportPath()
        {
            // Needs a current HTTP request, because the folder is resolved through
            // HttpContext.Current.
            string ServerPath = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(ServerPath))
            {
                DirectoryInfo directory = Directory.CreateDirectory(ServerPath);

                //授权
                System.Security.AccessControl.DirectorySecurity ds = new System.Security.AccessControl.DirectorySecurity();
                // When the folder is first created, it grants IIS_IUSRS Modify rights that only
                // subfolders inherit (ContainerInherit with InheritOnly).
                ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(@"IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                directory.SetAccessControl(ds);
            }
            return ServerPath;
        }
    }
}
