/*
 * Resets a device by disabling and then re-enabling it through DisableDevice.DeviceHelper, using
 * the instance path in textBoxDeviceId. The text box starts with the built-in default path, and a
 * button can put that default back. Each reset clears both message blocks, then shows either
 * success or the caught exception's message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using System.Security.Permissions;
using System.Diagnostics;
using System.Security;

namespace SoundReset
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Default instance path, shown at startup and restored by buttonHpAudioDevice.
        /// </summary>
        private string _hpSoundDeviceInstancePath = @"HDAUDIO\FUNC_01&VEN_14F1&DEV_5047&SUBSYS_103C30A5&REV_1000";

        public MainWindow()
        {
            InitializeComponent();
            this.textBoxDeviceId.Text = this._hpSoundDeviceInstancePath;
            this.buttonResetDevice.Click += this.buttonResetDevice_Click;
            this.buttonHpAudioDevice.Click += this.buttonHpAudioDevice_Click;
        }

        private void buttonHpAudioDevice_Click(object sender, RoutedEventArgs e)
        {
            this.textBoxDeviceId.Text = this._hpSoundDeviceInstancePath;
        }

        private void buttonResetDevice_Click(object sender, RoutedEventArgs e)
        {
            this.ResetDevice(this.textBoxDeviceId.Text);
        }

        private void ResetDevice(string deviceInstancePath)
        {
            Guid classGuid = new Guid("{4d36e96c-e325-11ce-bfc1-08002be10318}");
            // Clearing both blocks first leaves only the current attempt's outcome visible.
            this.textBlockErrorMessage.Text = string.Empty;
            this.textBlockSuccessMessage.Text = string.Empty;

            try
            {
                // Disable runs before enable; if enable then throws, the device stays disabled,
                // and if disable throws, enable is skipped.
                DisableDevice.DeviceHelper.SetDeviceEnabled(classGuid, deviceInstancePath, false);
                DisableDevice.DeviceHelper.SetDeviceEnabled(classGuid, deviceInstancePath, true);
                this.textBlockSuccessMessage.Text = @"The audio device was reset successfully.";
            }
            catch (ArgumentException argException)
            {
                this.textBlockErrorMessage.Text = argException.Message;
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
                // Only these two exception types are handled here; any other propagates.
                this.textBlockErrorMessage.Text = "Can't reset this audio device. It may be in use. Close all programs that make sound, then try again. (" + win32Exception.Message + ")";
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking it handled stops the window from navigating itself.
            e.Handled = true;
        }
    }
}
