using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The branches an operator may work with. IsAllBranch is set for the administrator, who is
    /// not limited; GrantBranchList still holds the branches found.
    /// </summary>
    public class GrantBranch
    {
        public GrantBranch()
        {
            GrantBranchList = new List<t_bd_branch_info>();
        }

        public bool IsAllBranch { get; set; }

        public List<t_bd_branch_info> GrantBranchList { get; set; }

        /// <summary>
        /// The numbers of the granted branches, in list order.
        /// </summary>
        public List<string> GrantBranchNoList()
        {
            return GrantBranchList.Select(b => b.branch_no).ToList();
        }

        /// <summary>
        /// The granted branches as the content of an SQL IN (...): the fieldName column of each
        /// branch (branch_no when empty), preceded by valuePrefix, as comma-joined quoted literals
        /// with quotes doubled. An empty list gives '' so that the IN matches nothing.
        /// </summary>
        public string GrantBranchConditionStr(string valuePrefix, string fieldName)
        {
            PropertyInfo field = typeof(t_bd_branch_info).GetProperty(string.IsNullOrEmpty(fieldName) ? "branch_no" : fieldName);
            var values = GrantBranchList
                .Select(b => field == null ? null : field.GetValue(b, null))
                .Select(v => string.Format("'{0}{1}'", (valuePrefix ?? string.Empty).Replace("'", "''"),
                    (v == null ? string.Empty : v.ToString().Trim()).Replace("'", "''")))
                .ToList();
            return values.Count == 0 ? "''" : string.Join(",", values);
        }
    }
}
