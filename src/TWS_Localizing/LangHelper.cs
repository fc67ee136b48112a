namespace TWS_Localizing
{
	using System.Globalization;
	using System.Resources;

	public static class LangHelper
	{
		private static readonly ResourceManager _resources = new ResourceManager("TWS_Server.TWS_Localizing.Strings", typeof(LangHelper).Assembly);

		/// <summary>
		/// The string key in culture; a null or empty culture takes the neutral one
		/// </summary>
		public static string GetString(string key, string culture)
		{
			return _resources.GetString(key, string.IsNullOrEmpty(culture) ? CultureInfo.InvariantCulture : new CultureInfo(culture));
		}
	}
}
