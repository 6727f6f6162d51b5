namespace LormeLix
{
    /// <summary>
    /// One row of the display's device list in the moderator view.
    /// </summary>
    public class ControlDeviceInfo : Notifier
    {
        private string _name;
        private string _ip;
        private Status _status;
        private bool _annotation;
        private bool _touch;
        private bool _visible;
        private bool _isHost;
        private bool _isFirstMemberInGroup;
        private bool _isLastMemberInGroup;

        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value); }
        }

        public string IP
        {
            get { return _ip; }
            set { SetField(ref _ip, value); }
        }

        public Status Status
        {
            get { return _status; }
            set { SetField(ref _status, value); }
        }

        public bool Annotation
        {
            get { return _annotation; }
            set { SetField(ref _annotation, value); }
        }

        public bool Touch
        {
            get { return _touch; }
            set { SetField(ref _touch, value); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { SetField(ref _visible, value); }
        }

        public bool IsHost
        {
            get { return _isHost; }
            set { SetField(ref _isHost, value); }
        }

        public bool IsFirstMemberInGroup
        {
            get { return _isFirstMemberInGroup; }
            set { SetField(ref _isFirstMemberInGroup, value); }
        }

        public bool IsLastMemberInGroup
        {
            get { return _isLastMemberInGroup; }
            set { SetField(ref _isLastMemberInGroup, value); }
        }
    }
}
