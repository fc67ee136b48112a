/*
 * Starts the web host, fills CContext from the configuration, and maps one POST route. The route
 * looks up an IUserController method by its name and runs it on the shared user controller. It
 * answers the result serialized with web JSON defaults.
 */
namespace TWS_Server
{
	using System.Linq;
	using System.Text.Json;
	using Microsoft.AspNetCore.Builder;
	using Microsoft.AspNetCore.Http;
	using TWS_Context;
	using TWS_Interfaces;

	public class Program
	{
		/// <summary>
		/// The back end: POST /User/{method} with the JSON array of the method's arguments
		/// </summary>
		public static void Main(string[] args)
		{
			var builder = WebApplication.CreateBuilder(args);
			CContext.Initialize(builder.Configuration);

			var app = builder.Build();
			app.MapPost("/User/{method}", (string method, JsonElement arguments) =>
			{
				var methodInfo = typeof(IUserController).GetMethod(method);
				if (methodInfo == null)
				{
					return Results.NotFound();
				}
				// Each array item is deserialized to the parameter at the same position; Zip stops
				// at whichever of the two is shorter.
				var values = arguments.EnumerateArray()
					.Zip(methodInfo.GetParameters(), (a, p) => a.Deserialize(p.ParameterType, JsonSerializerOptions.Web))
					.ToArray();
				return Results.Text(JsonSerializer.Serialize(methodInfo.Invoke(CContext.Controllers.User, values), JsonSerializerOptions.Web), "application/json");
			});
			app.Run();
		}
	}
}
