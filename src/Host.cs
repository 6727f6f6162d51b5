namespace LormeLix
{
    /// <summary>
    /// A display found on the network. Two hosts are equal when their IPv4 addresses are, so a
    /// fresh instance built from a removal event removes the listed one.
    /// </summary>
    public class Host : Notifier
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value); }
        }

        public string IPv4 { get; set; }
        public string IPv6 { get; set; }
        public ushort Port { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Host host && host.IPv4 == IPv4;
        }

        public override int GetHashCode()
        {
            return IPv4?.GetHashCode() ?? 0;
        }
    }
}
