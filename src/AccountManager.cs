/*
 * Sends a login request to a remote account service and reports the outcome through a callback.
 * AttemptLogin runs AttemptLoginRoutine as a coroutine on the instance stored by Awake. The
 * routine posts the email and password as a hand-built JSON body and waits for the reply. It then
 * maps the reply onto a LoginResult status and passes the result to the caller's callback. For
 * enabled accounts it also stores the parsed AccountInfo in the static activeAccountInfo, where
 * other code can read it.
 */
using Boomlagoon.JSON;
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class AccountManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the last instance that woke. The static AttemptLogin uses it to start the
    /// coroutine, so calling AttemptLogin before any Awake throws a NullReferenceException.
    /// </summary>
    public static AccountManager instance;

    /// <summary>
    /// Written only when the reply carries an auth token and enabled is true, even if the account
    /// then turns out banned. Every other outcome leaves the previous value in place.
    /// </summary>
    public static AccountManager.AccountInfo activeAccountInfo;

    private void Awake()
    {
        instance = this;
    }

    public static void AttemptLogin(string username, string password, AccountManager.AccountLoginCallback loginCallback)
    {
        instance.StartCoroutine(AttemptLoginRoutine(username, password, loginCallback));
    }

    /// <summary>
    /// Backslashes are escaped before quotes, so the backslashes added for quotes are not doubled
    /// again. For example, say "hi" becomes say \"hi\". Null becomes an empty string.
    /// </summary>
    private static string EscapeJson(string value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    public static IEnumerator AttemptLoginRoutine(string username, string password, AccountManager.AccountLoginCallback loginCallback)
    {
        String bodyData = "{ \"email\": \"" + EscapeJson(username) + "\", \"password\": \"" + EscapeJson(password) + "\" }";
        byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

        WWW www = new WWW("https://accounts.game.example/api/account/login", postData);
        if (www == null)
        {
            yield break;
        }

        // Yielding the WWW suspends the coroutine until the request finishes, so error and text
        // are read only after completion.
        yield return www;

        AccountManager.LoginResult newLoginResult = new AccountManager.LoginResult();
        // A transport or HTTP error reports fail with the error text as resultMessage. No JSON is
        // parsed on this path.
        if (www.error != null)
        {
            newLoginResult.loginStatus = LoginResult.LoginStatus.fail;
            newLoginResult.resultMessage = www.error;
            loginCallback(newLoginResult);
        }
        else
        {
            JSONObject test = JSONObject.Parse(www.text);

            // The presence of auth_token is the only test for a successful login. The remaining
            // fields, including product_key stored as license, are read only on this branch.
            if (test.ContainsKey("auth_token"))
            {
                AccountManager.AccountInfo newAccountInfo = new AccountManager.AccountInfo();
                newAccountInfo.email = test.GetString("email");
                newAccountInfo.username = test.GetString("username");
                newAccountInfo.auth_token = test.GetString("auth_token");
                newAccountInfo.license = test.GetString("product_key");

                bool accountIsEnabled = test.GetBoolean("enabled");

                if (accountIsEnabled == true)
                {
                    newLoginResult.accountInfo = newAccountInfo;
                    AccountManager.activeAccountInfo = newLoginResult.accountInfo;

                    // A license string containing the marker [BANNED] turns an otherwise good
                    // login into banned, while the account info has already been published above.
                    if (newAccountInfo.license.Contains("[BANNED]") == true)
                    {
                        newLoginResult.loginStatus = LoginResult.LoginStatus.banned;
                    }
                    else
                    {
                        newLoginResult.loginStatus = LoginResult.LoginStatus.success;
                    }
                }
                else
                {
                    newLoginResult.loginStatus = LoginResult.LoginStatus.notActive;
                }
            }
            else
            {
                // Without a token, only the exact text Invalid account credentials yields
                // incorrect. Any other message, or no message at all, gives fail.
                if (test.ContainsKey("message"))
                {
                    String loginMessage = test.GetString("message");

                    if (loginMessage == "Invalid account credentials")
                    {
                        newLoginResult.loginStatus = LoginResult.LoginStatus.incorrect;
                    }
                    else
                    {
                        newLoginResult.loginStatus = LoginResult.LoginStatus.fail;
                    }
                }
                else
                {
                    newLoginResult.loginStatus = LoginResult.LoginStatus.fail;
                }
            }

            // On every branch after a successful request, resultMessage stays null, so callers
            // should rely on loginStatus here.
            loginCallback(newLoginResult);
        }
    }

    //New login Result
    public class LoginResult
    {
        public AccountInfo accountInfo;

        public String resultMessage;

        public LoginStatus loginStatus;

        public LoginResult()
        {
        }

        public enum LoginStatus
        {
            success,
            incorrect,
            notActive,
            banned,
            fail,
        }
    }

    public class AccountInfo
    {
        public String email;

        public String username;

        public String auth_token;

        public String license;

        /// <summary>
        /// AttemptLoginRoutine never assigns uid, so accounts built there keep the default 0.
        /// </summary>
        public int uid;
    }

    public delegate void AccountLoginCallback(AccountManager.LoginResult loginResult);
}
