/*
 * Dispatches timer ticks to work scheduled by wall-clock time. On each tick, checkTimerPeriods
 * reads DateTime.Now and calls the five-minute, ten-minute, hourly, six-hour, nightly, monthly and
 * weekly handlers whose clock condition matches, then calls the per-minute handler. The ten-minute
 * handler runs a DataTopla transfer pass.
 */
using System;
using System.Data.SqlClient;

namespace CalteRex.BelvaNix
{
    public class PeryotCalistir : Base
    {
        /// <summary>
        /// One DataTopla is created per PeryotCalistir and reused on every ten-minute run.
        /// CollectDataToBeSend keeps all its data in locals.
        /// </summary>
        DataTopla dataTopla = new DataTopla();

        /// <summary>
        /// Matches the System.Timers ElapsedEventHandler signature. The conditions depend only on
        /// the clock, not on time since the last tick: at 14:20 both the five- and ten-minute
        /// handlers run, and two ticks in one matching minute run the work twice.
        /// </summary>
        public void checkTimerPeriods(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (DateTime.Now.Minute % 5 == 0)
            {
                fiveMinuteTimerExecute(sender, e);
            }

            if (DateTime.Now.Minute % 10 == 0)
            {
                tenMinuteTimerExecute(sender, e);
            }

            // The hourly and longer schedules are considered only at minute 11. For example, 06:11
            // runs the hourly handler and the six-hour handler.
            if (DateTime.Now.Minute == 11)
            {
                hourTimerExecute(sender, e);

                if (DateTime.Now.Hour == 6 || DateTime.Now.Hour == 12 || DateTime.Now.Hour == 18 || DateTime.Now.Hour==0)
                {
                    sixHourTimerExecute(sender, e);
                }

                // At 01:11, 02:11 and 03:11 a nightly handler runs. On day 5 of the month, or on a
                // Saturday, the monthly or weekly handler for that hour runs as well; Saturday the
                // 5th at 02:11 runs all three. The "tt" check compares the current culture's AM/PM
                // designator.
                if (DateTime.Now.Hour == 1 && DateTime.Now.ToString("tt") != "PM")
                {
                    dailyNightFirstTimerExecute(sender, e);

                    if (DateTime.Now.Day == 5)
                    {
                        monthlyFirstTimerExecute(sender, e);
                    }
                    if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday)
                    {
                        fridayFirstTimerExecute(sender, e);
                    }
                }

                if (DateTime.Now.Hour == 2 && DateTime.Now.ToString("tt") != "PM")
                {
                    dailyNightTimerExecute(sender, e);

                    if (DateTime.Now.Day == 5)
                    {
                        monthlyTimerExecute(sender, e);
                    }
                    if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday)
                    {
                        fridayTimerExecute(sender, e);
                    }
                }

                if (DateTime.Now.Hour == 3 && DateTime.Now.ToString("tt") != "PM")
                {
                    dailyNightLastTimerExecute(sender, e);

                    if (DateTime.Now.Day == 5)
                    {
                        monthlyLastTimerExecute(sender, e);
                    }
                    if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday)
                    {
                        fridayLastTimerExecute(sender, e);
                    }
                }
            }
            // Runs on every tick, after any scheduled handlers have run.
            minuteTimerExecute(sender, e);
        }

        // 1 dakikada bir çalışan fonksiyonlar
        void minuteTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        // 5 dakikada bir çalışan fonksiyonlar
        void fiveMinuteTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        // 10 dakikada bir çalışan fonksiyonlar
        void tenMinuteTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs at minutes 0, 10, 20, 30, 40 and 50, passing "10min" and an empty string.
            dataTopla.CollectDataToBeSend("10min", "");
        }

        //Saat başı çalışan prosedürler
        void hourTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        //6 saatte bir çalışan fonksyonlar
        void sixHourTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        //Gece yarısında çalışan fonksyonlar 1/3 olarak geliyor.
        void dailyNightTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        //ayda bir çalışan prosedürler
        void monthlyTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        //Haftanın günlerinden friday günü çalışan parametreler
        void fridayTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {

        }

        //Gece yarısında çalışan fonksyonlar 1/3 olarak geliyor.
        void dailyNightFirstTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        //ayda bir çalışan prosedürler
        void monthlyFirstTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        //Haftanın günlerinden friday günü çalışan parametreler
        void fridayFirstTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {

        }

        //Gece yarısında çalışan fonksyonlar 1/3 olarak geliyor.
        void dailyNightLastTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        //ayda bir çalışan prosedürler
        void monthlyLastTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        //Haftanın günlerinden friday günü çalışan parametreler
        void fridayLastTimerExecute(object sender, System.Timers.ElapsedEventArgs e)
        {

        }
    }
}
