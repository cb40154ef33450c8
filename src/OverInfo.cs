/*
 * Read-only record of an element, its border and a top-drop flag, set once by the constructor.
 */
using System.Windows;

namespace ZalreVo
{
	public class OverInfo
	{
		public OverInfo(UIElement uie, UIElement border, bool isTopDropped, double heightOfChildren, double xSource, double ySource) { Uie = uie; Border = border; IsTopDropped = isTopDropped; }
		public UIElement Uie { get; }
		public UIElement Border { get; }
		public bool IsTopDropped { get; }
	}
}
