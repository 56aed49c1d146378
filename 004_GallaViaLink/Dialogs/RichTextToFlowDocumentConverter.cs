/*
 * IValueConverter that turns an RTF string into a FlowDocument. Plain http or https addresses in
 * the text become clickable hyperlinks that open through the operating system. The binding can
 * pass a Brush to colour those links. Any failure while loading or linking is logged, and the
 * document built up to that point is still returned. ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Documents;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Text.RegularExpressions;
using CalneVio.Services.Logging;
using CalneVio.Shell.Services;

namespace CalneVio.Shell.Dialogs
{
    public class RichTextToFlowDocumentConverter : IValueConverter
    {
        /// <summary>
        /// Matches http or https, then "://", a host of characters other than slashes and
        /// whitespace ending in a dot and two to four letters, and then an optional slash followed
        /// by any non-whitespace characters.
        /// </summary>
        private static Regex _urlRegex = new Regex(@"https?\://[^/\s]+\.[A-Za-z]{2,4}/?\S*", RegexOptions.Compiled);

        /// <summary>
        /// Converts the Markup to a FlowDocument
        /// <see cref="IValueConverter"/>
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gives null. Any other value gives a FlowDocument, even when loading
            // fails.
            if (value != null)
            {
                var flowDocument = new FlowDocument();

                // Update the page padding as we need to shave the extra space off the right and bottom of the description
                flowDocument.PagePadding = new Thickness(0, 0, 3, 3);
                
                var text = value.ToString();

                // format for a new line
                text = text.Replace("/newline", "\n");

                // The text is encoded as UTF-8 bytes and loaded as RTF over the whole range of the
                // new, empty document.
                using (var memoryStream = new MemoryStream(new UTF8Encoding().GetBytes(text)))
                {
                    var range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
                    try
                    {
                        range.Load(memoryStream, DataFormats.Rtf);

                        // when not sent from the server, url's are missing their hyperlink on the client
                        var location2Link =
                            new Dictionary<TextPointer, TextPointer>();
                        // All matches are collected, keyed by their start pointer, before any link
                        // is created. Each search picks up where the previous match ended.
                        var position = flowDocument.ContentStart;
                        TextPointer start;
                        TextPointer end;
                        while (FindUrlFromPosition(position, out start, out end))
                        {
                            location2Link.Add(start, end);
                            position = end;
                        }
                        foreach (var key in location2Link.Keys)
                        {
                            var value2 = location2Link[key];

                            // This Hyperlink constructor wraps the existing text between the two
                            // pointers.
                            var href = new Hyperlink(key, value2);
                            var textRange = new TextRange(key, value2);
                            // If the matched text is not a valid URI, the constructor throws. The
                            // catch below then logs the error, and the later links and the
                            // alignment step are skipped.
                            href.NavigateUri = new Uri(textRange.Text);
                            href.Click += OnClickedLink;
                            // When the parameter is not a Brush, the foreground is set to null.
                            href.Foreground = parameter as Brush;
                        }
                        // Only top-level blocks are aligned.
                        foreach (var block in flowDocument.Blocks)
                        {
                            block.TextAlignment = TextAlignment.Left;
                        }
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Error converting rich text document to flow document: " + e.Message);
                    }
                }
                return flowDocument;
            }
            return null;
        }

        /// <summary>
        /// Handles clicks links.
        /// </summary>
        private static void OnClickedLink(object sender, RoutedEventArgs e)
        {
            var l = sender as Hyperlink;
            if (l != null)
            {
                // Hands the address to the operating shell, which opens it with its default
                // handler.
                System.Diagnostics.Process.Start(l.NavigateUri.ToString());
            }
        }

        /// <summary>
        /// The conversion is one-way, so converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Walks forward through context positions and tests only text runs. It reports the first
        /// match found in a run. Because the next call starts at that match's end, a second URL in
        /// the same run is found on that call.
        /// </summary>
        private static bool FindUrlFromPosition(TextPointer position, out TextPointer startPointer, out TextPointer endPointer)
        {
            while (position != null)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    var textRun = position.GetTextInRun(LogicalDirection.Forward);
                    if (_urlRegex.IsMatch(textRun))
                    {
                        var match = _urlRegex.Match(textRun);
                        // Match.Index is a character offset inside the run, and within a single
                        // run it equals the pointer offset.
                        startPointer = position.GetPositionAtOffset(match.Index);
                        endPointer = startPointer.GetPositionAtOffset(match.Length);

                        // Trim priod from build urls
                        if (endPointer.GetTextInRun(LogicalDirection.Backward).EndsWith("."))
                        {
                            // The end is moved back by one when the last matched character is a
                            // period. For example, a 20-character match ending in "." becomes a
                            // 19-character link.
                            endPointer = startPointer.GetPositionAtOffset(match.Length - 1);
                        }

                        return true;
                    }
                    position = position.GetNextContextPosition(LogicalDirection.Forward);
                }
                else
                {
                    position = position.GetNextContextPosition(LogicalDirection.Forward);
                }
            }
            // Null pointers with a false result end the search loop in Convert.
            startPointer = null;
            endPointer = null;
            return false;
        }
    }
}
