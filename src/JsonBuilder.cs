/*
 * Builds the JSON command strings that the media share service passes to its socket client.
 * JsonConfig holds the key names, the values for the type key and the fixed values as constants.
 * Each JsonFactory method writes a type key and its message-specific keys into one shared LitJson
 * object, then serializes it with ToJson. The media share message is the only one with nested
 * data: an array of url/media objects. Every method writes into the same object, so a factory
 * instance keeps any keys its earlier calls wrote; the shown callers create a new JsonFactory for
 * each message.
 */
using LormeLix.Utils.HttpServer;
using LitJson;
using System;
using System.Collections.Generic;
using WebRtc.NET.Utils;

namespace LormeLix
{
    /// <summary>
    /// Groups the string constants into three blocks: keys used as JSON property names, values for
    /// the type key, and values for other keys such as mode, action, cmd, status, category and
    /// result. Some texts appear in more than one block: "touch" is a key, a type and a mode. A
    /// string on its own therefore does not tell which constant produced it.
    /// </summary>
    public class JsonConfig
    {
        //label
        public const string LabelType = "type";
        public const string LabelMode = "mode";
        public const string LabelX = "x";
        public const string LabelY = "y";
        public const string LabelAction = "action";
        /// <summary>
        /// GetKeyPressJson writes an int under this key; KeyCodeBackKey and KeyCodeHomePage below
        /// are the named codes.
        /// </summary>
        public const string LabelKeyCode = "keyCode";
        public const string LabelProtocolVersion = "protocolVersion";
        /// <summary>
        /// GetClientInfoJson stores the Windows OS version string under this key, not a build
        /// setting.
        /// </summary>
        public const string LabelBuildMode = "buildMode";
        public const string LabelOS = "OS";
        public const string LabelName = "name";
        public const string LabelScreenWidth = "screenWidth";
        public const string LabelScreenHeight = "screenHeight";
        public const string LabelClientIP = "clientIP";
        /// <summary>
        /// The TCP call messages fill this with DirectionUp or DirectionDown. GetStartCallJson and
        /// GetStopCallTcpJson take the direction from their caller instead.
        /// </summary>
        public const string LabelDirection = "direction";
        public const string LabelID = "id";
        public const string LabelLabel = "label";
        public const string LabelCandidate = "candidate";
        public const string LabelSdp = "sdp";
        public const string LabelMediaType = "mediaType";
        public const string LabelMedia = "media";
        public const string LabelUrl = "url";
        public const string LabelCallbackId = "callbackId";
        public const string LabelCmd = "cmd";
        public const string LabelDeviceName = "deviceName";
        public const string LabelIP = "ip";
        public const string LabelMirrorConfirm = "mirrorConfirm";
        public const string LabelConnectionWindow = "connectionWindow";
        public const string LabelData = "data";
        public const string LabelList = "list";
        public const string LabelStatus = "status";
        public const string LabelAnnotation = "annotation";
        public const string LabelTouch = "touch";
        public const string LabelVisible = "visible";
        public const string LabelTotal = "total";
        public const string LabelConnection = "connection";
        public const string LabelControllerName = "controllerName";
        public const string LabelIndex = "index";
        /// <summary>
        /// The seek message writes its time under this key as a string, while startTimeMs in the
        /// media share message is a number.
        /// </summary>
        public const string LabelTimeMs = "timeMs";
        public const string LabelDuration = "duration";
        public const string LabelStartTimeMs = "startTimeMs";
        public const string LabelCategory = "category";
        public const string LabelMatchCode = "matchCode";
        public const string LabelIfpName = "ifpName";
        public const string LabelPassword = "password";
        public const string LabelResult = "result";
        /// <summary>
        /// currentPartition is 1-based and totalPartition is the chunk count; both come from
        /// MediaShareService.SendMediaShareJson.
        /// </summary>
        public const string LabelCurrentPartition = "currentPartition";
        public const string LabelTotalPartition = "totalPartition";
        public const string LabelCodecName = "codecName";
        public const string LabelCaptureWidth = "captureWidth";
        public const string LabelCaptureHeight = "captureHeight";

