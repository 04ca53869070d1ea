using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ScrumTable.UI.View.WinTouch.UserControls.HtmlRichText.Controls
{
    /// <summary>
    /// Edits a text field over several lines; Text is the plain text of the document.
    /// </summary>
    public class RichTextEditor : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RichTextEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (sender, e) => ((RichTextEditor)sender).ShowText()));

        private readonly RichTextBox _box = new RichTextBox { AcceptsReturn = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private bool _showing;

        public RichTextEditor()
        {
            Template = new ControlTemplate(typeof(RichTextEditor)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
            _box.TextChanged += (sender, e) =>
            {
                if (!_showing)
                {
                    Text = new TextRange(_box.Document.ContentStart, _box.Document.ContentEnd).Text.TrimEnd('\r', '\n');
                }
            };
            AddVisualChild(_box);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return _box;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _box.Measure(constraint);
            return _box.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _box.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void ShowText()
        {
            _showing = true;
            _box.Document = new FlowDocument(new Paragraph(new Run(Text ?? string.Empty)));
            _showing = false;
        }
    }
}
