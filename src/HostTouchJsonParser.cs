using LitJson;
using WebRtc.NET.Utils;

namespace LormeLix
{
    /// <summary>
    /// Turns the display's hostTouch message, a point in the mirrored picture of the primary screen,
    /// into the primary screen's left mouse.
    /// </summary>
    public class HostTouchJsonParser
    {
        public void Parse(JsonData json)
        {
            int x = (int)json[JsonConfig.LabelX];
            int y = (int)json[JsonConfig.LabelY];
            string action = json[JsonConfig.LabelAction].ToString();

            uint flags = NativeInput.MOUSEEVENTF_ABSOLUTE | NativeInput.MOUSEEVENTF_MOVE;
            switch (action)
            {
                case JsonConfig.ActionDown:
                    flags |= NativeInput.MOUSEEVENTF_LEFTDOWN;
                    break;
                case JsonConfig.ActionUp:
                    flags |= NativeInput.MOUSEEVENTF_LEFTUP;
                    break;
                case JsonConfig.ActionMove:
                case JsonConfig.ActionHover:
                    break;
                default:
                    Log.srvlog.Debug("hostTouch: unknown action " + action);
                    return;
            }
            NativeInput.SendMouse(x * 65535 / (Util.ScreenResolutionWidth - 1),
                y * 65535 / (Util.ScreenResolutionHeight - 1), flags);
        }
    }
}
