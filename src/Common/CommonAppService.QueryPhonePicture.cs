/*
 * Loads phone picture records from the repository, optionally keeps only those whose position
 * matches exactly, sorts them by their sort value and maps each record to a PhonePicture.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
	public partial class CommonAppService
	{
		#region 手机端图片管理
		/// <summary>
		///获取手机图片数据
		/// </summary>
		/// <param name="queryParams"></param>
		/// <returns></returns>
		public List<PhonePicture> QueryPhonePicture(Dictionary<string, object> queryParams)
		{

			var position = string.Empty;
			// The value is resolved at runtime and must offer ToObject<string>(); a missing key
			// gives an empty string.
			position = queryParams.ContainsKey("position") ? ((dynamic)queryParams["position"]).ToObject<string>() : "";

			var query = Repository.t_bd_phone_pitures.AsQueryable();
			// An empty or missing position applies no filter, so every record is returned.
			if (!string.IsNullOrEmpty(position))
			{
				query = query.Where(e => e.position == position);
			}
			var q = query.OrderBy(c => c.sort)
									 .Select(c => new PhonePicture
									 {
										 Id = c.Id,
										 Name = c.name,
										 Sort = c.sort,
										 Position = c.position,
										 PituresPath = c.pitures_path,
										 OperDate = c.oper_date,
										 OperId = c.oper_id

									 }
									 );
			// The query runs here.
			return q.ToList();
		}

		#endregion
	}
}
