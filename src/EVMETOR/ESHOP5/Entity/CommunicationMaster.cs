using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// The head row of a member communication sheet (contact plan, contact registration): the shared
    /// code reads its number, whatever its key column is called, and orders the sheets by oper_date.
    /// </summary>
    public abstract class CommunicationMaster
    {
        [NotMapped]
        public abstract string primary_key { get; }
        public abstract DateTime? oper_date { get; set; }
    }
}
