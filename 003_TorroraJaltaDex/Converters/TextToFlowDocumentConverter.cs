namespace CalneVio.AutoUpdate.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Collections.Generic;

    /// <summary>
    /// Converter for converting a text to a FlowDocument.
    /// </summary>
    public class TextToFlowDocumentConverter : IValueConverter
    {
        /// <summary>
        /// This Regex object is used to find URLs in WEBPAGE content string.
        /// </summary>
        private static Regex _urlRegex = new Regex(@"https?\://[^/\s]+\.[A-Za-z]{2,4}/?\S*", RegexOptions.Compiled);

        /// <summary>
        /// Converts a text into a FlowDocument object.
        /// </summary>
        /// <param name="value">The string to covert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The color of the text we wish to display.</param>
        /// <param name="culture">The CultureInfo object.</param>
        /// <returns>The FlowDocument representation</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Add code to load a the wrapped text with a flow document to display the full data.
            if (value != null)
            {
                // Null gives null. Otherwise a document is always returned, possibly empty if
                // loading fails.
                var doc = new FlowDocument();

                // No padding left or top; 3 on the right and bottom.
                doc.PagePadding = new Thickness(0, 0, 3, 3);

                string str = value.ToString();

                using (MemoryStream stream = new MemoryStream(new UTF8Encoding().GetBytes(str)))
                {
                    TextRange documentTextRange = new TextRange(doc.ContentStart, doc.ContentEnd);

                    try
                    {
                        //Load text into textrange
                        documentTextRange.Load(stream, DataFormats.Text);

                        // All matches are gathered before any hyperlink is inserted, so inserting
                        // links cannot disturb the forward walk.
                        Dictionary<TextPointer, TextPointer> pointers = new Dictionary<TextPointer, TextPointer>();
                        
                        TextPointer startPointer;
                        TextPointer endPointer;

                        var currentPointer = doc.ContentStart;

                        startPointer = null;
                        endPointer = null;

                        // The walk restarts at each match's end, so several URLs in one run are
                        // all found.
                        while (FindUrlFromPosition(currentPointer, ref startPointer, ref endPointer))
                        {
                            pointers.Add(startPointer, endPointer);
                            currentPointer = endPointer;
                        }

                        foreach (var pointer in pointers.Keys)
                        {
                            TextPointer endP = pointers[pointer];

                            //Find url link to set us a link in the richtextbox
                            Hyperlink h = new Hyperlink(pointer, endP);

                            TextRange tr = new TextRange(pointer, endP);

                            // Text that is not a valid absolute URI throws, and the links after it
                            // are not converted. The catch below logs this.
                            h.NavigateUri = new Uri(tr.Text);
                            h.Click += new RoutedEventHandler(OnClickedLink);
                            // Link colour comes from the converter parameter. Anything that is not
                            // a Brush gives null.
                            h.Foreground = parameter as System.Windows.Media.Brush;
                        }

                        foreach (var block in doc.Blocks)
                        {
                            block.TextAlignment = System.Windows.TextAlignment.Left;
                            // Unlike the RTF converter, every block also gets a fixed font size of
                            // 13.
                            block.FontSize = 13;
                        }
                    }
                    catch (Exception e)
                    {
                        // Logged only. The partly built document is still returned.
                        Logger.Log.Error("Error converting rich text document to flow document: " + e.Message);
                    }
                }

                return doc;
            }

            return null;
        }

        /// <summary>
        /// URL link click handler
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">erouted event argument</param>
        private static void OnClickedLink(object sender, RoutedEventArgs e)
        {
            Hyperlink h = sender as System.Windows.Documents.Hyperlink;
            if (h != null)
            {
                // Launches the link through the shell's default handler.
                System.Diagnostics.Process.Start(h.NavigateUri.ToString());
            }
        }

        /// <summary>
        /// Convert back unimplemented
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">cultureinfo</param>
        /// <returns>nothing</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; converting back always throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Convert text positon to url link
        /// </summary>
        /// <param name="position">text position</param>
        /// <param name="startPointer">URL start pointer</param>
        /// <param name="endPointer">The end pointer</param>
        /// <returns>Text which converted URL link from position</returns>
        private static bool FindUrlFromPosition(TextPointer position,
                    ref TextPointer startPointer, ref TextPointer endPointer)
        {
            // Searches one text run at a time, so a URL spanning runs is not matched. Returns
            // false once no text remains.
            while (position != null)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string textRun = position.GetTextInRun(LogicalDirection.Forward);

                    if (_urlRegex.IsMatch(textRun))
                    {
                        Match match = _urlRegex.Match(textRun);

                        startPointer = position.GetPositionAtOffset(match.Index);
                        endPointer = startPointer.GetPositionAtOffset(match.Length);

                        // Fixes a bug where the URI will include the punctuation in the link.
                        if (endPointer.GetTextInRun(LogicalDirection.Backward).EndsWith("."))
                        {
                            endPointer = startPointer.GetPositionAtOffset(match.Length - 1);
                        }

                        return true;
                    }
                    else
                    {
                        position = position.GetNextContextPosition(LogicalDirection.Forward);
                    }
                }
                else
                {
                    position = position.GetNextContextPosition(LogicalDirection.Forward);
                }
            }

            return false;
        }
    }
}
