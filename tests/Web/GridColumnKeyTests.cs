/*
 * Saves one operator's column settings for two grids through the grid service, saves the first
 * grid again and restores its defaults. It then counts rows per grid in the settings table to show
 * that the shared field name ZZ_code does not tie the two grids together.
 */
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Web
{
    /// <summary>An operator's column settings are kept per grid (t_sys_grid_column_setting is keyed by flag, operator, field).</summary>
    [Collection("web")]
    public class GridColumnKeyTests
    {
        private readonly WebHostFixture _web;

        public GridColumnKeyTests(WebHostFixture web) { _web = web; }

        private bool Save(string grid, params string[] fields)
        {
            // Makes one setting per field, with orderIndex counting from 1 and flag carrying the
            // grid name.
            var dtos = fields.Select((f, i) => new { field = f, title = f, width = 80, flag = grid, orderIndex = i + 1 });
            return (bool)Api.Call(_web, "Application/GridCommonAppService/SaveColumnSetting", new { dtos, gridFlag = grid, operId = "9ZK1", err = "" })["result"];
        }

        [Fact]
        public void The_same_field_on_two_grids_is_saved_again_and_restoring_one_grid_leaves_the_other()
        {
            const string rows = "SELECT COUNT(1) FROM t_sys_grid_column_setting WHERE operId = '9ZK1' AND flag = @f";
            try
            {
                Assert.True(Save("RptPurAnalysis", "ZZ_code", "ZZ_qty"));
                Assert.True(Save("RptArrivalRateSheet", "ZZ_code"));
                // Saving the same two fields a second time must still return true.
                Assert.True(Save("RptPurAnalysis", "ZZ_code", "ZZ_qty"));
                Api.Call(_web, "Application/GridCommonAppService/RecoverDefaultColumnsSetting", new { gridFlag = "RptPurAnalysis", sheetType = "", operId = "9ZK1" });
                Assert.Equal(0L, System.Convert.ToInt64(TestDb.Scalar(rows, "@f", "RptPurAnalysis")));
                Assert.Equal(1L, System.Convert.ToInt64(TestDb.Scalar(rows, "@f", "RptArrivalRateSheet")));
            }
            finally
            {
                // Removes operator 9ZK1's rows whether or not the assertions pass.
                TestDb.Exec("DELETE FROM t_sys_grid_column_setting WHERE operId = '9ZK1'");
            }
        }
    }
}
