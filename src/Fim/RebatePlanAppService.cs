/*
 * Saves, lists, prints and deletes one kind of master/detail sheet stored in t_rm_rebate_master
 * and t_rm_rebate_detail, on top of the generic BaseSheetAppService sheet workflow. The base class
 * drives the flow and calls the overrides here. It builds master and detail entities from DTOs,
 * fixes detail codes before a new save, and copies saved values back into the returned DTO. It
 * also names the columns that approval touches and reads detail rows joined to their master. The
 * collaborating services are built directly in the constructor, and listing, print counting and
 * deletion are public entry points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RebatePlanAppService : BaseSheetAppService<RebatePlanMasterDTO, RebatePlanDetailDTO, RebatePlanOrderDTO, t_rm_rebate_master, t_rm_rebate_detail>
    {
        ISheetNoService _sheetNoSrv;
        ISysSettingService _sysSetSrv;
        IBranchService _branchSrv;
        IVipService _vipSrv;
        ILogInService _loginSrv;
        IRebatePlanValidator _rbVal;
        private string tradeVersion = string.Empty;

        #region 构造函数

        public RebatePlanAppService()
            : base(new RebatePlanValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            _branchSrv = new BranchService();
            _vipSrv = new VipService();
            _loginSrv = new LoginService();
            _rbVal = new RebatePlanValidator();

            // The setting is read once per service instance and kept in tradeVersion, so a later
            // change to the setting is not seen by an instance that already exists.
            tradeVersion = _sysSetSrv.GetSystemValByVarId("TradeVersions", "0", true);
        }


        #endregion 构造函数

        #region GetOrders & GetOrderDTO & GetMasterDTO & GetDetailDTO


        /// <summary>
        /// 设置打印次序
        /// </summary>
        /// <param name="rebateNo"></param>
        public void SetPrintNumber(string rebateNo)
        {
            t_rm_rebate_master master = base.Repository.t_rm_rebate_master.FirstOrDefault(x => x.rebate_no == rebateNo);

            // A null print_num counts as 0, so the first call stores 1 and the next stores 2.
            master.print_num = master.print_num.GetValueOrDefault() + 1;

            // The increment is only persisted by this SaveChanges on the shared repository
            // context.
            base.Repository.SaveChanges();
        }


        public List<RebatePlanOrderDTO> GetOrders(List<Expression<Func<t_rm_rebate_master, bool>>> wheres, int? pageIndex, int? pageSize, Expression<Func<RebatePlanOrderDTO, object>> orderBy, bool asc, out int total, string CurrentBranchNo, string CurrentOperId)
        {
            // A null pageIndex or pageSize skips these checks and is passed to Repository.Query as
            // is. An index of 0 is accepted, but a size must be at least 1.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<RebatePlanOrderDTO> list = new List<RebatePlanOrderDTO>();

            // Rows are filtered by every expression in wheres, sorted by oper_date descending, and
            // paged; total receives the count reported by Repository.Query.
            var orders = Repository.Query(wheres, p => p.oper_date, false, pageIndex, pageSize, out total);
            // Mapping goes through the overload that also takes the current branch and operator,
            // not the two-argument override below, which returns null.
            var orderDTOs = GetOrderDTO(orders, CurrentBranchNo, CurrentOperId);
            // The caller's ordering is applied on top of the query already ordered and paged by
            // Repository.Query.
            if (orderBy != null)
            {
                if (asc)
                    orderDTOs = orderDTOs.OrderBy(orderBy);
                else
                    orderDTOs = orderDTOs.OrderByDescending(orderBy);
            }

            List<RebatePlanOrderDTO> orderList = orderDTOs.ToList();
            // ToList never returns null, so this only skips empty results. The method always
            // returns a new list, which is empty when nothing matched.
            if (orderList != null && orderList.Count > 0)
            {
                list.AddRange(orderList);
            }
            return list;
        }

        protected override IQueryable<RebatePlanOrderDTO> GetOrderDTO(IQueryable<t_rm_rebate_master> masters)
        {
            // Returns null; GetOrders here does not use this overload.
            return null;
        }

        protected override RebatePlanMasterDTO GetMasterDTO(t_rm_rebate_master master)
        {
            //不需要 left join
            RebatePlanMasterDTO dto = new RebatePlanMasterDTO();
            // Returns an empty DTO: no master field is copied into it.
            return dto;
        }

        protected override List<RebatePlanDetailDTO> GetDetailDTO(IQueryable<t_rm_rebate_detail> details)
        {
            // Left join of each detail to its master on rebate_no. rebate_no in the result comes
            // from the joined master, so in the database query a detail with no matching master
            // gets a null rebate_no.
            var temp = from p in details
                       join tempm in Repository.t_rm_rebate_master on p.rebate_no equals tempm.rebate_no into tm
                       from m1 in tm.DefaultIfEmpty()
                       select new RebatePlanDetailDTO()
                       {
                           chr_selected = p.chr_selected,
                           rebate_no = m1.rebate_no,
                           obj_type = p.obj_type,
                           obj_no = p.obj_no,
                           bigReg_rate = p.bigReg_rate,
                           reg_rate = p.reg_rate,
                           branch_rate = p.branch_rate
                       };

            // The query runs against the database here, not when temp is built.
            return temp.ToList();
        }

        public override List<RebatePlanDetailDTO> GetFooterDTO(List<RebatePlanDetailDTO> details)
        {
            // Always returns an empty list, so these sheets get no footer or total rows.
            List<RebatePlanDetailDTO> list = new List<RebatePlanDetailDTO>();

            return list;
        }

        #endregion GetOrders & GetOrderDTO & GetMasterDTO & GetDetailDTO

        protected override List<Expression<Func<t_rm_rebate_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_rm_rebate_master, object>>> properties = new List<Expression<Func<t_rm_rebate_master, object>>>();
            // Hands the base approval logic exactly these three master columns: approve_flag,
            // confirm_man and confirm_date.
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.confirm_date);

            return properties;
        }

        protected override bool AfterApprove(t_rm_rebate_master master, List<t_rm_rebate_detail> details, string operId, string branchNo, ref string err)
        {
            // If the base step fails, false goes back with whatever message the base put in err.
            if (!base.AfterApprove(master, details, operId, branchNo, ref err))
                return false;

            return true;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            int i = 0;

            // Surrounding spaces are removed so the parameter matches the stored number exactly.
            sheetNo = sheetNo.Trim();

            string cmdMaster = "delete from t_rm_rebate_master where rebate_no = @rebate_no ";
            System.Data.SqlClient.SqlParameter[] sqlParamMaster = new System.Data.SqlClient.SqlParameter[] 
                { 
                    new System.Data.SqlClient.SqlParameter("@rebate_no", sheetNo) 
                };
            // The master row is removed first and the details second, as two separate commands.
            // The number is bound as @rebate_no, not built into the SQL text.
            i += Repository.Database.ExecuteSqlCommand(cmdMaster, sqlParamMaster);

            string cmdDetail = "delete from t_rm_rebate_detail where rebate_no = @rebate_no ";
            System.Data.SqlClient.SqlParameter[] sqlParamDetail = new System.Data.SqlClient.SqlParameter[] 
                { 
                    new System.Data.SqlClient.SqlParameter("@rebate_no", sheetNo) 
                };
            i += Repository.Database.ExecuteSqlCommand(cmdDetail, sqlParamDetail);

            // Success means at least one row left either table. For example, a master with three
            // details gives i = 4, which returns true, while an unknown number gives 0, which
            // returns false.
            return i > 0;
        }
        protected override void BeforeNewSave(t_rm_rebate_master master, List<t_rm_rebate_detail> details, string operId, string branchNo)
        {
            // Turns the three display labels 商品, 类别 and 品牌 into the stored codes "0", "1" and "2".
            // Any other value, such as a code that is already "1", is left unchanged.
            foreach (t_rm_rebate_detail detail in details)
            {
                if (detail.obj_type == "商品")
                {
                    detail.obj_type = "0";
                }
                else if (detail.obj_type == "类别")
                {
                    detail.obj_type = "1";
                }
                else if (detail.obj_type == "品牌")
                {
                    detail.obj_type = "2";
                }
            }

            // The base step runs after the mapping, so it only sees the converted codes.
            base.BeforeNewSave(master, details, operId, branchNo);
        }


        protected override t_rm_rebate_master CreateNewMaster(RebatePlanMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields no master.
            if (dto == null)
                return null;

            t_rm_rebate_master master = new t_rm_rebate_master();
            master.rebate_memo = dto.rebate_memo;
            // A new number with the "RB" prefix is drawn for the branch, and any rebate_no on the
            // DTO is ignored.
            master.rebate_no = _sheetNoSrv.GetSheetNo("RB", branchNo);
            master.rebate_name = dto.rebate_name;            
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.begin_date = dto.begin_date;
            // Moves the end to the last second of the given day. An end_date at midnight of day D
            // is stored as D 23:59:59, so the whole of that day is included.
            master.end_date = dto.end_date.AddDays(1).AddSeconds(-1);
            master.confirm_date = dto.confirm_date;
            // confirm_man and stop_man start empty, while confirm_date and stop_date are copied
            // from the DTO as given.
            master.confirm_man = "";
            master.stop_date = dto.stop_date;
            master.stop_man = "";

            master.rebate_type = dto.rebate_type;
            // A new sheet starts at 0; SetPrintNumber raises it on each print.
            master.print_num = 0;//打印次序

            // The DTO's branch_flag is stored in branch_no, and both return mappers copy it back
            // the same way.
            master.branch_no = dto.branch_flag;                 

            return master;
        }

        protected override void DealNewReturnMasterDTO(RebatePlanMasterDTO mstDTO, t_rm_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The generated number is written to both rebate_no and sheet_no, so the caller
            // receives the number assigned in CreateNewMaster.
            mstDTO.rebate_no = master.rebate_no;
            mstDTO.rebate_name = master.rebate_name;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.print_num = master.print_num;//打印次序
            mstDTO.branch_flag = master.branch_no;
            mstDTO.sheet_no = master.rebate_no;
        }

        protected override void DealUpdateReturnMasterDTO(RebatePlanMasterDTO mstDTO, t_rm_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Same mapping as after a new save, so the DTO returned from an update has the same
            // shape.
            mstDTO.rebate_no = master.rebate_no;
            mstDTO.rebate_name = master.rebate_name;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.print_num = master.print_num;//打印次序
            mstDTO.branch_flag = master.branch_no;
            mstDTO.sheet_no = master.rebate_no;
        }

        protected override t_rm_rebate_master CreateUpdateMaster(RebatePlanMasterDTO dto, string operId, string branchNo)
        {
            // Unlike CreateNewMaster there is no null check, so a null DTO throws. The DTO's own
            // rebate_no is kept, and the approval flag goes back to NotApproved. print_num and the
            // confirm and stop fields are not set here.
            t_rm_rebate_master master = new t_rm_rebate_master();
            master.rebate_no = dto.rebate_no;
            master.rebate_name = dto.rebate_name;
            master.rebate_memo = dto.rebate_memo;
            master.begin_date = dto.begin_date;
            // Same end-of-day adjustment as in CreateNewMaster.
            master.end_date = dto.end_date.AddDays(1).AddSeconds(-1);
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.branch_no = dto.branch_flag;
            master.rebate_type = dto.rebate_type;

            return master;
        }

        protected override t_rm_rebate_detail CreateDetail(string sheetNo, RebatePlanDetailDTO dto)
        {
            // bigReg_rate, reg_rate and branch_rate must all be set on the DTO, because .Value on
            // a null one throws InvalidOperationException. obj_type is copied unchanged, and for
            // new sheets BeforeNewSave converts it afterwards.
            t_rm_rebate_detail detail = new t_rm_rebate_detail()
            {
                rebate_no = sheetNo,
                obj_type = dto.obj_type,
                obj_no = dto.obj_no,
                bigReg_rate = dto.bigReg_rate.Value,
                reg_rate = dto.reg_rate.Value,
                branch_rate = dto.branch_rate.Value,
                chr_selected = dto.chr_selected
            };

            return detail;
        }

    }
}
