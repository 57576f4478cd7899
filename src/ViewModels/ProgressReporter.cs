/*
 * Tracks progress through a fixed number of sections, each optionally split into sub-steps, and
 * turns it into a whole percentage. Increment moves to the next section and clears the sub-step
 * count, while IncrementSection advances within the current section. Both recompute Progress,
 * whose setter raises ProgressChanged. SetSectionTotal must follow each Increment, because
 * Increment resets the section total to zero.
 */
using System;

namespace SoldaNex.ViewModels
{
    public class ProgressReporter
    {
        private int total;
        private int current;
        private int sectionTotal;
        private int sectionCurrent;

        private int progress;

        public ProgressReporter(int total)
        {
            this.total = total;
            sectionTotal = 0;
        }

        public event EventHandler? ProgressChanged;
        public int Total
        {
            get => total; private set =>
            total = value;
        }
        public int Current
        {
            get => current; private set =>
            current = value;
        }
        public int SectionTotal
        {
            get => sectionTotal; private set =>
            sectionTotal = value;
        }
        public int SectionCurrent
        {
            get => sectionCurrent; private set =>
            sectionCurrent = value;
        }
        public int Progress
        {
            get => progress;
            private set
            {
                progress = value;
                // When a WPF application is running, the event is raised synchronously on its
                // dispatcher thread, so handlers may touch UI objects even when progress comes
                // from a worker thread. Otherwise it fires on the caller's thread.
                if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() => ProgressChanged?.Invoke(this, EventArgs.Empty));
                }
                else { 
                    ProgressChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Call when we are transitioning into a new section. Resets the progress count for the current section and resends the progress.
        /// </summary>
        public void Increment()
        {
            // With sectionTotal at zero, sub-steps add nothing until SetSectionTotal is called for
            // the new section.
            sectionCurrent = 0;
            sectionTotal = 0;
            current++;
            CalculateAndSend();
        }
        /// <summary>
        /// Call whenever you feel like it, it doesn't matter how often.
        /// </summary>
        public void IncrementSection()
        {
            sectionCurrent++;
            CalculateAndSend();
        }

        private void CalculateAndSend()
        {
            double percentSection = 0;
            if (sectionTotal > 0)
            {
                percentSection = (double)sectionCurrent / sectionTotal;
            }

            // With total 4, current 1 and 3 of 6 sub-steps, the result is (1 + 0.5) / 4 * 100 =
            // 37.5, which truncates to 37.
            Progress = (int)((current + percentSection) / total * 100);
        }

        public void SetSectionTotal(int sectionTotal)
        {
            SectionTotal = sectionTotal;
        }
    }
}
