/*
 * Starts the built server as its own dotnet process on a free loopback port. It checks POST
 * /User/Get end to end, including camel-case JSON and null for an unknown token.
 */
namespace TWS_Tests
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Net.Sockets;
	using System.Threading;
	using TWS_Context;
	using TWS_Database.Artifacts;
	using Xunit;

	public class CStartTests
	{
		[Fact]
		public void TheStartAnswersGetThroughTheUserController()
		{
			var (user, token) = CTestContext.NewUser();
			var person = CContext.Database.Save(new CContact { Firstname = "Zoe" }).Result;
			user.PersonGuid = person.Guid;
			CContext.Database.Save(user);

			// Port 0 makes the system pick a free port, which is released again so the server can
			// bind it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// The data settings go on the command line as --key=value, so the server opens the
			// test database holding the user saved above.
			var arguments = "TWS_Server.dll --urls " + url + string.Concat(CTestContext.DataSettings.Select(s => $" \"--{s.Key}={s.Value}\""));
			using var server = Process.Start(new ProcessStartInfo("dotnet", arguments) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
			try
			{
				using var client = new HttpClient();
				Func<string, string> get = body =>
				{
					// Retries while the server starts: failures at i 0 to 99 each sleep 200 ms, so
					// after about 20 seconds the next failure escapes.
					for (int i = 0; ; i++)
					{
						try
						{
							return client.PostAsync(url + "/User/Get", new StringContent(body, null, "application/json")).Result.Content.ReadAsStringAsync().Result;
						}
						catch (AggregateException) when (i < 100)
						{
							Thread.Sleep(200);
						}
					}
				};

				var answer = get($"[\"{token}\"]");
				Assert.Contains(person.Guid, answer);
				Assert.Contains("\"firstname\":\"Zoe\"", answer);
				Assert.Equal("null", get("[\"unknown\"]"));
			}
			finally
			{
				server.Kill();
			}
		}
	}
}
