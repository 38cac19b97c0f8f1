/*
 * Converts between WPF FlowDocument content and Evernote-style note markup in both directions.
 * Writing walks blocks and inlines recursively and emits p, font, u, em, strong, span and br
 * elements, mapping font sizes onto HTML sizes 1 to 7. Reading walks XML nodes recursively,
 * keeping the current WPF container as the target, and builds Paragraphs, Runs, Spans and
 * formatting inlines. BackgroundColor is shared state: reading a div style sets it, and writing
 * puts it into the outer div's style. LimitFontSize snaps Run sizes to the same table of valid
 * sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Xml.Linq;

namespace BulletinBoard.EvernoteBoard
{
	class FlowDocumentNoteConverter
	{
		/// <summary>
		/// The whole note body goes inside one div whose style carries the background colour, e.g.
		/// BACKGROUND-COLOR:#ffffff when BackgroundColor is "#ffffff"; on reading, ParseStyle
		/// lowercases that key to background-color.
		/// </summary>
		public void ConvertFlowDocumentToNote(FlowDocument doc, XElement ennote)
		{
			XElement xml = new XElement("div");
			ennote.Add(xml);
			XmlHelper.SetAttribute(xml, STYLE, BACKGROUND_COLOR + BackgroundColor);

			foreach (Block block in doc.Blocks)
			{
				ConvertTextElementToNote(block, xml);
			}
		}

		/// <summary>
		/// Content is first built into a temporary Section, because AddBlock and AddInline need a
		/// container to attach to, and then moved into doc, replacing what it had.
		/// </summary>
		public void ConvertFlowDocumentFromNote(FlowDocument doc, XElement ennote)
		{
			Section block = new Section();
			ConvertTextElementFromNote(ennote, block);

			// Copying to a list first keeps the loop off the section's own collection while its
			// blocks are handed to doc.
			List<Block> blocks = new List<Block>(block.Blocks);
			doc.Blocks.Clear();
			foreach (Block e in blocks)
			{
				doc.Blocks.Add(e);
			}
		}

		// 1 Inline に 1 Run という前提
		private void ConvertTextElementToNote(TextElement textElement, XElement note)
		{
			if( textElement is Paragraph ){
				Paragraph p = (Paragraph)textElement;
				XElement xml = new XElement( "p" );

				if (p.TextAlignment == TextAlignment.Right)
				{
					MyDebug.WriteLine("TextAlignment:Right");
					XmlHelper.SetAttribute(xml, ALIGN, ALIGN_RIGHT);
				}
				else if (p.TextAlignment == TextAlignment.Center)
				{
					MyDebug.WriteLine("TextAlignment:Center");
					XmlHelper.SetAttribute(xml, ALIGN, ALIGN_CENTER);
				}
				else if (p.TextAlignment == TextAlignment.Left)
				{
					MyDebug.WriteLine("TextAlignment:Left");
					XmlHelper.SetAttribute(xml, ALIGN, ALIGN_LEFT);
				}

				foreach (Inline inline in p.Inlines)
				{
					ConvertTextElementToNote(inline, xml);
				}
				note.Add(xml);
			}else if( textElement is Run ){
				Run run = (Run)textElement;
				XElement xml = new XElement( "font" );

				// Formatting tags nest inside the font element in the order u, em, strong, and the
				// text goes into the innermost one; a bold italic Run "Hi" becomes
				// <font><em><strong>Hi</strong></em></font>, while color and size stay on the
				// outer font.
				XElement last = xml;
				bool isUnderline = false;

				// A Run counts as underlined only if it has decorations and contains every
				// decoration of the standard underline set.
				if( run.TextDecorations != null && 0 < run.TextDecorations.Count ){
					isUnderline = true;
					foreach (TextDecoration textDeco in TextDecorations.Underline)
					{
						if (!run.TextDecorations.Contains(textDeco))
						{
							isUnderline = false;
						}
					}
				}

				if (isUnderline)
				{
					MyDebug.WriteLine("Underline");
					XElement ux = new XElement("u");
					last.Add(ux);
					last = ux;
				}

				if (run.FontStyle == FontStyles.Italic)
				{
					MyDebug.WriteLine("Italic");
					XElement ex = new XElement("em");
					last.Add(ex);
					last = ex;
				}

				if (run.FontWeight == FontWeights.Bold)
				{
					MyDebug.WriteLine("Bold");
					XElement ex = new XElement("strong");
					last.Add(ex);
					last = ex;
				}

				SolidColorBrush brush = run.Foreground as SolidColorBrush;
				if (brush != null)
				{
					string rgb = RgbFromColor(brush.Color);
					MyDebug.WriteLine("Foreground [{0}] Color [{1}]", brush, rgb);
					XmlHelper.SetAttribute(xml, COLOR, rgb);
				}

				// Note で size=1..7 の指定は uses EvernoteFontSize1 to EvernoteFontSize7
				double fontSize = run.FontSize;
				// Size 12 maps to 3, the default, so no size attribute is written; 14 maps to 5
				// and is written as size="5".
				int htmlFontSize = RtfFontSizeToHtmlFontSize(fontSize);
				if (htmlFontSize != DEFAULT_HTML_FONTSIZE)
				{
					MyDebug.WriteLine("FontSize [{0}] ({1})", htmlFontSize, fontSize);
					XmlHelper.SetAttribute(xml, SIZE, htmlFontSize.ToString());
				}

				last.Value = run.Text;
				note.Add(xml);
			}else if (textElement is LineBreak)
			{
				// LineBreak は自分で改行コードが出力される模様
				XElement xml = new XElement("br");
				note.Add(xml);
			}else if (textElement is Span)
			{
				// Only the kind of Span is recorded, as strong, u, em or plain span; its children
				// are converted recursively into that element.
				Span span = (Span)textElement;
				XElement enspan;

				if (textElement is Bold)
				{
					enspan = new XElement("strong");
				}
				else if (textElement is Underline)
				{
					enspan = new XElement("u");
				}
				else if (textElement is Italic)
				{
					enspan = new XElement("em");
				}
				else
				{
					enspan = new XElement("span");
				}

				note.Add(enspan);
				foreach (Inline inline in span.Inlines)
				{
					ConvertTextElementToNote(inline, enspan);
				}
			}
			else
			{
				MyDebug.WriteLine("Invalid TextElement " + textElement);
				MyDebug.Assert(false);
			}
		}


		/// <summary>
		/// Only a Section accepts blocks, so a p element is only placed when the current container
		/// is the top-level Section; elsewhere this logs and asserts.
		/// </summary>
		private void AddBlock( TextElement textElement, Block block )
		{
			if( textElement is Section ){
				((Section)textElement).Blocks.Add( block );
			}else
			{
				MyDebug.WriteLine( "Cannot add Block to [{0}]", textElement );
				MyDebug.Assert( false );
			}
		}

		/// <summary>
		/// Inlines reaching the Section level are each wrapped in a new Paragraph, so top-level
		/// text "a&lt;br/&gt;b" becomes three paragraphs: one for "a", one for the line break and
		/// one for "b".
		/// </summary>
		private void AddInline( TextElement textElement, Inline inline )
		{
			if( textElement is Paragraph ){
				((Paragraph)textElement).Inlines.Add( inline );
			}else if( textElement is Span ){
				((Span)textElement).Inlines.Add( inline );
			}
			else if( textElement is Section ){
				Paragraph p = new Paragraph();
				p.Inlines.Add( inline );
				((Section)textElement).Blocks.Add( p );
			}else{
				MyDebug.WriteLine( "Cannot add Inline to [{0}]", textElement );
			}
		}


		/// <summary>
		/// True when the element is empty, or holds a single chain of single-child elements ending
		/// in text or nothing: &lt;font&gt;&lt;b&gt;x&lt;/b&gt;&lt;/font&gt; is true,
		/// &lt;font&gt;a&lt;b&gt;x&lt;/b&gt;&lt;/font&gt; is false.
		/// </summary>
		private bool HasSingleDescendant(XElement element)
		{
			int count = element.Nodes().Count();
			if (0 == count)
			{
				return true;
			}
			else if (1 == count)
			{
				XNode node = element.Nodes().First();
				XElement elm = node as XElement;
				if (null != elm)
				{
					return HasSingleDescendant(elm);
				}
				else if (node is XText)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Set while reading a div's background-color style and used as the style value when
		/// writing the outer div.
		/// </summary>
		public string BackgroundColor{get;set;}

		/// <summary>
		/// Recursive; textElement is the WPF container that new content attaches to, and when it is
		/// a Run, the formatting tags set properties on that Run instead of creating new inlines.
		/// </summary>
		private void ConvertTextElementFromNote(XElement element, TextElement textElement)
		{
			foreach (XNode node in element.Nodes())
			{
				if (node is XElement)
				{
					XElement elm = (XElement)node;
					if (CompareIgnoreCase(elm.Name.LocalName, "p"))
					{
						MyDebug.WriteLine("p: " + XmlHelper.WriteToString(elm));
						Paragraph p = new Paragraph();
						string alignment = XmlHelper.GetAttribute(elm, ALIGN);
						if (CompareIgnoreCase(ALIGN_LEFT, alignment))
						{
							p.TextAlignment = TextAlignment.Left;
						}
						else if (CompareIgnoreCase(ALIGN_CENTER, alignment))
						{
							p.TextAlignment = TextAlignment.Center;
						}
						else if (CompareIgnoreCase(ALIGN_RIGHT, alignment))
						{
							p.TextAlignment = TextAlignment.Right;
						}

						AddBlock(textElement, p);
						ConvertTextElementFromNote(elm, p);
					}
					else if (CompareIgnoreCase(elm.Name.LocalName, "b") || CompareIgnoreCase(elm.Name.LocalName, "strong") )
					{
						MyDebug.WriteLine("b: " + XmlHelper.WriteToString(elm));
						if (textElement is Run)
						{
							Run run = (Run)textElement;
							run.FontWeight = FontWeights.Bold;
							ConvertTextElementFromNote(elm, run);
						}
						else
						{
							MyDebug.WriteLine(" Add Bold");
							Bold bold = new Bold();
							AddInline(textElement, bold);
							ConvertTextElementFromNote(elm, bold);
						}
					}
					else if (CompareIgnoreCase(elm.Name.LocalName, "u"))
					{
						MyDebug.WriteLine("u: " + XmlHelper.WriteToString(elm));
						if (textElement is Run)
						{
							Run run = (Run)textElement;
							run.TextDecorations.Add( TextDecorations.Underline );
							ConvertTextElementFromNote(elm, run);
						}
						else
						{
							MyDebug.WriteLine(" Add Underline");
							Underline underline = new Underline();
							AddInline(textElement, underline);
							ConvertTextElementFromNote(elm, underline);
						}
					}
					else if (CompareIgnoreCase(elm.Name.LocalName, "i") || CompareIgnoreCase(elm.Name.LocalName, "em") )
					{
						MyDebug.WriteLine("i: " + XmlHelper.WriteToString(elm));
						if (textElement is Run)
						{
							Run run = (Run)textElement;
							run.FontStyle = FontStyles.Italic;
							ConvertTextElementFromNote(elm, run);
						}
						else
						{
							MyDebug.WriteLine(" Add Italic");
							Italic italic = new Italic();
							AddInline(textElement, italic);
							ConvertTextElementFromNote(elm, italic);
						}
					}
					else if (CompareIgnoreCase(elm.Name.LocalName, "br"))
					{
						// 改行は、空でタグを表現
						MyDebug.WriteLine("br: " + XmlHelper.WriteToString(elm));
						LineBreak br = new LineBreak();
						AddInline(textElement, br);
					}
					else if (CompareIgnoreCase(elm.Name.LocalName, "span"))
					{
						MyDebug.WriteLine("span: " + XmlHelper.WriteToString(elm));
						Span xspan = new Span();

						// Web Clipper の書き出し
						//< span style = "color: rgb(0, 0, 0); font-family: Tahoma; font-size: x-small">
						Dictionary<string,string> style = ParseStyle(elm);
						// Style values arrive lowercased from ParseStyle; a colour like rgb(0, 0,
						// 0) is not understood by RgbToColor and is left unset.
						if( null != style )
						{
							string color;
							if (style.TryGetValue(COLOR, out color))
							{
								System.Windows.Media.Color c;
								if (RgbToColor(color, out c))
								{
									MyDebug.WriteLine("span: color from style [{0}]", color);
									SolidColorBrush cb = new SolidColorBrush(c);
									xspan.Foreground = cb;
								}

							}

							string value;
							if (style.TryGetValue(STYLE_FONT_SIZE, out value))
							{
								double size = RtfFontSizeFromHtmlStyleFontSize(value);
								MyDebug.WriteLine("span: font-size from style [{0}] [{1}]", size, value);
								xspan.FontSize = size;
							}
						}

						AddInline(textElement, xspan);
						ConvertTextElementFromNote(elm, xspan);
					}
					else if (CompareIgnoreCase(elm.Name.LocalName, "font"))
					{
						// Note 中の書式は　font の color, font の style, size, style 
						MyDebug.WriteLine(" font: " + XmlHelper.WriteToString(elm));
						System.Windows.Media.Brush br = null;
						// The size attribute is converted only when it is not the default 3;
						// size="5" gives 14, while size="4" gives 13, which differs from 12 and so
						// is applied.
						string rgb = XmlHelper.GetAttribute(elm, COLOR);
						if ( false == string.IsNullOrEmpty(rgb) )
						{
							MyDebug.WriteLine("color: " + rgb);
							System.Windows.Media.Color color;
							if (RgbToColor(rgb, out color))
							{
								br = new SolidColorBrush(color);
							}
						}

						// font-size では無く、font size　-> 
						// x-small が 1 ぐらいから始まるので、注意。
						double fontSize = 0.0;
						// A fontSize of 0.0 means no size was found and leaves the inherited size
						// in place; int.Parse throws on a non-numeric size.
						string fontValue = XmlHelper.GetAttribute(elm, SIZE);
						if( false == string.IsNullOrEmpty(fontValue))
						{
							int htmlFontSize = int.Parse(fontValue);
							MyDebug.WriteLine(" size: " + fontValue);
							if( DEFAULT_HTML_FONTSIZE != htmlFontSize )
							{
								double rtfFontSize = RtfFontSizeFromHtmlFontSize(htmlFontSize);
								if (rtfFontSize != DEFAULT_FONT_SIZE)
								{
									fontSize = rtfFontSize;
								}
							}
						}

						// Colour and size in a style attribute are read after the font attributes,
						// so they override them.
						Dictionary<string, string> style = ParseStyle(elm);
						if (null != style)
						{
							string color;
							if (style.TryGetValue(COLOR, out color))
							{
								System.Windows.Media.Color c;
								if (RgbToColor(color, out c))
								{
									MyDebug.WriteLine("span: color from style [{0}]", color);
									br = new SolidColorBrush(c);
								}

							}

							string value;
							if (style.TryGetValue(STYLE_FONT_SIZE, out value))
							{
								fontSize = RtfFontSizeFromHtmlStyleFontSize(value);
								MyDebug.WriteLine("span: font-size from style [{0}] [{1}]", fontSize, value);
							}
						}

						ParseStyle(elm);

						// Run と span の使い分けは不明
						// 子要素が、Text だけであれば、Run を採用する。
						// もっとスマートな実装はありそう
						if (HasSingleDescendant(elm) && !elm.Descendants().Any(d => CompareIgnoreCase(d.Name.LocalName, "span") || CompareIgnoreCase(d.Name.LocalName, "br")))
						{
							// A Run is used when the font holds only a single chain ending in text
							// and no span or br; in that case nested b, u and i tags set
							// properties on that Run.
							MyDebug.WriteLine(" add Run");
							Run run = GetOrAddRun(textElement);
							if (null != br)
							{
								run.Foreground = br;
							}
							if (0.0 < fontSize)
							{
								run.FontSize = fontSize;
							}
							ConvertTextElementFromNote(elm, run);
						}
						else
						{
							// Mixed or multi-child content goes into a Span so that each child can
							// become its own inline.
							MyDebug.WriteLine(" add Span");
							Span span = new Span();
							AddInline(textElement, span);
							if (null != br)
							{
								span.Foreground = br;
							}
							if (0.0 < fontSize)
							{
								span.FontSize = fontSize;
							}
							ConvertTextElementFromNote(elm, span);
						}
					}
					else if (CompareIgnoreCase(elm.Name.LocalName, "div"))
					{
						// 背景色
						MyDebug.WriteLine("div: skip");
						// The div adds no element of its own: its children attach to the current
						// container, and only its background colour is kept.
						Dictionary<string, string> style = ParseStyle(elm);
						string color;
						if (null != style && style.TryGetValue(STYLE_BACKGROUND_COLOR, out color))
						{
							MyDebug.WriteLine("color [{0}]", color);
							BackgroundColor = color;
						}
						ConvertTextElementFromNote(elm, textElement);
					}
					else
					{
						MyDebug.WriteLine("unknown element: " + XmlHelper.WriteToString(elm));
						MyDebug.Assert(false);
					}
				}
				else if (node is XText)
				{
					XText text = (XText)node;
					MyDebug.WriteLine("text: " + text.Value);

					// Text inside a Run is appended, so a Run that collects several text nodes
					// joins them in order.
					if( textElement is Run ){
						Run run = (Run)textElement;
						run.Text += text.Value;
					}
					else
					{
						Run run = new Run();
						AddInline(textElement, run);
						run.Text = text.Value;
					}
				}
				else
				{
					MyDebug.WriteLine("unknown node: " + node);
					MyDebug.Assert(false);
				}
			}
		}

		/// <summary>
		/// Returns null when there is no style attribute; otherwise splits on ';' and then ':',
		/// trims and lowercases keys and values, and skips parts that do not split into exactly two
		/// pieces. A repeated key makes Dictionary.Add throw.
		/// </summary>
		private Dictionary<string,string> ParseStyle( XElement elm )
		{
			string attr = XmlHelper.GetAttribute(elm, STYLE);
			if (false == string.IsNullOrEmpty(attr))
			{
				Dictionary<string, string> d = new Dictionary<string, string>();
				MyDebug.WriteLine("Style [{0}]", attr);
				List<string> styles = Utility.Tokenize(attr, ';');
				foreach (string s in styles)
				{
					List<string> kv = Utility.Tokenize(s, ':');
					if (2 == kv.Count)
					{
						string key = kv[0].Trim().ToLower();
						string value = kv[1].Trim().ToLower();
						MyDebug.WriteLine("style [{0}];[{1}]", key, value );
						d.Add(key, value);
					}
					else
					{
						MyDebug.WriteLine("Invalid style [{0}]", s);
					}
				}
				return d;
			}
			return null;
		}

		/// <returns>常に、Run が返る</returns>
		private Run GetOrAddRun(TextElement textElement)
		{
			// Reuses the current Run so that nested fonts keep adding to one Run.
			if (textElement is Run)
			{
				Run run = (Run)textElement;
				return run;
			}
			else
			{
				// 空の run を作る場合は、必ず new して、inline に追加する。
				Run run = new Run();
				AddInline(textElement, run);
				return run;
			}
		}

		const string ALIGN = "align";
		const string ALIGN_LEFT = "left";
		const string ALIGN_CENTER = "center";
		const string ALIGN_RIGHT = "right";

		const string SIZE = "size";
		const string COLOR = "color";
		const string BACKGROUND_COLOR = "BACKGROUND-COLOR:";

		const string STYLE = "style";
		const string STYLE_FONT_SIZE = "font-size";
		const string STYLE_BACKGROUND_COLOR = "background-color";

		/// <summary>
		/// Only Runs directly inside top-level Paragraphs are changed; Runs inside Spans or other
		/// inlines keep their size.
		/// </summary>
		public static void LimitFontSize( FlowDocument doc )
		{
			foreach (Block block in doc.Blocks)
			{
				if (block is Paragraph)
				{
					Paragraph p = (Paragraph)block;
					foreach (Inline inline in p.Inlines)
					{
						if (inline is Run)
						{
							Run run = (Run)inline;

							// Sizes below 10 become 10 and sizes above 16 become 16; a size that
							// equals a table entry is left unchanged.
							double runFontSize = run.FontSize;
							if (runFontSize < VALID_FONT_SIZES[0])
							{
								run.FontSize = VALID_FONT_SIZES.First();
								MyDebug.WriteLine("FontSize smaller than min. Run [{0}] font size [{1}] -> [{2}]", run.Text, runFontSize, run.FontSize);
							}
							else if (VALID_FONT_SIZES.Last() < runFontSize)
							{
								run.FontSize = VALID_FONT_SIZES.Last();
								MyDebug.WriteLine("FontSize larger than max. Run [{0}] font size [{1}] -> [{2}]", run.Text, runFontSize, run.FontSize);
							}
							else
							{
								for (int i = 0; i < VALID_FONT_SIZES.Length - 1; i++)
								{
									if (VALID_FONT_SIZES[i] < runFontSize
										&& runFontSize < VALID_FONT_SIZES[i + 1])
									{
										// Snaps to the nearer neighbour, and a tie goes up: 12.4
										// becomes 12, while 12.5 becomes 13.
										if (runFontSize - VALID_FONT_SIZES[i] < VALID_FONT_SIZES[i + 1] - runFontSize)
										{
											run.FontSize = VALID_FONT_SIZES[i];
											MyDebug.WriteLine("FontSize to floor. Run [{0}] font size [{1}] -> [{2}]", run.Text, runFontSize, run.FontSize);
										}
										else
										{
											run.FontSize = VALID_FONT_SIZES[i + 1];
											MyDebug.WriteLine("FontSize to ceil. Run [{0}] font size [{1}] -> [{2}]", run.Text, runFontSize, run.FontSize);
										}
									}
								}
							}
						}
					}
				}
			}
		}


		/*
		#font-size: 10
		#font-size: 11
		#font-size: 12
		#font-size: 13
		#font-size: 14
		#font-size: 15
		#font-size: 16
		*/
		static readonly double[] VALID_FONT_SIZES = {10, 11, 12, 13, 14, 15, 16};
		const double DEFAULT_FONT_SIZE = 12.0;
		const int DEFAULT_HTML_FONTSIZE = 3;
		/// <summary>
		/// Returns the 1-based index of the first table size that is at least the given size: 11.5
		/// gives 3 and 9 gives 1. Anything above 16 matches no entry and stays at the default 3.
		/// </summary>
		private int RtfFontSizeToHtmlFontSize(double rtfFontSize)
		{
			int fontSize = DEFAULT_HTML_FONTSIZE;
			for (int i = 0; i < VALID_FONT_SIZES.Length; i++)
			{
				if (rtfFontSize <= VALID_FONT_SIZES[i])
				{
					fontSize = i + 1;
					break;
				}
			}
			return fontSize;
		}

		/// <summary>
		/// Inverse table lookup: 1 gives 10 and 7 gives 16, while values outside 1 to 7 give the
		/// default 12.
		/// </summary>
		private double RtfFontSizeFromHtmlFontSize(int htmlFontSize)
		{
			double fontSize = DEFAULT_FONT_SIZE;
			if (1 <= htmlFontSize && htmlFontSize <= 7)
			{
				fontSize = VALID_FONT_SIZES[htmlFontSize - 1];
			}
			return fontSize;
		}

		/// <summary>
		/// Named CSS sizes map to HTML sizes 1 to 7: small gives 3, which is 12. Medium and any
		/// unrecognised value give 4, which is 13.
		/// </summary>
		private double RtfFontSizeFromHtmlStyleFontSize(string styleFontSize)
		{
			switch (styleFontSize.ToLower())
			{
				case "xx-small":
					return RtfFontSizeFromHtmlFontSize(1);
				case "x-small":
					return RtfFontSizeFromHtmlFontSize(2);
				case "small":
					return RtfFontSizeFromHtmlFontSize(3);
				case "medium":
					return RtfFontSizeFromHtmlFontSize(4);
				case "large":
					return RtfFontSizeFromHtmlFontSize(5);
				case "x-large":
					return RtfFontSizeFromHtmlFontSize(6);
				case "xx-large":
					return RtfFontSizeFromHtmlFontSize(7);
				default:
					return RtfFontSizeFromHtmlFontSize(4);
			}
		}

		/// <summary>
		/// Produces a lowercase #rrggbb string with two hex digits per channel, dropping alpha:
		/// (255, 0, 128) gives "#ff0080".
		/// </summary>
		private string RgbFromColor( System.Windows.Media.Color color )
		{
			string rgb = "#" + color.R.ToString("x2") + color.G.ToString("x2") + color.B.ToString("x2");
			return rgb;
		}

		/// <summary>
		/// Accepts the #rrggbb form that RgbFromColor writes, plus four colour names, and returns
		/// false with a default Color for anything else.
		/// </summary>
		private bool RgbToColor(string rgb, out System.Windows.Media.Color color)
		{
			if (rgb.Length == 7 &&
				rgb[0] == '#')
			{
				string sr = rgb.Substring(1, 2);
				string sg = rgb.Substring(3, 2);
				string sb = rgb.Substring(5, 2);
				// Non-hex characters in a seven-character string starting with '#' make Byte.Parse
				// throw rather than return false.
				byte r = Byte.Parse(sr, System.Globalization.NumberStyles.HexNumber);
				byte g = Byte.Parse(sg, System.Globalization.NumberStyles.HexNumber);
				byte b = Byte.Parse(sb, System.Globalization.NumberStyles.HexNumber);
				color = System.Windows.Media.Color.FromRgb(r, g, b);
				return true;
			}

			if (CompareIgnoreCase(rgb, "yellow"))
			{
				color = Colors.Yellow;
				return true;
			}

			if (CompareIgnoreCase(rgb, "red"))
			{
				color = Colors.Red;
				return true;
			}

			if (CompareIgnoreCase(rgb, "blue"))
			{
				color = Colors.Blue;
				return true;
			}

			if (CompareIgnoreCase(rgb, "green"))
			{
				color = Colors.Green;
				return true;
			}

			color = new System.Windows.Media.Color();
			return false;
		}

		/// <summary>
		/// Case-insensitive comparison; two nulls compare equal, and a null against a string does
		/// not.
		/// </summary>
		public static bool CompareIgnoreCase(string strA, string strB)
		{
			return (0 == String.Compare(strA, strB, true));
		}


	}
}
