namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// A menu (t_sys_menu) that an operator may open.
    /// </summary>
    public class OperationRights
    {
        public string menuId { get; set; }

        public string menuName { get; set; }

        public string menuCode { get; set; }

        public string menuType { get; set; }

        public string openType { get; set; }

        public string openParameter { get; set; }
    }
}
