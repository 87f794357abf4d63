// Stand-in for the maker's older business-logic library: EncryptionConvertBll, as this program
// calls it around the procedures that compute on stored-value balances.
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ISHOP4.BLL
{
    /// <summary>
    /// Converts members' stored-value balances (t_rm_vip_info.residual_amt) between the new,
    /// encoded form (LockOper) and the old plain number that the database procedures compute with.
    /// </summary>
    public static class EncryptionConvertBll
    {
        /// <summary>Encoded to plain, for one card; in the transaction when one is given.</summary>
        public static void CovertNewToOld(string cardId, SqlTransaction transaction)
        {
            Convert(new[] { cardId }, true, transaction);
        }

        /// <summary>Plain to encoded, for one card; in the transaction when one is given.</summary>
        public static void CovertOldToNew(string cardId, SqlTransaction transaction)
        {
            Convert(new[] { cardId }, false, transaction);
        }

        /// <summary>Encoded to plain, for the cards (column card_id) that the query selects.</summary>
        public static void CovertNewToOldByFilter(string cardQuery)
        {
            var cards = CardIds(cardQuery);
            lock (Decoded)
                Decoded[cardQuery] = cards;
            Convert(cards, true, null);
        }

        /// <summary>
        /// Plain to encoded, for the cards (column card_id) that the query selects, and the cards the same
        /// query selected when they were decoded (the procedure in between may have changed what it selects,
        /// e.g. marked the rows done).
        /// </summary>
        public static void CovertOldToNewByFilter(string cardQuery)
        {
            List<string> decoded;
            lock (Decoded)
            {
                if (Decoded.TryGetValue(cardQuery, out decoded))
                    Decoded.Remove(cardQuery);
            }
            Convert(CardIds(cardQuery).Union(decoded ?? new List<string>()).ToList(), false, null);
        }

        private static readonly Dictionary<string, List<string>> Decoded = new Dictionary<string, List<string>>();

        private static List<string> CardIds(string cardQuery)
        {
            using (var repository = new EvmetorRepository())
                return repository.Database.SqlQuery<string>(cardQuery).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
        }

        private static void Convert(IEnumerable<string> cardIds, bool toOld, SqlTransaction transaction)
        {
            using (var repository = new EvmetorRepository())
            {
                var conn = transaction != null ? transaction.Connection : new SqlConnection(repository.Database.Connection.ConnectionString);
                try
                {
                    if (transaction == null)
                        conn.Open();
                    foreach (string cardId in cardIds)
                    {
                        string amount;
                        using (var read = new SqlCommand("select residual_amt from t_rm_vip_info where card_id = @card_id", conn, transaction))
                        {
                            read.Parameters.AddWithValue("@card_id", cardId);
                            object value = read.ExecuteScalar();
                            if (value == null)
                                continue;
                            amount = value.ToString();
                        }
                        string converted = toOld
                            ? LockOper.AmountDecrypt(amount).ToString(CultureInfo.InvariantCulture)
                            : LockOper.AmountEncrypt(string.IsNullOrWhiteSpace(amount) ? 0m : decimal.Parse(amount, NumberStyles.Number, CultureInfo.InvariantCulture));
                        using (var write = new SqlCommand("update t_rm_vip_info set residual_amt = @amount where card_id = @card_id", conn, transaction))
                        {
                            write.Parameters.AddWithValue("@amount", converted);
                            write.Parameters.AddWithValue("@card_id", cardId);
                            write.ExecuteNonQuery();
                        }
                    }
                }
                finally
                {
                    if (transaction == null)
                        conn.Dispose();
                }
            }
        }
    }
}
