/*
 * Tests CApp.VApp's trial check with a 30-day limit. Each test starts with no record under
 * RecordKey in the current user's registry and with a serial in CELLCORE_SERIAL, and Dispose
 * removes both, so no test sees another's trial. The record is read and changed directly by
 * calling VCheck's GetData and SetData by name through Ui.Call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IXVALIO.Usage.Checker;
using IXVALIO.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Registry_Manager.Tests
{
    /// <summary>
    /// Each test starts from no trial record and a phone with a serial, and leaves no record.
    /// </summary>
    public class TrialTests : IDisposable
    {
        const string RecordKey = @"Software\Privonor";
        readonly CApp app = new CApp("RegMan", "A1B2C3", "1.0");

        public TrialTests()
        {
            // With false, a missing key is not an error, so setup also works when no record
            // exists.
            Registry.CurrentUser.DeleteSubKeyTree(RecordKey, false);
            Environment.SetEnvironmentVariable("CELLCORE_SERIAL", "356938035643809");
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(RecordKey, false);
            Environment.SetEnvironmentVariable("CELLCORE_SERIAL", null);
        }

        /// <summary>
        /// Runs VApp(30), answering its windows; returns the texts of its message boxes.
        /// </summary>
        List<string> VApp(out bool ok, params Action<Form>[] answers)
        {
            bool result = false;
            // The lambda writes the result to a local because an out parameter cannot be used
            // inside a lambda.
            var texts = Ui.Answer(() => result = app.VApp(30), answers);
            ok = result;
            return texts;
        }

        [Fact]
        public void TheFirstRunRegistersTheTrialAndLaterRunsKeepCounting()
        {
            bool ok;
            // The first run shows the days message. Cancel on it keeps the trial running, and VApp
            // returns true.
            var texts = VApp(out ok, Ui.Press(DialogResult.Cancel));
            Assert.True(ok);
            Assert.StartsWith("Days remaining: 30\n", Assert.Single(texts));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(RecordKey));

            // A second run on the same day still shows 30, so a run by itself does not use up a
            // day.
            texts = VApp(out ok, Ui.Press(DialogResult.Cancel));
            Assert.True(ok);
            Assert.StartsWith("Days remaining: 30\n", Assert.Single(texts));
        }

        [Fact]
        public void ATrialThatHasEndedFails()
        {
            bool ok;
            VApp(out ok, Ui.Press(DialogResult.Cancel));
            var check = new VCheck("RegMan", "A1B2C3");
            var record = (byte[])Ui.Call(check, "GetData");
            // Writes the int 2000 into the record at offset 6. After that, the next run shows 0
            // days and VApp returns false.
            BitConverter.GetBytes(2000).CopyTo(record, 6);
            Ui.Call(check, "SetData", record);

            var texts = VApp(out ok, Ui.Press(DialogResult.Cancel));
            Assert.False(ok);
            Assert.StartsWith("Days remaining: 0\n", Assert.Single(texts));
        }

        [Fact]
        public void ATypedRegistrationCodeIsRefusedAndTheTrialStaysAsItWas()
        {
            bool ok;
            VApp(out ok, Ui.Press(DialogResult.Cancel));
            string deviceId = null;
            // OK on the days message opens FrmReg. The test types a code, presses the form's OK,
            // then presses OK on the refusal, which is the second collected text.
            var texts = VApp(out ok, Ui.Press(DialogResult.OK), form =>
            {
                var reg = Assert.IsType<FrmReg>(form);
                deviceId = reg.DEVICEID;
                Ui.Field<TextBox>(reg, "tbCode").Text = "3A5B1";
                Ui.Click(reg, "btnOK_Click");
            }, Ui.Press(DialogResult.OK));

            Assert.True(ok);
            Assert.NotEmpty(deviceId);
            Assert.Equal("Sorry, registration code is not correct", texts[1]);
            var record = (byte[])Ui.Call(new VCheck("RegMan", "A1B2C3"), "GetData");
            // The int at offset 2 still reads 30, so a refused code leaves the record unchanged.
            Assert.Equal(30, BitConverter.ToInt32(record, 2));
        }

        [Fact]
        public void WithoutASerialTheCheckFails()
        {
            // Without the serial, VApp shows one message, returns false, and never creates the
            // record.
            Environment.SetEnvironmentVariable("CELLCORE_SERIAL", null);
            bool ok;
            var texts = VApp(out ok, Ui.Press(DialogResult.OK));
            Assert.False(ok);
            Assert.StartsWith("Device is in Flight Mode.", Assert.Single(texts));
            Assert.Null(Registry.CurrentUser.OpenSubKey(RecordKey));
        }
    }
}
