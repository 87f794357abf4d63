// Stand-in for SQL Server: what the translator asks of the session, and what it gives back.
using System.Collections.Generic;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Translate
{
    public interface ITranslateContext
    {
        bool TryGetVariable(string name, out SqlType type, out object value);
        /// <summary>The PostgreSQL text that stands for a variable in a compiled function (a PL/pgSQL variable),
        /// or null when the variable's value is put into the statement.</summary>
        string VariableSql(string name);
        /// <summary>The PostgreSQL table that holds a table variable (DECLARE @t TABLE, table-valued parameters).</summary>
        string TableVariable(string name);
        /// <summary>A table by its T-SQL name: the session's #temp tables and table variables, then the catalog.</summary>
        TableInfo FindTable(string name);
        /// <summary>The error a CATCH block handles (ERROR_MESSAGE() and the like), or null.</summary>
        SqlError CaughtError { get; }
        int DateFirst { get; }
        long RowCount { get; }
        object ScopeIdentity { get; }
        string DatabaseName { get; }
        bool InTransaction { get; }
        int TranCount { get; }
        /// <summary>@@ERROR: the error number of the statement before, 0 when it succeeded.</summary>
        int ErrorNumber { get; }
        int FetchStatus { get; }
        Catalog Catalog { get; }
    }

    /// <summary>One PostgreSQL statement made from one T-SQL statement.</summary>
    public sealed class PgStatement
    {
        public string Sql;
        /// <summary>Column aliases as the T-SQL text spells them, keyed by their lower-case form.</summary>
        public Dictionary<string, string> Aliases = new Dictionary<string, string>();
        /// <summary>The statement ends in RETURNING identity: its rows give SCOPE_IDENTITY, not a result set.</summary>
        public bool ReturnsIdentity;
        public int CurCmd;
    }
}
