/*
 * Covers the profile form. The first test saves, checks the store, and restarts the app to see the
 * saved values shown. The second test empties a required field and checks that Save names it and
 * sends nothing.
 */
using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Pickers are chosen by index, and the first test traces three of them. Equipment Type 1
        /// is stored as EquipmentTypeId 2 and shown as Reefer. Tag State 43 is shown as Texas.
        /// Trailer Length 5 is stored as "53". The final toggle sets IsTeam.
        /// </summary>
        static void FillProfile(string handle)
        {
            TestApp.Type("Choose a Handle", handle);
            TestApp.Type("Enter your First Name", "Dana");
            TestApp.Type("Enter your Last Name", "Driver");
            TestApp.Type("Enter your Mobile Phone Number", "555-0100");
            TestApp.Type("Enter your Company Name", "Long Haul LLC");
            TestApp.Type("Enter your Company's Phone Number", "555-0199");
            TestApp.Type("Enter your DOT#", "1234567");
            TestApp.Type("Enter your Truck Number", "T-42");
            TestApp.Type("Enter your Trailer Number", "TR-7");
            TestApp.Type("Enter your Tag Number", "ABC123");
            TestApp.Do($"pick {TestApp.Number("(picker \"Equipment Type\")")} 1");
            TestApp.Do($"pick {TestApp.Number("(picker \"Tag State\")")} 43");
            TestApp.Do($"pick {TestApp.Number("(picker \"Residency Status\")")} 0");
            TestApp.Do($"pick {TestApp.Number("(picker \"Trailer Length (FT)\")")} 5");
            TestApp.Do($"toggle {TestApp.Number("(switch)")}");
        }

        [Fact]
        public void FillsInSavesAndReloadsTheProfile()
        {
            TestApp.StartSignedIn();
            FillProfile("roadrunner");
            // Ticks one endorsement, so EndorsementIds must hold exactly one id.
            TestApp.Tap("(tap) N - Tank Vehicle");

            TestApp.Tap("Save");

            var saved = TestApp.Store.Profile;
            Assert.Equal("roadrunner", saved.Handle);
            Assert.Equal(2, saved.EquipmentTypeId);
            Assert.Equal("53", saved.TrailerLength);
            Assert.True(saved.IsTeam);
            Assert.Single(saved.EndorsementIds);

            // A new App loads the saved profile; the handle then shows read-only and the
            // endorsement check box disabled.
            TestApp.Platform.Start(() => new App());
            var screen = TestApp.WaitFor("handle: roadrunner");
            Assert.Contains("\"roadrunner\" placeholder \"Choose a Handle (*)\" (read-only)", screen);
            Assert.Contains("(picker \"Equipment Type\") Reefer", screen);
            Assert.Contains("(picker \"Tag State\") Texas", screen);
            Assert.Contains("(switch) on", screen);
            Assert.Contains("(check box) checked (disabled)\n  N - Tank Vehicle", screen);
            // Copy goes through the Clipboard stub, which prints the copied text on the console.
            var copied = TestApp.ConsoleOutput(() => TestApp.Tap("(button) Copy"));
            Assert.Contains("Copied to clipboard: BelteVex handle: roadrunner", copied);
        }

        [Fact]
        public void SaveWithARequiredFieldEmptyNamesItAndSendsNothing()
        {
            TestApp.StartSignedIn();
            var before = TestApp.Store.Profile;
            // type with no text empties the First Name entry.
            TestApp.Do($"type {TestApp.Number("placeholder \"Enter your First Name")}");

            var screen = TestApp.Tap("Save");

            Assert.Matches("Please fill in: .*First Name", screen);
            // Only the line starting at "Please fill in: " is checked, so Email Address, left
            // untouched, must not be named there.
            Assert.DoesNotContain("Email Address", screen.Substring(screen.IndexOf("Please fill in: ")).Split('\n')[0]);
            Assert.Equal(before.FirstName, TestApp.Store.Profile.FirstName);
        }
    }
}
