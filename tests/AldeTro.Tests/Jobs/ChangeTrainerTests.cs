using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
	/// <summary>
	/// The trainer row of a horse's Main tab changes the horse's trainer on the server.
	/// </summary>
	public class ChangeTrainerTests
	{
		static string Do(string command) => TestDevice.Phone.Execute(command);

		[Fact]
		public void ThePickedTrainerIsSavedAndShown()
		{
			try
			{
				Session.LogIn("vet", "river10");
				Do("tap Horses");
				Assert.Contains("#5 Kate Morgan | Change Trainer", Do("tap River Star"));
				var picker = Do("tap Change Trainer");
				Assert.Contains("-- Dialog \"Change Trainer\" --", picker);
				Assert.Contains("(o) Kate Morgan", picker);

				Assert.Contains("#5 Sam Price | Change Trainer", Do("choose Sam Price"));
				Assert.Equal(154, App.Data.WebApi.GetHorseById(App.Data.Config.UserID, App.Data.Config.Password, 251, App.ClientVersion).TrainerID);
				Assert.Equal(154, App.Data.TalrotoSql.Horses.Find(251).TrainerID);

				// Up tells the horse list that the horse changed, so it reloads it.
				Do("menu Up");
				Assert.Contains("#5 Sam Price | Change Trainer", Do("tap River Star"));
			}
			finally
			{
				if (App.Data.Config != null)
				{
					var horse = App.Data.WebApi.GetHorseById(App.Data.Config.UserID, App.Data.Config.Password, 251, App.ClientVersion);
					horse.TrainerID = 153;
					App.Data.WebApi.UpdateHorse(App.Data.Config.UserID, App.Data.Config.Password, horse, App.ClientVersion);
				}
				Session.LogOff();
			}
		}
	}
}
