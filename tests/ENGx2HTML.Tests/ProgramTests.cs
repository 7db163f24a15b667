/*
 * Checks the converter end to end by running the built ENGx2HTML.dll as a child process with
 * command-line switches and then inspecting the files it leaves behind and the text it prints. The
 * constructor sets up a scratch folder, and Dispose removes it. The run helper sets that folder as
 * the working directory, so relative /In and /Out paths resolve inside it. Each test then asserts
 * on the report HTML, on copied, renamed or moved data files, on console messages or on mail seen
 * by a local SMTP server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ENGx2HTML.Tests
{
    // Each test runs the built ENGx2HTML.dll as its own process in a fresh folder holding a copy of sample/.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens. Because xUnit builds a new instance
        /// for every test, each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "engx2html-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "sample")))
            {
                // Files are copied rather than linked, so tests that rewrite or move them leave
                // sample/ untouched.
                File.Copy(file, path(Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            // The delete is recursive because tests create subfolders such as out, none and
            // processed.
            Directory.Delete(folder, true);
        }

        private string path(string name)
        {
            return Path.Combine(folder, name);
        }

        private string read(string name)
        {
            return File.ReadAllText(path(name));
        }

        private string run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ENGx2HTML.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            // Relative /In and /Out arguments resolve against this folder, and so do any folders
            // the program creates.
            start.WorkingDirectory = folder;
            start.RedirectStandardOutput = true;

            using (Process process = Process.Start(start))
            {
                // The output is read to the end before WaitForExit, so a full stdout pipe cannot
                // block the child while the test waits. Only stdout is captured, and stderr is
                // not.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ConvertsEachMessageToATable()
        {
            run("/In:ABS0001.000", "/Out:report.html", "/RemoveCrNl:yes");

            // Splitting on "<table" leaves the text before the first table plus one piece per
            // table. Three pieces therefore means exactly two message tables.
            string[] tables = read("report.html").Split("<table");
            Assert.Equal(3, tables.Length);
            Assert.Contains("<td>DOC-4711</td><th>&nbsp;</th><td colspan=\"2\">11.12.26</td><th>&nbsp;</th><td>09:30</td>", tables[1]);
            Assert.Contains(">ACME<BR>Max<BR>max@acme.example</td><td width=\"50%\"  colspan=\"3\">Gamma<BR>Otto</td>", tables[1]);
            Assert.Contains(">Drawings for the bracket</td>", tables[1]);
            Assert.Contains(">001&nbsp;<a href=\"./ABS0001.001\">bracket.stp</a><BR><ul><li> (A1) Bracket &nbsp;&nbsp;&nbsp;&nbsp;&nbsp; [P] Part </li>"
                + "<li> (A2) Screw &nbsp;&nbsp;&nbsp;&nbsp;&nbsp; [N] Norm part </li></ul>&nbsp;&nbsp;Bracket 3D model</td>", tables[1]);

            Assert.Contains(">Gamma<BR>Otto</td><td width=\"50%\"  colspan=\"3\">ACME<BR>Max</td>", tables[2]);
            Assert.Contains(">-</td>", tables[2]);
            Assert.Contains(">002&nbsp;<a href=\"./ABS0001.002\">answer.pdf</a>", tables[2]);
            // The first message's attachment must not leak into the second table, so each table
            // lists only its own files.
            Assert.DoesNotContain("bracket.stp", tables[2]);
        }

        [Fact]
        public void CopiesDataFilesBesideAReportInAnotherFolder()
        {
            Directory.CreateDirectory(path("out"));
            run("/In:" + path("ABS0001.000"), "/Out:" + path("out/report.html"), "/RemoveCrNl:yes");

            Assert.Equal(read("ABS0001.001"), read("out/ABS0001.001"));
            Assert.Equal(read("ABS0001.002"), read("out/ABS0001.002"));
            Assert.Contains("<a href=\"./ABS0001.002\">answer.pdf</a>", read("out/report.html"));

            Directory.CreateDirectory(path("none"));
            // With /DontCopyFiles:yes and a relative /Out, the none folder must end up holding
            // only the report.
            run("/In:ABS0001.000", "/Out:none/report.html", "/RemoveCrNl:yes", "/DontCopyFiles:yes");

            Assert.Equal(new string[] { path("none/report.html") }, Directory.GetFiles(path("none")));
        }

        [Fact]
        public void RestoresFilenamesInTheAbstractsFolder()
        {
            run("/In:ABS0001.000", "/Out:report.html", "/RemoveCrNl:yes", "/RestoreFilenames:yes");

            Assert.Equal(read("ABS0001.001"), read("bracket.stp"));
            Assert.Equal(read("ABS0001.002"), read("answer.pdf"));
            Assert.Contains("<a href=\"./bracket.stp\">bracket.stp</a>", read("report.html"));

            Directory.CreateDirectory(path("out"));
            // An attachment name with a parent-directory part is restored inside the report folder
            // under its bare name. The link text keeps the name as written.
            File.WriteAllText(path("ABS0001.000"), read("ABS0001.000").Replace("answer.pdf", "../reply.pdf"));
            run("/In:ABS0001.000", "/Out:out/report.html", "/RemoveCrNl:yes", "/RestoreFilenames:yes");

            Assert.Equal(read("ABS0001.002"), read("out/reply.pdf"));
            // folder is the parent of out, so this shows that the "../" part was not followed.
            Assert.False(File.Exists(path("reply.pdf")));
            Assert.Contains("<a href=\"./reply.pdf\">../reply.pdf</a>", read("out/report.html"));
        }

        [Fact]
        public void NamesFilesWithoutLinks()
        {
            run("/In:ABS0001.000", "/Out:report.html", "/RemoveCrNl:yes", "/CreateLinks:no");

            string report = read("report.html");
            Assert.Contains(">001&nbsp;bracket.stp<", report);
            Assert.DoesNotContain("<a ", report);
        }

        [Fact]
        public void MovesSourceFilesToProcessed()
        {
            Directory.CreateDirectory(path("out"));
            run("/In:ABS0001.000", "/Out:out/report.html", "/RemoveCrNl:yes", "/MoveSourceFiles:yes");

            Assert.True(File.Exists(path("out/ABS0001.002")));
            string[] entries = Directory.GetFileSystemEntries(folder);
            Array.Sort(entries);
            // After moving, the working folder holds only the out and processed folders. The input
            // and both data files have left it.
            Assert.Equal(new string[] { path("out"), path("processed") }, entries);
            Assert.Equal(3, Directory.GetFiles(path("processed"), "ABS0001.00?").Length);
        }

        [Fact]
        public void ReplacesDateInOutputAndCreatesTheFolder()
        {
            run("/In:ABS0001.000", "/Out:run_##DATE##/report.html", "/RemoveCrNl:yes");

            string[] runs = Directory.GetDirectories(folder);
            Assert.Single(runs);
            // ##DATE## expands to eight digits, six digits and one more digit, joined by
            // underscores. The program creates the resulting folder itself.
            Assert.Matches(@"^run_\d{8}_\d{6}_\d$", Path.GetFileName(runs[0]));
            Assert.True(File.Exists(Path.Combine(runs[0], "report.html")));
        }

        [Fact]
        public void CleansInputBeforeParsing()
        {
            // Without /RemoveCrNl this sample fails to parse, and no report is written.
            Assert.Contains("Start and end segment not found", run("/In:ABS0001.000", "/Out:report.html"));
            Assert.False(File.Exists(path("report.html")));

            // Inserting "?'" (the EDIFACT release sign before an apostrophe) into the text shows
            // that /RemoveQmA drops that pair. "Bracket?'s 3D" turns into "Brackets 3D".
            File.WriteAllText(path("ABS0001.000"), read("ABS0001.000").Replace("Bracket 3D", "Bracket?'s 3D"));
            run("/In:ABS0001.000", "/Out:report.html", "/RemoveCrNl:yes", "/RemoveQmA:yes");

            Assert.Contains("Brackets 3D model", read("report.html"));
        }

        [Fact]
        public void MailsANoticeOnceTheReportIsWritten()
        {
            string mail = "/Mail:localhost~user~secret~from@acme.example~to@gamma.example~\"Abstract ABS0001\"~\"Converted ##DATE##\"";
            // With no SMTP server listening, sending fails and the program prints the exception.
            // The report still exists, so mailing happens after the report is written.
            Assert.Contains("Exception  sending email: ", run("/In:ABS0001.000", "/Out:report.html", "/RemoveCrNl:yes", mail));
            Assert.True(File.Exists(path("report.html")));

            // aiosmtpd runs with no auth on port 25 and prints each received message to stdout.
            // The -u flag keeps that output unbuffered, so it is already in the pipe when the
            // server is killed.
            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:25");
            start.RedirectStandardOutput = true;
            string received;
            using (Process server = Process.Start(start))
            {
                // The loop polls up to 100 times, 100 ms apart, until the server accepts a
                // connection. If it never does, the run goes ahead anyway and the asserts fail.
                for (int tries = 0; tries < 100; tries++)
                {
                    try
                    {
                        new TcpClient("127.0.0.1", 25).Dispose();
                        break;
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(100);
                    }
                }
                run("/In:ABS0001.000", "/Out:report.html", "/RemoveCrNl:yes", mail);
                server.Kill();
                // Stdout is read only after Kill, when the stream ends, so ReadToEnd returns
                // instead of blocking.
                received = server.StandardOutput.ReadToEnd();
            }

            Assert.Contains("From: from@acme.example", received);
            Assert.Contains("To: to@gamma.example", received);
            Assert.Contains("Subject: Abstract ABS0001", received);
            // The ##DATE## placeholder inside the mail text is expanded in the same pattern as in
            // the output path.
            Assert.Matches(@"Converted \d{8}_\d{6}_\d\b", received);
        }

        [Fact]
        public void ShowsInfoAndHelpWithoutConverting()
        {
            // /I and /H only print text. Even with otherwise valid conversion switches, they write
            // no report.
            Assert.Contains("ENGx2HTML v 1.09", run("/I", "/In:ABS0001.000", "/Out:report.html", "/RemoveCrNl:yes"));
            Assert.Contains("/RemoveQmA:{yes | no}", run("/H", "/In:ABS0001.000", "/Out:report.html", "/RemoveCrNl:yes"));
            Assert.False(File.Exists(path("report.html")));
        }

        [Fact]
        public void TellsWrongInputAndWritesNoReport()
        {
            // Each file breaks parsing at a different stage. one.000 holds only a UNB segment,
            // nounb.000 lacks the UNB and UNZ envelope, and nomid.000 has SDE where MID is
            // expected.
            File.WriteAllText(path("one.000"), "UNB+X'");
            File.WriteAllText(path("nounb.000"), "UNH+1'UNT+1'");
            File.WriteAllText(path("nomid.000"), "UNB+X'UNH+1'SDE+A'UNZ+1'");

            Assert.Contains("Missing definition of output file", run("/In:ABS0001.000"));
            Assert.Contains("Missing input file !", run("/Out:report.html"));
            // The not-found message names the input by a path ending in the separator and the file
            // name, not by the bare argument.
            Assert.Contains(Path.DirectorySeparatorChar + "none.000 not found", run("/In:none.000", "/Out:report.html"));
            Assert.Contains("No valid data in file found.", run("/In:one.000", "/Out:report.html"));
            Assert.Contains("Start and end segment not found", run("/In:nounb.000", "/Out:report.html"));
            Assert.Contains("Unexpected segment. Expected was MID found was SDE", run("/In:nomid.000", "/Out:report.html"));
            Assert.False(File.Exists(path("report.html")));
        }
    }
}
