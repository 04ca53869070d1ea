/*
 * Keeps a rich text box and the Text property in step both ways. Typing writes the box's plain
 * text into Text, and setting Text from outside replaces the document with a single paragraph that
 * holds it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ScrumTable.UI.View.WinTouch.UserControls.HtmlRichText.Controls
{
    /// <summary>
    /// Edits a text field over several lines; Text is the plain text of the document.
    /// </summary>
    public class RichTextEditor : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RichTextEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (sender, e) => ((RichTextEditor)sender).ShowText()));

        private readonly RichTextBox _box = new RichTextBox { AcceptsReturn = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        /// <summary>
        /// Set while ShowText replaces the document, so the TextChanged this raises does not write
        /// the text back into Text.
        /// </summary>
        private bool _showing;

        public RichTextEditor()
        {
            _box.TextChanged += (sender, e) =>
            {
                if (!_showing)
                {
                    // The range's text ends in line breaks after the last paragraph; cutting them
                    // lets typed text and Text compare equal.
                    Text = new TextRange(_box.Document.ContentStart, _box.Document.ContentEnd).Text.TrimEnd('\r', '\n');
                }
            };
            Content = _box;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void ShowText()
        {
            // When Text only echoes what was just typed, the document is kept; replacing it on
            // every keystroke would reset the caret. A null Text counts as empty.
            if (new TextRange(_box.Document.ContentStart, _box.Document.ContentEnd).Text.TrimEnd('\r', '\n') == (Text ?? string.Empty))
            {
                return;
            }
            _showing = true;
            _box.Document = new FlowDocument(new Paragraph(new Run(Text ?? string.Empty)));
            _showing = false;
        }
    }
}
