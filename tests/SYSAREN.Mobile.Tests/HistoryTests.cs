/*
 * Checks the History tab empty and then with one delivered shipment. The test sets every shipment
 * the store holds with StatusId 4 back to 2 so the list starts empty, then inserts one with
 * StatusId 4 and reopens the tab.
 */
using System.Linq;
using SYSAREN.Mobile.ApiContracts;
using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class HistoryTests
    {
        [Fact]
        public void ShowsNoHistoryThenTheDeliveredShipment()
        {
            var store = TestApp.Store;
            foreach (var delivered in store.Shipments.Where(s => s.StatusId == 4))
                store.UpdateShipment(store.Driver.Id, delivered.Id, new Shipment { Description = delivered.Description, StatusId = 2 });

            var screen = TestApp.StartSignedIn("History");
            Assert.Contains("No History Available", screen);
            Assert.DoesNotContain("Your shipment history", screen);

            var shipment = store.InsertShipment(store.Driver.Id, new Shipment { Description = "Sacks of flour", Origin = "Omaha, NE", Destination = "Tulsa, OK", StatusId = 4 });
            // Leaving for Profile and coming back makes History load again, so it shows the
            // shipment inserted after the first visit.
            TestApp.Tap("Profile");
            screen = TestApp.Tap("History");

            Assert.Contains("Your shipment history", screen);
            Assert.DoesNotContain("No History Available", screen);
            // Departure and arrival are shown in local time with the short date-and-time pattern
            // (g).
            Assert.Contains($"(row) Sacks of flour | Departure: | Omaha, NE, {shipment.Departed?.ToLocalTime():g} | Arrival: | Tulsa, OK, {shipment.Arrived?.ToLocalTime():g}", screen);
        }
    }
}
