// Login, server side: AccountManager's login against the stand-in account service (a licence check that
// always refuses), reached through the WWW redirect.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

public class ServersLoginTests : IDisposable
{
	/// <summary>
	/// Each test gets its own servers folder, which Dispose removes.
	/// </summary>
	readonly string folder = TempFolder.Create("servers");

	public void Dispose() { TempFolder.Delete(folder); }

	/// <summary>
	/// Runs one login against the given servers process and returns its result once it has checked
	/// that no account was stored.
	/// </summary>
	static AccountManager.LoginResult Login(ChildProcess servers, string email, string password)
	{
		using (GameWorld world = new GameWorld())
		{
			// Points the game's WWW requests at the servers process.
			Environment.SetEnvironmentVariable("GAME_WWW_REDIRECT", servers.BaseUrl);
			// Cleared so that an account from an earlier login cannot get past the null checks
			// below.
			AccountManager.activeAccountInfo = null;
			GameWorld.Add<AccountManager>();
			AccountManager.LoginResult result = null;
			AccountManager.AttemptLogin(email, password, r => result = r);
			Stopwatch clock = Stopwatch.StartNew();
			// Frames are pumped until the callback sets result or 15 seconds pass; on a timeout
			// the NotNull check fails.
			while (result == null && clock.Elapsed.TotalSeconds < 15)
			{
				world.Frames(1);
				Thread.Sleep(5);
			}
			Assert.NotNull(result);
			// No answer stores an account.
			Assert.Null(AccountManager.activeAccountInfo);
			Assert.Null(result.accountInfo);
			return result;
		}
	}

	ChildProcess StartServers() { return ChildProcess.StartServers(folder, folder); }

	[Fact]
	public void Credentials_AreRefusedForWantOfALicence()
	{
		using (ChildProcess servers = StartServers())
		{
			Assert.Equal(AccountManager.LoginResult.LoginStatus.notActive, Login(servers, "pilot@mail.example", "secret").loginStatus);
			servers.WaitFor("POST accounts.game.example/api/account/login -> login refused: no active licence email=\"pilot@mail.example\"", 5);
		}
	}

	[Fact]
	public void BlankPassword_IsIncorrect()
	{
		using (ChildProcess servers = StartServers())
		{
			// A password of only whitespace counts as blank and is reported as incorrect, not as
			// notActive.
			Assert.Equal(AccountManager.LoginResult.LoginStatus.incorrect, Login(servers, "pilot@mail.example", "  ").loginStatus);
			servers.WaitFor("login refused: blank credentials", 5);
		}
	}

	[Fact]
	public void BannedMarkerAndQuotesSent_StillRefusedNotBanned()
	{
		using (ChildProcess servers = StartServers())
		{
			// Quotes, backslashes and the banned marker in the credentials leave the outcome as
			// notActive; the email is logged verbatim, and the pattern below escapes its brackets
			// for the regex.
			AccountManager.LoginResult r = Login(servers, "a\"b[BANNED]@mail.example", "[BANNED]\\\"");
			Assert.Equal(AccountManager.LoginResult.LoginStatus.notActive, r.loginStatus);
			servers.WaitFor("no active licence email=\"a\"b\\[BANNED\\]@mail.example\"", 5);
		}
	}

	[Fact]
	public void ServerStopped_IsFailWithTheTransportError()
	{
		ChildProcess servers = StartServers();
		// With the process disposed before the login, nothing is listening, so the request fails
		// at the transport and the result message carries that error.
		servers.Dispose();
		AccountManager.LoginResult r = Login(servers, "pilot@mail.example", "secret");
		Assert.Equal(AccountManager.LoginResult.LoginStatus.fail, r.loginStatus);
		Assert.False(string.IsNullOrEmpty(r.resultMessage));
	}
}
