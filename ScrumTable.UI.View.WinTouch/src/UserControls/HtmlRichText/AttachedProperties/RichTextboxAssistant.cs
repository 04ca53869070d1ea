/*
 * Keeps a RichTextBox's document in sync with an HTML string stored in the attached BoundDocument
 * property. When the property changes, the stored HTML is converted to XAML, parsed into a Section
 * and loaded into the box. The box's edits are saved back as XAML, converted to HTML and stored
 * again, either on lost focus or on every text change depending on the binding's
 * UpdateSourceTrigger. The static updatingBox field marks a box whose own text change is being
 * written, so that write does not reload its document.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using ScrumTable.Common.Logging;
using ScrumTable.UI.View.Localization;
using ScrumTable.UI.View.WinTouch.UserControls.HtmlRichText.XamlToHtmlParser;

namespace ScrumTable.UI.View.WinTouch.UserControls.HtmlRichText.AttachedProperties
{
	// <summary>
	// Attached property that binds the document of a RichTextBox to an HTML string.
	// </summary>
	public static class RichTextboxAssistant
	{ 
		/// <summary>
		/// Holds HTML, not XAML, and binds two-way by default so edits reach the source.
		/// </summary>
		public static readonly DependencyProperty BoundDocument = DependencyProperty.RegisterAttached("BoundDocument"
			,typeof(string), typeof(RichTextboxAssistant)
			,new FrameworkPropertyMetadata((String) null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
												 OnBoundDocumentChanged));

		// Marks a box that was disabled because its bound HTML could not be loaded.
		private static readonly DependencyProperty DisabledOnLoadError = DependencyProperty.RegisterAttached("DisabledOnLoadError"
			,typeof(bool), typeof(RichTextboxAssistant), new PropertyMetadata(false));

		// The box whose own text change is currently being written back.
		private static RichTextBox updatingBox;

		private static void OnBoundDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var box = d as RichTextBox;
			// Skips the reload when the change came from this box's own TextChanged write-back;
			// otherwise every keystroke would rebuild the document under the user.
			if(box == null || box == updatingBox)
			{
				return;
			}

			// Detaching first keeps the clearing and reloading of blocks below from being written
			// back as an edit.
			RemoveEventHandler(box);

			try
			{
				var xaml = GetBoundDocument(d);
				// Clearing happens before the empty check, so null or empty HTML leaves an empty
				// document.
				box.Document.Blocks.Clear();
				if(!string.IsNullOrEmpty(xaml))
				{
					using (var mem = new MemoryStream(Encoding.UTF8.GetBytes(xaml)))
					{
						// Maps the unprefixed and "x" prefixes to the WPF presentation and XAML
						// namespaces so the converted markup resolves to WPF document types.
						var contxt = new ParserContext();
						contxt.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
						contxt.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
						var section = XamlReader.Load(mem, contxt) as Section;
						box.Document.Blocks.Add(section);
					}
				}

				// Re-enables only a box this class disabled after a failed load, leaving boxes
				// disabled elsewhere untouched.
				if ((bool)box.GetValue(DisabledOnLoadError))
				{
					box.ClearValue(DisabledOnLoadError);
					box.IsEnabled = true;
				}
				// Handlers are reattached only after a successful load, so a box showing the error
				// text writes nothing back.
				AttachEventHandler(box);
			} catch (Exception exc)
			{
				Logger<Logger>.Warn(exc);
				// Shows a translated error text in red and disables the box until a later value
				// loads without error.
				box.Document.Blocks.Add(new Paragraph(new Run(LanguageContext.Instance.Dictionary.Translate<String>("Error_HTML_Parse","Text"))) {Foreground = Brushes.Red});
				box.IsEnabled = false;
				box.SetValue(DisabledOnLoadError, true);
			}
		}


		private static void RemoveEventHandler(RichTextBox box)
		{
			var binding = BindingOperations.GetBinding(box, BoundDocument);
			if (binding != null)
			{
				// Default and LostFocus both write on lost focus; any other trigger writes on
				// every text change.
				if ((binding.UpdateSourceTrigger == UpdateSourceTrigger.Default) || (binding.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus))
				{
					box.LostFocus -= HandleLostFocus;
				}
				else
				{
					box.TextChanged -= HandleTextChanged;
				}
			}
		}


		/// <summary>
		/// Uses the same trigger test as RemoveEventHandler, so the handler removed on the next
		/// reload is the one added here.
		/// </summary>
		private static void AttachEventHandler(RichTextBox box)
		{
			var binding = BindingOperations.GetBinding(box, BoundDocument);
			if (binding != null)
			{
				if ((binding.UpdateSourceTrigger == UpdateSourceTrigger.Default) || (binding.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus))
				{
					box.LostFocus += HandleLostFocus;
				}
				else
				{
					box.TextChanged += HandleTextChanged;
				}
			}
		}


		private static void HandleLostFocus(object sender, RoutedEventArgs e)
		{
			var box = sender as RichTextBox;
			var textRange = new TextRange(box.Document.ContentStart, box.Document.ContentEnd);
			using (var memstream = new MemoryStream())
			{
				// Serializes the whole document as XAML and reads it back as a UTF-8 string.
				textRange.Save(memstream, DataFormats.Xaml);
				var xaml = Encoding.UTF8.GetString(memstream.ToArray());

				SetBoundDocument(box, xaml);
			}
		}


		private static void HandleTextChanged(object sender, RoutedEventArgs e)
		{
			var box = sender as RichTextBox;
			var textRange = new TextRange(box.Document.ContentStart, box.Document.ContentEnd);
			using (var memstream = new MemoryStream())
			{
				textRange.Save(memstream, DataFormats.Xaml);
				var xaml = Encoding.UTF8.GetString(memstream.ToArray());

				// Set the Xaml on the dependencyproperty and with that also update the
				// source property.
				updatingBox = box;
				// The finally resets updatingBox even if the HTML conversion throws, so later
				// changes to this box still reload it.
				try
				{
					SetBoundDocument(box, xaml);
				}
				finally
				{
					updatingBox = null;
				}
			}
		}


		/// <summary>
		/// Returns XAML converted from the stored HTML, not the stored value itself; null or empty
		/// HTML gives an empty string.
		/// </summary>
		public static string GetBoundDocument(DependencyObject dp)
		{
			var xaml = dp.GetValue(BoundDocument) as string;

			string xamlText = string.Empty;
			if(!string.IsNullOrEmpty(xaml))
			{
				xamlText = HtmlToXamlConverter.ConvertHtmlToXaml(xaml, false);
			}

			return xamlText;
		}


		public static void SetBoundDocument(DependencyObject dp, string value)
		{ 
			string xaml = value;
			// Converts the XAML to HTML before storing, so values written through this method are
			// HTML.
			string html = HtmlFromXamlConverter.ConvertXamlToHtml(xaml, false); 
			dp.SetValue(BoundDocument, html); 
		}
	}
}
