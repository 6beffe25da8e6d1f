/*
 * Empty view model with no state or commands; ViewModelLocator registers and serves it.
 */
using GalaSoft.MvvmLight;

namespace Velvotro.Api.ViewModel
{
	public class MainViewModel : ViewModelBase
	{
		public MainViewModel()
		{
		}
	}
}
