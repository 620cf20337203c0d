/*
 * Pushes or pops a page on the given INavigation stack and completes when that operation does.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AldeTro.UI.Forms
{
	public class FormsNavigator
	{
		public async Task NavigateToPage(ContentPage page, INavigation navigation)
		{
			await navigation.PushAsync(page);
		}

		public async Task PopPage(INavigation navigation)
		{
			await navigation.PopAsync();
		}
	}
}
