/*
 * Runs the generic processing on a worker thread under a single-instance lock, and watches it from
 * the main thread against a time limit. Main starts process on a new thread and polls every 750
 * ms. Each poll logs the elapsed whole seconds, and once more than MaxExecutionTime seconds have
 * passed it aborts and joins the worker. Main returns once the worker is no longer alive.
 */
using System;
using System.Linq;
using EVVOVANTools;
using System.Threading;

using EvviLia;
using EvviLia.BrilavelService;

namespace PCGeneric
{
    class Program
    {
        /// <summary>
        /// Checked with strict greater-than, so the abort happens on the first poll after 600
        /// seconds.
        /// </summary>
        private static double MaxExecutionTime = 600;           // seconds
        /// <summary>
        /// Last whole second logged, so the elapsed-time line is written at most once per distinct
        /// second.
        /// </summary>
        private static int lastDeltaTotalSeconds = 0;

        /// <summary>
        /// The main processing method that uses the mutex to stop more than one instance being exec'ed at once.
        /// </summary>
        public static void process()
        {
            EVVOVANTools.Mutex mutex = new EVVOVANTools.Mutex();

            //Check that only this application is running
            if (!mutex.singleProgramOwnershipCheck())
            {
                // Another instance holds the lock, so this one exits without processing.
                return;
            }

            try
            {
                PCGenericProcessor genericProcessor = new PCGenericProcessor();
                genericProcessor.process();
            }
            finally
            {
                // In finally so the lock is released even when processing throws.
                mutex.release();
            }
        }

        static void Main(string[] args)
        {
            try
            {
                Debug.writeLine("Starting PCGeneric", ErrorLevel.low, ErrorType.debug);

                ThreadStart mainProcessBegin = new ThreadStart(Program.process);
                Thread mainProcessThread = new Thread(mainProcessBegin);
                mainProcessThread.Start();

                DateTime startTime = DateTime.Now;
                bool isAlive = true;

                while (isAlive)
                {
                    // Sampled before the time check, so the loop makes one more pass after the
                    // worker ends.
                    isAlive = mainProcessThread.IsAlive;

                    TimeSpan deltaTime = DateTime.Now - startTime;
                    if ((int)deltaTime.TotalSeconds != lastDeltaTotalSeconds)
                    {
                        Debug.writeLine("Time elapsed: " + ((int)deltaTime.TotalSeconds).ToString() + " ", ErrorLevel.debug, ErrorType.debug);
                        lastDeltaTotalSeconds = (int)deltaTime.TotalSeconds;
                    }

                    if (deltaTime.TotalSeconds > MaxExecutionTime)
                    {
                        Debug.writeLine("PCGeneric was running too long " + deltaTime.TotalSeconds.ToString() + " seconds", ErrorLevel.high, ErrorType.debug);
                        try
                        {
                            mainProcessThread.Abort();
                            // Waits for the aborted thread to stop before polling continues.
                            mainProcessThread.Join();
                        }
                        catch (Exception ex2)
                        {
                            Debug.writeLine("PCGeneric Thread Exception:", ErrorLevel.high, ErrorType.debug, ex2);
                        }
                    }

                    Thread.Sleep(750);          // see if our parent will be scheduled
                }

                Debug.writeLine("Ending PCGeneric", ErrorLevel.low, ErrorType.debug);

            }
            catch (Exception ex)
            {

            }

        }


    }
}