        //type
        public const string TypeAnnotationConfigure = "annotationConfigure";
        public const string TypeTouchMode = "touchMode";
        public const string TypeTouch = "touch";
        public const string TypeAnnotation = "annotation";
        public const string TypeClearAnnotation = "clearAnnotation";
        public const string TypeHostTouch = "hostTouch";
        public const string TypeKeyPress = "keyPress";
        public const string TypeKeyboard = "keyboard";
        public const string TypeHostInfo = "hostInfo";
        public const string TypeClientInfo = "clientInfo";
        public const string TypeStartCall = "startCall";
        /// <summary>
        /// The TCP start message differs from startCall: in the up direction it also carries the
        /// codec name and the capture size.
        /// </summary>
        public const string TypeStartCallTcp = "startCallTcp";
        public const string TypeStopCallTcp = "stopCallTcp";
        public const string TypeOffer = "offer";
        public const string TypeReady = "ready";
        public const string TypeCandidate = "candidate";
        public const string TypeAnswer = "answer";
        public const string TypeBye = "bye";
        public const string TypeScreenShot = "screenshot";
        public const string TypeCallback = "callback";
        public const string TypePlayMedia = "playMedia";
        public const string TypePauseMedia = "pauseMedia";
        public const string TypeResumeMedia = "resumeMedia";
        public const string TypeSeekMedia = "seekMedia";
        public const string TypeStopMedia = "stopMedia";
        public const string TypeMediaPlayBackTime = "mediaPlaybackTime";
        public const string TypeMediaPlayBackStatus = "mediaPlaybackStatus";
        public const string TypeMediaPlayBackError = "mediaPlaybackError";
        /// <summary>
        /// Many messages share this type; they are told apart by cmd (transfer, clientRefresh,
        /// hostRefresh, clearAnnotation) and, where present, action.
        /// </summary>
        public const string TypeHostController = "hostController";
        /// <summary>
        /// Both the cast request and its responses use this type; cmd is request for the first and
        /// response for the others.
        /// </summary>
        public const string TypeCastRequest = "castRequest";
        public const string TypeConnectPassword = "connectPassword";
        public const string TypeCast = "cast";
        public const string TypeAudio = "audio";

        //value
        public const string AnnotationStrokeColor = "strokeColor";
        /// <summary>
        /// These two are used as keys, not values, in annotationConfigure messages, although they
        /// sit in the value block.
        /// </summary>
        public const string AnnotationStrokeWidth = "strokeWidth";
        public const string ModeAnnotation = "annotation";
        public const string ModeTouchPad = "touchPad";
        public const string ModeTouch = "touch";
        public const string ModeMouse = "mouse";
        public const string ModeSplit = "split";
        public const string ModeFullScreen = "fullscreen";
        public const string ActionHover = "hover";
        public const string ActionDown = "down";
        public const string ActionUp = "up";
        public const string ActionLeft = "left";
        public const string ActionRight = "right";
        public const string ActionMove = "move";
        public const string ActionRequest = "request";
        public const string ActionApprove = "approve";
        public const string ActionDeny = "deny";
        public const string ActionAbandon = "abandon";
        public const string ActionCancel = "cancel";
        public const string ActionAll = "all";
        public const string ActionUndo = "undo";
        public const string ActionFeedback = "feedback";
        public const string ActionTransfer = "transfer";
        public const string ActionForbid = "forbid";
        public const string ActionClose = "close";
        public const string ActionRefreshConnection = "refreshConnection";
        public const string ActionRefreshAll = "refreshAll";
        public const string ActionRefreshClient = "refreshClient";
        public const string ActionEnable = "enable";
        public const string ActionDisable = "disable";
        public const int KeyCodeBackKey = 158;
        public const int KeyCodeHomePage = 172;
        /// <summary>
        /// Sent as a number under protocolVersion in the client info message.
        /// </summary>
        public const int ProtocolVersion = 1;
        public const string ClientInfoOS = "windows";
        public const string DirectionUp = "up";
        public const string DirectionDown = "down";
        public const string MediaTypeImage = "image";
        public const string MediaTypeVideo = "video";
        public const string MediaTypeAudio = "audio";
        public const string MediaTypeAll = "all";
        public const string CmdTransfer = "transfer";
        public const string CmdHostRefresh = "hostRefresh";
        public const string CmdClientRefresh = "clientRefresh";
        public const string CmdClearAnnotation = "clearAnnotation";
        public const string CmdRequest = "request";
        public const string CmdResponse = "response";
        public const string CmdAuthentication = "authentication";
        public const string CmdResolution = "resolution";
        public const string CmdMute = "mute";
        public const string StatusPlay = "play";
        public const string StatusPause = "pause";
        public const string StatusComplete = "complete";
        public const string CategoryVideo = "video";
        public const string CategoryImage = "image";
        public const string CategoryScreen = "screen";
        public const string CategoryCamera = "camera";
        public const string CategoryAll = "all";
        public const string ResultSuccess = "success";
        public const string ResultFailed = "failed";
        /// <summary>
        /// Of the two codec names, only CodecMPEG4 is written in this file, by
        /// GetStartCallUpTcpJson.
        /// </summary>
        public const string CodecH264 = "H264";
        public const string CodecMPEG4 = "MPEG4";
    }

