namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Parameters of the marketing-group member procedure: the group, who asks and from where.
    /// </summary>
    public class VipMarketingGroupVipsFetchRequest
    {
        public decimal group_no { get; set; }

        public string login_branch_no { get; set; }

        public bool is_area_login { get; set; }

        public string is_vip_manage_by_area { get; set; }

        public string current_branch_trade_type { get; set; }

        public bool is_vip_only { get; set; }

        public string sale_flag { get; set; }

        public string sale_id { get; set; }

        public string oper_id { get; set; }
    }

    /// <summary>
    /// Tags the group's members with the given labels.
    /// </summary>
    public class VipMarketingGroupPasteLabelRequest : VipMarketingGroupVipsFetchRequest
    {
        public System.Collections.Generic.List<t_bd_vip_tag> labels { get; set; }
    }

    /// <summary>
    /// Sends one SMS to the group's members.
    /// </summary>
    public class VipMarketingGroupSendSMSRequest : VipMarketingGroupVipsFetchRequest
    {
        public string title { get; set; }

        public string content { get; set; }

        public string loan { get; set; }
    }

    /// <summary>
    /// Assigns the group's members to another salesperson.
    /// </summary>
    public class VipMarketingGroupAllocationSalemanRequest : VipMarketingGroupVipsFetchRequest
    {
        public System.Collections.Generic.List<string> new_sale_id { get; set; }
    }

    /// <summary>
    /// One member row returned by the marketing-group procedure.
    /// </summary>
    public class VipMarketingGroupVipsFetchResponse
    {
        public string card_id { get; set; }

        public string mobile { get; set; }

        public string vip_name { get; set; }
    }
}
