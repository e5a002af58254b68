/*
 * Exercises attachments on the driver's own profile (no ShipmentId) through the screens, checking
 * the test store after each step. The first test points DEVICE_PHOTO at a 1500-byte temporary file
 * for Take photo, then adds, edits and deletes one Medical Card attachment. The second test saves
 * an Insurance attachment and makes the store refuse requests with ForgetTokens. It then checks
 * that add and edit each end in an Error alert and leave the store unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class ProfileAttachmentTests
    {
        [Fact]
        public void AddsEditsAndDeletesAProfileAttachment()
        {
            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray());
            Environment.SetEnvironmentVariable("DEVICE_PHOTO", photo);
            TestApp.StartSignedIn();
            // These are the ids present before the add, so the new attachment is the only one not
            // among them.
            var known = TestApp.Store.Attachments.Select(a => a.Id).ToList();

            TestApp.Tap("<U+E145>");
            TestApp.Do($"pick {TestApp.Number("(picker \"Attachment Type\")")} 1");
            TestApp.Tap("Take photo");
            TestApp.Type("placeholder \"Notes\"", "front side");
            TestApp.Do($"toggle {TestApp.Number("(switch)")}");
            var screen = TestApp.Tap("(button) Save");
            Assert.Contains("Medical Card\n[", screen);

            var added = Assert.Single(TestApp.Store.Attachments, a => !known.Contains(a.Id));
            Assert.Null(added.ShipmentId);
            Assert.Equal("front side", added.FileDescription);
            Assert.True(added.IsPublic);
            // The length shows the whole picked file was uploaded: 1500 bytes were written and
            // 1500 are stored.
            Assert.Equal(1500, TestApp.Store.AttachmentBytes(added.Id).Length);

            screen = TestApp.Tap("(button) Edit");
            Assert.Contains("(picker \"Attachment Type\") Medical Card", screen);
            Assert.Contains("(editor) \"front side\"", screen);
            Assert.Contains("(switch) on", screen);
            TestApp.Type("placeholder \"Notes\"", "both sides");
            TestApp.Tap("(button) Save");
            Assert.Equal("both sides", TestApp.Store.Attachments.Single(a => a.Id == added.Id).FileDescription);

            // The row is ticked first; the trash button then removes the ticked attachment.
            TestApp.Do($"toggle {TestApp.CheckBoxOf("Medical Card")}");
            screen = TestApp.Tap("trash.png");
            Assert.DoesNotContain(TestApp.Store.Attachments, a => a.Id == added.Id);
            Assert.Contains("No attachments yet", screen);
        }

        [Fact]
        public void ProfileAttachmentChangesTheServerRefusesAreShown()
        {
            TestApp.StartSignedIn();
            TestApp.Tap("<U+E145>");
            TestApp.Do($"pick {TestApp.Number("(picker \"Attachment Type\")")} 2");
            TestApp.Tap("(button) Save");
            var known = TestApp.Store.Attachments.Count;
            // From here the store refuses the app's calls (ShipmentDetailTests sees a 401), so
            // both saves below must fail.
            TestApp.Store.ForgetTokens();

            TestApp.Tap("<U+E145>");
            TestApp.Do($"pick {TestApp.Number("(picker \"Attachment Type\")")} 2");
            Assert.Contains("*** alert: Error ***", TestApp.Tap("(button) Save"));
            TestApp.Do("ok");
            // The add failed, so Edit opens the attachment saved at the start.
            TestApp.Tap("(button) Edit");
            TestApp.Type("placeholder \"Notes\"", "expired");
            Assert.Contains("*** alert: Error ***", TestApp.Tap("(button) Save"));
            TestApp.Do("ok");

            Assert.Equal(known, TestApp.Store.Attachments.Count);
            Assert.DoesNotContain(TestApp.Store.Attachments, a => a.FileDescription == "expired");
            // After a fresh sign-in, the Insurance attachment added at the start is ticked and
            // deleted; nothing is asserted about it.
            TestApp.StartSignedIn();
            TestApp.Do($"toggle {TestApp.CheckBoxOf("Insurance")}");
            TestApp.Tap("trash.png");
        }
    }
}
