/*
 * Looks up trading partners in t_bd_supcust_info through a new EvmetorRepository on each call,
 * reading with AsNoTracking and materializing the rows before the repository is disposed. The
 * single and fuzzy supplier lookups filter on supcust_flag "S", while the supplier-and-customer
 * lookup adds "C" through the shared FindLike. The three Check methods read a row already fetched
 * and return false for a null row or a null flag.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// Suppliers from t_bd_supcust_info.
    /// </summary>
    public class SupplyService : ISupplyService
    {
        private const string SupplyFlag = "S";
        private const string CustomerFlag = "C";

        public t_bd_supcust_info GetSupply(string supplyNo)
        {
            if (string.IsNullOrWhiteSpace(supplyNo))
                return null;
            // Trimming lets " S001 " match the stored code S001; blank or null input has already
            // returned null without opening a repository.
            string no = supplyNo.Trim();
            using (var repository = new EvmetorRepository())
            {
                return repository.t_bd_supcust_info.AsNoTracking()
                    .FirstOrDefault(e => e.supcust_flag == SupplyFlag && e.supcust_no == no);
            }
        }

        public List<t_bd_supcust_info> GetSuppliesLike(string id)
        {
            return FindLike(id, new[] { SupplyFlag });
        }

        public List<t_bd_supcust_info> GetSuppliesCustomers(string id)
        {
            return FindLike(id, new[] { SupplyFlag, CustomerFlag });
        }

        public bool CheckIsFrozenBussiness(t_bd_supcust_info supply)
        {
            // Trim lets a flag stored as "1 " still count as frozen; any other value, such as "0",
            // does not.
            return supply != null && supply.order_flag != null && supply.order_flag.Trim() == "1";
        }

        public bool CheckIsFrozenCapital(t_bd_supcust_info supply)
        {
            return supply != null && supply.pay_flag != null && supply.pay_flag.Trim() == "1";
        }

        public bool CheckIsJointVenture(t_bd_supcust_info supply)
        {
            return supply != null && supply.sale_way != null && supply.sale_way.Trim() == "C";
        }

        /// <summary>
        /// The partner whose code is id, else those whose code, name or pinyin code contains it,
        /// in code order. Shared with the customer lookup.
        /// </summary>
        internal static List<t_bd_supcust_info> FindLike(string id, string[] flags)
        {
            if (string.IsNullOrWhiteSpace(id))
                return new List<t_bd_supcust_info>();
            string key = id.Trim();
            using (var repository = new EvmetorRepository())
            {
                // partners stays an unexecuted query, so the exact and the contains searches below
                // each run as their own database query.
                var partners = repository.t_bd_supcust_info.AsNoTracking().Where(e => flags.Contains(e.supcust_flag));
                // An exact code wins outright: searching "01" returns only partner 01 even when
                // 010 and 101 exist; only with no exact match does the contains search run.
                List<t_bd_supcust_info> exact = partners.Where(e => e.supcust_no == key).ToList();
                if (exact.Count > 0)
                    return exact;
                return partners.Where(e => e.supcust_no.Contains(key) || e.sup_name.Contains(key) || e.py_code.Contains(key))
                    .OrderBy(e => e.supcust_no).ToList();
            }
        }
    }
}
