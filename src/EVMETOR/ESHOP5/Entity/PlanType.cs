namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// What a birthday-plan detail row names: one item, an item class, or an item number.
    /// </summary>
    public enum PlanType
    {
        Item,
        Class,
        ItemNo
    }
}
