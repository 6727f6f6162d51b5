/*
 * Plays received frames on a window at a rate that adapts to the backlog. AddFrame queues frames,
 * and a one-shot timer takes one frame per tick on a pool thread and sets the window's image
 * through its dispatcher. The interval follows the queue depth, so a backlog plays faster and a
 * thin queue plays slower. With nothing queued, the timer checks again after one second. Both
 * sides lock the queue.
 */
using System.Collections.Generic;
using System.Timers;
using System.Windows.Media;

namespace LormeLix
{
    public class VideoBuffer
    {
        public Queue<ImageSource> videoBuffer;
        private Timer timer;
        private RenderWindow parent;
        private const int defaultBufferSize = 10;
        private const int emptyFrameTick = 1000;
        private int frameRate = 20;
        public VideoBuffer(RenderWindow window)
        {
            parent = window;
            videoBuffer = new Queue<ImageSource>();
            timer = new Timer(emptyFrameTick);
            // AutoReset is off, so each tick restarts the timer itself after choosing the next
            // interval, and ticks never overlap.
            timer.AutoReset = false;
            timer.Elapsed += OnTimerEvent;
            timer.Start();
        }

        ~VideoBuffer()
        {
            videoBuffer.Clear();
            parent = null;
        }

        public void AddFrame(ImageSource frame)
        {
            // Frames come in on the dispatcher while the timer takes them out on a pool thread.
            lock (videoBuffer)
            {
                // Once the count exceeds 20, the oldest frame is dropped before the new one is
                // added, so the queue holds at most 21 frames.
                if (videoBuffer.Count > defaultBufferSize * 2)
                    videoBuffer.Dequeue();
                videoBuffer.Enqueue(frame);
                AdjustFrameRate();
            }
        }

        /// <summary>
        /// Ends the playback for good; the timer no longer restarts itself.
        /// </summary>
        public void Stop()
        {
            timer.Dispose();
        }

        private void AdjustFrameRate()
        {
            // More than 15 queued frames gives 30 fps, fewer than 5 gives 10 fps, and anything
            // from 5 to 15 gives 20 fps.
            if (videoBuffer.Count > defaultBufferSize * 1.5)
                frameRate = 30;
            else if (videoBuffer.Count < defaultBufferSize * 0.5)
                frameRate = 10;
            else
                frameRate = 20;
        }

        private double CountInterval()
        {
            // Integer division: 1000/30 = 33 ms, 1000/20 = 50 ms, 1000/10 = 100 ms between frames.
            return emptyFrameTick / frameRate;
        }

        private void OnTimerEvent(object source, ElapsedEventArgs args)
        {
            ImageSource frame = null;
            lock (videoBuffer)
            {
                if (videoBuffer.Count > 0)
                    frame = videoBuffer.Dequeue();
            }
            if (frame != null)
            {
                // The image is set on the window's dispatcher thread because WPF controls belong
                // to the thread that created them.
                parent.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    parent.RemoteImage.Source = frame;
                }));
                timer.Interval = CountInterval();
                timer.Start();
            }
            else
            {
                timer.Interval = emptyFrameTick;
                timer.Start();
            }
        }

    }
}
