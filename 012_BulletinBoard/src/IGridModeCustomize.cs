namespace BulletinBoard
{
	/// <summary>
	/// Implemented by the view that lays gadgets out in a grid (EvernoteBoard/NoteGridViewer), and
	/// handed to each GadgetBase in grid layout.
	/// </summary>
	public interface IGridModeCustomize
	{
	}
}
