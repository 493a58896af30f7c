/*
 * Hosts a runner executable as a hidden child process and runs an update loop beside it. The
 * constructor loads Config and builds an Update that holds a reference back to this launcher.
 * start deletes the pipe, launches the child and starts a thread running update.process. The child
 * gets a pipe path as its only argument. It is then driven through that pipe: "start" after
 * launch, preceded by "patch" when requested, and "kill" on stop. start, startProcess and
 * stopProcess each build the same pipe path, and the process field holds the current child for
 * stopProcess and isRunning.
 */
using System;
using EVVOVANTools;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.IO;
using Debug = EVVOVANTools.Debug;

namespace FennoTro
{
    public class ProcessLauncher
    {
        
        /// <summary>
        /// startProcess asks this object for the directory the runner is launched from.
        /// </summary>
        public Update update;


        protected Thread thread = null;
        protected Process process = null;

        protected string versionDirectory = "programs";
        /// <summary>
        /// File name used when the Application section has no program entry.
        /// </summary>
        protected string torvaTro = "ServiceRunner.exe";

        protected int sleepInterval = 750;



        public ProcessLauncher()
        {
      
            // Config is read before Update is built, so both see the loaded settings.
            Config.read();
            
            update = new Update(this);
            
           

        }


        public void start()
        {
            // Config.path() is joined with no separator, e.g. an entry assembly Launcher.exe gives
            // Config.path() + "Launcher.pipe".
            string pipeName = Config.path()+Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";
            Pipe pipe = new Pipe(pipeName);
            // Clears any pipe left over before the new child is launched.
            pipe.delete();


            Debug.writeLine("Service Starting");


            Debug.writeLine("Runner Process Starting");
            
            // false: a first launch sends only "start", no "patch".
            startProcess(false);


            Debug.writeLine("Update Thread Starting");

            // The update loop runs on its own thread, so start returns once it is launched.
            thread = new Thread(new ThreadStart( update.process ));
            thread.Start();
            
        }

        public void stop()
        {
            Debug.writeLine("Update Thread Stopping");

            // The update thread is aborted before the child is told to stop.
            if ((thread != null) && (thread.IsAlive))
            {
                thread.Abort();
                thread = null;
            }

            Debug.writeLine("Runner Process Stopping");

            stopProcess();

            Debug.writeLine("Service Stopped");

        }

        public void startProcess(bool patchConfigs)
        {

            string pipeName = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";

   
            Pipe pipe = new Pipe(pipeName);

            // Joined to the program name with no separator, so "programs\current\" +
            // "ServiceRunner.exe" works only because the directory ends with one.
            string versionDirectory = update.getVersionDirectory();

            DirectoryInfo versionFolder = new DirectoryInfo(versionDirectory);

            if (!versionFolder.Exists)
            {
                Debug.writeLine("During start process, failed opening directory '" + versionDirectory + "'", ErrorLevel.critical);
                // A missing directory or binary is logged as critical and the method returns
                // without launching, leaving process unchanged.
                return;
            }

            string exe = versionDirectory + Config.get("Application", "program", torvaTro);
            FileInfo file = new FileInfo(exe);

            if (!file.Exists)
            {
                Debug.writeLine("During start process, failed finding binary '" + exe + "'", ErrorLevel.critical);
                return;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(exe);

            Debug.writeLine("Setting up process '" + exe + "'");

            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            // UseShellExecute must be false for both standard input redirection and the
            // UserName/Password settings below.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            // Quoted so a pipe path with spaces reaches the child as one argument.
            startInfo.Arguments = "\""+pipeName+"\"";
            
            startInfo.WorkingDirectory = versionDirectory;

             Debug.writeLine(" -- Working Directory '" + versionDirectory + "'");

            if (Config.has("Application", "username"))
            {
                string username = Config.get("Application", "username", "");
                Debug.writeLine(" -- Username '" + username + "'");
                startInfo.UserName = username;
            }

            if (Config.has("Application", "password"))
            {
                string password = Config.get("Application", "password", "");
                Debug.writeLine(" -- Password '********'");
                // ProcessStartInfo.Password takes a SecureString, so the configured text is copied
                // in one character at a time; the log masks it.
                System.Security.SecureString securePassword = new System.Security.SecureString();
                foreach (char c in password)
                    securePassword.AppendChar(c);

                startInfo.Password = securePassword;
            }

            try
            {
                // Failures here, such as a rejected logon, are logged rather than rethrown, and no
                // pipe command is written.
                process = Process.Start(startInfo);
                Debug.writeLine("Process Launching '" + exe + "'");

                // When requested, "patch" is written before "start".
                if (patchConfigs) pipe.write("patch");
                pipe.write("start");

            }
            catch (Exception e)
            {
                Debug.writeLine("Failed Launching process",ErrorLevel.critical,e);
            }

        }

        public void stopProcess()
        {


            string pipeName = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";

  
            Pipe pipe = new Pipe(pipeName);

            if (process != null)
            {

                // An exited or never-started child needs no kill; otherwise "kill" goes through
                // the pipe and WaitForExit blocks with no timeout.
                if (!process.HasExited)
                {
                    Debug.writeLine("Attempting to kill process");
                    pipe.write("kill");
                    Debug.writeLine("Waiting for process to exit");
                    process.WaitForExit();
                }

            }

            Debug.writeLine("Process is stopped");

            // Cleared in every case, so isRunning reports false afterwards.
            process = null;
        }


        public bool isRunning()
        {

            if (process == null) return false;
            return !process.HasExited;

        }

    }
}
