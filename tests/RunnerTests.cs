/*
 * Tests the service runner, its pipe commands, the process launcher and the updater, using
 * ConfigPatcher.exe as the launched program and reading what it writes to ConfigPatcher.log. Each
 * test writes ini settings and then polls, sleeps or joins until the log or state shows the
 * effect. CountingRunner and CheckedUpdate expose protected members: the number of set-up actions
 * and the single-file download check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EVVOVANTools;
using FennoTro;
using Xunit;

namespace Tests
{
    public class RunnerTests
    {
        class CountingRunner : Runner
        {
            public CountingRunner(string pipe) : base(pipe) { }
            /// <summary>
            /// Exposes the action count so tests can see how many programs the runner set up from
            /// its ini.
            /// </summary>
            public int count { get { return actions.Count; } }
        }

        class CheckedUpdate : Update
        {
            public CheckedUpdate() : base(null) { }
            /// <summary>
            /// Exposes downloadFile so single files can be checked without a full update cycle.
            /// </summary>
            public bool download(double version, string file, string md5) { return downloadFile(version, file, md5); }
        }

        static string patcherLog()
        {
            string log = Env.dir + "ConfigPatcher.log";
            // A missing log reads as empty, so polling can start before the first write.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        [Fact]
        public void RunnerSetsUpEachKindOfActionFromItsIniAndPicksUpEdits()
        {
            // The log is deleted first so only this test's runs are matched.
            File.Delete(Env.dir + "ConfigPatcher.log");
            Env.config("");
            // Bad has a cron of three fields and no args; the count of 2 below shows that only
            // Every and Cron were set up.
            File.WriteAllText(Env.dir + "xunit.console.ini", "[Application]\nprogram1=Bad\nprogram2=Every\nprogram3=Cron\n[Bad]\nexec=ConfigPatcher.exe\ncron=* * *\n"
                + "[Every]\nexec=ConfigPatcher.exe\nargs=every\neveryNSeconds=1\n[Cron]\nexec=ConfigPatcher.exe\nargs=cron\ncron=* * * * *\n");
            CountingRunner runner = new CountingRunner(Env.dir + "actions.pipe");
            runUntil(runner, "ran every");
            Assert.Equal(2, runner.count);

            // Rewriting the ini while the same runner keeps processing shows that it picks up
            // edits: only Keep remains, giving a count of 1.
            File.WriteAllText(Env.dir + "xunit.console.ini", "[Application]\nprogram1=Keep\n[Keep]\nexec=ConfigPatcher.exe\nargs=keep\nkeepRunning=1\n");
            runUntil(runner, "ran ConfigPatcher.exe.pipe keep");
            Assert.Equal(1, runner.count);
            runner.stop();
            // The five-field cron action has run by the time the runner stops.
            Assert.Contains("ran cron", patcherLog());
        }

        static void runUntil(Runner runner, string logged)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Calls processActions every 100 ms for up to 15 seconds; if it times out, the
            // assertion after the loop fails and shows the log.
            while (watch.Elapsed.TotalSeconds < 15 && !patcherLog().Contains(logged))
            {
                runner.processActions();
                Thread.Sleep(100);
            }
            Assert.Contains(logged, patcherLog());
        }

        [Fact]
        public void PipeCommandedRunnerPatchesAndEndsOnKill()
        {
            File.Delete(Env.dir + "ConfigPatcher.log");
            // sleepInterval 50 keeps the runner's loop quick.
            Env.config("[Application]\nsleepInterval=50\n");
            Pipe pipe = new Pipe(Env.dir + "runner.pipe");
            // Removes any pipe left by an earlier run, so the runner starts with no old commands.
            pipe.delete();
            Thread thread = new Thread(new Runner(Env.dir + "runner.pipe").run);
            thread.Start();
            // patch runs ConfigPatcher, and kill ends run(), which Join waits up to 20 seconds
            // for.
            pipe.write("patch");
            pipe.write("kill");
            Assert.True(thread.Join(20000));
            Assert.Contains("ConfigPatcher ran", patcherLog());
        }

        [Fact]
        public void ProcessLauncherStartsAndStopsTheRunnerOfTheCurrentVersion()
        {
            string programs = Env.folder("programs0");
            // programs0 pairs with the 0 written to program.ver below, as installed1 pairs with
            // version 1 in the update test.
            foreach (string file in new[] { "ServiceRunner.exe", "FennoTro.dll", "EVVOVANTools.dll", "EVVOVANDatabase.dll", "Newtonsoft.Json.dll" })
                File.Copy(Env.dir + file, programs + file);
            File.WriteAllText(programs + "ServiceRunner.ini", "[Application]\nsleepInterval=100\n");
            File.WriteAllText(Env.dir + "program.ver", "0");
            Env.config("[Update]\nsleepInterval=100\n");

            ProcessLauncher launcher = new ProcessLauncher();
            launcher.start();
            Thread.Sleep(3000);
            Assert.True(launcher.isRunning());
            launcher.stop();
            Assert.False(launcher.isRunning());
            // Stopping also removes the runner's lock file.
            Assert.False(File.Exists(programs + "ServiceRunner.lock"));
        }

        [Fact]
        public void UpdateDownloadsTheLatestVersionAndSwitchesToIt()
        {
            Env.folder("versions");
            string version = Env.folder("versions/1");
            File.WriteAllText(version + "ServiceRunner.ini", "[Application]\n");
            File.WriteAllText(version + "data.txt", "data");
            Env.folder("installed1");
            File.WriteAllText(Env.dir + "program.ver", "0");
            // The first cycle can't reach the update server; a later one can, and installs into versionDirectory.
            Env.config("[Application]\nupdateUrl=http://127.0.0.1:1/\n[Update]\nsleepInterval=100\n");
            Update update = new Update(null);
            Thread thread = new Thread(update.process);
            thread.Start();
            Thread.Sleep(500);
            // The config is switched while process() is running; versionDirectory installed plus
            // version 1 gives the installed1 folder checked below.
            Env.config("[Application]\nupdateUrl=http://127.0.0.1:" + Env.updatePort + "/\nversionDirectory=installed\n[Update]\nsleepInterval=100\n");
            // Waits up to 10 seconds for a cycle to complete.
            for (int wait = 0; wait < 100 && !update.hasRunOnce(); wait++) Thread.Sleep(100);
            update.stop();
            Assert.True(thread.Join(5000));

            Assert.Equal(1.0, update.getVersion());
            Assert.Equal("data", File.ReadAllText(Env.dir + "installed1/data.txt"));
            Assert.True(update.hasRunOnce());
        }

        [Fact]
        public void UpdateRefusesABadMD5AndFilesOutsideTheVersionFolder()
        {
            string version = Env.folder("versions/2");
            File.WriteAllText(version + "good.txt", "good");
            File.WriteAllText(Env.dir + "versions/outside.txt", "outside");
            Env.folder("programs2");
            Env.config("[Application]\nupdateUrl=http://127.0.0.1:" + Env.updatePort + "/\n");

            CheckedUpdate update = new CheckedUpdate();
            // A hash that doesn't match the content is refused, and no file reaches programs2.
            Assert.False(update.download(2, "good.txt", "00000000000000000000000000000000"));
            Assert.False(File.Exists(Env.dir + "programs2/good.txt"));
            // A path climbing out of versions/2 is refused even with a matching hash.
            Assert.False(update.download(2, "../outside.txt", MD5.getMD5Hash("outside")));
            Assert.True(update.download(2, "good.txt", MD5.getMD5Hash("good")));
            // Removes versions/2 so that it doesn't stay beside versions/1, which the update test
            // expects to be the latest.
            Directory.Delete(version, true);
        }
    }
}
