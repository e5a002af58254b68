/*
 * Differs from the ApiContracts type of the same name: it has DeliveryId and Notes instead of
 * ShipmentId and FileDescription.
 */
namespace SYSAREN.Mobile.Models
{
    public class AttachmentsListItem
    {
        public int Id { get; set; }
        public int? DriverId { get; set; }
        public int? DeliveryId { get; set; }
        public string Notes { get; set; }
        public bool IsPublic { get; set; }
    }
}
