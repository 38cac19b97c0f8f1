using System;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// The ink layer of a board.
	/// SCAFFOLDING: declarations only, to be written for real (issue 5).
	/// </summary>
	public class InkBoard : InkCanvas
	{
		public bool IsEdittingMode { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public static string MergeInk(string a, string b) { throw new NotImplementedException("scaffold"); }
		public static string MergeIfs(string a, string b) { throw new NotImplementedException("scaffold"); }
		public void DecodeOld(string ink) { throw new NotImplementedException("scaffold"); }
		public void Deserialize(string path) { throw new NotImplementedException("scaffold"); }
		public string EncodeIsf() { throw new NotImplementedException("scaffold"); }
	}
}
