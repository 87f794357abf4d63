/*
 * Builds the page DTO of an ls plan from a stored t_vip_ls_plan_master row. The head fields are
 * copied one to one. The three child lists are read through Repository from t_vip_ls_plan_branch,
 * t_vip_ls_send_cert and t_vip_ls_statistics_cert, each filtered on the same plan_no. The method
 * only reads and changes nothing in the store.
 */
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class LsPlanAppService
    {
        /// <summary>
        /// The plan as the page shows it (the reverse of CreateDtoToEntity), with its branches, the
        /// coupons it sends and the coupons it counts, as stored.
        /// </summary>
        public VipLsPlanMasterDTO ConvertEntityToDto(t_vip_ls_plan_master entity)
        {
            // The entity is dereferenced here, so a null entity throws before any query runs. The
            // lambdas below capture this local string rather than the entity, so each query
            // filters on a plain value.
            string planNo = entity.plan_no;
            // Each ToList runs its query at once, so one call costs three extra queries. A plan
            // with no matching rows gets an empty list, not null.
            return new VipLsPlanMasterDTO
            {
                plan_no = entity.plan_no,
                plan_name = entity.plan_name,
                plan_memo = entity.plan_memo,
                begin_date = entity.begin_date,
                end_date = entity.end_date,
                vip_type = entity.vip_type,
                usedcert_num = entity.usedcert_num,
                approve_flag = entity.approve_flag,
                oper_date = entity.oper_date,
                oper_man = entity.oper_man,
                confirm_date = entity.confirm_date,
                confirm_man = entity.confirm_man,
                stop_date = entity.stop_date,
                stop_man = entity.stop_man,
                branch_flag = entity.branch_flag,
                branchs = Repository.t_vip_ls_plan_branch.Where(b => b.plan_no == planNo)
                    .Select(b => new VipLsPlanBranchDTO { plan_no = b.plan_no, branch_no = b.branch_no }).ToList(),
                send_certs = Repository.t_vip_ls_send_cert.Where(c => c.plan_no == planNo)
                    .Select(c => new VipLsSendCertDTO { plan_no = c.plan_no, cert_code = c.cert_code, send_num = c.send_num }).ToList(),
                statistics_certs = Repository.t_vip_ls_statistics_cert.Where(c => c.plan_no == planNo)
                    .Select(c => new VipLsStatisticsCertDTO { plan_no = c.plan_no, cert_code = c.cert_code }).ToList()
            };
        }
    }
}
