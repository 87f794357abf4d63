/*
 * Holds the result of a licence operation: a success flag, a message, an optional focus hint and
 * the affected detail row.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    public class LicenceResponseDTO
    {
        /// <summary>
        /// Starts as a success with an empty message; focus and row stay null until set.
        /// </summary>
        public LicenceResponseDTO()
        {
            this.success = true;
            this.message = string.Empty;
            this.focus = null;
        }
        public bool success { get; set; }
        public string message { get; set; }
        public EVMETOR.ESHOP5.Domain.Core.FocusHelper focus { get; set; }
        public PIDetailLicenceDTO row { get; set; }
    }
}
