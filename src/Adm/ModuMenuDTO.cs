/*
 * Models a menu node that can nest: each instance keeps its own fields plus a list of child nodes
 * of the same type.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Adm
{
	public class ModuMenuDTO
	{
		public bool is_grant { get => _is_grant; set => _is_grant = value; }

		public string m_order { get => _m_order; set => _m_order = value;}
		public string menu_id { get => _menu_id; set => _menu_id = value; }
		public string menu_name { get => _menu_name; set => _menu_name = value; }
		public string menu_code { get => _menu_code; set => _menu_code = value; }
		public string menu_type { get => _menu_type; set => _menu_type = value; }
		public int? menu_order { get => _menu_order; set => _menu_order = value; }
		public string open_type
		{
			get => _open_type; set => _open_type = value;
		}
		public string open_parameter { get => _open_parameter; set => _open_parameter = value; }

		private string _menu_id;
		private string _menu_name;
		private string _menu_code;
		private string _menu_type;
		private int? _menu_order;
		/// <summary>
		/// Defaults differ by field: open_type starts as "S", is_grant as true and m_order as
		/// empty, while the other fields start null.
		/// </summary>
		private string _open_type = "S";
		private string _open_parameter;
		private bool _is_grant = true;
		private string _m_order = "";
		/// <summary>
		/// Each instance gets its own empty child list, though the setter can replace it with any
		/// list or null.
		/// </summary>
		List<ModuMenuDTO> _sub_menus = new List<ModuMenuDTO>();
		public List<ModuMenuDTO> sub_menus { get => _sub_menus; set => _sub_menus = value; }

	}
}
