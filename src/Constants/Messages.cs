/*
 * Names the MessagingCenter messages that pages and view models send and subscribe to.
 */
namespace SYSAREN.Mobile.Constants
{
    /// <summary>
    /// MessagingCenter message names.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Sender and subscriber match on the constant's value, not its name, as ShipmentsChanged
        /// below shows.
        /// </summary>
        public const string UserLoginSuccess = "UserLoginSuccess";
        public const string ShipmentInserted = "ShipmentInserted";
        public const string ShipmentUpdated = "ShipmentUpdated";
        public const string AttachmentInserted = "AttachmentInserted";
        public const string AttachmentUpdated = "AttachmentUpdated";
        public const string AttachmentDeleted = "AttachmentDeleted";
        // NewShipmentPage sends its shipment under this name.
        public const string ShipmentsChanged = "AddShipment";
    }
}
