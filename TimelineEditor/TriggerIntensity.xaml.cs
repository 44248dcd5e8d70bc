using System.Windows;
using System.Windows.Controls;

namespace TimelineEditor
{
	/// <summary>
	/// Interaction logic for TriggerIntensity.xaml
	/// </summary>
	public partial class TriggerIntensity : UserControl
	{
		public TriggerIntensity()
		{
			this.InitializeComponent();

			// The slider never takes keyboard focus, so key presses are not routed to it.
			Slider.Focusable = false;
		}
	}
}
