/*
 * Holds the static HTML fragments that the converter joins into one page: a header, a table
 * template for a single message, and a footer. Program copies LayoutHtmlData once per message and
 * replaces its starred markers with that message's values. It then puts all the filled copies
 * between LayoutHeaderData and LayoutFooterData and writes the result to the output file.
 */
using System;

namespace ENGx2HTML
{
    public class LayoutData
    {
        /// <summary>
        /// Page start. The meta tag declares UTF-8, which is also the default encoding
        /// File.WriteAllText uses when Program writes the page.
        /// </summary>
        public static string LayoutHeaderData =
        @"<Html><Head><Title>ENGx2HTML</Title></Head>" +
        @"<meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" />"+
        @"<Body>";

        /// <summary>
        /// Six-column table for one message. Program fills the starred markers with string.Replace,
        /// which replaces a marker wherever it occurs. Values go in as raw HTML, so the &lt;BR&gt;,
        /// &lt;HR&gt;, link and list markup that Program builds renders as-is.
        /// </summary>
        public static string LayoutHtmlData =
        @"<table border=""1"" width=""100%"">" +
            @"<tr>" +
                @"<th width=""10%"" style=""background-color:#ffffbb""><nobr>Document ID</nobr></th>" +
                @"<th>&nbsp;</th>" +
                @"<th width=""10%"" style=""background-color:#ffffbb"" colspan=""2""><nobr>Document date</nobr></th>" +
                @"<th>&nbsp;</th>" +
                @"<th width=""10%"" style=""background-color:#ffffbb""><nobr>Document time</nobr></th>" +
            @"</tr>" +
            @"<tr>" +
                @"<td>**ID**</td>" +
                @"<th>&nbsp;</th>" +
                @"<td colspan=""2"">**DATE**</td>" +
                @"<th>&nbsp;</th>" +
                @"<td>**TIME**</td>" +
            @"</tr>" +
            @"<tr>" +
                @"<th width=""50%"" colspan=""3""  style=""background-color:#fff0ff"">Sender</th>" +
                @"<th width=""50%"" colspan=""3""  style=""background-color:#fff0ff"">Receiver</th>" +
            @"</tr>" +
            @"<tr>" +
                @"<td width=""50%""  colspan=""3"">**SENDER**</td>" +
                @"<td width=""50%""  colspan=""3"">**RECEIVER**</td>" +
            @"</tr>" +
            @"<!-- DAN goes here later on -->" +
            @"<tr>" +
                @"<th width=""100%""  colspan=""6"" align=""left""  style=""background-color:#eeeeee"">Freetext</th>" +
            @"</tr>" +
            @"<tr>" +
                @"<td width=""100%""  colspan=""6"">**FREETEXT**</td>" +
            @"</tr>" +
            @" <tr>" +
                @"<th width=""100%""  colspan=""6"" align=""Left""  style=""background-color:#FFFFee"">Files</th>" +
            @"</tr>" +
            @"<tr>" +
                @"<td width=""100%""  colspan=""6"">**FILES**</td>" +
            @"</tr>" +
        @"</table>";

        /// <summary>
        /// Closes the body and html elements opened by LayoutHeaderData, so it must be appended
        /// last.
        /// </summary>
        public static string LayoutFooterData =
            @"<FONT SIZE=""1"" ALIGN=""RIGHT"" >Converted using ENGx2HTML</FONT></Body></Html>";
    }
}
