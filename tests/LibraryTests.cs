/*
 * Tests the shared tool library: Config's change detection and typed lookups, Cron's minute
 * matching, the file-backed Pipe queue (including across processes), the single-owner Mutex and
 * MD5 hashing. All of them use files under Env.dir, so they rely on tests not running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EVVOVANTools;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ConfigReportsChangesAndReadsTypedAndPrefixedKeys()
        {
            Env.config("[Application]\nprogram1=A\nprogram2=B\nother=C\nnumber=5\nflag=true\n");
            // Env.config has already read this ini, so reading again with nothing changed reports
            // false.
            Assert.False(Config.read());
            Assert.Equal(5, Config.get("Application", "number", 1));
            // The key other holds C, which is not a number, so the test expects the default 7.
            Assert.Equal(7, Config.get("Application", "other", 7));
            Assert.True(Config.get("Application", "flag", false));
            Assert.Equal("fallback", Config.get("Missing", "key", "fallback"));
            // Only keys starting with program come back, in file order; other is left out.
            Assert.Equal(new[] { "program1", "program2" }, Config.getDomainKeysStartingWith("Application", "program").Keys);

            // Appending a key changes the file, so the next read reports true and the new key is
            // found.
            File.AppendAllText(Env.dir + "xunit.console.ini", "program3=C\n");
            Assert.True(Config.read());
            Assert.Equal("C", Config.getDomainKeysStartingWith("Application", "program")["program3"]);
        }

        [Fact]
        public void CronTriggersOnceInEachMatchingMinute()
        {
            DateTime now = DateTime.Now;
            // After second 55 the test waits six seconds into the next minute. This keeps the
            // expression built from now and the checks below in the same minute.
            if (now.Second > 55) System.Threading.Thread.Sleep(6000);
            now = DateTime.Now;
            // The fields are minute, hour, day of month, month and day of week. The hour range
            // covers only this hour, and the weekday list names today and tomorrow, with % 7
            // wrapping 6 to 0.
            Cron cron = Cron.parse("*/1 " + now.Hour + "-" + now.Hour + " * " + now.Month + " " + (int)now.DayOfWeek + "," + ((int)now.DayOfWeek + 1) % 7);
            // The first check in a matching minute triggers, and a second check in that same
            // minute does not.
            Assert.True(cron.isTriggered());
            Assert.False(cron.isTriggered());
            // A minute 30 away never matches now; for example, at minute 40 this expression gives
            // 10.
            Assert.False(Cron.parse(((now.Minute + 30) % 60) + " * * * *").isTriggered());
            // Both three fields and a step of zero are rejected with FormatException.
            Assert.Throws<FormatException>(() => Cron.parse("* * *"));
            Assert.Throws<FormatException>(() => Cron.parse("*/0 * * * *"));
        }

        [Fact]
        public void PipeHandsLinesOutInOrderAndOnce()
        {
            Pipe pipe = new Pipe(Env.dir + "order.pipe");
            // Clears any pipe file left by an earlier run, so an empty pipe then reads as an empty
            // string.
            pipe.delete();
            Assert.Equal("", pipe.read());
            pipe.write("patch");
            pipe.write("start");
            // A second Pipe on the same path reads the next line, so the queue lives in the file
            // rather than in the object.
            Assert.Equal("patch", new Pipe(Env.dir + "order.pipe").read());
            Assert.Equal("start", pipe.read());
            Assert.Equal("", pipe.read());
            pipe.delete();
            Assert.False(File.Exists(Env.dir + "order.pipe"));
        }

        [Fact]
        public void PipeKeepsEveryLineThatAnotherProcessWritesWhileItIsRead()
        {
            Pipe pipe = new Pipe(Env.dir + "process.pipe");
            pipe.delete();
            // Mono's csharp tool runs the writer as a separate process against the built library,
            // writing 0 to 999, one line each.
            ProcessStartInfo info = new ProcessStartInfo("csharp", "-r:" + Env.dir + "EVVOVANTools.dll -e 'var pipe = new EVVOVANTools.Pipe(\"" + Env.dir
                + "process.pipe\"); for (int i = 0; i < 1000; i++) pipe.write(i.ToString());'") { UseShellExecute = false };
            Process writer = Process.Start(info);
            List<string> lines = new List<string>();
            while (true)
            {
                // Exit is checked before reading, so the loop ends only on an empty read taken
                // after the writer had already exited. As a result, no line written before the
                // exit is missed.
                bool exited = writer.HasExited;
                string line = pipe.read();
                if (line != "") lines.Add(line);
                else if (exited) break;
            }
            // Expects all 1000 lines, in order and none twice, even though reads overlap writes.
            Assert.Equal(Enumerable.Range(0, 1000).Select(i => i.ToString()), lines);
        }

        [Fact]
        public void MutexRefusesASecondOwnerUntilReleased()
        {
            Mutex first = new Mutex(), second = new Mutex();
            // The second instance is refused while the first holds ownership, and it takes
            // ownership once the first releases.
            Assert.True(first.singleProgramOwnershipCheck());
            Assert.False(second.singleProgramOwnershipCheck());
            first.release();
            Assert.True(second.singleProgramOwnershipCheck());
            second.release();
        }

        [Fact]
        public void MD5IsLowercaseHex()
        {
            // The digest must be lowercase hex, and hashing a file that holds the same text must
            // give the same digest.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.getMD5Hash("abc"));
            File.WriteAllText(Env.dir + "abc.txt", "abc");
            Assert.Equal(MD5.getMD5Hash("abc"), MD5.getMD5HashOfFile(Env.dir + "abc.txt"));
        }
    }
}
