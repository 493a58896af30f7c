/*
 * parse turns each of the five fields into the set of values it allows. isTriggered compares the
 * current local minute against all five sets. It fires at most once per matching minute, so a
 * caller must poll at least once a minute or a match can be missed.
 */
using System;
using System.Collections.Generic;

namespace EVVOVANTools
{
    /// <summary>
    /// A five-field cron line (minute hour day month weekday) of *, numbers, ranges a-b, lists
    /// a,b and steps */n.
    /// </summary>
    public class Cron
    {
        protected List<HashSet<int>> fields = new List<HashSet<int>>();
        protected DateTime lastTriggered = DateTime.MinValue;

        public static Cron parse(String text)
        {
            int[] minimum = { 0, 0, 1, 1, 0 };
            int[] maximum = { 59, 23, 31, 12, 6 };
            String[] parts = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 5)
            {
                throw new FormatException("Cron line needs five fields: '" + text + "'");
            }

            Cron cron = new Cron();
            for (int i = 0; i < 5; i++)
            {
                HashSet<int> values = new HashSet<int>();
                foreach (String item in parts[i].Split(','))
                {
                    String[] stepParts = item.Split('/');
                    // The step defaults to 1. A non-numeric part makes Int32.Parse throw a
                    // FormatException.
                    int step = stepParts.Length > 1 ? Int32.Parse(stepParts[1]) : 1;
                    if (step < 1) throw new FormatException("Cron step must be at least 1: '" + text + "'");
                    int from = minimum[i], to = maximum[i];
                    if (stepParts[0] != "*")
                    {
                        String[] range = stepParts[0].Split('-');
                        from = Int32.Parse(range[0]);
                        to = range.Length > 1 ? Int32.Parse(range[1]) : (stepParts.Length > 1 ? maximum[i] : from);
                    }
                    for (int value = from; value <= to; value += step)
                    {
                        values.Add(value);
                    }
                }
                cron.fields.Add(values);
            }
            return cron;
        }

        protected bool matches(DateTime time)
        {
            // Day and weekday must both match. Weekday uses DayOfWeek, from Sunday as 0 to
            // Saturday as 6.
            return fields[0].Contains(time.Minute) && fields[1].Contains(time.Hour) && fields[2].Contains(time.Day)
                && fields[3].Contains(time.Month) && fields[4].Contains((int)time.DayOfWeek);
        }

        /// <summary>
        /// True once in each minute that the line matches.
        /// </summary>
        public bool isTriggered()
        {
            DateTime now = DateTime.Now;
            // Seconds are dropped, so calls at 10:15:02 and 10:15:50 share the minute 10:15, and
            // only the first returns true.
            DateTime minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            if (minute == this.lastTriggered || !this.matches(minute))
            {
                return false;
            }
            this.lastTriggered = minute;
            return true;
        }
    }
}
