/*
 * Checks, against the in-process server's store, that the Shipments tab lists a driver's shipments
 * and pauses and resumes the checked ones. It also checks that the tab reports the device position
 * while location sharing is on. Shipments are seeded through `Store.InsertShipment`, the app is
 * driven by screen commands, and results are read back from the server's copy of each shipment.
 */
using System;
using System.Linq;
using SYSAREN.Mobile.ApiContracts;
using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class ShipmentsTests
    {
        /// <summary>
        /// Seeds a shipment for the store's driver with status 2, which the list shows as IN
        /// TRANSIT.
        /// </summary>
        static Shipment Add(string description) =>
            TestApp.Store.InsertShipment(TestApp.Store.Driver.Id, new Shipment { Description = description, Origin = "Austin, TX", Destination = "Denver, CO", StatusId = 2 });

        /// <summary>
        /// Reads the server's current copy, so asserts see what the app actually sent rather than
        /// the local object.
        /// </summary>
        static Shipment OnServer(Shipment shipment) => TestApp.Store.Shipments.Single(s => s.Id == shipment.Id);

        [Fact]
        public void ListsSelectsPausesAndResumesShipments()
        {
            var first = Add("Load of steel");
            var second = Add("Load of lumber");
            var screen = TestApp.StartSignedIn("Shipments");
            Assert.Contains("(row) 00:00:00 | Load of steel | IN TRANSIT", screen);
            Assert.DoesNotContain("SHIPMENTS", screen);

            // Toggling element 5 leaves no unchecked box on screen, so both seeded rows are
            // selected before pausing.
            screen = TestApp.Do("toggle 5");
            Assert.DoesNotContain("(check box) unchecked", screen);
            Assert.Contains("prompt: Purpose for pausing", TestApp.Tap("<U+E034>"));
            // Cancelling the reason prompt must not pause anything; the server status stays 2.
            Assert.DoesNotContain("Shipments paused.", TestApp.Do("/cancel"));
            Assert.Equal(2, OnServer(first).StatusId);
            Assert.Contains("prompt: Purpose for pausing", TestApp.Tap("<U+E034>"));
            // The typed reason is the pause purpose; it ends up as a note on the paused shipments.
            Assert.Contains("Shipments paused.", TestApp.Do("Lunch break"));
            screen = TestApp.Do("ok");
            Assert.Contains("Load of steel | PAUSED", screen);
            // Status 3 on the server pairs with PAUSED on screen.
            Assert.Equal(3, OnServer(first).StatusId);
            Assert.Contains(OnServer(second).Notes, note => note.Text == "Lunch break");

            TestApp.Do($"toggle {TestApp.CheckBoxOf("Load of steel")}");
            Assert.Contains("Are you sure you want to resume all paused shipments?", TestApp.Tap("<U+E037>"));
            Assert.Contains("Shipments resumed.", TestApp.Do("yes"));
            screen = TestApp.Do("ok");
            Assert.Contains("Load of steel | IN TRANSIT", screen);
            Assert.Equal(2, OnServer(first).StatusId);
            // Only the checked steel row is resumed; the lumber shipment keeps status 3.
            Assert.Equal(3, OnServer(second).StatusId);

            // Resume with no paused shipment checked, and pause with none checked (its button then hides).
            TestApp.Do($"toggle {TestApp.CheckBoxOf("Load of steel")}");
            Assert.Contains("Please select paused shipments.", TestApp.Tap("<U+E037>"));
            TestApp.Do("ok");
            TestApp.Do($"toggle {TestApp.CheckBoxOf("Load of steel")}");
            // With nothing checked the pause button is hidden, so its command is fetched by
            // reflection from the second container item and run directly.
            var viewModel = AppSingleton.Instance.Container.GetInstance<ViewModels.MainPageViewModel>().Items[1];
            var pause = (System.Windows.Input.ICommand)viewModel.GetType().GetProperty("PauseCommand").GetValue(viewModel);
            // Executes on the platform's thread, then waits for the alert to render.
            TestApp.Platform.Invoke(() => pause.Execute(null));
            TestApp.Platform.WaitIdle();
            Assert.Contains("Please select shipments to pause.", TestApp.Platform.Screen());
            TestApp.Do("ok");
            Assert.Equal(2, OnServer(first).StatusId);
            // No new pause happened, so only the note from the lunch-break pause remains.
            Assert.Single(OnServer(first).Notes);
        }

        [Fact]
        public void SendsTheDevicePositionOnTheMinuteWhileLocationIsOn()
        {
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "41.8781,-87.6298");
            TestApp.StartSignedIn("Shipments");
            var sent = TestApp.Store.Positions.Count;

            Assert.Contains("HIDE LOCATION", TestApp.Tap("SEND LOCATION"));

            // The position is sent on the minute, so up to about 60 s can pass; 75 s adds slack,
            // polling every 250 ms.
            var deadline = DateTime.Now.AddSeconds(75);
            while (TestApp.Store.Positions.Count == sent && DateTime.Now < deadline)
                System.Threading.Thread.Sleep(250);
            // Location is turned off and the variable cleared before asserting, so a failure
            // leaves no sharing running.
            TestApp.Tap("HIDE LOCATION");
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);
            // Exactly one new position must have arrived since location was turned on.
            var position = Assert.Single(TestApp.Store.Positions.Skip(sent));
            Assert.Equal((41.8781, -87.6298), (position.Latitude, position.Longitude));
        }
    }
}
