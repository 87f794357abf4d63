namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// How a baby-marketing plan counts its days: from the birth date, from this year's or last
    /// year's birthday, or within a range of ages.
    /// </summary>
    public enum cal_type
    {
        birthdate,
        currentbirthdate,
        lastyearbirthdate,
        birthRange
    }
}
