/*
 * Turns a small HTML-like markup string into a WPF FlowDocument and shows it in a RichTextBox
 * through the FormattedText attached property. Process wraps plain input in an <xml> root, turns
 * newlines into <br/>, and parses it with XmlDocument. InternalProcess then walks the nodes
 * recursively, mapping tags to Span, Bold, Italic, Underline, Hyperlink, List and image inlines.
 * The change callback serializes the result to XAML and reloads it on the application dispatcher,
 * then hooks every Hyperlink it finds to a handler that opens the link with the executable
 * associated with the help file. The static constructor computes the help file path once; help
 * links and that handler share it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml;

namespace ZalvaTix.Classes
{
	public static class RichTextBoxHelper
	{
		#region Attached property FormattedText
		/// <summary>
		/// Default is the empty string; every change runs FormattedTextChanged, which rebuilds the
		/// document of the RichTextBox the property is attached to.
		/// </summary>
		public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
			"FormattedText", typeof(string), typeof(RichTextBoxHelper), new UIPropertyMetadata("", new PropertyChangedCallback(FormattedTextChanged)));

		/// <summary>
		/// A null object yields the empty string instead of throwing.
		/// </summary>
		public static string GetFormattedText(DependencyObject obj)
		{
			if (obj != null)
				return ((string)obj.GetValue(FormattedTextProperty));
			else
				return "";
		}

		/// <summary>
		/// A null object is silently ignored.
		/// </summary>
		public static void SetFormattedText(DependencyObject obj, string value)
		{
			if (obj != null)
				obj.SetValue(FormattedTextProperty, value);
		}
		#endregion

		/// <summary>
		/// Path to the help entry page, one directory above the assembly's folder; used both to
		/// build &lt;help&gt; link targets and to look up the program that opens clicked links.
		/// </summary>
		static string htmlHelpFile;

		static RichTextBoxHelper()
		{
			htmlHelpFile = "";

			htmlHelpFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Combine keeps the ".." segment as written, e.g. an assembly in X\bin gives
			// X\bin\..\Help\HTML5_Tripane_English\Default.htm.
			htmlHelpFile = Path.Combine(htmlHelpFile, "..", "Help", "HTML5_Tripane_English", "Default.htm");
		}

		private static void FormattedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			MemoryStream stream;
			// A non-string value becomes null, for which Process returns an empty document.
			string newValue = e.NewValue as string;

			// Objects other than a RichTextBox that carry the property are left unchanged.
			if (sender is RichTextBox richTextBox)
			{
				FlowDocument resultFlowDoc = Process(newValue);

				stream = new MemoryStream();
				// The document is serialized here and rebuilt from the stream inside the
				// dispatcher callback, so the control receives a copy created on the application
				// dispatcher's thread; Position must be reset or XamlReader would read from the
				// end.
				XamlWriter.Save(resultFlowDoc, stream);
				stream.Position = 0;

				// The work is queued, so the stream stays open until the callback disposes it
				// after loading.
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
				{
					FlowDocument doc = (FlowDocument)XamlReader.Load(stream);
					// Event handlers are not part of the XAML, so RequestNavigate is attached to
					// the reloaded copy's hyperlinks here.
					foreach (Hyperlink hyper in GetVisuals(doc).OfType<Hyperlink>())
					{
						hyper.RequestNavigate += Hyper_RequestNavigate;
					}
					richTextBox.Document = doc;
					stream.Dispose();
				}));
			}
		}

		/// <summary>
		/// Depth-first, parent-before-children walk of the logical tree; only DependencyObject
		/// children are yielded, so plain string children are skipped.
		/// </summary>
		private static IEnumerable<DependencyObject> GetVisuals(DependencyObject root)
		{
			foreach (DependencyObject child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
			{
				yield return child;
				foreach (DependencyObject descendants in GetVisuals(child))
					yield return descendants;
			}
		}

		/// <summary>
		/// Null or empty input returns an empty FlowDocument; input already starting with
		/// "&lt;xml&gt;" is parsed exactly as given.
		/// </summary>
		public static FlowDocument Process(string value, bool rethrow = false)
		{
			FlowDocument resultFlowDoc = new FlowDocument();

			if (value != null && value.Length > 0)
			{
				if (!value.StartsWith("<xml>", StringComparison.Ordinal))
				{
					// Example: "a\n<ul><li>x</li></ul>\nb" becomes
					// "a<br/><ul><li>x</li></ul><br/>b", then the list rules drop both breaks,
					// since the list is added as its own block anyway.
					value = value.Replace("\n", "<br/>");
					value = value.Replace("<br/><ul>", "<ul>");
					value = value.Replace("<br/><ol>", "<ol>");
					value = value.Replace("</ul><br/>", "</ul>");
					value = value.Replace("</ol><br/>", "</ol>");
					value = "<xml>" + value + "</xml>";
				}

				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver the parser does not fetch external resources referenced by the
				// markup.
				xmlDoc.XmlResolver = null;
				try
				{
					xmlDoc.LoadXml(value);
				}
				catch (XmlException xmlEx)
				{
					RuntimeLogger.Instance.Log($"RichTextBoxHelper: XmlException: {xmlEx.Message}", LogMsgType.Undefined, LogMsgLevel.Critical);
					try // Try again, so the ChildNodes[0] is still valid
					{
						// The replacement document has an <x> root holding the escaped parser
						// message, so the message is rendered in place of the faulty content.
						xmlDoc.LoadXml($"<x>Error in LoadXml():\n{System.Security.SecurityElement.Escape(xmlEx.Message)}</x>");
					}
					catch (XmlException xmlEx2)
					{
						MessageBox.Show(xmlEx2.Message);
					}
					// With rethrow set, the original XmlException propagates after logging;
					// otherwise processing continues with the error document.
					if (rethrow)
						throw;
				}

				// The root element itself produces nothing; only its children are converted into
				// the document.
				InternalProcess(resultFlowDoc, xmlDoc.ChildNodes[0]);
			}
			return (resultFlowDoc);
		}

		private static Paragraph NewParagraph() => new Paragraph { Margin = new Thickness(0), Padding = new Thickness(0) };

		/// <summary>
		/// Returns the last paragraph when the document ends with one, else a new paragraph not yet
		/// in the document, so consecutive document-level text and inlines share one paragraph and
		/// new ones start after a list.
		/// </summary>
		private static Paragraph GetAvailableParagraph(FlowDocument flowDoc)
		{
			Paragraph curParagraph = null;
			if (flowDoc.Blocks.Count > 0)
			{
				if (flowDoc.Blocks.LastBlock is Paragraph)
					curParagraph = (Paragraph)flowDoc.Blocks.LastBlock;
				else
					curParagraph = NewParagraph();
			}
			else
			{
				curParagraph = NewParagraph();
			}
			return (curParagraph);
		}

		/// <summary>
		/// Text can go into a Paragraph, Span or Run; for other targets, such as a List receiving
		/// non-whitespace text directly inside &lt;ul&gt;, it is logged and dropped.
		/// </summary>
		private static void AddStringToFCElement(FrameworkContentElement fcElement, string text)
		{
			if (fcElement is FlowDocument fd)
			{
				Paragraph curParagraph = GetAvailableParagraph(fd);
				curParagraph.Inlines.Add(text);
				fd.Blocks.Add(curParagraph);
			}
			else if (fcElement is Block block)
			{
				if (block is Paragraph para)
				{
					para.Inlines.Add(text);
				}
				else
				{
					RuntimeLogger.Instance.Log($"XmlText cannot be inserted into Block of type {block.GetType()} yet", LogMsgType.Undefined, LogMsgLevel.Default);
				}
			}
			else if (fcElement is Inline inline)
			{
				if (inline is Span span)
				{
					span.Inlines.Add(text);
				}
				else if (inline is Run run)
				{
					run.Text += text;
				}
				else
				{
					RuntimeLogger.Instance.Log($"XmlText cannot be inserted into Inline of type {inline.GetType()} yet", LogMsgType.Undefined, LogMsgLevel.Default);
				}
			}
		}

		/// <summary>
		/// A Run cannot contain a LineBreak, so a break aimed at a Run goes to the Run's parent;
		/// breaks into non-paragraph blocks are dropped.
		/// </summary>
		private static void AddLineBreak(FrameworkContentElement fcElement)
		{
			if (fcElement is FlowDocument fd)
			{
				Paragraph curParagraph = GetAvailableParagraph(fd);
				curParagraph.Inlines.Add(new LineBreak());
				fd.Blocks.Add(curParagraph);
			}
			else if (fcElement is Block block)
			{
				if (block is Paragraph para)
				{
					para.Inlines.Add(new LineBreak());
				}
			}
			else if (fcElement is Inline inline)
			{
				if (inline is Span span)
				{
					span.Inlines.Add(new LineBreak());
				}
				else if (inline is Run run)
				{
					if (run.Parent is FrameworkContentElement fce)
						AddLineBreak(fce);
				}
			}
		}

		/// <summary>
		/// Container tags create a fresh Span, recurse into it with the node's children, then wrap
		/// or place that Span, so nesting such as &lt;b&gt;&lt;i&gt;x&lt;/i&gt;&lt;/b&gt; is built
		/// bottom-up.
		/// </summary>
		private static void InternalProcess(FrameworkContentElement fcElement, XmlNode xmlNode)
		{
			foreach (XmlNode node in xmlNode)
			{
				#region XmlText
				if (node is XmlText)
				{
					// Empty text nodes add nothing.
					if (!String.IsNullOrEmpty(node.InnerText))
					{
						AddStringToFCElement(fcElement, node.InnerText);
					}
				}
				#endregion

				#region XmlElement
				else if (node is XmlElement xmlElement)
				{
					String name = node.Name.ToLower(CultureInfo.InvariantCulture);
					// A new brush is built for each element, whether or not it becomes a link.
					SolidColorBrush linkBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0EEC8B");
					switch (name)
					{
						#region <a ...>
						case "a":
							Span span = new Span();
							InternalProcess(span, node);

							Hyperlink link = new Hyperlink(span);
							link.Foreground = linkBrush;
							// An absolute href wins; a relative or missing href falls back to the
							// element's text, and if that is not an absolute URI either, the link
							// gets no NavigateUri.
							if (TryGetUriFromHref(node, out Uri navigateUri) || TryGetUriFromContent(node, out navigateUri))
								link.NavigateUri = navigateUri;
							AddInlineToFCElement(fcElement, link);
							break;
						#endregion

						#region <help>
						case "help":
							// A <help> element without an id is dropped together with its content.
							if (node.Attributes["id"] == null)
							{
								break;
							}

							string helpUri = $@"file:///{htmlHelpFile}";
							if (!Uri.TryCreate(String.Format(CultureInfo.InvariantCulture, "{0}#cshid={1}", helpUri, node.Attributes["id"].Value), UriKind.Absolute, out Uri helpPage))
							{
								break;
							}
							span = new Span();
							InternalProcess(span, node);

							Hyperlink helpLink = new Hyperlink(span);
							helpLink.Foreground = linkBrush;
							helpLink.NavigateUri = helpPage;
							AddInlineToFCElement(fcElement, helpLink);
							break;
						#endregion

						#region <b>
						case "b":
							span = new Span();
							InternalProcess(span, node);

							Bold bold = new Bold(span);
							AddInlineToFCElement(fcElement, bold);
							break;
						#endregion

						#region <br>
						case "br":
							AddLineBreak(fcElement);
							break;
						#endregion

						#region <i>
						case "i":
							span = new Span();
							InternalProcess(span, node);

							Italic italic = new Italic(span);
							AddInlineToFCElement(fcElement, italic);
							break;
						#endregion

						#region <li>
						case "li":
							span = new Span();
							InternalProcess(span, node);

							Paragraph p = new Paragraph(span) { Margin = new Thickness(0) };
							ListItem li = new ListItem(p);
							// An <li> outside a list is logged and its content is lost.
							if (fcElement is List)
							{
								var list = (fcElement as List);
								list.ListItems.Add(li);
							}
							else
							{
								RuntimeLogger.Instance.Log($"<li> must be a child of <ul> or <ol>", LogMsgType.Undefined, LogMsgLevel.Default);
							}
							break;
						#endregion

						#region <u>
						case "u":
							span = new Span();
							InternalProcess(span, node);

							Underline underline = new Underline(span);
							AddInlineToFCElement(fcElement, underline);
							break;
						#endregion

						#region <ul>
						case "ul":
							List ulist = new List();
							ulist.MarkerStyle = TextMarkerStyle.Disc;
							ulist.Margin = new Thickness(0);
							ulist.Padding = new Thickness(10, 0, 0, 0);
							InternalProcess(ulist, node);

							// A list nested inside anything but the document root is built and
							// then discarded, so its items do not appear.
							if (fcElement is FlowDocument)
							{
								(fcElement as FlowDocument).Blocks.Add(ulist);
							}
							else
							{
								RuntimeLogger.Instance.Log($"<ul> is only supported on root level yet.", LogMsgType.Undefined, LogMsgLevel.Default);
							}
							break;
						#endregion

						#region <ol>
						case "ol":
							List olist = new List();
							olist.MarkerStyle = TextMarkerStyle.Decimal;
							olist.Margin = new Thickness(0);
							olist.Padding = new Thickness(10, 0, 0, 0);
							InternalProcess(olist, node);

							if (fcElement is FlowDocument)
							{
								(fcElement as FlowDocument).Blocks.Add(olist);
							}
							else
							{
								RuntimeLogger.Instance.Log($"<ol> is only supported on root level yet.", LogMsgType.Undefined, LogMsgLevel.Default);
							}
							break;
						#endregion

						#region <span>
						case "span":
							span = new Span();
							InternalProcess(span, node);

							// At document level a span gets its own paragraph; inside any other
							// element the span and its content are dropped.
							if (fcElement is FlowDocument flowDocument)
							{
								Paragraph spanParagraph = new Paragraph();
								spanParagraph.Margin = new Thickness(0);
								spanParagraph.Inlines.Add(span);
								flowDocument.Blocks.Add(spanParagraph);
							}
							break;
						#endregion

						#region <c>
						case "c":
							// <c> inserts a fixed 10-pixel-high icon image from the application's
							// resources and ignores any content.
							var iconBitmap = new BitmapImage(new Uri("pack://application:,,,/ZalvaTix;component/Assets/action.white.10.png", UriKind.RelativeOrAbsolute));
							var iconImage = new System.Windows.Controls.Image();
							iconImage.Source = iconBitmap;
							iconImage.Height = 10;
							// Left, Top, Right, Bottom
							iconImage.Margin = new Thickness(0, 3, 4, -1);
							AddUIElementToFCElement(fcElement, iconImage);
							break;
						#endregion

						default:
							RuntimeLogger.Instance.Log($"Unknown tag used: <{name}>.", LogMsgType.Undefined, LogMsgLevel.Default);
							break;
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// At document level each UI element gets a new paragraph; inside a Span or Paragraph it is
		/// appended; any other target drops it.
		/// </summary>
		private static void AddUIElementToFCElement(FrameworkContentElement fcElement, UIElement uiElement)
		{
			if (fcElement is FlowDocument flowDocument)
			{
				var p = new Paragraph();
				p.Margin = new Thickness(0);
				AddUIElementToBlock(p, uiElement);
				flowDocument.Blocks.Add(p);
			}
			else if (fcElement is Inline)
			{
				if (fcElement is Span span)
				{
					span.Inlines.Add(uiElement);
				}
			}
			else if (fcElement is Block)
			{
				if (fcElement is Paragraph p)
				{
					AddUIElementToBlock(p, uiElement);
				}
			}
		}

		/// <summary>
		/// Inlines go into the current document paragraph, a Span, or a Paragraph; a Run, List or
		/// other block target drops them, e.g. &lt;b&gt; directly inside &lt;ul&gt;.
		/// </summary>
		private static void AddInlineToFCElement(FrameworkContentElement fcElement, Inline inlineItem)
		{
			if (fcElement is FlowDocument flowDocument)
			{
				Paragraph curParagraph = GetAvailableParagraph(flowDocument);
				AddInlineToBlock(curParagraph, inlineItem);
				flowDocument.Blocks.Add(curParagraph);
			}
			else if (fcElement is Inline)
			{
				if (fcElement is Span span)
				{
					span.Inlines.Add(inlineItem);
				}
			}
			else if (fcElement is Block)
			{
				if (fcElement is Paragraph p)
				{
					AddInlineToBlock(p, inlineItem);
				}
			}
		}

		private static void AddUIElementToBlock(Paragraph block, UIElement uiElement)
		{
			block.Inlines.Add(uiElement);
		}

		private static void AddInlineToBlock(Paragraph block, Inline inline)
		{
			block.Inlines.Add(inline);
		}

		/// <summary>
		/// The executable is looked up for the help file, not for the clicked URI, so every link,
		/// including href links, is opened by that program with the absolute URI as argument;
		/// values above 32 mean success, as with the Win32 FindExecutable convention.
		/// </summary>
		private static void Hyper_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			int iRetval = WinApi.TryFindExecutable(htmlHelpFile, null, out string executable);
			if (iRetval > 32)
			{
				System.Diagnostics.Process.Start(executable, e.Uri.AbsoluteUri);
			}
			else
			{
				RuntimeLogger.Instance?.Log($"RichTextBoxHelper: Could not find HTML executable. Error code: {iRetval}", LogMsgType.Undefined, LogMsgLevel.Warning);
			}
			// Marking the event handled stops further handling of the navigation request.
			e.Handled = true;
		}

		static bool TryGetUriFromHref(XmlNode node, out Uri navigateUri)
		{
			bool result = false;
			navigateUri = null;

			// A missing href or a value that is not an absolute URI returns false with a null URI.
			if (node.Attributes["href"] != null)
			{
				result = Uri.TryCreate(node.Attributes["href"].Value, UriKind.Absolute, out navigateUri);
			}

			return result;
		}

		static bool TryGetUriFromContent(XmlNode node, out Uri navigateUri)
		{
			return Uri.TryCreate(node.InnerText, UriKind.Absolute, out navigateUri);
		}
	}
}
