using FennoTro;
using EVVOVANTools;

namespace TorvaTro {
	internal class Program {
		/// <summary>
		/// The main method of the program
		/// Only runs if this is the only copy of
		/// the program running on the machine
		/// </summary>
		/// <param name="args">The command line/Pipe parameters</param>
		static void Main(string[] args) {

			//Check if this is the only copy of the program
			Mutex mutex = new Mutex();
			if (!mutex.singleProgramOwnershipCheck()) {
				return;
			}
			// The finally below releases the mutex only after this check succeeded, so an instance
			// that lost the check exits without releasing a mutex it never held.
			try {
				Debug.writeLine("Running Starting", ErrorLevel.light);
				//If the args are 0 then just run this as a normal program so the developer can debug
				if (args.Length == 0) {
					// Zero arguments means no pipe name, so the runner runs standalone for
					// debugging.
					Debug.writeLine("No Communication file provided, In manual communication mode", ErrorLevel.heavy);
					Runner runner = new Runner();
					runner.run();
				} else {
					//Now check to see if there is only one parameter, this will be a named pipe name
					// With two or more arguments no runner is started, and the program logs
					// "Runner Ended" and exits without any processing.
					if (args.Length == 1) {
						Debug.writeLine("Communication Pipe provided '" + args[0] + "'", ErrorLevel.light);
						Runner runner = new Runner(args[0]);
						runner.run();
					}
				}
				Debug.writeLine("Runner Ended", ErrorLevel.light);
			} finally {
				//Release the singleton
				mutex.release();
			}
			

		}
	}
}
