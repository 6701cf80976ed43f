using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FireClone.Tests
{
    /// <summary>
    /// The Settings job: the saved port comes back selected and OK hands it back; a settings file
    /// that cannot be read still lets the program start.
    /// </summary>
    public class SettingsDlgTests
    {
        [Fact]
        public void TheSavedPortIsSelectedAndOkHandsItBack()
        {
            // Two ports, each saved in turn, so neither passes by being the first one listed.
            string[] ports = { "/dev/ttyUSBfctest1", "/dev/ttyUSBfctest2" };
            try
            {
                foreach (string port in ports)
                    File.WriteAllText(port, "");
                foreach (string port in ports)
                {
                    var fc = new FireCloneConfig();
                    fc.SerialPortName = port;
                    using (var settingsDlg = new SettingsDlg(fc))
                    {
                        settingsDlg.Show();
                        Assert.Equal(port, ((ComboBox)settingsDlg.Controls["ComPortCombo"]).SelectedItem);
                        ((Button)settingsDlg.AcceptButton).PerformClick();
                        Assert.Equal(port, settingsDlg.ComPort);
                    }
                }
            }
            finally
            {
                foreach (string port in ports)
                    File.Delete(port);
            }
        }

        [Fact]
        public void ACorruptSettingsFileStillLetsTheProgramStart()
        {
            File.WriteAllText("FireClone.bin", "not settings");
            try
            {
                using (var dlg = new FireCloneDlg())
                    dlg.Show();
            }
            finally
            {
                File.Delete("FireClone.bin");
            }
        }
    }
}
