/*
 * Holds details of a logged-in user as settable properties with no logic; strings start null and
 * bools false until assigned.
 */
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Adm
{
	/// <summary>
	/// 登录用户信息缓存类
	/// </summary>
	public class LoginInfoDOT
	{
		public string logoImgPath { get; set; }
		public string softwareVersion { get; set; }
		public string custLogoImgPath { get; set; }
		public string operName { get; set; }
		public string operId { get; set; }
		public string branchName { get; set; }
		public string lockKey { get; set; }
		public bool openEvmetorWeb { get; set; }
		public bool isDemo { get; set; }
		public string lockCustomer { get; set; }
		public bool isShowNav { get; set; }

        /// <summary>
        /// supcust_no and sup_name are separate properties, so nothing here keeps them in step.
        /// </summary>
        public string supcust_no { get; set; }

        public string sup_name { get; set; }
    }
}
