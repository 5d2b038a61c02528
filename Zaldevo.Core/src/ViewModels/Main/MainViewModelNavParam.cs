/*
 * Carries the URL that MainViewModel is asked to open.
 */
namespace Zaldevo.Core.ViewModels.Main
{

	public class MainViewModelNavParam
	{
		public string Url { get; set; }

		public MainViewModelNavParam()
		{
		}
	}

}
