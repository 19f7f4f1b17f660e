/*
 * Bundles the thirteen controls of the flash-settings area into one object: the labels describing
 * a settings file's device, the labels for the device being saved, two rich text boxes and two
 * buttons. The form creates it with those controls. The class only holds references: it creates no
 * controls and attaches no event handlers.
 */
using System.Windows.Forms;
using DraveDor;
using Mx5Manager.Mx5Settings;

namespace GarneRix
{
    partial class GarneRixForm
    {
        public class DeviceFileSettingUI
        {
            //Flash Tab
            private Label FileDeviceOSVerLabel;
            private Label FileDeviceHWIDLabel;
            private Label FileDeviceModelLabel;
            private Label FileDeviceFirmwareIDLabel;
            private Label FileDeviceChannelNumLabel;
            private Label SaveDeviceHWIDLabel;
            private Label SaveDeviceChannelLabel;
            private Label SaveDeviceModelLabel;
            private Label SaveDeviceOSVerLabel;
            private RichTextBox SaveUserCommentsTextBox;
            private Button BrowseSaveSettingFileBtn;
            private RichTextBox ReadSettingsDescriptionTextBox;
            private Button FlashSettingsFileBtn;


            /// <summary>
            /// Each parameter has the same name as its field, so every assignment needs `this.` to
            /// reach the field. An unqualified name would assign the parameter to itself and leave
            /// the field null. Arguments are stored as given, without null checks.
            /// </summary>
            public DeviceFileSettingUI(Label FileDeviceOSVerLabel,Label FileDeviceHWIDLabel, Label FileDeviceModelLabel, Label FileDeviceFirmwareIDLabel,
                Label FileDeviceChannelNumLabel, Label SaveDeviceHWIDLabel, Label SaveDeviceChannelLabel, Label SaveDeviceModelLabel, Label SaveDeviceOSVerLabel, 
                RichTextBox SaveUserCommentsTextBox, Button BrowseSaveSettingFileBtn,RichTextBox ReadSettingsDescriptionTextBox, Button FlashSettingsFileBtn)
            {
                this.FileDeviceOSVerLabel = FileDeviceOSVerLabel;
                this.FileDeviceHWIDLabel = FileDeviceHWIDLabel;
                this.FileDeviceModelLabel = FileDeviceModelLabel;
                this.FileDeviceFirmwareIDLabel = FileDeviceFirmwareIDLabel;
                this.FileDeviceChannelNumLabel = FileDeviceChannelNumLabel;
                this.SaveDeviceHWIDLabel = SaveDeviceHWIDLabel;
                this.SaveDeviceChannelLabel = SaveDeviceChannelLabel;
                this.SaveDeviceModelLabel = SaveDeviceModelLabel;
                this.SaveDeviceOSVerLabel = SaveDeviceOSVerLabel;
                this.SaveUserCommentsTextBox = SaveUserCommentsTextBox;
                this.BrowseSaveSettingFileBtn = BrowseSaveSettingFileBtn;
                this.ReadSettingsDescriptionTextBox = ReadSettingsDescriptionTextBox;
                this.FlashSettingsFileBtn = FlashSettingsFileBtn;
            }
        }


    }
}
