// Rules of the Admin, Core and Common domain services that hold without a database: default values
// of settings, the checks a business sheet validator makes before it looks the sheet up, and the
// SQL list of granted branches.
using System.Collections.Generic;
using System.Web;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Domain
{
    public class DomainRulesTests
    {
        /// <summary>
        /// An empty subclass is enough to run the base validator's checks with the purchase sheet
        /// types.
        /// </summary>
        private class PurchaseValidator : BaseBusinessValidator<t_pm_sheet_master, t_pm_sheet_detail>
        {
        }

        [Fact]
        public void A_missing_or_unusable_setting_reads_as_its_default()
        {
            var settings = new SysSettingService();
            try
            {
                // A cached "" is what a missing row leaves in the cache.
                HttpRuntime.Cache.Insert("dom_test_setting", "");
                // An empty cached value counts as missing: the given default comes back, or ""
                // when the default is null. A non-empty cached value wins over the default.
                Assert.Equal("7", settings.GetSystemValByVarId("dom_test_setting", "7", true));
                Assert.Equal("", settings.GetSystemValByVarId("dom_test_setting", null, true));
                HttpRuntime.Cache.Insert("dom_test_setting", "3");
                Assert.Equal("3", settings.GetSystemValByVarId("dom_test_setting", "7", true));

                // PopPageSizeSet falls back to 200 for an empty or non-numeric value and uses a
                // valid number as it is.
                HttpRuntime.Cache.Insert("pop_pagesize_set", "");
                Assert.Equal(200, settings.PopPageSizeSet());
                HttpRuntime.Cache.Insert("pop_pagesize_set", "many");
                Assert.Equal(200, settings.PopPageSizeSet());
                HttpRuntime.Cache.Insert("pop_pagesize_set", "50");
                Assert.Equal(50, settings.PopPageSizeSet());
            }
            finally
            {
                // HttpRuntime.Cache is shared across the process, so the keys are removed in
                // finally to keep them from other tests.
                HttpRuntime.Cache.Remove("dom_test_setting");
                HttpRuntime.Cache.Remove("pop_pagesize_set");
            }
        }

        [Fact]
        public void A_business_sheet_without_master_or_number_is_refused_and_the_number_gets_the_focus()
        {
            var validator = new PurchaseValidator();
            var details = new List<t_pm_sheet_detail>();
            string err = null;
            // A null master is refused with its own message before any other check.
            Assert.False(validator.ValidateBeforeNewSave(null, details, ref err));
            Assert.Equal("单据不能为空", err);

            var focus = new FocusHelper();
            err = null;
            // A sheet_no of blanks counts as empty. The FocusHelper is given the field to focus,
            // and RowIndex stays null because the fault lies in the master, not in a line.
            Assert.False(validator.ValidateBeforeNewSave(new t_pm_sheet_master { sheet_no = " " }, details, ref err, focus));
            Assert.Equal("单据号为空！", err);
            Assert.Equal("sheet_no", focus.FieldName);
            Assert.Null(focus.RowIndex);

            err = null;
            // A non-blank number passes these checks and leaves err as it was.
            Assert.True(validator.ValidateBeforeNewSave(new t_pm_sheet_master { sheet_no = "PI000100000001" }, details, ref err, new FocusHelper()));
            Assert.Null(err);

            // ValidateBeforeDelete applies the same empty-number rule to a bare sheet number.
            Assert.False(validator.ValidateBeforeDelete("", ref err));
            Assert.Equal("单据号为空！", err);
        }

        [Fact]
        public void Granted_branches_become_an_SQL_list_of_quoted_numbers()
        {
            var grant = new GrantBranch();
            // With no granted branches the result is a single empty quoted string, so the SQL list
            // is never empty.
            Assert.Equal("''", grant.GrantBranchConditionStr("", "branch_no"));
            grant.GrantBranchList.Add(new t_bd_branch_info { branch_no = "0001" });
            grant.GrantBranchList.Add(new t_bd_branch_info { branch_no = "00'2 " });
            // In the SQL list a quote inside a number is doubled and trailing blanks are trimmed,
            // while GrantBranchNoList returns the numbers as stored.
            Assert.Equal("'0001','00''2'", grant.GrantBranchConditionStr("", "branch_no"));
            Assert.Equal(new List<string> { "0001", "00'2 " }, grant.GrantBranchNoList());
        }
    }
}
