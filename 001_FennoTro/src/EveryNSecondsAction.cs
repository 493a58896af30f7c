/*
 * Launches its program each time a deadline of N seconds passes, then sets the next deadline N
 * seconds after that launch.
 */
using System;

using EVVOVANTools;

namespace FennoTro
{
    public class EveryNSecondsAction : BaseAction
    {
        protected int seconds = 0;
        /// <summary>
        /// The moment after which trigger launches; it is first set at construction, so the first
        /// launch waits a full interval.
        /// </summary>
        DateTime triggerDateTime;

        public EveryNSecondsAction(String executable, String arguments, int seconds)
            : base(executable, arguments)
        {
            this.seconds = seconds;

            setTrigger();
        }

        protected void setTrigger()
        {
            triggerDateTime = DateTime.Now.AddSeconds(this.seconds);
        }

        public override void trigger()
        {
            DateTime now = DateTime.Now;
            // CompareTo below zero means the deadline is already in the past; checks happen only
            // once per runner pass, so actual gaps are at least N seconds.
            if (triggerDateTime.CompareTo(now) < 0)
            {
                EVVOVANTools.Debug.writeLine("Every N Seconds Trigger '" + this.executable + "' has been triggered", EVVOVANTools.ErrorLevel.normal);
                this.launchProcess();
                setTrigger();
            }
        }
    }
}
