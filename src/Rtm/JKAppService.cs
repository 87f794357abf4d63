/*
 * Turns payin sheet DTOs into t_rm_payin_master and t_rm_payin_detail entities for the generic
 * sheet service it extends. There is one builder each for creating, updating and approving a
 * master, and one for a detail row. The constructor hands a JKValidator to the base and sets the
 * sheet number service that CreateNewMaster draws from. The two selector lists name columns that
 * the approve and detail builders fill, while GetTdmSetBySetNo reads masters through
 * TdmSetService.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Common;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Rtm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class JKAppService : BaseSheetAppService<JKMasterDTO, JKDetailDTO, JKOrderDTO, t_rm_payin_master, t_rm_payin_detail>
    {
       
        private ISaleSettingService _saleSet; 
        public JKAppService()
            : base(new JKValidator())
        {
            // Must be set before CreateNewMaster runs, since that method calls GetSheetNo on this
            // field.
            this._sheetNoSrv = new SheetNoService();
            this._saleSet= new SaleSettingService();
               
        }


        protected override JKMasterDTO GetMasterDTO(t_rm_payin_master master)
        {
            var ret = new JKMasterDTO();
           
            return ret;
        }

        /// <summary>
        /// All three selectors name columns that CreateApproveMaster fills from operId, the current
        /// time and the Approved flag.
        /// </summary>
        protected override List<Expression<Func<t_rm_payin_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_rm_payin_master, object>>>()
                {
                    e=> e.approve_flag,
                     e=> e.confirm_man,
                     e=> e.work_date,
                };
        }


        /// <summary>
        /// A null dto gives null; otherwise a NotApproved master whose num1, num2, sheet_amt and
        /// every payment bucket start at zero, with operId and branchNo stamped as operator and
        /// creator.
        /// </summary>
        protected override t_rm_payin_master CreateNewMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            // The sheet number comes from GetSheetNo with prefix "JK" and the caller's branchNo,
            // which also fills branch_flag and create_branch, while branch_no comes from the dto,
            // so the two branch values can differ.
            var entity = new t_rm_payin_master()
            {

                memo = dto.memo,
                approve_flag = ApproveFlag.NotApproved,
                oper_date = dto.oper_date,
                oper_id = operId,
                com_flag = "0",//0是非EAS已经审核
                time_stamp = dto.time_stamp,
                sheet_no = this._sheetNoSrv.GetSheetNo("JK", branchNo),
                trans_no = "JK",
                branch_flag = branchNo,
                num1 = 0,
                num2 = 0,
                sheet_amt = 0,
                create_date = DateTime.Now,
                create_operid = operId,
                create_branch = branchNo,

                branch_no = dto.branch_no,
                selldate = dto.selldate,

                payin_date = dto.payin_date,
                cheque = 0,
                ccard = 0,
                fcard = 0,
                gcert = 0,
                oncd = 0,
                opay = 0,


            };

            return entity;
        }



        /// <summary>
        /// Fills only the editable fields plus sheet_no and time_stamp from the dto, and resets
        /// approve_flag to NotApproved; oper_id comes from the dto, while branch_flag comes from
        /// the branchNo argument.
        /// </summary>
        protected override t_rm_payin_master CreateUpdateMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            var entity = new t_rm_payin_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                memo = dto.memo,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                selldate=dto.selldate,
           
                payin_date = dto.payin_date,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved
            };
            return entity;
        }

        /// <summary>
        /// Places one row under sheetNo, keeping flow_id and row_id from the dto; amount is fixed
        /// at 1 and the dto's cashier_id goes into casher_id.
        /// </summary>
        protected override t_rm_payin_detail CreateDetail(string sheetNo, JKDetailDTO dto)
        {
            var entity = new t_rm_payin_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                par_value = dto.par_value,

                rate = dto.rate,
                amount =1,
                casher_id = dto.cashier_id,
                memo = dto.memo,
                pay_way = dto.pay_way
            };
            return entity;
        }

        /// <summary>
        /// Every selector names a column that CreateDetail fills; flow_id, row_id, sheet_no and
        /// amount are not listed.
        /// </summary>
        protected override List<Expression<Func<t_rm_payin_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_rm_payin_detail, object>>>()
            {
                e=>e.casher_id,
                e=>e.rate,
                e=>e.pay_way,
                e=>e.par_value,
                  e=>e.memo,
               
            };
        }

        /// <summary>
        /// A null dto gives null; otherwise an Approved master with operId as confirm_man and the
        /// current time as work_date, reading branch_flag from the dto rather than from branchNo.
        /// </summary>
        protected override t_rm_payin_master CreateApproveMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var entity = new t_rm_payin_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = dto.branch_flag,
                branch_no = dto.branch_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = System.DateTime.Now,
                selldate = dto.selldate,
                approve_flag = ApproveFlag.Approved

            };
            return entity;
        }









        /// <summary>
        /// 查询梯度信息[RM0012107，RM0012108]
        /// </summary>
        /// <param name="supcustkey"></param>
        /// <returns></returns>
        public List<TdmSetDTO> GetTdmSetBySetNo(string supcustkey, string branchNo)
        {
            TdmSetService tdm = new TdmSetService();
            var master = tdm.GetTdmMasterBySupNo(supcustkey, branchNo);
            // FindAll returns a new list that is empty when nothing matches, so the Count test
            // below covers the no-match case.
            master = master.FindAll(x => x.is_calc == "1");//找到is_calc为1的数据
            List<TdmSetDTO> dtos = new List<TdmSetDTO>();
            if (master != null && master.Count > 0)
            {
                // Only the first kept master is used; its set_no picks the details.
                t_rm_tdm_master mas = master.FirstOrDefault();
                var details = tdm.GetTdmDetailsBySetNo(mas.set_no);
                return dtos;
            }

            return dtos;
        }
    }
}
