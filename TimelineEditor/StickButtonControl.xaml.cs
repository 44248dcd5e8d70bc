/*
 * A user control that shows a joystick picture and tracks which axes a macro replays. Setting
 * BackgroundImageName loads the named image into BackgroundImage through the dependency-property
 * callback. Setting Mode picks the left or right variant of that image for the new axis mode,
 * keeping the side found in the current name, and sets the matching tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TimelineEditor
{
	/// <summary>
	/// Interaction logic for StickButtonControl.xaml
	/// </summary>
	public partial class StickButtonControl : UserControl
	{
		public static byte DefaultValue = 255;
		public static DependencyProperty BackgroundImageNameProperty =
			DependencyProperty.Register("BackgroundImageName", typeof(string), typeof(StickButtonControl),
				new PropertyMetadata(new PropertyChangedCallback(BackgroundImageNamePropertyChanged)));

		/// <summary>
		/// Shows the image of that name, built into this assembly as a Resource.
		/// </summary>
		private static void BackgroundImageNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((StickButtonControl)d).BackgroundImage.Source = new BitmapImage(
				new Uri("pack://application:,,,/TimelineEditor;component/" + ((string)e.NewValue).Replace('\\', '/')));
		}

		byte mode = (byte)JoystickAxisMode.XY;
		public byte Mode
		{
			get { return mode; }
			set
			{
				// Assigning the current value again does nothing, so neither the image nor the
				// tooltip is refreshed. A value outside the four modes is stored without changing
				// either.
				if (mode != value)
				{
					if (value == (byte)JoystickAxisMode.XY)
					{
						// The side comes from the current image name, so BackgroundImageName must
						// already be set. For example, Resources\Images\joystickL.png switched to
						// XY becomes Resources\Images\joystickL_XY.png, and any name without
						// "joystickL" yields the R variant.
						this.BackgroundImageName = "Resources\\Images\\joystick" + (this.BackgroundImageName.Contains("joystickL") ? "L" : "R") + "_XY.png";
						this.ToolTip = "Macro replays all joystick movement.  User cannot manually control the joystick.";
					}
					else if (value == (byte)JoystickAxisMode.X)
					{
						this.BackgroundImageName = "Resources\\Images\\joystick" + (this.BackgroundImageName.Contains("joystickL") ? "L" : "R") + "_X.png";
						this.ToolTip = "Macro only replays the joystick left and right movement.  User controls the joystick up and down movement.";
					}
					else if (value == (byte)JoystickAxisMode.Y)
					{
						this.BackgroundImageName = "Resources\\Images\\joystick" + (this.BackgroundImageName.Contains("joystickL") ? "L" : "R") + "_Y.png";
						this.ToolTip = "Macro only replays the joystick up and down movement.  User controls the joystick left and right movement.";
					}
					else if (value == (byte)JoystickAxisMode.None)
					{
						this.BackgroundImageName = "Resources\\Images\\joystick" + (this.BackgroundImageName.Contains("joystickL") ? "L" : "R") + ".png";
						this.ToolTip = "Macro replay is disabled.  User has full control of the joystick movement.";
					}
					mode = value;
				}
			}
		}

		public string BackgroundImageName
		{
			get { return (string)GetValue(BackgroundImageNameProperty); }
			set { SetValue(BackgroundImageNameProperty, value); }
		}

		public StickButtonControl()
		{
			this.InitializeComponent();
		}
	}
}
