using System;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace BulletinBoard
{
	/// <summary>
	/// The ink layer of a board, above its gadgets. It takes the pen only in editing mode (the
	/// pencil tool); otherwise input goes through to the gadgets below. The board saves the ink as
	/// Base64 ISF (InkData).
	/// </summary>
	public class InkBoard : InkCanvas
	{
		/// <summary>
		/// Header of the Base64 ink of the first board files (the Ink element), which
		/// StrokeCollection reads as it is.
		/// </summary>
		const string OLD_BASE64_HEADER = "base64:";

		bool _isEdittingMode;

		public InkBoard()
		{
			IsEdittingMode = false;
		}

		public bool IsEdittingMode
		{
			get { return _isEdittingMode; }
			set
			{
				_isEdittingMode = value;
				EditingMode = value ? InkCanvasEditingMode.Ink : InkCanvasEditingMode.None;
				IsHitTestVisible = value;
				// Without a background the canvas is transparent to the mouse.
				Background = value ? Brushes.Transparent : null;
			}
		}

		/// <summary>
		/// Both ink sets in one: the strokes of a, then those of b that a does not have. Null when
		/// either cannot be read.
		/// </summary>
		public static string MergeInk(string a, string b)
		{
			try
			{
				StrokeCollection merged = DecodeStrokes(a);
				foreach (Stroke stroke in DecodeStrokes(b))
				{
					if (!ContainsStroke(merged, stroke))
					{
						merged.Add(stroke.Clone());
					}
				}
				return EncodeStrokes(merged);
			}
			catch (Exception e)
			{
				MyDebug.WriteLine(e);
				return null;
			}
		}

		/// <summary>
		/// MergeInk under the name the Evernote settings note uses.
		/// </summary>
		public static string MergeIfs(string a, string b)
		{
			return MergeInk(a, b);
		}

		static bool ContainsStroke(StrokeCollection strokes, Stroke stroke)
		{
			foreach (Stroke s in strokes)
			{
				if (s.StylusPoints.Count == stroke.StylusPoints.Count
					&& s.DrawingAttributes.Equals(stroke.DrawingAttributes))
				{
					bool same = true;
					for (int i = 0; i < s.StylusPoints.Count && same; i++)
					{
						same = s.StylusPoints[i].X == stroke.StylusPoints[i].X && s.StylusPoints[i].Y == stroke.StylusPoints[i].Y;
					}
					if (same)
					{
						return true;
					}
				}
			}
			return false;
		}

		static StrokeCollection DecodeStrokes(string isf)
		{
			if (string.IsNullOrEmpty(isf))
			{
				return new StrokeCollection();
			}
			using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(isf)))
			{
				return new StrokeCollection(stream);
			}
		}

		static string EncodeStrokes(StrokeCollection strokes)
		{
			if (strokes.Count == 0)
			{
				return string.Empty;
			}
			using (MemoryStream stream = new MemoryStream())
			{
				strokes.Save(stream);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Reads the ink of the Ink element of the first board files: Base64 ink behind the
		/// "base64:" header, or bare Base64 ISF.
		/// </summary>
		public void DecodeOld(string ink)
		{
			if (ink.StartsWith(OLD_BASE64_HEADER, StringComparison.Ordinal))
			{
				using (MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(ink)))
				{
					Strokes = new StrokeCollection(stream);
				}
			}
			else
			{
				Strokes = DecodeStrokes(ink);
			}
		}

		/// <summary>
		/// Reads an ink file (raw ISF), as the oldest boards kept their ink beside the XML.
		/// </summary>
		public void Deserialize(string path)
		{
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				Strokes = new StrokeCollection(stream);
			}
		}

		/// <summary>
		/// The strokes as Base64 ISF; empty without strokes.
		/// </summary>
		public string EncodeIsf()
		{
			return EncodeStrokes(Strokes);
		}

		/// <summary>
		/// Replaces the strokes with those of Base64 ISF (EncodeIsf's format); an empty string
		/// clears them.
		/// </summary>
		public void DecodeIsf(string isf)
		{
			Strokes = DecodeStrokes(isf);
		}
	}
}
