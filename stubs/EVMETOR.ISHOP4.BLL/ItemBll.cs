// Stand-in for the maker's older business-logic library: the item classes this program calls
// (branch item settings: stop sale, stop purchase, eliminate, recover).
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ISHOP4.BLL
{
    public class BDItemInfoBll
    {
        /// <summary>The item's row of t_bd_item_info (no row when it does not exist).</summary>
        public DataTable GetItemInfoByItem(string itemNo)
        {
            return BllDb.Query("select * from t_bd_item_info where item_no = @item_no", new SqlParameter("@item_no", itemNo));
        }
    }

    public class BDItemCombsplitBll
    {
        /// <summary>The combination item the item is a part of; empty when it is part of none.</summary>
        public string GetCombItemNo(string itemNo)
        {
            using (var repository = new EvmetorRepository())
                return repository.Database.SqlQuery<string>("select top 1 comb_item_no from t_bd_item_combsplit where item_no = @item_no",
                    new SqlParameter("@item_no", itemNo)).FirstOrDefault() ?? string.Empty;
        }
    }

    public class BDItemElementBll
    {
        /// <summary>The element items bound to the item, comma-separated; empty when it has none.</summary>
        public string itemCombExists(string itemNo)
        {
            using (var repository = new EvmetorRepository())
                return string.Join(",", repository.Database.SqlQuery<string>("select distinct item_no from t_bd_item_element where comb_item_no = @item_no",
                    new SqlParameter("@item_no", itemNo)).ToList());
        }
    }

    /// <summary>
    /// Sets the sale flag of items in branches (t_pc_branch_price.sale_flag: 0 normal, 1 stopped
    /// sale, 2 eliminated, 3 stopped purchase). The items are given as "item/branch/item/branch/...".
    /// </summary>
    public class ItemOutBll
    {
        public bool StopItem(string items)
        {
            return SetSaleFlag(items, "1");
        }

        public bool StopBuyItem(string items)
        {
            return SetSaleFlag(items, "3");
        }

        public bool OutItem(string items)
        {
            return SetSaleFlag(items, "2");
        }

        public bool ItemRecover(string items)
        {
            return SetSaleFlag(items, "0");
        }

        /// <summary>
        /// Gives the parts of the combination items (comma-separated) in the branch the sale flag,
        /// where their flag is fromSaleFlag.
        /// </summary>
        public bool UpdateCombineItemSaleFlag(string branchNo, string combItemNos, string saleFlag, string fromSaleFlag)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@branch_no", branchNo),
                new SqlParameter("@sale_flag", saleFlag),
                new SqlParameter("@from_flag", fromSaleFlag)
            };
            string inList = BllDb.InList("comb", combItemNos.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries), parameters);
            using (var repository = new EvmetorRepository())
            {
                repository.Database.ExecuteSqlCommand(@"update t_pc_branch_price set sale_flag = @sale_flag
                    where branch_no = @branch_no and isnull(sale_flag, '0') = @from_flag
                      and item_no in (select item_no from t_bd_item_combsplit where comb_item_no in (" + inList + "))", parameters.ToArray());
            }
            return true;
        }

        private static bool SetSaleFlag(string items, string saleFlag)
        {
            string[] parts = items.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            using (var repository = new EvmetorRepository())
            using (var transaction = repository.Database.BeginTransaction())
            {
                try
                {
                    for (int i = 0; i + 1 < parts.Length; i += 2)
                    {
                        repository.Database.ExecuteSqlCommand("update t_pc_branch_price set sale_flag = @sale_flag where item_no = @item_no and branch_no = @branch_no",
                            new SqlParameter("@sale_flag", saleFlag), new SqlParameter("@item_no", parts[i]), new SqlParameter("@branch_no", parts[i + 1]));
                    }
                    transaction.Commit();
                    return true;
                }
                catch (SqlException)
                {
                    transaction.Rollback();
                    return false;
                }
            }
        }
    }

    public class PCBranchPriceBll
    {
        /// <summary>The SKU limits per branch and item class (t_bd_branchcls_sku); all branches when branchNo is null.</summary>
        public DataTable GetSkuDt(string branchNo)
        {
            return BllDb.Query("select branch_no, item_clsno, sku from t_bd_branchcls_sku where @branch_no is null or branch_no = @branch_no",
                new SqlParameter("@branch_no", (object)branchNo ?? System.DBNull.Value) { SqlDbType = SqlDbType.VarChar });
        }

        /// <summary>
        /// The branch prices (item_no, branch_no, sale_flag, item_clsno) in the branches of every
        /// item whose class (first two digits) is that of one of the given items.
        /// </summary>
        public DataTable GetBranchPriceDtForSku(string[] itemNos, string[] branchNos)
        {
            var parameters = new List<SqlParameter>();
            string items = BllDb.InList("item", itemNos, parameters);
            string branches = BllDb.InList("branch", branchNos.Distinct().ToArray(), parameters);
            return BllDb.Query(@"select p.item_no, p.branch_no, p.sale_flag, i.item_clsno
                from t_pc_branch_price p inner join t_bd_item_info i on i.item_no = p.item_no
                where p.branch_no in (" + branches + @")
                  and left(i.item_clsno, 2) in (select left(item_clsno, 2) from t_bd_item_info where item_no in (" + items + "))", parameters.ToArray());
        }

        /// <summary>The item's branch price row when its sale is stopped, it is eliminated or its purchase is stopped.</summary>
        public DataTable SelectPCBranchPriceInfo(string branchNo, string itemNo)
        {
            return BllDb.Query("select * from t_pc_branch_price where branch_no = @branch_no and item_no = @item_no and sale_flag in ('1', '2', '3')",
                new SqlParameter("@branch_no", branchNo), new SqlParameter("@item_no", itemNo));
        }
    }

    public class PCPriceFlowMasterBll
    {
        /// <summary>The item's stock in the branch's stores (t_im_branch_stock, store numbers branch + 2 digits).</summary>
        public decimal GetStockQty(string itemNo, string branchNo)
        {
            using (var repository = new EvmetorRepository())
                return repository.Database.SqlQuery<decimal?>(@"select sum(stock_qty) from t_im_branch_stock
                    where item_no = @item_no and len(branch_no) = 6 and left(branch_no, 4) = @branch_no",
                    new SqlParameter("@item_no", itemNo), new SqlParameter("@branch_no", branchNo)).FirstOrDefault() ?? 0m;
        }
    }

    /// <summary>
    /// Created by the item setting services; they call none of its members.
    /// </summary>
    public class SYSOperatorLogBll
    {
    }
}
