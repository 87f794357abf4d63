using System.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Infrastructure.Repositories
{
    public partial class EvmetorRepository
    {
        /// <summary>
        /// Suppliers for a supplier picker, in code order, one page of them (total counts every
        /// match). query matches code, pinyin code or name; areaNo keeps the suppliers granted to
        /// the area's branches; saleWay keeps that sale way; a bound delivery keeps the suppliers
        /// granted to branchNo; a joint-venture payment on receipt (DH_PayRecv) keeps sale way
        /// "C"; freeze leaves out suppliers frozen for business (order_flag "1").
        /// isAgainWeight 1 keeps the suppliers whose goods are costed by moving average (sale way
        /// other than joint venture "C"), whose receipts re-weight the average cost.
        /// </summary>
        public IQueryable<t_bd_supcust_info> CustomerQuery(string query, string areaNo, int? pageIndex, int? pageSize, out int total,
            TransTypeDTO transType, int isAgainWeight, string saleWay, string branchNo, bool freeze, bool isJointVenture)
        {
            IQueryable<t_bd_supcust_info> suppliers = t_bd_supcust_info.Where(e => e.supcust_flag == "S");
            if (!string.IsNullOrEmpty(query))
                suppliers = suppliers.Where(e => e.supcust_no.Contains(query) || e.py_code.Contains(query) || e.sup_name.Contains(query));
            if (!string.IsNullOrEmpty(areaNo))
            {
                IQueryable<string> areaBranches = t_bd_branch_info.Where(b => b.branch_clsno.StartsWith(areaNo)).Select(b => b.branch_no);
                suppliers = suppliers.Where(e => e.branch_grant == null || e.branch_grant == "" || areaBranches.Contains(e.branch_grant));
            }
            if (saleWay != null)
                suppliers = suppliers.Where(e => e.sale_way == saleWay.Trim());
            if (transType != null && transType.deliverPlace == EnumDeliverPlace.bound.ToString())
                suppliers = suppliers.Where(e => e.branch_grant == branchNo);
            if (isJointVenture && transType != null && transType.transType == EnumTransType.DH_PayRecv.ToString())
                suppliers = suppliers.Where(e => e.sale_way == "C");
            if (freeze)
                suppliers = suppliers.Where(e => e.order_flag == null || e.order_flag.Trim() != "1");
            if (isAgainWeight == 1)
                suppliers = suppliers.Where(e => e.sale_way == null || e.sale_way.Trim() != "C");
            total = suppliers.Count();
            return Page(suppliers.OrderBy(e => e.supcust_no), pageIndex, pageSize);
        }
    }
}
