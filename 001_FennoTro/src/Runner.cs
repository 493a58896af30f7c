/*
 * Runs the scheduler loop: it first waits for a start command, then on every pass reads commands,
 * rereads the config and triggers each configured action. Commands arrive as single console keys
 * or as lines from a named pipe, depending on the constructor used. Both map to start, patch and
 * kill. Actions are rebuilt from the Application section's program keys whenever the config
 * reports a change. stop asks every action to stop before the loop ends.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Security;

using EVVOVANTools;

namespace FennoTro
{
    public class Runner
    {
        /// <summary>
        /// Default pause in milliseconds, overridden by Application/sleepInterval.
        /// </summary>
        public static int sleepInterval = 750; // 750 Milliseconds


        protected String communicationFilename;

        protected List<BaseAction> actions;

        /// <summary>
        /// Chooses pipe or console input in processCommunication; only the constructors set it.
        /// </summary>
        protected bool usePipe;

        /// <summary>
        /// Cleared by stop; both loops in run end once it is false.
        /// </summary>
        protected bool isActive = true;

        /// <summary>
        /// Set by a start command; run leaves its waiting loop once it is true.
        /// </summary>
        protected bool started = false;

        public Runner()
        {
            this.usePipe = false;

            this.actions = new List<BaseAction>();
        }

        public Runner(String communicationFilename)
        {
            this.communicationFilename = communicationFilename;

            this.usePipe = true;

            this.actions = new List<BaseAction>();
        }



        public void start()
        {
            this.started = true;
        }

        public void stop()
        {
            EVVOVANTools.Debug.writeLine("Stopping Runner.", EVVOVANTools.ErrorLevel.normal);

            foreach (BaseAction action in this.actions)
            {
                action.stop();
            }

            // The list is replaced with an empty one, so the actions just stopped are not
            // triggered again.
            this.actions = new List<BaseAction>();
            this.isActive = false;

        }



        /// <summary>
        /// Runs ConfigPatcher.exe from this assembly's directory and blocks until it exits; any
        /// failure, such as a missing file, is only logged.
        /// </summary>
        protected void patchConfig()
        {
            try
            {
                ProcessStartInfo pStartInfo = new ProcessStartInfo();

                String workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                pStartInfo.FileName = workingDirectory + Path.DirectorySeparatorChar + "ConfigPatcher.exe";

                pStartInfo.WorkingDirectory = workingDirectory;

                pStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pStartInfo.CreateNoWindow = true;
                pStartInfo.UseShellExecute = false;
                pStartInfo.RedirectStandardInput = true;

                using (Process process = Process.Start(pStartInfo))
                {
                    process.WaitForExit();
                }
            }
            catch(Exception e)
            {
                EVVOVANTools.Debug.writeLine("Patching config failed", EVVOVANTools.ErrorLevel.emergency, e);
            }
        }


        protected String processPipe()
        {
            // A new Pipe object is created on every pass that reads a command.
            Pipe pipe = new Pipe(this.communicationFilename);

            String line = pipe.read();

            EVVOVANTools.Debug.writeLine("Pipe Message received '" + line + "'", EVVOVANTools.ErrorLevel.normal);

            return line;
        }

        protected String processConsole()
        {
            // Console input never blocks: with no key waiting it returns "x" and an unknown key
            // returns "y", and both fall to the default sleep.
            if (Console.KeyAvailable)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);

                switch (key.KeyChar)
                {
                    case 's'://start
                        return "start";

                    case 'p'://config patcher
                        return "patch";
                    case 'k':
                        return "kill";

                    default:
                        return "y";
                }
            }

            return "x";
        }

        protected void processCommunication()
        {
            // Read on every call, so a changed sleepInterval takes effect on the next pass.
            int sleepInterval = EVVOVANTools.Config.get("Application", "sleepInterval", Runner.sleepInterval);

            String communication = "";

            if (this.usePipe == true)
            {
                communication = this.processPipe();
            }
            else
            {
                communication = this.processConsole();
            }

            switch (communication)
            {
                case "start":
                    start();
                    break;
                case "patch":
                    EVVOVANTools.Debug.writeLine("Patching Config file", EVVOVANTools.ErrorLevel.normal);
                    patchConfig();
                    break;
                case "kill":
                    EVVOVANTools.Debug.writeLine("Received Kill command.", EVVOVANTools.ErrorLevel.minor);
                    stop();
                    break;
                default:
                    // Only a pass with no command sleeps, so the action pass follows a command at
                    // once.
                    System.Threading.Thread.Sleep(sleepInterval);
                    break;
            }
            
        }

        protected bool setupActions()
        {
            this.actions = new List<BaseAction>();

            // Each entry maps a program key to the name of the config section that holds its exec,
            // args and schedule.
            Dictionary<String, String> actions = EVVOVANTools.Config.getDomainKeysStartingWith("Application", "program");
            EVVOVANTools.Debug.writeLine("Found " + actions.Count + " Actions to Process.", EVVOVANTools.ErrorLevel.verbose);
            foreach (String key in actions.Keys)
            {
                String section = actions[key];

                // Sections without exec are skipped without a log line.
                if(EVVOVANTools.Config.has(section, "exec") == false)
                {
                    continue;
                }

                String exec = EVVOVANTools.Config.get(section, "exec", "");
                EVVOVANTools.Debug.writeLine("Program: " + key + " exec: " + exec, EVVOVANTools.ErrorLevel.verbose);
                String args = EVVOVANTools.Config.get(section, "args", "");

                // The first schedule found wins, checked in the order everyNSeconds, cron,
                // keepRunning; a section with none of them adds no action.
                if (EVVOVANTools.Config.has(section, "everyNSeconds") == true)
                {
                    int everyNSeconds = EVVOVANTools.Config.get(section, "everyNSeconds", 1);
                    EVVOVANTools.Debug.writeLine("EveryNSeconds: " + everyNSeconds, EVVOVANTools.ErrorLevel.verbose);

                    this.actions.Add(new EveryNSecondsAction(exec, args, everyNSeconds));
                    continue;
                }

                if (EVVOVANTools.Config.has(section, "cron") == true)
                {
                    String cron = EVVOVANTools.Config.get(section, "cron", "* * * * *");
                    EVVOVANTools.Debug.writeLine("Cron: " + cron, EVVOVANTools.ErrorLevel.verbose);

                    try
                    {
                        this.actions.Add(new CronAction(exec, args, cron));
                    }
                    catch (Exception e)
                    {
                        // A bad cron line drops only this program; the other programs still load.
                        EVVOVANTools.Debug.writeLine("Program: " + key + " has a bad cron line and will not run: " + e.Message, EVVOVANTools.ErrorLevel.Error);
                    }

                    continue;
                }

                if (EVVOVANTools.Config.has(section, "keepRunning") == true)
                {

                    EVVOVANTools.Debug.writeLine("Keep Running", EVVOVANTools.ErrorLevel.verbose);

                    this.actions.Add(new KeepAliveAcction(exec, args));

                    continue;
                }


            }

            return true;
        }

        public void processActions()
        {
            // READ EVERY TIME ENSURES latest config
            bool change = EVVOVANTools.Config.read();
            // Rebuilding creates new action objects, so every-N-seconds deadlines restart from the
            // moment of the change.
            if (change)
            {
                // IF THE CONFIG HAS CHANGED RESET THE ACTIONS
                this.setupActions();
            }

            foreach (BaseAction action in this.actions)
            {
                

                action.trigger();
            }

            EVVOVANTools.Debug.writeLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss"), EVVOVANTools.ErrorLevel.verbose);
        }


        public void run()
        {
            int sleepInterval = EVVOVANTools.Config.get("Application", "sleepInterval", Runner.sleepInterval);

            EVVOVANTools.Debug.writeLine("Starting Runner.", EVVOVANTools.ErrorLevel.normal);
            // Before start, each pass handles one command and sleeps; a kill here returns without
            // any action being processed.
            do
            {
                this.processCommunication();
                
                if (!this.isActive)
                {
                    return;
                }

                // When no command arrived this is the second sleep of the pass, after the one
                // inside processCommunication.
                System.Threading.Thread.Sleep(sleepInterval);

            } while (this.started == false);

            EVVOVANTools.Debug.writeLine("Starting Processing.", EVVOVANTools.ErrorLevel.normal);
            do
            {

                // After start, the only pause per pass is the default sleep inside
                // processCommunication.
                this.processCommunication();
                // Runs even in the pass that received kill, because the loop condition is tested
                // only afterwards.
                this.processActions();
            } while (this.isActive == true);

            EVVOVANTools.Debug.writeLine("Runner Stopped.", EVVOVANTools.ErrorLevel.normal);
        }
    }
}
