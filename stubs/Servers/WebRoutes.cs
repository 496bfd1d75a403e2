// Stand-in for the game's account service (a licence check that always refuses), its register page and
// log upload, the bug/feedback mailers and the public-IP lookup.
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class WebRoutes
{
	// The exact text AccountManager maps to "incorrect"; any other answer without auth_token is "fail".
	public const string Incorrect = "Invalid account credentials";

	public static void Handle(ServersProgram.Request r)
	{
		string key = r.Host + r.Path;
		switch (key)
		{
			case "accounts.game.example/api/account/login":
			case "account.example/api/account/login":
				Login(r);
				return;
			case "account.gameaccounts.example/":
				r.Log("register page");
				r.Reply(200, "text/html", "<html><body><h1>Accounts</h1><p>Registration is closed: this is a stand-in, no account can be made.</p></body></html>");
				return;
			case "account.gameaccounts.example/gamelogs/uploadLog.php":
				UploadLog(r);
				return;
			case "checkip.dyndns.org/":
				r.Log("public ip 127.0.0.1");
				r.Reply(200, "text/html", "<html><head><title>Current IP Check</title></head><body>Current IP Address: 127.0.0.1</body></html>");
				return;
			case "studio.example/BugReporter/emailer.php":
			case "studio.example/BugReporter/recordLogin.php":
			case "bugreports.example/BugReporter/emailer.php":
			case "lanvalix.com/BugReporter/suggestions.php":
				r.Log("mail " + r.Fields("subject", "message"));
				r.Reply(200, "text/plain", "Mail sent");
				return;
		}
		if (r.Host == "account.gameaccounts.example" && r.Path.StartsWith("/gamelogs/uploads/"))
		{
			string file = Path.Combine(ServersProgram.UploadsRoot, Path.GetFileName(r.Path));
			if (File.Exists(file))
			{
				r.Log("uploaded log " + Path.GetFileName(file));
				r.Reply(200, "text/plain", File.ReadAllBytes(file));
				return;
			}
		}
		r.Log("not found");
		r.Reply(404, "text/plain", "Not found");
	}

	// The licence check: no key, no account. Blank credentials are "Invalid account credentials"; any
	// other well-formed request is an account without an active licence (enabled false, no token, no
	// key), which AccountManager maps to notActive and does not store. Nothing sent changes that.
	static void Login(ServersProgram.Request r)
	{
		string email = null, password = null;
		try
		{
			JsonObject o = JsonNode.Parse(Encoding.UTF8.GetString(r.Body)) as JsonObject;
			if (o != null && o["email"] is JsonValue e && o["password"] is JsonValue p)
			{
				email = e.GetValue<string>();
				password = p.GetValue<string>();
			}
		}
		catch (Exception) { }
		if (email == null || password == null)
		{
			r.Log("login refused: malformed request");
			r.Reply(400, "application/json", "{\"message\":\"Malformed login request\"}");
			return;
		}
		JsonObject answer = new JsonObject();
		if (email.Trim().Length == 0 || password.Trim().Length == 0)
		{
			r.Log("login refused: blank credentials email=\"" + email + "\"");
			answer["message"] = Incorrect;
		}
		else
		{
			r.Log("login refused: no active licence email=\"" + email + "\"");
			answer["email"] = email;
			answer["username"] = string.Empty;
			answer["auth_token"] = string.Empty;
			answer["product_key"] = string.Empty;
			answer["enabled"] = false;
			answer["message"] = "This account does not have an active licence";
		}
		r.Reply(200, "application/json", answer.ToJsonString());
	}

	// multipart field "fileToUpload" (file name and bytes) kept in the uploads folder.
	static void UploadLog(ServersProgram.Request r)
	{
		if (!r.Files.ContainsKey("fileToUpload"))
		{
			r.Log("upload refused: no fileToUpload");
			r.Reply(400, "text/plain", "Sorry, there was an error uploading your file.");
			return;
		}
		string name = Path.GetFileName(r.Files["fileToUpload"].Key);
		if (name.Length == 0) name = "upload.txt";
		byte[] data = r.Files["fileToUpload"].Value;
		File.WriteAllBytes(Path.Combine(ServersProgram.UploadsRoot, name), data);
		r.Log("upload fileToUpload=\"" + name + "\" " + data.Length + " bytes");
		r.Reply(200, "text/plain", "The file " + name + " has been uploaded.");
	}
}
