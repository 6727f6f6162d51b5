namespace LormeLix.Properties {
    /// <summary>
    ///   用於查詢當地語系化字串等等的強型別資源類別。
    /// </summary>
    // 這個類別是自動產生的，其產生方式為 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 的工具，從 .ResX 檔案
    // 進行剖析而得。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (以 /str 選項) 或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LormeLix.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫這個類別的目前執行緒 CurrentUICulture 屬性，對象為所有
        ///   使用這個強型別資源類別的資源查閱。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 ABORT 的當地語系化字串。
        /// </summary>
        public static string Control_Abandon {
            get {
                return ResourceManager.GetString("Control_Abandon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Advanced setting 的當地語系化字串。
        /// </summary>
        public static string Control_Advance_Title {
            get {
                return ResourceManager.GetString("Control_Advance_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Clear annotations 的當地語系化字串。
        /// </summary>
        public static string Control_ClearAnnotation {
            get {
                return ResourceManager.GetString("Control_ClearAnnotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Connect 的當地語系化字串。
        /// </summary>
        public static string Control_ConnectDevice {
            get {
                return ResourceManager.GetString("Control_ConnectDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Same as the Projector speaker 的當地語系化字串。
        /// </summary>
        public static string Control_Description_1 {
            get {
                return ResourceManager.GetString("Control_Description_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Passcode will change if disconnected and reconnect with adapter 的當地語系化字串。
        /// </summary>
        public static string Control_Description_2 {
            get {
                return ResourceManager.GetString("Control_Description_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Full screen 的當地語系化字串。
        /// </summary>
        public static string Control_FullScreen {
            get {
                return ResourceManager.GetString("Control_FullScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Request 的當地語系化字串。
        /// </summary>
        public static string Control_Request {
            get {
                return ResourceManager.GetString("Control_Request", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Split screen 的當地語系化字串。
        /// </summary>
        public static string Control_SplitScreen {
            get {
                return ResourceManager.GetString("Control_SplitScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Request to cast 的當地語系化字串。
        /// </summary>
        public static string Control_Switch_CastRequest {
            get {
                return ResourceManager.GetString("Control_Switch_CastRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You can see the screen casting on the projector. You need to get approval from the host to cast to. 的當地語系化字串。
        /// </summary>
        public static string Control_Switch_CastRequest_Description {
            get {
                return ResourceManager.GetString("Control_Switch_CastRequest_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Connection window 的當地語系化字串。
        /// </summary>
        public static string Control_Switch_ConnectionWindow {
            get {
                return ResourceManager.GetString("Control_Switch_ConnectionWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You can see the whole process of the connected device. It is not recommended to cast content from another device to the projector. 的當地語系化字串。
        /// </summary>
        public static string Control_Switch_ConnectionWindow_Description {
            get {
                return ResourceManager.GetString("Control_Switch_ConnectionWindow_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Control 的當地語系化字串。
        /// </summary>
        public static string Control_Title {
            get {
                return ResourceManager.GetString("Control_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Any presentations, pictures, or control panel will automatically close. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Abandon_Description {
            get {
                return ResourceManager.GetString("Dialog_Abandon_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Do you want to leave? 的當地語系化字串。
        /// </summary>
        public static string Dialog_Abandon_Title {
            get {
                return ResourceManager.GetString("Dialog_Abandon_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Approve 的當地語系化字串。
        /// </summary>
        public static string Dialog_Approve_Approve {
            get {
                return ResourceManager.GetString("Dialog_Approve_Approve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 said they want to cast to the projector. Clicking &apos;Approve&apos; will disable annotation/marker, and presentation/picture sharing. Are you sure? 的當地語系化字串。
        /// </summary>
        public static string Dialog_Approve_Cast_Description {
            get {
                return ResourceManager.GetString("Dialog_Approve_Cast_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Cast on LaserView 的當地語系化字串。
        /// </summary>
        public static string Dialog_Approve_Cast_Title {
            get {
                return ResourceManager.GetString("Dialog_Approve_Cast_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 said they want to control the projector. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Approve_Control_Description {
            get {
                return ResourceManager.GetString("Dialog_Approve_Control_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Projector controlling request 的當地語系化字串。
        /// </summary>
        public static string Dialog_Approve_Control_Title {
            get {
                return ResourceManager.GetString("Dialog_Approve_Control_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Deny 的當地語系化字串。
        /// </summary>
        public static string Dialog_Approve_Deny {
            get {
                return ResourceManager.GetString("Dialog_Approve_Deny", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Start casting 的當地語系化字串。
        /// </summary>
        public static string Dialog_Camera_Cast {
            get {
                return ResourceManager.GetString("Dialog_Camera_Cast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Redo 的當地語系化字串。
        /// </summary>
        public static string Dialog_Camera_Redo {
            get {
                return ResourceManager.GetString("Dialog_Camera_Redo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Auto detect the camera 的當地語系化字串。
        /// </summary>
        public static string Dialog_Camera_Title {
            get {
                return ResourceManager.GetString("Dialog_Camera_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Cancel 的當地語系化字串。
        /// </summary>
        public static string Dialog_Cancel {
            get {
                return ResourceManager.GetString("Dialog_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 All annotations/markers will be cleared on the projector. 的當地語系化字串。
        /// </summary>
        public static string Dialog_ClearAnnotation_Description {
            get {
                return ResourceManager.GetString("Dialog_ClearAnnotation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Do you want to clear all? 的當地語系化字串。
        /// </summary>
        public static string Dialog_ClearAnnotation_Title {
            get {
                return ResourceManager.GetString("Dialog_ClearAnnotation_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 If not, you can manually enter the IP address. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Connect_Description {
            get {
                return ResourceManager.GetString("Dialog_Connect_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Connected 的當地語系化字串。
        /// </summary>
        public static string Dialog_Connect_Title {
            get {
                return ResourceManager.GetString("Dialog_Connect_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please re-check the connection between the adapter and the projector. 的當地語系化字串。
        /// </summary>
        public static string Dialog_ConnectError_Description {
            get {
                return ResourceManager.GetString("Dialog_ConnectError_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 No connection 的當地語系化字串。
        /// </summary>
        public static string Dialog_ConnectError_Title {
            get {
                return ResourceManager.GetString("Dialog_ConnectError_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 The adapter needs to restart to cast content from the PC to LaserView normally. 的當地語系化字串。
        /// </summary>
        public static string Dialog_ConnectFail_Title {
            get {
                return ResourceManager.GetString("Dialog_ConnectFail_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Connect failed 的當地語系化字串。
        /// </summary>
        public static string Dialog_ConnectFail_Title_Description {
            get {
                return ResourceManager.GetString("Dialog_ConnectFail_Title_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Clicking &apos;Deny&apos; will cancel the request. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Deny_Cast_Description {
            get {
                return ResourceManager.GetString("Dialog_Deny_Cast_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Clicking &apos;Deny&apos; will leave the control view of the projector. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Deny_Control_Description {
            get {
                return ResourceManager.GetString("Dialog_Deny_Control_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Files, images, and annotations/markers will be closed/cleared. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Disconnect_Description {
            get {
                return ResourceManager.GetString("Dialog_Disconnect_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Do you want to disconnect? 的當地語系化字串。
        /// </summary>
        public static string Dialog_Disconnect_Title {
            get {
                return ResourceManager.GetString("Dialog_Disconnect_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Downloading... 的當地語系化字串。
        /// </summary>
        public static string Dialog_Downloading {
            get {
                return ResourceManager.GetString("Dialog_Downloading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please update directx. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Error_DirectX_Description {
            get {
                return ResourceManager.GetString("Dialog_Error_DirectX_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Error 的當地語系化字串。
        /// </summary>
        public static string Dialog_Error_Title {
            get {
                return ResourceManager.GetString("Dialog_Error_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Casting content from the host is not allowed. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Forbid_Cast_All_Description {
            get {
                return ResourceManager.GetString("Dialog_Forbid_Cast_All_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Forbid casting content 的當地語系化字串。
        /// </summary>
        public static string Dialog_Forbid_Cast_Title {
            get {
                return ResourceManager.GetString("Dialog_Forbid_Cast_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Casting video from the host is not allowed. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Forbid_Cast_Video_Description {
            get {
                return ResourceManager.GetString("Dialog_Forbid_Cast_Video_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Controlling the device is not allowed. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Forbid_Control_Description {
            get {
                return ResourceManager.GetString("Dialog_Forbid_Control_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Forbid controlling the device 的當地語系化字串。
        /// </summary>
        public static string Dialog_Forbid_Control_Title {
            get {
                return ResourceManager.GetString("Dialog_Forbid_Control_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Leave 的當地語系化字串。
        /// </summary>
        public static string Dialog_Leave {
            get {
                return ResourceManager.GetString("Dialog_Leave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please upgrade. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Match_ClientUpdate {
            get {
                return ResourceManager.GetString("Dialog_Match_ClientUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 The host needs to be upgraded. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Match_HostUpdate {
            get {
                return ResourceManager.GetString("Dialog_Match_HostUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 The version does not match. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Match_Title {
            get {
                return ResourceManager.GetString("Dialog_Match_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please update the latest version of the client. 的當地語系化字串。
        /// </summary>
        public static string Dialog_MediaError_Description {
            get {
                return ResourceManager.GetString("Dialog_MediaError_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Media error 的當地語系化字串。
        /// </summary>
        public static string Dialog_MediaError_Title {
            get {
                return ResourceManager.GetString("Dialog_MediaError_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 OK 的當地語系化字串。
        /// </summary>
        public static string Dialog_OK {
            get {
                return ResourceManager.GetString("Dialog_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Click &apos;Download&apos; to update the software. 的當地語系化字串。
        /// </summary>
        public static string Dialog_OTA_Description_1 {
            get {
                return ResourceManager.GetString("Dialog_OTA_Description_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You can go to the official website to check the latest version. 的當地語系化字串。
        /// </summary>
        public static string Dialog_OTA_Description_2 {
            get {
                return ResourceManager.GetString("Dialog_OTA_Description_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Update available 的當地語系化字串。
        /// </summary>
        public static string Dialog_OTA_Title {
            get {
                return ResourceManager.GetString("Dialog_OTA_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please enter the wireless passcode. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Password_Description {
            get {
                return ResourceManager.GetString("Dialog_Password_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Passcode 的當地語系化字串。
        /// </summary>
        public static string Dialog_Password_Title {
            get {
                return ResourceManager.GetString("Dialog_Password_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You can find the four-digit Passcode on the projector screen after connection stablized. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Password_Wrong_Description {
            get {
                return ResourceManager.GetString("Dialog_Password_Wrong_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Screenshot failed 的當地語系化字串。
        /// </summary>
        public static string Dialog_Screenshot_Fail {
            get {
                return ResourceManager.GetString("Dialog_Screenshot_Fail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please take screenshot again. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Screenshot_Fail_Description {
            get {
                return ResourceManager.GetString("Dialog_Screenshot_Fail_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Path: 的當地語系化字串。
        /// </summary>
        public static string Dialog_Screenshot_Path {
            get {
                return ResourceManager.GetString("Dialog_Screenshot_Path", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Screenshot captured 的當地語系化字串。
        /// </summary>
        public static string Dialog_Screenshot_Success {
            get {
                return ResourceManager.GetString("Dialog_Screenshot_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 The screenshot of &apos;WMP video / Flash video / Camera / the Control Panel&apos; is unavailable. The screenshot is saved to the Pictures folder. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Screenshot_Success_Description {
            get {
                return ResourceManager.GetString("Dialog_Screenshot_Success_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Update 的當地語系化字串。
        /// </summary>
        public static string Dialog_Update {
            get {
                return ResourceManager.GetString("Dialog_Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Waiting for approval of casting from the host. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Wait_Cast_Title {
            get {
                return ResourceManager.GetString("Dialog_Wait_Cast_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Waiting for approval of controlling the projector from the host. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Wait_Control_Title {
            get {
                return ResourceManager.GetString("Dialog_Wait_Control_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You cannot cast on LaserView from another device. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Wait_Description_1 {
            get {
                return ResourceManager.GetString("Dialog_Wait_Description_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You will get to cast once the host approves your requrst. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Wait_Description_2 {
            get {
                return ResourceManager.GetString("Dialog_Wait_Description_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You will get to control the host device once the host approves your requrst. 的當地語系化字串。
        /// </summary>
        public static string Dialog_Wait_Description_3 {
            get {
                return ResourceManager.GetString("Dialog_Wait_Description_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Camera 的當地語系化字串。
        /// </summary>
        public static string Main_Camera {
            get {
                return ResourceManager.GetString("Main_Camera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Content 的當地語系化字串。
        /// </summary>
        public static string Main_Content {
            get {
                return ResourceManager.GetString("Main_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Disconnect 的當地語系化字串。
        /// </summary>
        public static string Main_Disconnect {
            get {
                return ResourceManager.GetString("Main_Disconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Image 的當地語系化字串。
        /// </summary>
        public static string Main_Image {
            get {
                return ResourceManager.GetString("Main_Image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Mirror 的當地語系化字串。
        /// </summary>
        public static string Main_Mirror {
            get {
                return ResourceManager.GetString("Main_Mirror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Mirroring 的當地語系化字串。
        /// </summary>
        public static string Main_Mirroring {
            get {
                return ResourceManager.GetString("Main_Mirroring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Receive request 的當地語系化字串。
        /// </summary>
        public static string Main_Receive {
            get {
                return ResourceManager.GetString("Main_Receive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Video 的當地語系化字串。
        /// </summary>
        public static string Main_Video {
            get {
                return ResourceManager.GetString("Main_Video", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Leave 的當地語系化字串。
        /// </summary>
        public static string PairingCode_Cancel {
            get {
                return ResourceManager.GetString("PairingCode_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Connect 的當地語系化字串。
        /// </summary>
        public static string PairingCode_Connect {
            get {
                return ResourceManager.GetString("PairingCode_Connect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Enter the Passcode: 的當地語系化字串。
        /// </summary>
        public static string PairingCode_Enter {
            get {
                return ResourceManager.GetString("PairingCode_Enter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Manual 的當地語系化字串。
        /// </summary>
        public static string PairingCode_Find {
            get {
                return ResourceManager.GetString("PairingCode_Find", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Device name 的當地語系化字串。
        /// </summary>
        public static string Search_DeviceName {
            get {
                return ResourceManager.GetString("Search_DeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Passcode 的當地語系化字串。
        /// </summary>
        public static string Search_PairingCode {
            get {
                return ResourceManager.GetString("Search_PairingCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Search 的當地語系化字串。
        /// </summary>
        public static string Search_Refresh {
            get {
                return ResourceManager.GetString("Search_Refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Connect to the same network as LaserVIew before search. 的當地語系化字串。
        /// </summary>
        public static string Search_SameNetwork {
            get {
                return ResourceManager.GetString("Search_SameNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Annotation/Marker is disabled by the host. 的當地語系化字串。
        /// </summary>
        public static string Toast_Annotation_Forbid {
            get {
                return ResourceManager.GetString("Toast_Annotation_Forbid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You are now the host of the projector. 的當地語系化字串。
        /// </summary>
        public static string Toast_Host_Become {
            get {
                return ResourceManager.GetString("Toast_Host_Become", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You are no longer the host of the projector. 的當地語系化字串。
        /// </summary>
        public static string Toast_Host_Disable {
            get {
                return ResourceManager.GetString("Toast_Host_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Touch mode is disabled by the host. 的當地語系化字串。
        /// </summary>
        public static string Toast_Touch_Forbid {
            get {
                return ResourceManager.GetString("Toast_Touch_Forbid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 LaserView - Camera 的當地語系化字串。
        /// </summary>
        public static string Window_Camera_Title {
            get {
                return ResourceManager.GetString("Window_Camera_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 LaserView - Connection 的當地語系化字串。
        /// </summary>
        public static string Window_Main_Title {
            get {
                return ResourceManager.GetString("Window_Main_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 LaserView - Picture 的當地語系化字串。
        /// </summary>
        public static string Window_Picture_Title {
            get {
                return ResourceManager.GetString("Window_Picture_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 LaserView - Cast request 的當地語系化字串。
        /// </summary>
        public static string Window_Receive_Title {
            get {
                return ResourceManager.GetString("Window_Receive_Title", resourceCulture);
            }
        }
    }
}
