/*
 * Covers attachments on one shipment that the test inserts with StatusId 2 and opens from the
 * Shipments tab. OpenNewShipment points DEVICE_PHOTO at a 7-byte temporary file, so each
 * attachment made with Select from files stores 7 bytes. The tests add a Proof of Delivery and
 * deliver the shipment, then edit and delete a Bill of Lading. After ForgetTokens, they check that
 * delete, edit and add each raise an Error alert and leave the store as it was.
 */
using System;
using System.IO;
using System.Linq;
using SYSAREN.Mobile.ApiContracts;
using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class ShipmentAttachmentTests
    {
        static int OpenNewShipment(string description)
        {
            var shipment = TestApp.Store.InsertShipment(TestApp.Store.Driver.Id, new Shipment { Description = description, Origin = "Reno, NV", Destination = "Fresno, CA", StatusId = 2 });
            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 3, 4, 5 });
            Environment.SetEnvironmentVariable("DEVICE_PHOTO", photo);
            TestApp.StartSignedIn("Shipments");
            // The row is found by its label as the list prints it: 00:00:00, then the description.
            TestApp.Tap($"(tap) 00:00:00 | {description}");
            TestApp.WaitFor($"Shipment ID: {shipment.Id}");
            return shipment.Id;
        }

        static string Attach(int typeIndex, string notes)
        {
            // skip: 1 taps the second <U+E145> match; on this page the first one opens the New
            // Note prompt (see ShipmentDetailTests.AddsAndDeletesANote).
            TestApp.Tap("<U+E145>", skip: 1);
            TestApp.Do($"pick {TestApp.Number("(picker \"Attachment Type\")")} {typeIndex}");
            TestApp.Tap("Select from files");
            TestApp.Type("placeholder \"Notes\"", notes);
            return TestApp.Tap("(button) Save");
        }

        /// <summary>
        /// Every alert shown, each answered (back from an attachment, the page's reload fails too).
        /// </summary>
        static string Alerts(string screen)
        {
            var shown = "";
            // Each "ok" answers the alert and returns the next screen, which may hold another
            // alert. Alert screens are concatenated, and the first screen without one ends the
            // loop without being added. No alert at all gives "".
            for (; screen.Contains("*** alert"); screen = TestApp.Do("ok"))
                shown += screen;
            return shown;
        }

        [Fact]
        public void ProofOfDeliveryLetsTheShipmentBeDelivered()
        {
            var id = OpenNewShipment("Boxes of shoes");
            var profileAttachments = TestApp.Store.Attachments.Count(a => a.ShipmentId == null);

            // Type index 3 is stored as AttachmentTypeId 15100 and listed as Proof of Delivery, as
            // the asserts below trace.
            var screen = Attach(3, "signed by J. Doe");

            var attachment = Assert.Single(TestApp.Store.Attachments, a => a.ShipmentId == id);
            Assert.Equal((15100, "signed by J. Doe", 7), (attachment.AttachmentTypeId, attachment.FileDescription, TestApp.Store.AttachmentBytes(attachment.Id).Length));
            Assert.Equal(profileAttachments, TestApp.Store.Attachments.Count(a => a.ShipmentId == null));
            Assert.Contains("Proof of Delivery\n", screen);

            // Status index 3 is stored as StatusId 4; with the proof attached the save goes
            // through and the shipment leaves the list.
            TestApp.Do($"pick {TestApp.Number("(picker \"Status\")")} 3");
            screen = TestApp.Tap("(button) Save");
            Assert.DoesNotContain("Boxes of shoes", screen);
            Assert.Equal(4, TestApp.Store.Shipments.Single(s => s.Id == id).StatusId);
        }

        [Fact]
        public void EditsAndDeletesAShipmentAttachment()
        {
            var id = OpenNewShipment("Drums of oil");
            // Type index 0 is the Bill of Lading, the label that later steps tick.
            Attach(0, "BOL 7731");
            var attachment = Assert.Single(TestApp.Store.Attachments, a => a.ShipmentId == id);

            var screen = TestApp.Tap("(button) Edit");
            Assert.Contains("(editor) \"BOL 7731\"", screen);
            TestApp.Type("placeholder \"Notes\"", "BOL 7731, page 2");
            TestApp.Tap("(button) Save");
            Assert.Equal("BOL 7731, page 2", TestApp.Store.Attachments.Single(a => a.Id == attachment.Id).FileDescription);

            TestApp.Do($"toggle {TestApp.CheckBoxOf("Bill of Lading")}");
            screen = TestApp.Tap("trash.png");
            Assert.DoesNotContain(TestApp.Store.Attachments, a => a.ShipmentId == id);
            Assert.Contains("No attachments yet", screen);
        }

        [Fact]
        public void AttachmentChangesTheServerRefusesAreShown()
        {
            var id = OpenNewShipment("Tubs of paint");
            Attach(0, "BOL 8812");
            // After this the store refuses the app's calls, so each change below fails.
            TestApp.Store.ForgetTokens();

            TestApp.Do($"toggle {TestApp.CheckBoxOf("Bill of Lading")}");
            Assert.Contains("*** alert: Error ***", Alerts(TestApp.Tap("trash.png")));
            TestApp.Tap("(button) Edit");
            TestApp.Type("placeholder \"Notes\"", "BOL 8812, page 2");
            Assert.Contains("*** alert: Error ***", Alerts(TestApp.Tap("(button) Save")));
            Assert.Contains("*** alert: Error ***", Alerts(Attach(1, "invoice")));

            // There is still a single attachment with its first notes, since the delete, the edit
            // and the second add all failed.
            Assert.Equal("BOL 8812", Assert.Single(TestApp.Store.Attachments, a => a.ShipmentId == id).FileDescription);
        }
    }
}
