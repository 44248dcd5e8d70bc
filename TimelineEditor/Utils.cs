/*
 * Static helpers for editor controls: walking up element trees to find an ancestor, turning a
 * point on a 150-unit pad into a compass angle, and placing d-pad dots whose angles follow that
 * same compass convention.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace TimelineEditor
{
	public class Utils
	{
		static double XCenter = 75.0f;
		static double YCenter = 75.0f;
		static short CenterStep = 15;
		public const double step = 10.0;

		public static double IncreaseWidth = 500;

		public static T FindVisualParent<T>(UIElement element)
			where T : UIElement
		{
			// The search starts at element itself, so element is returned when it is already a T.
			// Null is returned when no visual ancestor matches.
			UIElement parent = element;
			while (parent != null)
			{
				T correctlyTyped = parent as T;
				if (correctlyTyped != null)
					return correctlyTyped;
				parent = VisualTreeHelper.GetParent(parent) as UIElement;
			}
			return null;
		}

		public static double GetAngle(double X, double Y)
		{
			Point zeroAngle = new Point(XCenter, YCenter);
			Point currentPoint = new Point(X, Y);
			// The reference vector points straight up, with screen Y flipped. Its length only
			// needs to be nonzero, and when Y equals the centre the point's own Y supplies it.
			Vector zeroVector = new Vector(0, Math.Abs(zeroAngle.Y != currentPoint.Y ? (zeroAngle.Y - currentPoint.Y) : currentPoint.Y));
			Vector currentVector = new Vector(currentPoint.X - zeroAngle.X, zeroAngle.Y - currentPoint.Y);

			// AngleBetween gives signed degrees, which the next line maps to 0–360 clockwise from
			// up. For example, (150,75) gives 90, (75,150) gives 180, and (0,75) gives -90, stored
			// as 270.
			double angle = Vector.AngleBetween(currentVector, zeroVector);

			angle = angle < 0 ? (360 + angle) : angle;

			// Points strictly within 15 units of the centre on both axes, such as (80,70), form a
			// dead zone reported as -1.
			if (X > XCenter - CenterStep && X < (XCenter+CenterStep) && Y > YCenter - CenterStep && Y < (YCenter+CenterStep))
				angle = -1;

			return angle;
		}

		public static TimelineEditorControl GetTimeLineEditor(DependencyObject dependencyObject)
		{
			FrameworkElement parent = dependencyObject as FrameworkElement;
			// This follows the logical Parent chain, not the visual tree, and matches only the
			// exact type. The start must therefore be a FrameworkElement with a
			// TimelineEditorControl among its logical ancestors.
			while (parent.GetType() != typeof(TimelineEditorControl))
			{
				parent = parent.Parent as FrameworkElement;
			}
			return parent as TimelineEditorControl;
		}

		public static void DrawDPadDot(ref PointDotMarkers markers, ref DotsContainer dc, ushort frame, Buttons button1, Buttons button2=Buttons.None)
		{
			// Diagonals match in either button order. Each third value follows GetAngle's
			// convention, such as 45 for up-right.
			if ((button1 == Buttons.DpadUP && button2 == Buttons.DpadRIGHT) || (button1 == Buttons.DpadRIGHT && button2 == Buttons.DpadUP))
			{
				markers.AddPointDot(dc, frame, 130, 21, 45, true);
			}
			else if ((button1 == Buttons.DpadRIGHT && button2 == Buttons.DpadDOWN) || (button1 == Buttons.DpadDOWN && button2 == Buttons.DpadRIGHT))
			{
				markers.AddPointDot(dc, frame, 126, 127, 135, true);
			}
			else if ((button1 == Buttons.DpadDOWN && button2 == Buttons.DpadLEFT) || (button1 == Buttons.DpadLEFT && button2 == Buttons.DpadDOWN))
			{
				markers.AddPointDot(dc, frame, 21, 128, 225, true);
			}
			else if ((button1 == Buttons.DpadLEFT && button2 == Buttons.DpadUP) || (button1 == Buttons.DpadUP && button2 == Buttons.DpadLEFT))
			{
				markers.AddPointDot(dc, frame, 24, 23, 315, true);
			}
			else if (button1 == Buttons.DpadUP && button2 == Buttons.None)
			{
				markers.AddPointDot(dc, frame, 75, 0, 0, true);
			}
			else if (button1 == Buttons.DpadRIGHT && button2 == Buttons.None)
			{
				markers.AddPointDot(dc, frame, 150, 75, 90, true);
			}
			else if (button1 == Buttons.DpadDOWN && button2 == Buttons.None)
			{
				markers.AddPointDot(dc, frame, 75, 150, 180, true);
			}
			else if (button1 == Buttons.DpadLEFT && button2 == Buttons.None)
			{
				markers.AddPointDot(dc, frame, 0, 75, 270, true);
			}
			else if (button1 == Buttons.DpadLEFT && button2 == Buttons.DpadRIGHT)
			{
				markers.AddPointDot(dc, frame, 150, 75, 90, true);
			}
		}
	}
}
