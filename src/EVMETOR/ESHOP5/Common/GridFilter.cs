using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// The grid's "filter" condition: a WHERE fragment that the client builds from its search boxes and that the
    /// reports put after an AND. It is taken only as one boolean expression, with no comment and no subquery, and is
    /// handed back in parentheses, so it stays one term of that AND; anything else is refused.
    /// </summary>
    public static class GridFilter
    {
        public static string Checked(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return filter;
            IList<ParseError> errors;
            var expression = new TSql160Parser(true).ParseBooleanExpression(new StringReader(filter), out errors);
            if (expression == null || errors.Count > 0 || expression.ScriptTokenStream.Any(t => t.TokenType == TSqlTokenType.Select
                || t.TokenType == TSqlTokenType.SingleLineComment || t.TokenType == TSqlTokenType.MultilineComment))
            {
                throw new ArgumentException(string.Format(Message.ArgOutOfRange, "为一个查询条件"), "filter");
            }
            return "(" + filter + ")";
        }
    }
}
