/*
 * Bundles one session's conductor, its cancellation source and the IsConnect flag, which the
 * worker loop and Stop use to coordinate shutdown.
 */
using System.Threading;
using WebRtc.NET;

namespace LormeLix
{
    public class WebRtcSession
    {
        public bool IsConnect;
        public readonly ManagedConductor WebRtc;
        public readonly CancellationTokenSource Cancel;

        public WebRtcSession()
        {
            WebRtc = new ManagedConductor();
            Cancel = new CancellationTokenSource();
        }
    }
}
