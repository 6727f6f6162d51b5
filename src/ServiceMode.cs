namespace LormeLix
{
    public enum ServiceMode
    {
        None,
        Image,
        Video,
        Mirror,
        Camera,
        Display,
    }
}
