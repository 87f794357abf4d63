/*
 * Report row type holding a branch code, a branch name and a nullable operation timestamp. It
 * extends BaseReportDTO, and each public snake_case property only reads and writes its private
 * camelCase field.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
	///<summary>
	///功能：按店按时统计新建会员数
	///</summary>
	public class RptVipBranchSummaryForDateDTO:BaseReportDTO
	{
		// DTO 字段(和数据库表手动同步时,需要修改此处)
				
		private string branchNo;  ///<summary>店号</summary>
		public string branch_no{get{return branchNo;}set{branchNo=value;}}
        private string branchName;  ///<summary>店名</summary>
		public string branch_name{get{return branchName;}set{branchName=value;}}
        /// <summary>
        /// Nullable, so a row can carry no operation time.
        /// </summary>
        private DateTime? operDateGi;  ///<summary>操作时间</summary>
		public DateTime? oper_date_gi{get{return operDateGi;}set{operDateGi=value;}}
    }
	
}
