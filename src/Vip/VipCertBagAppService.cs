/*
 * Stores and reads coupon-bag definitions: a master row with its coupon codes and quantities and
 * the branches where it can be used. Insert, Modify and Delete each build entities from the DTO,
 * load any existing child rows, then inside one database transaction run the Before hook,
 * validate, write the master and both child sets with a single Save, run the After hook and
 * commit. Modify replaces all child rows instead of merging them. The read methods project
 * entities into DTOs, load a bag's branches through raw SQL, and page its coupon contents.
 * QueryBranches builds a filtered, paged branch list from the login branch, area, chain-store type
 * and trade-type arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Web;
using System.Data.SqlClient;
using System.Web.SessionState;
using System.Data;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 券包定义
    /// </summary>
    public class VipCertBagAppService : BaseInfoAppService<VipCertBagDTO, VipCertBagDetailDTO, t_vip_certbags_set>
    {
        protected ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        protected ISheetNoService _sheetNoSrv;
        /// <summary>
        /// The constructor creates its own service objects, so each app service instance has
        /// separate ones; of these, only _operGrant is used below, in QueryBranches.
        /// </summary>
        public VipCertBagAppService()
            : base()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();

        }


        /// <summary>
        /// The base hook runs first, so the operator id and the current time set here win over
        /// anything it sets; the time is taken when the transaction starts, not when
        /// CreateNewMaster ran.
        /// </summary>
        protected override void BeforeInsert(t_vip_certbags_set entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }

        /// <summary>
        /// Unlike insert, nothing is stamped here, so the oper_id that CreateUpdateMaster copied
        /// from the DTO is the one that gets saved.
        /// </summary>
        protected override void BeforeModify(t_vip_certbags_set entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        /// <summary>
        /// This is an inner join on oper_id, so a bag whose oper_id has no row in t_sys_operator
        /// drops out of list results; oper_name comes from the operator row.
        /// </summary>
        protected override IQueryable<VipCertBagDTO> CreateBaseEntityDTO(IQueryable<t_vip_certbags_set> entities)
        {
            IQueryable<VipCertBagDTO> rep = entities.Join(
               Repository.t_sys_operator,
               e => e.oper_id,
               rs => rs.oper_id,
               (e, rs) => new VipCertBagDTO
               {
                 

                   certbags_id=e.certbags_id,
                   certbags_name = e.certbags_name,
                   certbags_price = e.certbags_price,
                   memo = e.memo,

                   oper_id = e.oper_id,

                   status = e.status,
                   oper_name = rs.oper_name,
                   oper_date = e.oper_date
               });
            return rep;
        }

        /// <summary>
        /// There is no join here, so oper_name is left unset, and the coupon and branch child lists
        /// are not filled by this projection.
        /// </summary>
        protected override IQueryable<VipCertBagDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_vip_certbags_set> entities)
        {
            IQueryable<VipCertBagDetailDTO> rep = entities.Select(
               sp => new VipCertBagDetailDTO
               {
                 
                   certbags_id = sp.certbags_id,
                   certbags_name = sp.certbags_name,
                   certbags_price = sp.certbags_price,
                   memo=sp.memo,

                   oper_id = sp.oper_id,
                   oper_date = sp.oper_date,

                   status = sp.status
               });
            return rep;
        }

        /// <summary>
        /// Sorts by status first, then by oper_date among bags with equal status.
        /// </summary>
        protected override Expression<Func<VipCertBagDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => new { t.status, t.oper_date };
        }
        /// <summary>
        /// 新增方法
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override VipCertBagDetailDTO Insert(VipCertBagDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null DTO throws out of the method, because this check sits outside the try that
            // turns other failures into an error message.
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The master is built first because every child row takes its certbags_id.
                t_vip_certbags_set master = CreateNewMaster(data, operId, branchNo);

                List<VipCertBagCodeDTO> detail = data.detail;
                List<VipCertBagUseBranchDTO> branchdetail = data.branchdetail;
                List<t_vip_certbags_set_detail> details = new List<t_vip_certbags_set_detail>();
                List<t_vip_certbags_usebranch> branchdetails = new List<t_vip_certbags_usebranch>();

                // This throw happens inside the try, so an empty coupon list reaches the caller as
                // a null result plus the exception message in error, not as an exception.
                if (detail == null || detail.Count() <= 0)
                {
                    throw new ArgumentNullException("details");
                }

                // Each coupon line becomes a row keyed by the bag id; for example, bag B1 with
                // C1×2 and C2×1 gives two rows, (B1, C1, 2) and (B1, C2, 1).
                details = detail.Select(t => CreateDetails(t, master.certbags_id)).ToList();
                branchdetails = branchdetail.Select(t => CreateBranchDetails(t, master.certbags_id)).ToList();


                // Validation and writes share one transaction, so the duplicate-id check and the
                // inserts happen together; each early return rolls back before leaving.
                using (var ts = Repository.Database.BeginTransaction())
                {

                    // The hook runs before validation, so the master is stamped even when
                    // validation then fails; the rollback discards that.
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        ts.Rollback();
                        return null;
                    }
                    
                    // Checks each coupon quantity against the per-person total limit of its coupon
                    // type; on failure ValidDeatils fills error.
                    if (!ValidDeatils(details,ref   error))
                    {
                        ts.Rollback();
                        return null;
                    }

                    Repository.Add(master);

                    Repository.Add(details);
                    Repository.Add(branchdetails);
                    // A single Save writes the master and both child sets; AfterInsert runs before
                    // Commit, so any database work it does belongs to the same transaction.
                    Repository.Save();
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    ts.Commit();
                }
                // The caller's own DTO is returned, not a fresh read of the saved rows.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                // Any exception ends here with a null result; the using block disposes the
                // transaction without a commit.
                error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Collects the bag's coupon codes, fetches the coupon types among them whose limitget_all
        /// is above zero, and compares each one's limit with the quantity in the first detail row
        /// having that code. Codes with no coupon type, or with a null or zero limit, pass. For
        /// example, C1 with cert_num 5 and limitget_all 3 fails, while C2 with cert_num 2 and
        /// limitget_all 4 passes.
        /// </summary>
        public bool ValidDeatils(List<t_vip_certbags_set_detail> details, ref string error)
        {
            var strarr = details.Select(a => a.cert_code).ToArray();
            //查出数据库中已存在的领用券
            var contrastarr = Repository.t_rm_giftcert_baseinfo
                .Where(a => strarr.Contains(a.cert_code) && a.limitget_all > 0)
                .Select(a => new { a.cert_code, a.limitget_all }).ToList();
            var errorstr = string.Empty;
            if (contrastarr != null && contrastarr.Count > 0)
            {
                foreach (var item in contrastarr)
                {
                    // When a code appears more than once in details, only its first row's quantity
                    // is checked.
                    var nums = details.FirstOrDefault(a => a.cert_code == item.cert_code).cert_num;
                    //总数判读
                    if (nums > item.limitget_all && nums.HasValue && item.limitget_all.HasValue)
                    {
                        // Failing codes are joined with a trailing comma that TrimEnd removes
                        // below; for example, "C1,C3," becomes "C1,C3" in the message.
                        errorstr += item.cert_code + ",";
                    }
                }
                if (!string.IsNullOrEmpty(errorstr))
                {
                    errorstr = "券编号[" + errorstr.TrimEnd(',') + "]不能大于券类型定义中每人总限领张数";
                }
                if (!string.IsNullOrEmpty(errorstr))
                {
                    error = errorstr;
                    return false;
                
                }

            }
            return true;
        }
        /// <summary>
        /// 更新方法
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override VipCertBagDetailDTO Modify(VipCertBagDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // As in Insert, a null DTO throws instead of being reported through error.
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The rebuilt master keeps the DTO's oper_id and gets the current time as
                // oper_date.
                t_vip_certbags_set master = CreateUpdateMaster(data);
                List<VipCertBagCodeDTO> detail = data.detail;
                List<VipCertBagUseBranchDTO> branchdetail = data.branchdetail;
                List<t_vip_certbags_set_detail> details = new List<t_vip_certbags_set_detail>();
                List<t_vip_certbags_set_detail> delDetails = new List<t_vip_certbags_set_detail>();
                List<t_vip_certbags_usebranch> branchdetails = new List<t_vip_certbags_usebranch>();
                List<t_vip_certbags_usebranch> delbranchdetails = new List<t_vip_certbags_usebranch>();
                if (detail == null || detail.Count() <= 0)
                {
                    throw new ArgumentNullException("details");
                }

                
                details = detail.Select(t => CreateDetails(t, master.certbags_id)).ToList();
                //删除已经存在的订单详情
                delDetails = Repository.t_vip_certbags_set_detail.Where(t => t.certbags_id == master.certbags_id).ToList();
                branchdetails = branchdetail.Select(t => CreateBranchDetails(t, master.certbags_id)).ToList();
                delbranchdetails = Repository.t_vip_certbags_usebranch.Where(t => t.certbags_id == master.certbags_id).ToList();
                // Early returns inside the transaction roll back, so no removal or update is saved
                // unless both checks pass.
                using (var ts = Repository.Database.BeginTransaction())
                {

                    BeforeModify(master, operId, operName, branchNo, branchName);
                    // No override of ValidateBeforeModify appears in this class, so only the base
                    // checks run here; the duplicate-id check applies to insert only.
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        ts.Rollback();
                        return null;
                    }
                    // New quantities get the same per-person limit check as on insert.
                    if (!ValidDeatils(details, ref  error))
                    {
                        ts.Rollback();
                        return null;
                    }

                    Repository.Update(master);
                    if (delDetails != null && delDetails.Count() > 0)
                        Repository.Remove(delDetails);
                    if (delbranchdetails != null && delbranchdetails.Count() > 0)
                        Repository.Remove(delbranchdetails);
                    Repository.Add(details);
                    Repository.Add(branchdetails);
                    // One Save applies the master update, the removals and the additions together;
                    // AfterModify then runs inside the transaction before the commit.
                    Repository.Save();
                    AfterModify(master, operId, operName, branchNo, branchName);
                    ts.Commit();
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
        /// 删除券包
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Delete(VipCertBagDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The entity to remove carries only the bag id.
                t_vip_certbags_set entity = CreateEntityForDelete(data);
                // Child rows are selected by the DTO's bag id before the transaction starts and
                // are removed in the same Save as the master.
                List<t_vip_certbags_set_detail> setd = Repository.t_vip_certbags_set_detail.Where(t => t.certbags_id == data.certbags_id).ToList();
                List<t_vip_certbags_usebranch> setb = Repository.t_vip_certbags_usebranch.Where(t => t.certbags_id == data.certbags_id).ToList();
                using (var ts = Repository.Database.BeginTransaction())
                {

                    // If validation fails, nothing is removed, not even the child rows.
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        ts.Rollback();
                        return false;
                    }


                    Repository.Remove(entity);
                    Repository.Remove(setd);
                    Repository.Remove(setb);
                    Repository.Save();
                    ts.Commit();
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
        /// 新增主单
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public virtual t_vip_certbags_set CreateNewMaster(VipCertBagDetailDTO dto, string operId, string branchNo)
        {
            // Insert has already rejected a null DTO, so this null return only matters to other
            // callers.
            if (dto == null) return null;

            // oper_id comes from the caller's operId argument, not from the DTO as in
            // CreateUpdateMaster.
            t_vip_certbags_set entity = new t_vip_certbags_set()
             {
                 certbags_id = dto.certbags_id,
                 certbags_name = dto.certbags_name,
                 certbags_price=dto.certbags_price,
                 oper_id = operId,
                 memo = dto.memo,
                 status = dto.status,
                 oper_date = DateTime.Now


             };
            return entity;
        }
        protected override void DealReturnDTOAfterInsert(VipCertBagDetailDTO dto, t_vip_certbags_set entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
           
        }
        /// <summary>
        /// 更新主单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public virtual t_vip_certbags_set CreateUpdateMaster(VipCertBagDetailDTO dto)
        {
            // Builds a full replacement master; certbags_id picks which row is updated, and every
            // listed column takes the DTO's value.
            if (dto == null) return null;

            return new t_vip_certbags_set()
            {
                certbags_id = dto.certbags_id,
                certbags_name = dto.certbags_name,
                memo = dto.memo,
                status = dto.status,
                certbags_price=dto.certbags_price,
                oper_id = dto.oper_id,
                oper_date = DateTime.Now
            };
        }
        /// <summary>
        /// 券详情
        /// </summary>
        /// <param name="detailDto"></param>
        /// <param name="certbage_id"></param>
        /// <returns></returns>
        public virtual t_vip_certbags_set_detail CreateDetails(VipCertBagCodeDTO detailDto, string certbage_id)
        {
            // Copies only the code and quantity; the bag id comes from the argument so every child
            // matches its master.
            if (detailDto == null) return null;

            var cert = new t_vip_certbags_set_detail
            {
                cert_code = detailDto.cert_code,
                cert_num = detailDto.cert_num,
                certbags_id = certbage_id,
               
            };
            return cert;
        }

        public virtual t_vip_certbags_usebranch CreateBranchDetails(VipCertBagUseBranchDTO detailDto, string certbage_id)
        {
            // One usebranch row is made for each branch entry, keyed by the bag id passed in.
            if (detailDto == null) return null;

            var cert = new t_vip_certbags_usebranch
            {
                certbags_id = certbage_id,
                use_branch_no = detailDto.use_branch_no    
            };
            return cert;
        }
        /// <summary>
        /// Insert and Modify in this class build the master through CreateNewMaster and
        /// CreateUpdateMaster, not through this method, which returns a blank entity.
        /// </summary>
        protected override t_vip_certbags_set CreateEntity(VipCertBagDetailDTO dto, string operId)
        {

            t_vip_certbags_set entity = new t_vip_certbags_set();
            return entity;
        }

        protected override t_vip_certbags_set CreateEntityForDelete(VipCertBagDTO dto)
        {
            // Only the key is set, which is all that removing the row by id needs.
            t_vip_certbags_set entity = new t_vip_certbags_set()
            {
                certbags_id = dto.certbags_id
            };

            return entity;
        }


        protected override bool ValidateBeforeInsert(t_vip_certbags_set entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // A bag id that already exists stops the insert with a message naming that id, before
            // the base checks run.
            if (Repository.t_vip_certbags_set.Any(t => t.certbags_id == entity.certbags_id))
            {
                message = string.Format("已存在券包编号：{0}，请重新输入券包编号！", entity.certbags_id);
                return false;
            }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }


        /// <summary>
        /// 获取券包门店
        /// </summary>
        /// <param name="certbags_id"></param>
        /// <returns></returns>
        public List<VipCertBagUseBranchDTO> LoadCertUseBranch(string certbags_id)   
        {
            // The left join keeps branch rows that have no matching branch info; the value 'ALL'
            // is shown with a fixed label instead of a branch name. The id is passed as a
            // parameter, and a null id is sent as an empty string.
            string sql =
                 @" SELECT a.certbags_id,use_branch_no,(CASE use_branch_no WHEN 'ALL' THEN '所有门店' ELSE  b.branch_name END) as use_branch_name	FROM t_vip_certbags_usebranch a
			LEFT JOIN t_bd_branch_info b ON a.use_branch_no=b.branch_no	where a.certbags_id=@certbags_id";
            var list = Repository.Database.SqlQuery<VipCertBagUseBranchDTO>(sql, new SqlParameter("@certbags_id", (object)certbags_id ?? string.Empty)).ToList();
            return list;
        }
        
       /// <summary>
        /// 获取券包内容
       /// </summary>
       /// <param name="certbags_id"></param>
       /// <param name="pageIndex"></param>
       /// <param name="pageSize"></param>
       /// <param name="total"></param>
       /// <returns></returns>
        public virtual List<VipCertBagCodeDTO>LoadCodeDetail(string certbags_id,int?pageIndex,int?pageSize,out int total)
        {
         
            // The inner join leaves out detail rows whose coupon code has no row in
            // t_rm_giftcert_baseinfo, both from the total and from the page. cert_type "2" and "1"
            // map to their own labels, and any other value maps to the third label.
            var rep= (from t in Repository.t_vip_certbags_set_detail join g in Repository.t_rm_giftcert_baseinfo on t.cert_code equals g.cert_code
                      where t.certbags_id == certbags_id select new {t=t,g=g}).Select(t1=>new VipCertBagCodeDTO{
         
                       cert_code=t1.t.cert_code,
                       cert_amt=t1.g.cert_amt,
                       cert_type=t1.g.cert_type=="2"?"折扣券":t1.g.cert_type=="1"?"领用券":"代金券",
                       cert_num=t1.t.cert_num
                      });
            // The total is counted before paging, so it gives the full number of rows, not the
            // page size.
            total = rep.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex counts from 1: pageIndex 3 with pageSize 20 skips 40 rows and takes
                // 20.
                return rep.OrderBy(t => new { t.cert_type ,t.cert_code}).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
            }
            else
            {
                return rep.OrderBy( t => new { t.cert_type, t.cert_code }).ToList();
            }
        }

        /// <summary>
        /// Starts from branches whose IsClose is not "1" and narrows them in several steps, each
        /// applied only when its argument is given. total is reassigned below, after all filters,
        /// so the initial 1 is never returned.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType
            , bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex,
            int? pageSize, out int total, string currentOperId, string chainStoreType = "0", string isRptQuery = "0", string queryType = "")
        {
            bool isChainStore_type_equal_2 = false;
            // The value "2" is filtered as "1" but is remembered, so below it applies chain-store
            // filtering even for an operator with super grant.
            if (chainStoreType == "2")
            {
                isChainStore_type_equal_2 = true;
                chainStoreType = "1";
            }
            total = 1;
            IQueryable<t_bd_branch_info> qry = Repository.t_bd_branch_info
                .Where(b => b.IsClose != "1");

            // Keeps branches whose number or name contains the trimmed search text.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                qry = qry.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            // Keeps branches whose class number starts with the trimmed clsNo.
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                qry = qry.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            // The area filter keeps class numbers whose leading characters equal areaNo.
            // chainStoreBranches holds the numbers of branches with trade_type "1". Type "1" keeps
            // branches under header "0000" that are not type "1" and whose first four characters
            // are not a chain-store number. Type "0" keeps header "0000" branches or those whose
            // first four characters are a chain-store number. Any other value adds no filter.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                qry = qry.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                switch (chainStoreType)
                {
                    case "1":
                        qry = qry.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        qry = qry.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Outside the area path, a login branch other than "0000" only sees branches tied
                // to it by branch number or header.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // A login branch with trade type "1" sees branches whose number starts
                        // with its own number or whose header is its number.
                        qry = qry.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());

                    }
                    else
                    {
                        if (isRptQuery == "0")
                        {
                            // Outside report queries, only branches whose number starts with the
                            // login branch number are kept.
                            qry = qry.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // This stays a query, not a list, so the Contains below becomes a
                            // subquery; if the login branch is not found, it is empty and no
                            // branch matches.
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).
                              Select(b => b.branch_header);
                            // For report queries the branches found so far are narrowed to
                            // those whose header or branch number begins with the login branch's
                            // header.
                            qry = qry.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }


                }
                else
                {
                    // For login "0000", the chain-store filter is skipped only for an operator
                    // with super grant, and only when chainStoreType was not "2".
                    if (!_operGrant.SuperGrant_flag(currentOperId) || isChainStore_type_equal_2)
                    {

                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                qry = qry.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                qry = qry.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            default:
                                break;
                        }
                    }

                }
            }

            // contrainTradeTypes is a pipe-separated list of trade types to keep; for example,
            // "1|3" keeps types 1 and 3 only.
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                qry = qry.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                // Branches whose trade type is in the pipe-separated filterTradeTypes list are
                // dropped by joining to the branch rows outside those types, matched on trimmed
                // branch number.
                var arr = filterTradeTypes.Split('|').ToList();
                qry = from q1 in qry join r in Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && (t.branch_no.Trim().Length == 4)) || true) && !arr.Contains(t.trade_type)) on q1.branch_no.Trim() equals r.branch_no.Trim() select q1;
            }
            if (!string.IsNullOrEmpty(queryType)) // 营销差异查询
            {
                // Keeps only branches whose trade type equals the trimmed queryType exactly.
                qry = qry.Where(s => s.trade_type == queryType.Trim());

            }
            // Left join on apply_branch_no: a branch with no matching apply branch still appears,
            // with a null apply number and name; rows with an empty or null branch number are
            // never matched.
            var rep = qry.GroupJoin(
              Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null),
              t => t.apply_branch_no,
              t => t.branch_no,
               (t, left1) => new { t, left1 }
              ).SelectMany(h => h.left1.DefaultIfEmpty()
              , (h, l1) => new BranchDTO
              {
                  id = h.t.branch_no,
                  name = h.t.branch_name,
                  man = h.t.branch_man,
                  tel = h.t.branch_tel,
                  apply_branch_no = l1.branch_no,
                  apply_branch_name = l1.branch_name
              });

            // Counted after every filter and before paging, so the total matches the whole
            // filtered list.
            total = rep.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Only the paged result is sorted, by branch number; the unpaged list keeps
                // whatever order the database returns.
                return rep.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
            }
            return rep.ToList();
        }

    }
}
