using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class SelfpurchaseAppAppService
    {
        /// <summary>The self-purchase applications with their supplier's and branch's names.</summary>
        protected IQueryable<SelfpurchaseAppDTO> CreateBaseEntityDTO(IQueryable<t_bd_selfpurchase_master> masters)
        {
            return from m in masters
                   join s in Repository.t_bd_supcust_info on m.supcust_no equals s.supcust_no into sj
                   from s in sj.DefaultIfEmpty()
                   join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bj
                   from b in bj.DefaultIfEmpty()
                   select new SelfpurchaseAppDTO
                   {
                       sp_no = m.sp_no,
                       sp_memo = m.sp_memo,
                       supcust_no = m.supcust_no,
                       supcust_name = s.sup_name,
                       approve_flag = m.approve_flag,
                       branch_no = m.branch_no,
                       branch_name = b.branch_name,
                       oper_id = m.oper_id,
                       oper_date = m.oper_date,
                       confirm_id = m.confirm_id,
                       confirm_date = m.confirm_date
                   };
        }

        /// <summary>The item lines of the given applications, with the items' names, units and sizes.</summary>
        protected IQueryable<SelfpurchaseAppDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_selfpurchase_master> masters)
        {
            return from m in masters
                   join d in Repository.Set<t_bd_selfpurchase_detail>() on m.sp_no equals d.sp_no
                   join i in Repository.t_bd_item_info on d.item_no equals i.item_no into ij
                   from i in ij.DefaultIfEmpty()
                   select new SelfpurchaseAppDetailDTO
                   {
                       sp_no = d.sp_no,
                       item_no = d.item_no,
                       sup_rate = d.sup_rate,
                       item_subno = i.item_subno,
                       item_name = i.item_name,
                       unit_no = i.unit_no,
                       item_size = i.item_size
                   };
        }

        /// <summary>The items that can be applied for: neither eliminated ("2") nor stopped for purchase ("3").</summary>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return new List<Expression<Func<InnerItemInfo, bool>>>
            {
                t => t.sale_flag != "2" && t.sale_flag != "3"
            };
        }

        /// <summary>Whether the branch may see suppliers (the shared lookup's rule).</summary>
        private bool branchIsSupVisible(string currentBranchNo)
        {
            return new Common.CommonAppService().branchIsSupVisible(currentBranchNo);
        }

        /// <summary>The application as saved, or null.</summary>
        protected SelfpurchaseAppDTO GetMasterDTO(string spNo)
        {
            return CreateBaseEntityDTO(Repository.Set<t_bd_selfpurchase_master>().Where(m => m.sp_no == spNo)).FirstOrDefault();
        }
    }
}
