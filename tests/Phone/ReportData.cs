using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Tests.Phone
{
    /// <summary>
    /// Rows that the report tests make in the stand-in's database and remove afterwards. Each row is given as
    /// its table and its column values; it is removed by its first column, which carries the tests' own code.
    /// </summary>
    public class ReportData : IDisposable
    {
        private readonly List<Tuple<string, string, object>> _made = new List<Tuple<string, string, object>>();

        public static readonly DateTime Today = DateTime.Today;

        public void Row(string table, object values)
        {
            var columns = values.GetType().GetProperties().Select(p => Tuple.Create(p.Name, p.GetValue(values))).ToList();
            if (!_made.Any(m => m.Item1 == table && m.Item2 == columns[0].Item1 && Equals(m.Item3, columns[0].Item2)))
                TestDb.Exec(string.Format("DELETE FROM {0} WHERE {1} = @v", table, columns[0].Item1), "@v", columns[0].Item2);
            TestDb.Exec(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table,
                    string.Join(", ", columns.Select(c => c.Item1)), string.Join(", ", columns.Select(c => "@" + c.Item1))),
                columns.SelectMany(c => new[] { "@" + c.Item1, c.Item2 }).ToArray());
            _made.Add(Tuple.Create(table, columns[0].Item1, columns[0].Item2));
        }

        public void Dispose()
        {
            for (int i = _made.Count - 1; i >= 0; i--)
                TestDb.Exec(string.Format("DELETE FROM {0} WHERE {1} = @v", _made[i].Item1, _made[i].Item2), "@v", _made[i].Item3);
        }

        /// <summary>
        /// True when every given field of each expected row equals the field of the answer's row at the same place
        /// (numbers compared as numbers), and the answer has as many rows as expected.
        /// </summary>
        public static bool Matches(JArray expected, JArray actual)
        {
            if (expected.Count != actual.Count) return false;
            for (int i = 0; i < expected.Count; i++)
                foreach (JProperty field in ((JObject)expected[i]).Properties())
                {
                    JToken value = actual[i][field.Name];
                    if (value == null) return false;
                    bool numeric = field.Value.Type == JTokenType.Integer || field.Value.Type == JTokenType.Float;
                    if (numeric ? value.Type == JTokenType.Null || (decimal)value != (decimal)field.Value : !JToken.DeepEquals(field.Value, value))
                        return false;
                }
            return true;
        }
    }
}
