/*
 * Describes the running device by hardware signature, model and OS name. autoBuild fills these
 * from DevicePropertyHelper.
 */
using Ixvavo.Core.Helpers.Misc;
using System;

namespace Ixvavo.Core.Models
{
    public class Device
    {
        public string hardware_signature;
        public string model;
        public string os;

        public Organization organization = null;

        /// <summary>
        /// Leaves every string null, unlike the other constructor.
        /// </summary>
        public Device() { }
        public Device(string _hardware_signature, string _model, string _os)
        {
            hardware_signature = _hardware_signature;
            model = _model;
            os = _os;
        }

        /// <summary>
        /// Fills the fields in order: signature, then model, then OS. Any exception is swallowed
        /// and the partly filled device is still returned. For example, if getDeviceInfo throws,
        /// hardware_signature is set while model and os stay null.
        /// </summary>
        public static Device autoBuild()
        {
            Device deviceTemp = new Device();
            try
            {
                deviceTemp.hardware_signature = DevicePropertyHelper.getPhisicalNetworkInterfaceAddress();
                deviceTemp.model = DevicePropertyHelper.getDeviceInfo();

                // iOS and Android map to "ios" and "android". Every other platform value gets
                // "unknow", spelled as the code has it.
                switch (DevicePropertyHelper.getPlatformOS())
                {
                    case DevicePropertyHelper.OS_TYPE.IOS:
                        deviceTemp.os = "ios";
                        break;
                    case DevicePropertyHelper.OS_TYPE.ANDROID:
                        deviceTemp.os = "android";
                        break;
                    default:
                        deviceTemp.os = "unknow";
                        break;
                }
            }
            catch (Exception)
            {
            }

            return deviceTemp;
        }
    }
}
