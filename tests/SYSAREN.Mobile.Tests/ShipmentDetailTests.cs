/*
 * Covers the shipment detail page: creating a shipment with a GPS origin, validation of empty
 * fields, updating and closing shipments opened from the list, a refused update, the
 * proof-of-delivery rule, and notes. Open inserts a shipment (StatusId 2 unless given) and taps
 * its row. OnServer reads the stored copy back by id, so the tests check what reached the store,
 * not only the screen.
 */
using System;
using System.Linq;
using SYSAREN.Mobile.ApiContracts;
using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class ShipmentDetailTests
    {
        static Shipment OnServer(int id) => TestApp.Store.Shipments.Single(s => s.Id == id);

        /// <summary>
        /// Opens a shipment that is on the server from the Shipments tab.
        /// </summary>
        static int Open(string description, int statusId = 2)
        {
            // StatusId 2 is shown in the Status picker as In Transit (see
            // UpdatesAShipmentFromTheList).
            var shipment = TestApp.Store.InsertShipment(TestApp.Store.Driver.Id, new Shipment { Description = description, Origin = "Austin, TX", Destination = "Denver, CO", StatusId = statusId });
            TestApp.StartSignedIn("Shipments");
            TestApp.Tap($"(tap) 00:00:00 | {description}");
            TestApp.WaitFor($"Shipment ID: {shipment.Id}");
            return shipment.Id;
        }

        [Fact]
        public void SavesANewShipmentWithItsGpsOriginAndLink()
        {
            // The Geolocation stub reads this variable, so Pick GPS gets a location here. It is
            // cleared before Save so later steps in the process get none.
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "41.8781,-87.6298");
            TestApp.StartSignedIn("Shipments");
            TestApp.Tap("<U+E145>");
            TestApp.Type("Enter Shipment Description", "Frozen peas");
            TestApp.Tap("Pick GPS");
            TestApp.Type("Enter Destination Address", "Denver, CO");
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);

            Assert.Contains("Shipment Saved", TestApp.Tap("(button) Save"));
            var screen = TestApp.Do("ok");

            // The new shipment is taken to be the last one the store holds.
            var saved = TestApp.Store.Shipments.Last();
            // The origin is formatted from the location with five decimals and hemisphere letters,
            // so -87.6298 becomes 87.62980 W. A new shipment is stored with StatusId 1 and listed
            // as ASSIGNED.
            Assert.Equal(("Frozen peas", "41.87810 N, 87.62980 W", "Denver, CO", 1), (saved.Description, saved.Origin, saved.Destination, saved.StatusId));
            Assert.Contains($"Shipment ID: {saved.Id}", screen);
            Assert.Contains("No notes yet", screen);
            // The link is UriBase plus driver/shipmentdetails/ and the id. Copying and opening it
            // are seen only as the stub's console lines.
            var link = $"{TestApp.UriBase}driver/shipmentdetails/{saved.Id}";
            Assert.Contains($"Copied to clipboard: {link}", TestApp.ConsoleOutput(() => TestApp.Tap("Copy Link")));
            Assert.Contains($"Opened in browser: {link}", TestApp.ConsoleOutput(() => TestApp.Tap("In Browser")));
            Assert.Contains("| Frozen peas | ASSIGNED", TestApp.Tap("Close"));
        }

        [Fact]
        public void SaveWithEmptyFieldsListsThemAndSendsNothing()
        {
            TestApp.StartSignedIn("Shipments");
            TestApp.Tap("<U+E145>");
            TestApp.Type("Enter Shipment Description", "Gravel");
            var count = TestApp.Store.Shipments.Count;

            // No GPS fix: the origin stays empty.
            TestApp.Tap("Pick GPS");
            var screen = TestApp.Tap("(button) Save");

            // Errors are listed after the heading on one line, Destination first, then Origin.
            Assert.Contains("Please resolve the following errors and save again:\nDestination required, Origin required", screen);
            TestApp.Do("ok");
            Assert.Equal(count, TestApp.Store.Shipments.Count);
        }

        [Fact]
        public void UpdatesAShipmentFromTheList()
        {
            var id = Open("Crates of apples");
            var screen = TestApp.Platform.Screen();
            Assert.Contains("(entry) \"Austin, TX\"", screen);
            Assert.Contains("(picker \"Status\") In Transit", screen);

            TestApp.Type("Enter Destination Address", "Boise, ID");
            screen = TestApp.Tap("(button) Save");

            Assert.Equal("Boise, ID", OnServer(id).Destination);
            Assert.Contains("| Crates of apples | IN TRANSIT", screen);
            Assert.DoesNotContain("Shipment ID", screen);
        }

        [Fact]
        public void SaveWithAStatusTheListLacksClosesTheShipment()
        {
            // StatusId 9 has no entry in the Status picker, yet Save succeeds without an alert and
            // returns to the list.
            Open("Rolls of carpet", statusId: 9);

            var screen = TestApp.Tap("(button) Save");

            Assert.DoesNotContain("*** alert", screen);
            Assert.Contains("| Rolls of carpet", screen);
            Assert.DoesNotContain("Shipment ID", screen);
        }

        [Fact]
        public void AnUpdateTheServerRefusesIsShown()
        {
            Open("Sacks of flour");
            TestApp.Type("Enter Destination Address", "Boise, ID");
            // The store now refuses the app's calls, and the alert carries the status 401.
            TestApp.Store.ForgetTokens();

            var screen = TestApp.Tap("(button) Save");

            Assert.Contains("*** alert: Error ***", screen);
            Assert.Contains("(401)", screen);
        }

        [Fact]
        public void RefusesDeliveredWithoutProofOfDelivery()
        {
            var id = Open("Pallets of paper");

            // Index 3 is the status that ShipmentAttachmentTests sees stored as 4. Without a Proof
            // of Delivery attachment the save is refused, and StatusId stays 2.
            TestApp.Do($"pick {TestApp.Number("(picker \"Status\")")} 3");
            var screen = TestApp.Tap("(button) Save");

            Assert.Contains("Add proof of delivery to attachments", screen);
            TestApp.Do("ok");
            Assert.Equal(2, OnServer(id).StatusId);
        }

        [Fact]
        public void AddsAndDeletesANote()
        {
            var id = Open("Bags of cement");
            // On this page the first <U+E145> opens the New Note prompt; /cancel dismisses it and
            // nothing is stored.
            Assert.Contains("prompt: New Note", TestApp.Tap("<U+E145>"));
            TestApp.Do("/cancel");
            Assert.Empty(OnServer(id).Notes);

            Assert.Contains("prompt: New Note", TestApp.Tap("<U+E145>"));
            var screen = TestApp.Do("Dock 4, after 6pm");
            Assert.Contains("Dock 4, after 6pm", screen);
            Assert.Equal("Dock 4, after 6pm", Assert.Single(OnServer(id).Notes).Text);

            // Deleting asks for confirmation, which "yes" answers.
            Assert.Contains("Do you really want to delete", TestApp.Tap("trash.png"));
            screen = TestApp.Do("yes");
            Assert.Contains("No notes yet", screen);
            Assert.Empty(OnServer(id).Notes);
        }
    }
}