    public class JsonFactory
    {
        /// <summary>
        /// Single object reused by every method. Entries are overwritten key by key and never
        /// removed. For example, GetByeJson called after GetOfferJson on the same instance still
        /// outputs the earlier sdp key next to type bye.
        /// </summary>
        private JsonData _jsonData = new JsonData();

        /// <summary>
        /// Sends only the new mode, for example ModeTouchPad or ModeMouse, under the touchMode
        /// type.
        /// </summary>
        public string GetTouchModeJson(string mode)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeTouchMode;
            _jsonData[JsonConfig.LabelMode] = mode;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// One touch event: x and y are written as given, action is a value such as ActionDown,
        /// ActionMove or ActionUp, and mode says how the receiver should apply it.
        /// </summary>
        public string GetTouchJson(int x, int y, string action, string mode)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeTouch;
            _jsonData[JsonConfig.LabelX] = x;
            _jsonData[JsonConfig.LabelY] = y;
            _jsonData[JsonConfig.LabelAction] = action;
            _jsonData[JsonConfig.LabelMode] = mode;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// The colour is written as an int under strokeColor; the width message below shares the
        /// annotationConfigure type.
        /// </summary>
        public string GetAnnotationColorJson(int color)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeAnnotationConfigure;
            _jsonData[JsonConfig.AnnotationStrokeColor] = color;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// The width is not a parameter; it is read from Config.AnnotationWidth on each call.
        /// </summary>
        public string GetAnnotationWidthJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeAnnotationConfigure;
            _jsonData[JsonConfig.AnnotationStrokeWidth] = Config.AnnotationWidth;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Clears every annotation: type clearAnnotation with action all. The undo message below
        /// differs only by action undo.
        /// </summary>
        public string GetClearAnnotationJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeClearAnnotation;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionAll;
            return _jsonData.ToJson();
        }

