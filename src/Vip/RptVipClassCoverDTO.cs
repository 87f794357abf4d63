/*
 * One row of the class coverage report. cond_id is the default sort key. The nullable cls_num,
 * vip_num, vip_percent and percent_total map by name to the columns selected from
 * ##RptVipClassCover.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
	///<summary>
	///功能：会员分类覆盖率统计
	///</summary>
	public class RptVipClassCoverDTO:BaseReportDTO
	{
		// DTO 字段(和数据库表手动同步时,需要修改此处)
				
		private int condId;
		public int cond_id{get{return condId;}set{condId=value;}}
        private int? clsNum;
		public int? cls_num{get{return clsNum;}set{clsNum=value;}}
        private decimal? vipNum;
		public decimal? vip_num{get{return vipNum;}set{vipNum=value;}}
        private decimal? vipPercent;
		public decimal? vip_percent{get{return vipPercent;}set{vipPercent=value;}}
        private decimal? percentTotal;
		public decimal? percent_total{get{return percentTotal;}set{percentTotal=value;}}
    }
	
}
