/*
 * Makes the MC app service report that its import supports choosing, by returning true.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService
    {
        /// <summary>
        /// 是否支持导入选择
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }
    }
}
