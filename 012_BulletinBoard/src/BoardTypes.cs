/*
 * Small shared enums and delegates for board animation direction, show options, deserialize
 * errors, window edges, message boxes and board events.
 */
using System.Windows;

namespace BulletinBoard
{
	enum AnimationDirection
	{
		None,
		Left,
		Right
	}

	public delegate MessageBoxResult AppMessageBoxDeletage(string resoruceId, MessageBoxButton button, MessageBoxImage icon);

	public delegate void BoardEvent(Board board, object param);

	enum BoardShowOption
	{
		ShowAlways,
		ShowIfReelTime,
		ShowIfNoReelTime
	}

	public enum DeserializeErrorType
	{
		NoError,
		InvalidVersion
	}

	enum Edge
	{
		None,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		Left,
		Right,
		Bottom,
		Top
	}
}
