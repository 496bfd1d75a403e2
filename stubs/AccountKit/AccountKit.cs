// Stands in for the AS_ account kit (a MySQL-backed sign-in service): it never logs in; every request answers with an error text.
using System;

[Serializable]
public class AS_MySQLField
{
	public string name = string.Empty;
	public string stringValue = string.Empty;

	public AS_MySQLField()
	{
	}

	public AS_MySQLField(string name, string value)
	{
		this.name = name;
		stringValue = value;
	}
}

[Serializable]
public class AS_AccountInfo
{
	public AS_MySQLField[] fields = new AS_MySQLField[0];
}

public static class AS_ErrorHandling
{
	// The kit's answers are errors when they start with "Error" (or are empty).
	public static bool IsAnError(string message)
	{
		return string.IsNullOrEmpty(message) || message.TrimStart().StartsWith("Error", StringComparison.OrdinalIgnoreCase);
	}
}

public static class AS_MySQLFieldMethods
{
	public const string LoginRefused = "Error: sign-in refused - the account service is not available";
	public const string RecoverRefused = "Error: password recovery is not available";
	public const string DownloadRefused = "Error: not logged in";

	// A login attempt always answers refusal.
	public static void TryToLoginWithHashed(string username, string hashedPassword, Action<string> callback, string hostUrl = null)
	{
		if (callback != null) callback(LoginRefused);
	}

	public static void TryToRecoverPassword(string email, Action<string> callback, string hostUrl = null)
	{
		if (callback != null) callback(RecoverRefused);
	}

	public static void TryToDownload(AS_AccountInfo accountInfo, int accountId, Action<string> callback, string hostUrl = null)
	{
		if (callback != null) callback(DownloadRefused);
	}

	// Index of the named field, or -1.
	public static int GetIndex(AS_MySQLField[] fields, string name)
	{
		if (fields == null) return -1;
		for (int i = 0; i < fields.Length; i++)
			if (fields[i] != null && fields[i].name == name)
				return i;
		return -1;
	}

	// The named field's value, or an empty text.
	public static string GetFieldValue(AS_MySQLField[] fields, string name)
	{
		int i = GetIndex(fields, name);
		return i >= 0 ? fields[i].stringValue : string.Empty;
	}
}
