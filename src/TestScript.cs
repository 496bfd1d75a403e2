/*
 * When the object starts, posts a hard-coded JSON login body as UTF-8 through a WWW request, waits
 * in a coroutine for the response, and logs the returned text.
 */
using UnityEngine;
using System.Collections;

public class TestScript : MonoBehaviour
{

	// Use this for initialization
	void Start () {
		StartCoroutine(Login());
	}

	private IEnumerator Login()
	{  
		string bodyData = @"{ ""email"": ""user1@mail.example"", ""password"": ""password"" }";
		byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);
		WWW login = new WWW("https://account.example/api/account/login", postData);
		if (login == null) {
			yield break;
		}
		yield return login;
		Debug.Log ("login result: " + login.text);
	}
}
