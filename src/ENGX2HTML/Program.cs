/*
 * Converts an abstract file into one HTML page and can also copy or move the numbered attachment
 * files and send a notification email. The file holds segments ended by apostrophes, with '+'
 * separating data elements and ':' separating components. Main first parses the command-line
 * switches into static fields. It then reads the abstract, checks that it opens with UNB and
 * closes with UNZ, and walks each UNH message in a fixed segment order, filling one LayoutData
 * table per message. Only if no mandatory segment was missing does it write the page, copy or move
 * the files collected in the static files list, and send the email.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

namespace ENGx2HTML
{
    class Program
    {
        /// <summary>
        /// Printed by /I. Like /H, it stops the run after all arguments are parsed.
        /// </summary>
        private static string productInfo = @"
ENGx2HTML v 1.09 (c) 2011 by A. Sample
(asample [at] mail.example)

Released under GPL v2 or later
Try /h for more help. ";

        /// <summary>
        /// Printed by /H. Main matches these switch names case-insensitively as prefixes. /Mail
        /// must split into exactly seven '~'-separated fields.
        /// </summary>
        private static string productHelp = @"

ENGx2HTML options:
/In:’full name with path to abstract’
/Out:’full path to html output file’ or ‘name of html output file’ (will be created in abstract location)
/RestoreFilenames:{yes | no}
/CreateLinks:{yes | no}
/DontCopyFiles:{yes | no}
/MoveSourceFiles:{yes | no}
/Mail:Server~User~Password~Sender address~ receiver address~""Subject""~""Body""
/RemoveCrNl:{yes | no}
/RemoveQmA:{yes | no} (removes ?' before processing the abstract, default is no)
/I Info
/H Help";

        /// <summary>
        /// Abstract path from /In. A bare file name gets the current directory prepended; the flag
        /// below records that /In was given.
        /// </summary>
        private static string filenameIn;
        private static bool filenameInPresent = false;

        /// <summary>
        /// Output page path from /Out, resolved like filenameIn. Any ##DATE## in it is replaced by
        /// nowText.
        /// </summary>
        private static string filenameOut;
        private static bool filenameOutPresent = false;

        /// <summary>
        /// Off by default. When on, link targets and copied files use the original attachment names
        /// instead of numbered names.
        /// </summary>
        private static bool restoreFilenames = false;
        /// <summary>
        /// On by default. Only the exact value NO (any case) turns it off.
        /// </summary>
        private static bool createLinks = true;
        private static bool showInfo = false;

        /// <summary>
        /// When on, copied attachments and the abstract itself are moved into processedFolderName
        /// under the input folder.
        /// </summary>
        private static bool moveFilesToProcessedFolder = false;
        private static string processedFolderName = "processed";

        /// <summary>
        /// When on, the whole copy and move step is skipped, even if moving was requested.
        /// </summary>
        private static bool dontCopyFiles = false;

        /// <summary>
        /// Raised when a mandatory segment is missing. Any nonzero value stops the page from being
        /// written and skips copying and email.
        /// </summary>
        private static int errorCount = 0;

        /// <summary>
        /// One FileObject per EFC file entry, gathered across all messages of the interchange, then
        /// read by the copy loop.
        /// </summary>
        private static ArrayList files = new ArrayList();
        /// <summary>
        /// Filled tables of all messages, separated by two &lt;BR&gt;. Header and footer are added
        /// only just before writing.
        /// </summary>
        private static string htmlData = "";

        /// <summary>
        /// Set only by a /Mail switch with exactly seven fields.
        /// </summary>
        private static bool sendEmail = false;
        private static string emailFrom = "";
        private static string emailTo = "";
        private static string emailSubject = "";
        private static string emailServer = "";
        private static string emailBody = "";
        private static string emailUser = "";
        private static string emailPasswd = "";

        /// <summary>
        /// Both default to off and are applied to the raw text before it is split into segments.
        /// </summary>
        private static bool removeCrNl = false;
        private static bool removeQmA = false;

        /// <summary>
        /// Taken once, when the class is initialized, so every ##DATE## in the output path and the
        /// email body gets the same stamp. It has date digits, underscore, time digits, underscore,
        /// and tenths of a second.
        /// </summary>
        private static string nowText = DateTime.Now.ToString("yyyyMMdd_HHmmss_f");

        public static void Main(string[] args)
        {
            // Any exception not caught closer, such as a too-short date field or a non-numeric
            // file number, ends processing here with a one-line message.
            try
            {
                // Switches are handled in order. A repeated switch overwrites the earlier value,
                // and unrecognized arguments are ignored.
                foreach (string arg in args)
                {
                    // Exact comparison, so /IN:... does not fall into this branch.
                    if (arg.ToUpper().CompareTo("/I") == 0)
                    {
                        Console.WriteLine(productInfo);
                        showInfo = true;
                    }
                    else if (arg.ToUpper().CompareTo("/H") == 0)
                    {
                        Console.WriteLine(productHelp);
                        showInfo = true;
                    }
                    else if (arg.ToUpper().StartsWith("/IN:"))
                    {
                        filenameInPresent = true;
                        filenameIn = arg.Substring(4);

                        // Only a value with no separator at all is anchored to the current
                        // directory. For example, /In:a.ENG becomes <cwd><sep>a.ENG, while
                        // sub<sep>a.ENG stays as given.
                        if (filenameIn.IndexOf(Path.DirectorySeparatorChar) < 0)
                        {
                            filenameIn = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + filenameIn;
                        }

                    }
                    else if (arg.ToUpper().StartsWith("/OUT:"))
                    {
                        filenameOutPresent = true;
                        filenameOut = arg.Substring(5);

                        if (filenameOut.IndexOf(Path.DirectorySeparatorChar) < 0)
                        {
                            filenameOut = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + filenameOut;
                        }

                        // A date-stamped path usually names a folder that does not exist yet. The
                        // folder is created here, up to the last separator, so the later write can
                        // succeed.
                        if (filenameOut.IndexOf("##DATE##") >= 0)
                        {
                            filenameOut = filenameOut.Replace("##DATE##", nowText);
                            System.Threading.Thread.Sleep(100);
                            try
                            {
                                string folderName = filenameOut.Substring(0, filenameOut.LastIndexOf(Path.DirectorySeparatorChar));
                                Directory.CreateDirectory(folderName);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Error creating target folder !\n" + e.Message);
                                // A failure ends the run at once, before any later switches are
                                // read.
                                return;
                            }
                        }
                    }
                    else if (arg.ToUpper().StartsWith("/RESTOREFILENAMES:"))
                    {
                        // 18 is the length of /RESTOREFILENAMES:. Only YES in any case enables the
                        // option; any other value leaves the default in place.
                        string restore = arg.Substring(18).ToUpper();
                        if (restore.CompareTo("YES") == 0)
                        {
                            restoreFilenames = true;
                        }
                    }
                    else if (arg.ToUpper().StartsWith("/DONTCOPYFILES:"))
                    {
                        string dontcopy = arg.Substring(15).ToUpper();
                        if (dontcopy.CompareTo("YES") == 0)
                        {
                            dontCopyFiles = true;
                        }
                    }
                    else if (arg.ToUpper().StartsWith("/MOVESOURCEFILES:"))
                    {
                        string mv = arg.Substring(17).ToUpper();
                        if (mv.CompareTo("YES") == 0)
                        {
                            moveFilesToProcessedFolder = true;
                        }
                    }
                    else if (arg.ToUpper().StartsWith("/CREATELINKS:"))
                    {
                        // Inverted logic compared with the other yes/no switches, because links
                        // default to on.
                        string link = arg.Substring(13).ToUpper();
                        if (link.CompareTo("NO") == 0)
                        {
                            createLinks = false;
                        }

                    }
                    else if (arg.ToUpper().StartsWith("/REMOVECRNL:"))
                    {
                        string remove = arg.Substring(12).ToUpper();
                        if (remove.CompareTo("YES") == 0)
                        {
                            removeCrNl = true;
                        }

                    }
                    else if (arg.ToUpper().StartsWith("/REMOVEQMA:"))
                    {
                        string remove = arg.Substring(11).ToUpper();
                        if (remove.CompareTo("YES") == 0)
                        {
                            removeQmA = true;
                        }

                    }
                    else if (arg.ToUpper().StartsWith("/MAIL:"))
                    {
                        string para = arg.Substring(6);
                        // Fields are server, user, password, sender, receiver, subject and body.
                        // Any other count leaves sendEmail false without a message. Double quotes
                        // are stripped so quoted subject and body text from the help format works.
                        string[] paras = para.Split(new char[] { '~' });

                        if (paras != null && paras.Length == 7)
                        {
                            try
                            {
                                emailServer = paras[0];
                                emailUser = paras[1];
                                emailPasswd = paras[2];
                                emailFrom = paras[3];
                                emailTo = paras[4];
                                emailSubject = paras[5].Replace(@"""", "");
                                emailBody = paras[6].Replace(@"""", "");
                                sendEmail = true;
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Error in email parameters !\n" + e.Message);
                            }
                        }
                    }
                }

                // /I or /H wins over everything, so nothing is converted even when /In and /Out
                // were also given.
                if (showInfo)
                {
                    return;
                }

                // The output path is checked before the input, so a call missing both reports only
                // the output.
                if (!filenameOutPresent)
                {
                    Console.WriteLine("Missing definition of output file");
                    return;
                }

                if (!showInfo)
                {
                    if (!filenameInPresent)
                    {
                        Console.WriteLine("Missing input file !");
                    }
                    else
                    {
                        if (File.Exists(filenameIn))
                        {
                            // Read with the system's default code page. The page is later written
                            // as UTF-8.
                            string _data = File.ReadAllText(filenameIn, System.Text.Encoding.Default);

                            // Joins segments that were broken across lines. Environment.NewLine is
                            // removed first, then any lone \n or \r that is left.
                            if (removeCrNl)
                            {
                                _data = _data.Replace(Environment.NewLine, "");
                                _data = _data.Replace("\n", "");
                                _data = _data.Replace("\r", "");
                            }

                            // Removes each ?' pair so the apostrophe split below does not cut a
                            // segment there. Those characters are lost from the text.
                            if (removeQmA)
                            {
                                _data = _data.Replace("?'", "");
                            }

                            // Splits on the apostrophe segment terminator. RemoveEmptyEntries
                            // drops the empty piece after the final apostrophe and between doubled
                            // apostrophes.
                            string[] data = _data.Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);

                            if (data.Length >= 2)
                            {
                                // Whitespace-only pieces, such as a line break after the last
                                // terminator, are dropped so data[0] and data[last] are real
                                // segments. Pieces that remain are not trimmed, so a tag check
                                // only matches a segment that starts right after an apostrophe.
                                System.Collections.ArrayList removeList = new System.Collections.ArrayList();

                                for (int i = 0; i < data.Length; i++)
                                {
                                    if (data[i].Trim().Length != 0)
                                    {
                                        removeList.Add(data[i]);
                                    }
                                }

                                data = (string[])removeList.ToArray(Type.GetType("System.String"));

                                // The whole interchange is rejected unless the first segment
                                // begins with UNB and the last with UNZ, compared
                                // case-insensitively.
                                if (data[0].ToUpper().StartsWith("UNB") && data[data.Length - 1].ToUpper().StartsWith("UNZ"))
                                {
                                    // Starts after UNB. Each loop pass consumes one UNH message
                                    // and leaves i on the segment after it, so the next UNH starts
                                    // another pass.
                                    int i = 1;
                                    while (data[i].ToUpper().StartsWith("UNH"))
                                    {
                                        // Per-message values. They are reset for every UNH, and
                                        // only the files list and htmlData carry over between
                                        // messages.
                                        string id = "";
                                        string date = "";
                                        string time = "";

                                        string sender = "";
                                        string receiver = "";

                                        string freetext = "";
                                        string datafiles = "";

                                        i++;

                                        // MID must follow UNH directly. A mismatch counts an error
                                        // and leaves the message loop, so no page is written. Only
                                        // the first three characters of the wrong segment are
                                        // printed.
                                        if (!data[i].ToUpper().StartsWith("MID"))
                                        {
                                            Console.WriteLine("Unexpected segment. Expected was MID found was " + data[i].ToUpper().Substring(0, 3));
                                            errorCount++;
                                            break;
                                        }

                                        string mid = data[i];
                                        i++;

                                        // Element 0 is the tag. Element 1 is the document id, and
                                        // element 2 holds date and time components.
                                        System.Collections.ArrayList list = tools.getDataElements(mid);

                                        if (list.Count > 1)
                                        {
                                            id = list[1].ToString();

                                            if (list.Count > 2)
                                            {
                                                list = tools.getDataSubElements(list[2].ToString());
                                                if (list.Count >= 1)
                                                {
                                                    // The six-character date value is reversed in
                                                    // two-character groups: 123456 gives 56.34.12. A
                                                    // shorter value throws and ends the run through the
                                                    // outer catch.
                                                    date = list[0].ToString().Substring(4, 2) + "." + list[0].ToString().Substring(2, 2) + "." + list[0].ToString().Substring(0, 2);
                                                }
                                                if (list.Count >= 2)
                                                {
                                                    // The first four characters become hours and
                                                    // minutes, so 1234 gives 12:34.
                                                    time = list[1].ToString().Substring(0, 2) + ":" + list[1].ToString().Substring(2, 2);
                                                }
                                            }
                                        }

                                        if (!data[i].ToUpper().StartsWith("SDE"))
                                        {
                                            Console.WriteLine("Unexpected segment. Expected was SDE found was " + data[i].ToUpper().Substring(0, 3));
                                            errorCount++;
                                            break;
                                        }

                                        string sde = data[i];
                                        i++;

                                        list = tools.getDataElements(sde);

                                        // Every component of every element after the tag is kept,
                                        // except empty text, ?, ?? and -. Kept parts are joined
                                        // with <BR>, and (a) becomes @. For example,
                                        // SDE+Name:-+x(a)y yields Name<BR>x@y.
                                        if (list.Count > 1)
                                        {
                                            for (int j = 1; j < list.Count; j++)
                                            {
                                                System.Collections.ArrayList subList = tools.getDataSubElements(list[j].ToString());
                                                foreach (string subElement in subList)
                                                {
                                                    if (subElement.Trim().Length > 0 && subElement.CompareTo("?") != 0 && subElement.CompareTo("??") != 0 && subElement.CompareTo("-") != 0)
                                                    {
                                                        if (sender.Length > 0)
                                                        {
                                                            sender += "<BR>";
                                                        }
                                                        sender += subElement.Replace("(a)", "@");
                                                    }
                                                }
                                            }
                                        }

                                        // RDE must follow SDE and is turned into the receiver cell
                                        // by the same rules.
                                        if (!data[i].ToUpper().StartsWith("RDE"))
                                        {
                                            Console.WriteLine("Unexpected segment. Expected was RDE found was " + data[i].ToUpper().Substring(0, 3));
                                            errorCount++;
                                            break;
                                        }

                                        string rde = data[i];
                                        i++;

                                        list = tools.getDataElements(rde);


                                        if (list.Count > 1)
                                        {
                                            for (int j = 1; j < list.Count; j++)
                                            {
                                                System.Collections.ArrayList subList = tools.getDataSubElements(list[j].ToString());
                                                foreach (string subElement in subList)
                                                {
                                                    if (subElement.Trim().Length > 0 && subElement.CompareTo("?") != 0 && subElement.CompareTo("??") != 0 && subElement.CompareTo("-") != 0)
                                                    {
                                                        if (receiver.Length > 0)
                                                        {
                                                            receiver += "<BR>";
                                                        }
                                                        receiver += subElement.Replace("(a)", "@");
                                                    }
                                                }
                                            }
                                        }

                                        // Any number of DAN segments are skipped. The table only
                                        // has a comment where they would go.
                                        while (data[i].ToUpper().StartsWith("DAN"))
                                        {
                                            i++;
                                        }

                                        // Zero or more FTX segments. Their filtered components are
                                        // joined with <BR>, and without any the cell shows -.
                                        while (data[i].ToUpper().StartsWith("FTX"))
                                        {
                                            string ftx = data[i];
                                            i++;

                                            list = tools.getDataElements(ftx);

                                            for (int j = 1; j < list.Count; j++)
                                            {
                                                System.Collections.ArrayList subList = tools.getDataSubElements(list[j].ToString());
                                                foreach (string subElement in subList)
                                                {
                                                    if (subElement.Trim().Length > 0 && subElement.CompareTo("?") != 0 && subElement.CompareTo("??") != 0 && subElement.CompareTo("-") != 0)
                                                    {
                                                        if (freetext.Length > 0)
                                                        {
                                                            freetext += "<BR>";
                                                        }
                                                        freetext += subElement;
                                                    }
                                                }
                                            }
                                        }

                                        // At least one EFC must follow. The loop below then
                                        // handles consecutive EFC groups.
                                        if (!data[i].ToUpper().StartsWith("EFC"))
                                        {
                                            Console.WriteLine("Unexpected segment. Expected was EFC found was " + data[i].ToUpper().Substring(0, 3));
                                            errorCount++;
                                            break;
                                        }

                                        // Numbers this message's EFC groups from 1. The number
                                        // names the placeholder tag that the group's LOF list
                                        // later replaces.
                                        int chapterIndex = 0;
                                        while (data[i].ToUpper().StartsWith("EFC"))
                                        {
                                            chapterIndex++;
                                            string efc = data[i];
                                            i++;

                                            list = tools.getDataElements(efc);

                                            if (list.Count > 1)
                                            {
                                                // Element 1 needs at least two components: the file
                                                // number and the name. For EFC+7:report.pdf, fileno
                                                // is 7 and link is report.pdf. Components beyond the
                                                // second are joined to the name without ':'. A group
                                                // with fewer components adds no entry but still
                                                // consumes its FTX, DSD and LOF segments.
                                                list = tools.getDataSubElements(list[1].ToString());
                                                if (list.Count > 1)
                                                {
                                                    // A non-numeric number throws and ends the run
                                                    // through the outer catch, with no page written.
                                                    int fileno = System.Convert.ToInt32(list[0]);
                                                    string link = "";
                                                    for (int j = 1; j < list.Count; j++)
                                                    {
                                                        link += list[j].ToString();
                                                    }

                                                    // Only the name without directory goes into
                                                    // FileObject, because the copy step needs it as a
                                                    // target name.
                                                    FileObject _fo = new FileObject(fileno, Path.GetFileName(link));
                                                    files.Add(_fo);

                                                    if (datafiles.Length > 0)
                                                    {
                                                        datafiles += "<HR>";
                                                    }

                                                    // Entries are separated by <HR> and start with the
                                                    // zero-padded number, so 7 is shown as 007.
                                                    datafiles += string.Format("{0:000}", fileno);
                                                    datafiles += "&nbsp;";

                                                    if (createLinks)
                                                    {
                                                        // With restored names, the link points beside the
                                                        // page using the original file name, which is where
                                                        // the copy step puts that file.
                                                        if (restoreFilenames)
                                                        {
                                                            datafiles += @"<a href=""./" + _fo.fileName + @""">" + link + @"</a><BR>";
                                                        }
                                                        else
                                                        {
                                                            // Strips every directory from the abstract path,
                                                            // drops its last three characters and appends the
                                                            // padded number. For example, abc.ENG and 7 give
                                                            // abc.007, the name the copy step uses in the output
                                                            // folder.
                                                            string _tempFilename = filenameIn;
                                                            while (_tempFilename.IndexOf(Path.DirectorySeparatorChar) >= 0)
                                                            {
                                                                _tempFilename = _tempFilename.Substring(_tempFilename.IndexOf(Path.DirectorySeparatorChar) + 1);
                                                            }
                                                            _tempFilename = _tempFilename.Substring(0, _tempFilename.Length - 3);
                                                            _tempFilename += string.Format("{0:000}", fileno);

                                                            datafiles += @"<a href=""./" + _tempFilename + @""">" + link + @"</a><BR>";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Without links, the name is written as plain text.
                                                        datafiles += link;
                                                    }

                                                    // Empty placeholder for this group's LOF list. If no
                                                    // LOF segments follow, it stays in the page as an
                                                    // empty tag.
                                                    datafiles += @"<LOF" + chapterIndex.ToString() + @"></LOF" + chapterIndex.ToString() + @">";
                                                }
                                            }

                                            // At most one FTX right after the EFC. Its non-empty
                                            // components are concatenated without separators or
                                            // placeholder filtering and appended after two spaces.
                                            if (data[i].ToUpper().StartsWith("FTX"))
                                            {
                                                string ftx = data[i];
                                                i++;

                                                list = tools.getDataElements(ftx);

                                                string freedata = "";
                                                for (int j = 1; j < list.Count; j++)
                                                {
                                                    System.Collections.ArrayList subList = tools.getDataSubElements(list[j].ToString());
                                                    foreach (string subElement in subList)
                                                    {
                                                        if (subElement.Trim().Length > 0)
                                                        {
                                                            freedata += subElement;
                                                        }
                                                    }
                                                }

                                                datafiles += "&nbsp;&nbsp;" + freedata;
                                            }

                                            // Each DSD segment, together with one FTX that may
                                            // follow it, is skipped.
                                            while (data[i].ToUpper().StartsWith("DSD"))
                                            {
                                                i++;
                                                if (data[i].ToUpper().StartsWith("FTX"))
                                                {
                                                    i++;
                                                }
                                            }

                                            // Consecutive LOF segments become one <ul>. Each <li>
                                            // reads (id) name, then [type] text. An exception is
                                            // reported and the loop still moves on, because i is
                                            // advanced after the catch.
                                            bool linkStarted = false;
                                            string linkcontent = string.Empty;
                                            while (data[i].ToUpper().StartsWith("LOF"))
                                            {
                                                try
                                                {
                                                    if (!linkStarted)
                                                    {
                                                        linkcontent += "<ul>";
                                                        linkStarted = true;
                                                    }
                                                    System.Collections.ArrayList _lof = tools.getDataElements(data[i]);
                                                    if (_lof.Count > 1)
                                                    {
                                                        System.Collections.ArrayList _id = tools.getDataSubElements(_lof[1].ToString());
                                                        if (_id.Count > 0)
                                                        {
                                                            linkcontent += @"<li> (" + _id[0].ToString() + @") ";
                                                            if (_id.Count > 1)
                                                            {
                                                                linkcontent += _id[1].ToString() + " ";
                                                            }
                                                        }
                                                    }
                                                    if (_lof.Count > 2)
                                                    {
                                                        System.Collections.ArrayList _type = tools.getDataSubElements(_lof[2].ToString());
                                                        if (_type.Count > 0)
                                                        {
                                                            linkcontent += @"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; [" + _type[0].ToString() + @"] ";
                                                            if (_type.Count > 1)
                                                            {
                                                                linkcontent += _type[1].ToString() + " ";
                                                            }
                                                        }
                                                    }
                                                    // linkcontent already holds at least <ul> here, so
                                                    // every LOF item gets its closing </li>.
                                                    if (linkcontent.Length > 0)
                                                        linkcontent += "</li>";
                                                }
                                                catch (Exception e)
                                                {
                                                    Console.WriteLine("Error in link of file (LOF) section!:" + e.Message);
                                                }
                                                i++;
                                            }

                                            // Only this group's numbered placeholder is replaced,
                                            // so lists from different EFC groups do not mix.
                                            if (linkStarted)
                                            {
                                                linkcontent += "</ul>";
                                                datafiles = datafiles.Replace(@"<LOF" + chapterIndex.ToString() + @"></LOF" + chapterIndex.ToString() + @">", linkcontent);
                                            }

                                            // An optional SEC closes the group, and the outer loop
                                            // continues while the next segment is another EFC.
                                            if (data[i].ToUpper().StartsWith("SEC"))
                                            {
                                                i++;
                                            }
                                        }

                                        // TOT and UNT are both optional and skipped. After them,
                                        // data[i] should be the next UNH or the closing UNZ.
                                        if (data[i].ToUpper().StartsWith("TOT"))
                                        {
                                            i++;
                                        }

                                        if (data[i].ToUpper().StartsWith("UNT"))
                                        {
                                            i++;
                                        }

                                        if (errorCount == 0)
                                        {
                                            if (htmlData.Length > 0)
                                            {
                                                htmlData += "<BR><BR>";
                                            }

                                            // Fills a fresh copy of the template, so every message
                                            // gets its own table.
                                            string dataSet = LayoutData.LayoutHtmlData;
                                            dataSet = dataSet.Replace("**ID**", id);
                                            dataSet = dataSet.Replace("**DATE**", date);
                                            dataSet = dataSet.Replace("**TIME**", time);
                                            dataSet = dataSet.Replace("**SENDER**", sender);
                                            dataSet = dataSet.Replace("**RECEIVER**", receiver);
                                            dataSet = dataSet.Replace("**FREETEXT**", (freetext.Length == 0 ? "-" : freetext));
                                            dataSet = dataSet.Replace("**FILES**", datafiles);

                                            htmlData += dataSet;
                                        }
                                    }

                                    // A wrong final segment only prints a warning and does not
                                    // raise errorCount. After an error break, data[i] is the
                                    // segment that failed, so this warning appears as well.
                                    if (!data[i].ToUpper().StartsWith("UNZ"))
                                    {
                                        Console.WriteLine("Unexpected segment. Expected was UNZ found was " + data[i].ToUpper().Substring(0, 3));
                                    }

                                    // The page is written only when every message passed and at
                                    // least one message was found.
                                    if (errorCount == 0 && htmlData.Length > 0)
                                    {
                                        htmlData = LayoutData.LayoutHeaderData +
                                            htmlData + LayoutData.LayoutFooterData;

                                        // Any existing page is removed first, so the new page
                                        // fully replaces it.
                                        if (File.Exists(filenameOut))
                                        {
                                            File.Delete(filenameOut);
                                        }
                                        
                                        File.WriteAllText(filenameOut, htmlData);

                                        string pathIn = "";
                                        string pathOut = "";

                                        // Both paths are cut at their last separator to get the
                                        // folders that are compared below.
                                        pathIn = filenameIn.Substring(0, filenameIn.LastIndexOf(Path.DirectorySeparatorChar));
                                        pathOut = filenameOut.Substring(0, filenameOut.LastIndexOf(Path.DirectorySeparatorChar));

                                        // Copying happens when the folders differ
                                        // (case-insensitively) or names are restored, and never
                                        // when DontCopyFiles is set. Moving to the processed
                                        // folder is only reached inside this branch.
                                        if ((pathIn.ToUpper().CompareTo(pathOut.ToUpper()) != 0 || restoreFilenames) && !(dontCopyFiles))
                                        {

                                            if (moveFilesToProcessedFolder)
                                            {
                                                // The processed folder is created under the input
                                                // folder. A failure is only reported, and the moves
                                                // below then fail one by one and are reported the
                                                // same way.
                                                if (!Directory.Exists(pathIn + Path.DirectorySeparatorChar + processedFolderName))
                                                {
                                                    try
                                                    {
                                                        Directory.CreateDirectory(pathIn + Path.DirectorySeparatorChar + processedFolderName);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Console.WriteLine("Could not create processed folder :\n" + e.Message);
                                                    }
                                                }
                                            }

                                            foreach (FileObject fo in files)
                                            {
                                                string from = "";
                                                string to = "";

                                                // The source swaps the abstract's last three
                                                // characters for the padded number. For example,
                                                // in<sep>abc.ENG with 7 becomes in<sep>abc.007.
                                                from = filenameIn.Substring(0, filenameIn.Length - 3) + string.Format("{0:000}", fo.fileNumber);
                                                // The target is either the original name or the same
                                                // numbered name, placed in the output folder.
                                                if (restoreFilenames)
                                                {
                                                    to = pathOut + Path.DirectorySeparatorChar + fo.fileName;
                                                }
                                                else
                                                {
                                                    to = pathOut + Path.DirectorySeparatorChar + filenameIn.Substring(filenameIn.LastIndexOf(Path.DirectorySeparatorChar),
                                                            filenameIn.Length - 3 - filenameIn.LastIndexOf(Path.DirectorySeparatorChar)) + string.Format("{0:000}", fo.fileNumber);
                                                }

                                                try
                                                {
                                                    // File.Copy without the overwrite flag throws when
                                                    // the target exists. The catch reports it, skips the
                                                    // move for this file and carries on with the next
                                                    // file.
                                                    File.Copy(from, to);

                                                    if (moveFilesToProcessedFolder)
                                                    {
                                                        // The source file goes into the processed subfolder,
                                                        // replacing any file of the same name already there.
                                                        string _to = from.Substring(0, from.LastIndexOf(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar + processedFolderName + Path.DirectorySeparatorChar + from.Substring(from.LastIndexOf(Path.DirectorySeparatorChar));
                                                        if (File.Exists(_to))
                                                        {
                                                            File.Delete(_to);
                                                        }
                                                        File.Move(from, _to);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Console.WriteLine("Error copying/moving file (will continue...) :\n" + e.Message);
                                                }
                                            }

                                            // The abstract itself is moved after its attachments,
                                            // so their source paths, which were derived from
                                            // filenameIn, were still valid during copying.
                                            if (moveFilesToProcessedFolder)
                                            {
                                                try
                                                {
                                                    string _to = filenameIn.Substring(0, filenameIn.LastIndexOf(Path.DirectorySeparatorChar)) +
                                                        Path.DirectorySeparatorChar + processedFolderName + Path.DirectorySeparatorChar + filenameIn.Substring(filenameIn.LastIndexOf(Path.DirectorySeparatorChar));

                                                    if (File.Exists(_to))
                                                    {
                                                        File.Delete(_to);
                                                    }

                                                    File.Move(filenameIn, filenameIn.Substring(0, filenameIn.LastIndexOf(Path.DirectorySeparatorChar)) +
                                                        Path.DirectorySeparatorChar + processedFolderName + Path.DirectorySeparatorChar + filenameIn.Substring(filenameIn.LastIndexOf(Path.DirectorySeparatorChar)));

                                                }
                                                catch (Exception e)
                                                {
                                                    Console.WriteLine("Error copying/moving abstract file (will continue...) :\n" + e.Message);
                                                }
                                            }
                                        }

                                        // Sent only after the page was written. ##DATE## in the
                                        // body gets the same stamp as the output path.
                                        if (sendEmail)
                                        {
                                            tools.sendEmail(emailFrom, emailTo, emailServer, emailUser, emailPasswd, emailSubject, emailBody.Replace("##DATE##", nowText));
                                        }
                                    }

                                }
                                else
                                {
                                    Console.WriteLine("Start and end segment not found");
                                }
                            }
                            else
                            {
                                Console.WriteLine("No valid data in file found.");
                            }
                        }
                        else
                        {
                            Console.WriteLine("Sourcefile " + filenameIn + " not found");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Global exception:" + e.Message);
            }

            // Keeps the console window open when run under a debugger.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Console.Write("Press any key to continue .....");
                Console.ReadKey(true);
            }
        }
    }
}
