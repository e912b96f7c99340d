using System.Windows;

namespace AdamDsk
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>

	public partial class App : Application
	{
		/// <summary>
		/// Startup is driven by StartupUri in App.xaml, so this constructor has nothing to do.
		/// </summary>
		public App()
		{
		}
	}
}
