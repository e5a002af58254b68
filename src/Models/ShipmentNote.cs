/*
 * A note's id, text and time, in SYSAREN.Models rather than SYSAREN.Mobile.Models.
 */
using System;

namespace SYSAREN.Models
{
    public class ShipmentNote
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
    }
}
