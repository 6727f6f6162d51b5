using LitJson;

namespace LormeLix
{
    /// <summary>
    /// Turns the display's keyboard message into a key event. Key codes are Linux input event codes:
    /// 1-88 equal the PC set-1 scan codes, 102-111 (Home to Delete) are E0-prefixed set-1 codes.
    /// </summary>
    public class HostKeyJsonParser
    {
        // Linux KEY_HOME, UP, PAGEUP, LEFT, RIGHT, END, DOWN, PAGEDOWN, INSERT, DELETE
        private static readonly ushort[] NavigationScanCodes =
        {
            0x47, 0x48, 0x49, 0x4B, 0x4D, 0x4F, 0x50, 0x51, 0x52, 0x53
        };

        public void Parse(JsonData json)
        {
            int keyCode = (int)json[JsonConfig.LabelKeyCode];
            string action = json[JsonConfig.LabelAction].ToString();

            uint flags = NativeInput.KEYEVENTF_SCANCODE;
            if (action == JsonConfig.ActionUp)
            {
                flags |= NativeInput.KEYEVENTF_KEYUP;
            }

            if (keyCode >= 1 && keyCode <= 88)
            {
                NativeInput.SendKey((ushort)keyCode, flags);
            }
            else if (keyCode >= 102 && keyCode <= 111)
            {
                NativeInput.SendKey(NavigationScanCodes[keyCode - 102], flags | NativeInput.KEYEVENTF_EXTENDEDKEY);
            }
            else
            {
                Log.srvlog.Debug("keyboard: no scan code for key code " + keyCode);
            }
        }
    }
}
