// Stand-in for SQL Server: what the translator asks of the session, and what it gives back.
using System.Collections.Generic;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Translate
{
    public interface ITranslateContext
    {
        bool TryGetVariable(string name, out SqlType type, out object value);
        int DateFirst { get; }
        long RowCount { get; }
        object ScopeIdentity { get; }
        string DatabaseName { get; }
        bool InTransaction { get; }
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