        public string GetUndoAnnotationJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeClearAnnotation;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionUndo;
            return _jsonData.ToJson();
        }

        public string GetKeyPressJson(int keyCode)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeKeyPress;
            _jsonData[JsonConfig.LabelKeyCode] = keyCode;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Client info carries the protocol version, the OS version text as buildMode, the fixed OS
        /// name "windows" and the current account name. It also sends the screen size from Util and
        /// matchCode set to the constant 1.
        /// </summary>
        public string GetClientInfoJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeClientInfo;
            _jsonData[JsonConfig.LabelProtocolVersion] = JsonConfig.ProtocolVersion;
            _jsonData[JsonConfig.LabelBuildMode] = Environment.OSVersion.ToString();
            _jsonData[JsonConfig.LabelOS] = JsonConfig.ClientInfoOS;
            _jsonData[JsonConfig.LabelName] = Environment.UserName;
            _jsonData[JsonConfig.LabelScreenWidth] = Util.ScreenResolutionWidth;
            _jsonData[JsonConfig.LabelScreenHeight] = Util.ScreenResolutionHeight;
            _jsonData[JsonConfig.LabelMatchCode] = 1;
            return _jsonData.ToJson();
        }

        public string GetStartCallJson(string direction)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeStartCall;
            _jsonData[JsonConfig.LabelDirection] = direction;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// The ICE candidate message: id, an int label and the candidate text, all passed through
        /// unchanged.
        /// </summary>
        public string GetCandidateJson(string id, int label, string candidate)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeCandidate;
            _jsonData[JsonConfig.LabelID] = id;
            _jsonData[JsonConfig.LabelLabel] = label;
            _jsonData[JsonConfig.LabelCandidate] = candidate;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Offer and answer both carry the session description under the same sdp key; only the
        /// type differs.
        /// </summary>
        public string GetOfferJson(string sdp)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeOffer;
            _jsonData[JsonConfig.LabelSdp] = sdp;
            return _jsonData.ToJson();
        }

        public string GetAnswerJson(string sdp)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeAnswer;
            _jsonData[JsonConfig.LabelSdp] = sdp;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Only the type is set, so on a reused factory any earlier keys travel with it.
        /// </summary>
        public string GetByeJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeBye;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Builds one playMedia chunk. total is the size of urlList as passed, which is one
        /// partition when called from SendMediaShareJson, while index is the position in the full
        /// list. Image maps to "image" and Video to "video"; any other mode leaves type at its
        /// initial value. The type goes into mediaType and into each list entry's media key.
        /// </summary>
        public string GetMediaShareJson(ServiceMode mode, List<string> urlList, int index, int currentPartition, int totalPartition, int startTimeMs = 0)
        {
            string type = "";
            switch (mode)
            {
                case ServiceMode.Image:
                    type = JsonConfig.MediaTypeImage;
                    break;

                case ServiceMode.Video:
                    type = JsonConfig.MediaTypeVideo;
                    break;
            }

            _jsonData[JsonConfig.LabelType] = JsonConfig.TypePlayMedia;
            _jsonData[JsonConfig.LabelMediaType] = type;
            _jsonData[JsonConfig.LabelTotal] = urlList.Count;
            _jsonData[JsonConfig.LabelIndex] = index;
            _jsonData[JsonConfig.LabelStartTimeMs] = startTimeMs;
            _jsonData[JsonConfig.LabelCurrentPartition] = currentPartition;
            _jsonData[JsonConfig.LabelTotalPartition] = totalPartition;
            // data is replaced by a new object on every call, so a reused factory never appends to
            // a list left over from a previous chunk.
            _jsonData[JsonConfig.LabelData] = new JsonData();
            _jsonData[JsonConfig.LabelData][JsonConfig.LabelList] = new JsonData();

            // Add turns list into a JSON array. With two urls a and b in Video mode, list becomes
            // [{"url":"a","media":"video"},{"url":"b","media":"video"}].
            foreach (string url in urlList)
            {
                JsonData jsonData = new JsonData();
                jsonData[JsonConfig.LabelUrl] = url;
                jsonData[JsonConfig.LabelMedia] = type;
                _jsonData[JsonConfig.LabelData][JsonConfig.LabelList].Add(jsonData);
            }

            return _jsonData.ToJson();
        }

        /// <summary>
        /// Asks the receiver to jump to another item using playMedia with an index but no list. For
        /// modes other than Image and Video no mediaType is written.
        /// </summary>
        public string GetMediaIndexJson(ServiceMode mode, int index)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypePlayMedia;
            switch (mode)
            {
                case ServiceMode.Image:
                    _jsonData[JsonConfig.LabelMediaType] = JsonConfig.MediaTypeImage;
                    break;

                case ServiceMode.Video:
                    _jsonData[JsonConfig.LabelMediaType] = JsonConfig.MediaTypeVideo;
                    break;
            }

            _jsonData[JsonConfig.LabelIndex] = index;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Pause, resume and stop carry only their type key.
        /// </summary>
        public string GetPauseMediaJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypePauseMedia;
            return _jsonData.ToJson();
        }

        public string GetResumeMediaJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeResumeMedia;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// timeMs is sent as decimal text, so 90500 becomes "90500".
        /// </summary>
        public string GetSeekMediaJson(int timeMs)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeSeekMedia;
            _jsonData[JsonConfig.LabelTimeMs] = timeMs.ToString();
            return _jsonData.ToJson();
        }

        public string GetStopMediaJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeStopMedia;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// The callback id comes from Config.ScreenshotCallbackId, not from the caller.
        /// </summary>
        public string GetScreenShotJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeScreenShot;
            _jsonData[JsonConfig.LabelCallbackId] = Config.ScreenshotCallbackId;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Request, abandon and cancel identify the sender with the local account name and the
        /// address from Util.IPByHost.
        /// </summary>
        public string GetControlRequestJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdTransfer;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionRequest;
            _jsonData[JsonConfig.LabelName] = Environment.UserName;
            _jsonData[JsonConfig.LabelIP] = Util.IPByHost;
            return _jsonData.ToJson();
        }

        public string GetControlAbandonJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdTransfer;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionAbandon;
            _jsonData[JsonConfig.LabelName] = Environment.UserName;
            _jsonData[JsonConfig.LabelIP] = Util.IPByHost;
            return _jsonData.ToJson();
        }

        public string GetControlCancelJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdTransfer;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionCancel;
            _jsonData[JsonConfig.LabelName] = Environment.UserName;
            _jsonData[JsonConfig.LabelIP] = Util.IPByHost;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Approve and deny carry no name or ip, only type, cmd and action.
        /// </summary>
        public string GetControlApproveJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdTransfer;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionApprove;
            return _jsonData.ToJson();
        }

        public string GetControlDenyJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdTransfer;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionDeny;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Reports one client's state. Name and ip come from the parameters, status is an int, and
        /// annotation, touch and visible are booleans.
        /// </summary>
        public string GetClientRefreshJson(
            string name,
            string ip,
            int status,
            bool annotation,
            bool touch,
            bool visible)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdClientRefresh;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionRefreshClient;
            _jsonData[JsonConfig.LabelName] = name;
            _jsonData[JsonConfig.LabelIP] = ip;
            _jsonData[JsonConfig.LabelStatus] = status;
            _jsonData[JsonConfig.LabelAnnotation] = annotation;
            _jsonData[JsonConfig.LabelTouch] = touch;
            _jsonData[JsonConfig.LabelVisible] = visible;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// The host refresh has no action key; it sends two booleans and the mode text.
        /// </summary>
        public string GetHostRefreshJson(
            bool mirrorConfirm,
            bool connectionWindow,
            string mode)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdHostRefresh;
            _jsonData[JsonConfig.LabelMirrorConfirm] = mirrorConfirm;
            _jsonData[JsonConfig.LabelConnectionWindow] = connectionWindow;
            _jsonData[JsonConfig.LabelMode] = mode;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Unlike the request messages, the transfer target's name and ip come from the parameters
        /// rather than from the local machine.
        /// </summary>
        public string GetControlTransferJson(string name, string ip)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdTransfer;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionTransfer;
            _jsonData[JsonConfig.LabelName] = name;
            _jsonData[JsonConfig.LabelIP] = ip;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Clears annotations through the hostController type with cmd clearAnnotation, not through
        /// the clearAnnotation type used above.
        /// </summary>
        public string GetClearAllAnnotationJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeHostController;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdClearAnnotation;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// url defaults to an empty string, so the url key is always present. category is a value
        /// such as CategoryScreen or CategoryVideo.
        /// </summary>
        public string GetCastRequestJson(string category, string url = "")
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeCastRequest;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdRequest;
            _jsonData[JsonConfig.LabelIP] = Util.IPByHost;
            _jsonData[JsonConfig.LabelName] = Environment.UserName;
            _jsonData[JsonConfig.LabelUrl] = url;
            _jsonData[JsonConfig.LabelCategory] = category;
            return _jsonData.ToJson();
        }

        public string GetCastResponseApproveJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeCastRequest;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdResponse;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionApprove;
            return _jsonData.ToJson();
        }

        public string GetCastResponseDenyJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeCastRequest;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdResponse;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionDeny;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// Of the three cast responses, only cancel adds the local ip and account name.
        /// </summary>
        public string GetCastResponseCancelJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeCastRequest;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdResponse;
            _jsonData[JsonConfig.LabelAction] = JsonConfig.ActionCancel;
            _jsonData[JsonConfig.LabelIP] = Util.IPByHost;
            _jsonData[JsonConfig.LabelName] = Environment.UserName;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// The password is written into the JSON exactly as given.
        /// </summary>
        public string GetConnectPasswordJson(string password)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeConnectPassword;
            _jsonData[JsonConfig.LabelCmd] = JsonConfig.CmdRequest;
            _jsonData[JsonConfig.LabelPassword] = password;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// The up direction always names MPEG4 as the codec and adds the capture width and height
        /// from the caller.
        /// </summary>
        public string GetStartCallUpTcpJson(int width, int height)
        {
            //特殊情況下，需告知接收端影像解析度
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeStartCallTcp;
            _jsonData[JsonConfig.LabelDirection] = JsonConfig.DirectionUp;
            _jsonData[JsonConfig.LabelCodecName] = JsonConfig.CodecMPEG4;
            _jsonData[JsonConfig.LabelCaptureWidth] = width;
            _jsonData[JsonConfig.LabelCaptureHeight] = height;
            return _jsonData.ToJson();
        }

        /// <summary>
        /// The down direction sends no codec or size, only type and direction.
        /// </summary>
        public string GetStartCallDownTcpJson()
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeStartCallTcp;
            _jsonData[JsonConfig.LabelDirection] = JsonConfig.DirectionDown;
            return _jsonData.ToJson();
        }

        public string GetStopCallTcpJson(string direction)
        {
            _jsonData[JsonConfig.LabelType] = JsonConfig.TypeStopCallTcp;
            _jsonData[JsonConfig.LabelDirection] = direction;
            return _jsonData.ToJson();
        }
    }
}
