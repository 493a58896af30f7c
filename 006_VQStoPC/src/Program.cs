/*
 * Entry point that runs one processing pass only when the single-instance ownership check
 * succeeds; the mutex is released in finally even if processing throws.
 */
using EVVOVANTools;
namespace VQStoPC
{
    class Program
    {
        static void Main(string[] args)
        {
            EVVOVANTools.Mutex m = new EVVOVANTools.Mutex();
            if (m.singleProgramOwnershipCheck() == false)
            {
                return;
            }

            try
            {
                VQStoPCClass vqstopc = new VQStoPCClass();
                vqstopc.process();
            }
            finally
            {
                m.release();
            }
        }
    }
}
