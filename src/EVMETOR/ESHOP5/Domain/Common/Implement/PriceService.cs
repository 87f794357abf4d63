/*
 * Looks up one price per item for a list of item numbers by putting a price expression into a
 * chunked SELECT over t_bd_item_info. Both public methods share Query and differ only in the
 * expression and in whether @price_type is sent. The numbers are cleaned and de-duplicated and
 * then queried in chunks of ChunkSize. The rows gathered from all chunks are put back in the order
 * of the request.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// Item prices of a branch, from the database functions fn_get_item_price_base and
    /// fn_get_avg_cost that the reports use as well, so a sheet and a report show the same price.
    /// </summary>
    public class PriceService : IPriceService
    {
        /// <summary>Item numbers per query, well below the parameter limit of SQL Server.</summary>
        private const int ChunkSize = 500;

        public List<PriceDTO> GetItemPriceBase(List<string> itemNos, string branchNo, string priceType)
        {
            return Query("dbo.fn_get_item_price_base(i.item_no, @branch_no, @price_type)", itemNos, branchNo, priceType);
        }

        public List<PriceDTO> GetAvgCost(List<string> itemNos, string branchNo)
        {
            // This expression takes no @price_type, so priceType is passed as null and no such
            // parameter is added.
            return Query("dbo.fn_get_avg_cost(i.item_no, @branch_no)", itemNos, branchNo, null);
        }

        private static List<PriceDTO> Query(string priceExpression, List<string> itemNos, string branchNo, string priceType)
        {
            var result = new List<PriceDTO>();
            // Blanks are dropped and the rest trimmed. Distinct keeps one row per item and lets
            // the ToDictionary below build without duplicate keys. Example: [' A', 'A', '', 'B']
            // becomes ['A', 'B'].
            List<string> numbers = (itemNos ?? new List<string>())
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Select(n => n.Trim())
                .Distinct()
                .ToList();
            // An empty request returns an empty list without opening a repository.
            if (numbers.Count == 0)
                return result;
            using (var repository = new EvmetorRepository())
            {
                for (int start = 0; start < numbers.Count; start += ChunkSize)
                {
                    // For example, 1200 numbers give chunks of 500, 500 and 200, each run as its
                    // own command.
                    List<string> chunk = numbers.Skip(start).Take(ChunkSize).ToList();
                    // Fresh parameters per chunk, since one SqlParameter cannot belong to two
                    // commands.
                    var parameters = new List<SqlParameter>
                    {
                        new SqlParameter("@branch_no", branchNo ?? string.Empty)
                    };
                    if (priceType != null)
                        parameters.Add(new SqlParameter("@price_type", priceType));
                    var names = new List<string>();
                    for (int i = 0; i < chunk.Count; i++)
                    {
                        names.Add("@item" + i);
                        parameters.Add(new SqlParameter("@item" + i, chunk[i]));
                    }
                    string sql = string.Format("SELECT i.item_no, {0} AS price FROM t_bd_item_info i WHERE i.item_no IN ({1})",
                        priceExpression, string.Join(",", names));
                    // Items absent from t_bd_item_info return no row. Each DTO carries priceType
                    // and branchNo as passed, even where a null branchNo was queried as an empty
                    // string.
                    result.AddRange(repository.Database.SqlQuery<PriceRow>(sql, parameters.ToArray())
                        .ToList()
                        .Select(r => new PriceDTO { item_no = r.item_no, price = r.price, price_type = priceType, branch_no = branchNo }));
                }
            }
            // The rows follow the order of the item numbers asked for.
            var order = numbers.Select((n, i) => new { n, i }).ToDictionary(x => x.n, x => x.i);
            // A row whose trimmed number is not among those asked for sorts last. OrderBy is
            // stable, so such rows keep the order in which the chunks returned them.
            return result.OrderBy(r => order.ContainsKey((r.item_no ?? string.Empty).Trim()) ? order[r.item_no.Trim()] : int.MaxValue).ToList();
        }

        internal sealed class PriceRow
        {
            public string item_no { get; set; }

            public decimal? price { get; set; }
        }
    }
}
