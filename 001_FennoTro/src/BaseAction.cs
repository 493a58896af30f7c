/*
 * Wraps one external program that the runner launches on demand. The constructor resolves the
 * program path beside the entry assembly. launchProcess starts the program hidden, with redirected
 * input and any configured credentials. stop waits for it and kills it if it overruns. Subclasses
 * decide when to launch by overriding trigger, which the base leaves empty. Before launching they
 * may set communicationFilename so that its quoted name becomes the first argument. The finalizer
 * calls stop, so collecting an action with a live process also waits for that process.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

using EVVOVANTools;


namespace FennoTro
{
    public class BaseAction
    {

        /// <summary>
        /// Holds the last started process; launchProcess replaces it only after it has exited, so
        /// each action runs at most one instance at a time.
        /// </summary>
        protected Process process = null;
        protected string executable = "";
        protected string arguments = "";

        /// <summary>
        /// When non-null it is quoted and placed ahead of the configured arguments; null means no
        /// leading argument.
        /// </summary>
        protected string communicationFilename = null;

        public BaseAction(string executable, string arguments)
        {
            // The path is built from the entry assembly's directory, not the current directory;
            // e.g. "tool.exe" with the app in C:\app gives C:\app\tool.exe.
            this.executable =  Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + executable;
            this.arguments = arguments;
        }
        ~BaseAction(){
            this.stop();
        }

        

        public virtual void stop()
        {

            if (this.process != null && this.process.HasExited == false)
            {
                
                EVVOVANTools.Debug.writeLine("Waiting for action process to end '" + this.executable + "'", EVVOVANTools.ErrorLevel.normal);
                // LETS WAIT SOME MINUTES
                this.process.WaitForExit(10 * 60 * 1000);
                
                if (this.process.HasExited == false)
                {
                    EVVOVANTools.Debug.writeLine("Process '" + this.executable + "' was required to be forced stopped.", EVVOVANTools.ErrorLevel.emergency);
                    this.process.Kill();
                }

                EVVOVANTools.Debug.writeLine("Action process has ended", EVVOVANTools.ErrorLevel.normal);
            }
        }

        protected virtual void launchProcess()
        {
            // A process that is still running is left alone, so repeated triggers never start a
            // second copy.
            if (this.process != null && this.process.HasExited == false)
            {
                return;
            }

            // An exited process is disposed before a new one takes its place in the field.
            if (this.process != null) this.process.Dispose();
            this.process = null;

            ProcessStartInfo pStartInfo = new ProcessStartInfo(this.executable);

            EVVOVANTools.Debug.writeLine("Launching process '" + this.executable + "'", EVVOVANTools.ErrorLevel.normal);

            pStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pStartInfo.CreateNoWindow = true;
            // UseShellExecute must be false for input redirection and for UserName and Password to
            // be honoured.
            pStartInfo.UseShellExecute = false;
            pStartInfo.RedirectStandardInput = true;

            if (this.communicationFilename != null)
            {
                // With both parts set, Arguments becomes the quoted file name, a space, then the
                // arguments; with only arguments it begins with a space.
                pStartInfo.Arguments = "\"" + this.communicationFilename + "\"";
            }

            if (this.arguments != "")
            {
                EVVOVANTools.Debug.writeLine("Adding Arguments: " + this.arguments, EVVOVANTools.ErrorLevel.verbose);
                pStartInfo.Arguments += " " + this.arguments;
            }

            // The working directory comes from the executing assembly, while the constructor uses
            // the entry assembly; the two differ only when this code is loaded as a library.
            String directory = Assembly.GetExecutingAssembly().Location;
            String workingDirectory = Path.GetDirectoryName(directory);

            pStartInfo.WorkingDirectory = workingDirectory;

            EVVOVANTools.Debug.writeLine(" -- Working Directory '" + workingDirectory + "'", EVVOVANTools.ErrorLevel.normal);

            if (EVVOVANTools.Config.has("Application", "username"))
            {
                String username = EVVOVANTools.Config.get("Application", "username", "");
                EVVOVANTools.Debug.writeLine(" -- Username '" + username + "'", EVVOVANTools.ErrorLevel.normal);
                pStartInfo.UserName = username;
            }
            if (EVVOVANTools.Config.has("Application", "password"))
            {
                String _password = EVVOVANTools.Config.get("Application", "password", "");
                EVVOVANTools.Debug.writeLine(" -- Password '********'", EVVOVANTools.ErrorLevel.normal);
                System.Security.SecureString password = new System.Security.SecureString();
                // The configured password is copied character by character, because
                // ProcessStartInfo.Password accepts only a SecureString.
                foreach (char c in _password)
                {
                    password.AppendChar(c);
                }
                pStartInfo.Password = password;
            }

            try
            {
                this.process = Process.Start(pStartInfo);
            }
            catch(Exception ex)
            {
                // A failed start is only logged; process stays null, so the next trigger attempts
                // the launch again.
                EVVOVANTools.Debug.writeLine("Failed Launching process", EVVOVANTools.ErrorLevel.emergency, ex);
            }
        }

        /// <summary>
        /// The base action never launches anything; each subclass supplies its own condition for
        /// calling launchProcess.
        /// </summary>
        public virtual void trigger()
        {
        }

    }
}
