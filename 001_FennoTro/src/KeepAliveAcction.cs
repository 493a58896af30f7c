/*
 * Keeps a program running by checking every 10 seconds and relaunching it if it has exited,
 * passing it a pipe name so it can be told to stop. stop sends "kill" through that pipe and waits
 * with no time limit, in place of the base's timed wait and kill.
 */
using System;

using EVVOVANTools;

namespace FennoTro
{
    public class KeepAliveAcction : EveryNSecondsAction
    {
        protected Pipe pipe;

        public KeepAliveAcction(String executable, String arguments)
            : base(executable, arguments, 10)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(executable);

            // Example: an executable of tools\worker.exe gives the pipe name worker.exe.pipe,
            // which launchProcess passes quoted as the first argument.
            this.communicationFilename = fileInfo.Name + ".pipe";

            // For this one we HAVE to have a pipe
            this.pipe = new Pipe(this.communicationFilename);
        }

        public override void stop()
        {
            if (this.process != null && this.process.HasExited == false)
            {
                pipe.write("kill");

                EVVOVANTools.Debug.writeLine("Waiting for action process to end '" + this.executable + "'", EVVOVANTools.ErrorLevel.normal);
                // No timeout here, so stop returns only once the program has exited.
                this.process.WaitForExit();

                EVVOVANTools.Debug.writeLine("Action process has ended", EVVOVANTools.ErrorLevel.normal);
            }
        }

    }
}
