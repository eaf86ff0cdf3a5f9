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

        public void startTimer()
        {
            // No second counting thread is started while one is active.
            if (clockTimerActive == false)
            {
                this.clockTimerActive = true;

                Thread thread = new Thread(new ThreadStart(task_timer));
                thread.Start();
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
            return this.minutes * 60 + this.seconds;
        }

        private void task_timer()
        {
            while (this.clockTimerActive)
            {
                // For example, 2:59 becomes 3:00.
                if (this.seconds + 1 == 60)
                {
                    this.seconds = 0;
                    this.minutes++;
                }
                else
                {
                    this.seconds++;
                }

                // The first increment happens before the first sleep, so the count reads 0:01
                // right after start.
                Thread.Sleep(1000);
            }
        }
    }
}
