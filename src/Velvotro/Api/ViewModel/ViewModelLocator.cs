using GalaSoft.MvvmLight.Ioc;
using Microsoft.Practices.ServiceLocation;

namespace Velvotro.Api.ViewModel
{
	/// <summary>
	/// This class contains references to the view models in the
	/// application and provides an entry point for the bindings.
	/// </summary>
	public class ViewModelLocator
	{
		public ViewModelLocator()
		{
			// Points the common service locator at SimpleIoc, so Main resolves from the same
			// container.
			ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
			// Registered once per locator construction; SimpleIoc returns a shared instance for
			// Main.
			SimpleIoc.Default.Register<MainViewModel>();
		}

		public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();

		public static void Cleanup()
		{
		}
	}
}
