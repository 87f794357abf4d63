/*
 * Rewrites every member card's stored balance in t_rm_vip_info with the result of
 * LockOper.AmountEncrypt. It first reads all balances and card ids into memory over a separate
 * SqlConnection and closes that connection. It then issues one parameterised UPDATE per card
 * inside a single transaction on Repository.Database. The method returns true after the commit, or
 * false after a rollback if any update throws. Each run encrypts whatever value is currently
 * stored, so a second run applies AmountEncrypt to values that are already encrypted.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class DataConverterAppService : BaseAppService
    {
        public bool DataConverter()
        {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                string cmdText = "SELECT residual_amt,card_id FROM dbo.t_rm_vip_info";
                List<object[]> list = new List<object[]>();
                // @p0 and @p1 are bound by position to the two elements of each args array: the
                // encrypted amount first, then the card id.
                string item = "UPDATE t_rm_vip_info SET residual_amt=@p0 WHERE card_id=@p1";
                string error = string.Empty;
                DataTable dataTable;
                // Reuses the repository's connection string for a short-lived connection that is
                // closed before any update starts, so the read does not overlap the transaction.
                using (System.Data.SqlClient.SqlConnection connection1 = new System.Data.SqlClient.SqlConnection(connection.ConnectionString))
                {
                    dataTable = new DataTable();
                    System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(cmdText, connection1);
                    System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(comm);
                    connection1.Open();
                    adapter.Fill(dataTable);
                    connection1.Close();
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // The amount is turned into text before encryption. The pair order must
                        // match @p0 then @p1 in the UPDATE.
                        list.Add(new object[] { LockOper.AmountEncrypt(row["residual_amt"].ToString()), row["card_id"].ToString() });
                    }
                }

                // All updates share this transaction, so either every card is rewritten or none
                // is.
                System.Data.Entity.DbContextTransaction tran = Repository.Database.BeginTransaction();
                try
                {
                    foreach (var args in list)
                    {
                        Repository.Database.ExecuteSqlCommand(item, args);
                    }

                    tran.Commit();
                    return true;

                }
                catch (Exception ex)
                {
                    // The first failing update stops the loop, and the rollback undoes any earlier
                    // updates in this run.
                    error = ex.ToString();
                    tran.Rollback();
                    return false;
                }
            }
        }
    }
}
