using System.Threading;

namespace Ixvavo.Core.Controllers.Standard
{
    /// <summary>
    /// Counts elapsed minutes and seconds on a background thread, at one tick per second.
    /// </summary>
    public class ClockTimerController
    {
        public int minutes = 0;
        public int seconds = 0;
        public bool clockTimerActive = false;
        /// <summary>
        /// The thread of the latest startTimer; an older one still asleep stops when it wakes.
        /// </summary>
        private Thread timerThread;

        public void startTimer()
        {
            // No second counting thread is started while one is active.
            if (clockTimerActive == false)
            {
                this.clockTimerActive = true;

                timerThread = new Thread(new ThreadStart(task_timer));
                timerThread.Start();
            }
        }

        public void stopTimer()
        {
            // The thread sees the cleared flag when it next wakes, within about a second.
            this.clockTimerActive = false;
            this.minutes = 0;
            this.seconds = 0;
        }

        public int getTotalSeconds()
        {
            // Under the same lock as the tick, so a minute rollover is never read half done.
            lock (this) return this.minutes * 60 + this.seconds;
        }

        private void task_timer()
        {
            while (this.clockTimerActive && timerThread == Thread.CurrentThread)
            {
                // For example, 2:59 becomes 3:00.
                lock (this)
                {
                    if (this.seconds + 1 == 60)
                    {
                        this.seconds = 0;
                        this.minutes++;
                    }
                    else
                    {
                        this.seconds++;
                    }
                }

                // The first increment happens before the first sleep, so the count reads 0:01
                // right after start.
                Thread.Sleep(1000);
            }
        }
    }
}
