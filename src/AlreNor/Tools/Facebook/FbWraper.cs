/*
 * Keeps one lazily created Facebook SDK wrapper. Creating it starts FB.Init, whose callback logs
 * an app activation. The wrapper also pauses the game clock while Facebook hides the game. LogIn
 * asks for read permissions, then fetches the user's profile through FBDelegate and resolves with
 * that JSON plus the access token.
 */
using AlreNor.Libs.JSON;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace AlreNor.Tools.Facebook
{
public class FbWraper
{
	static FbWraper instance;
	Promise<JSONObject> logInPromise = null;

	private FbWraper ()
	{
		// FacebookAnalytics.IsReady stays false until this initialization finishes.
		FB.Init(this.InitCallback, this.OnHideUnity);
	}

	public static FbWraper Instance
	{
		get
		{
			if (instance == null)
			{
					instance = new FbWraper ();
			}
			return instance;
		}
	}
	public static void  Init()
	{
		var wrapper = FbWraper.Instance;
	}
	private void InitCallback()
	{
		if (FB.IsInitialized)
		{
			// Signal an app activation App Event
			FB.ActivateApp();
		}
		else
		{

            Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}

	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}

	public IPromise<JSONObject> LogIn()
	{
		// Each call replaces the stored promise, and AuthCallback settles whichever one is
		// current.
		logInPromise = new Promise<JSONObject>();
		var perms = new List<string>() { "public_profile", "email", "user_friends","user_birthday","user_location", "user_gender"};
		FB.LogInWithReadPermissions(perms, this.AuthCallback);
		return logInPromise;
	}

	public void Logout()
	{
		FB.LogOut();
	}

	private void AuthCallback(ILoginResult result)
	{
		// Any result that leaves the user logged out, whether a cancel or an error, rejects with
		// "User cancelled login".
		if (!FB.IsLoggedIn) {
			logInPromise.Reject(new Exception("User cancelled login"));
			return;
		}

		FBDelegate userDataCall = new FBDelegate("me?fields=id, first_name, last_name, gender, email, birthday, location");
		userDataCall.ResultPromise.Then(delegate(JSONObject js) {
				js.Add("access_token", result.AccessToken.TokenString);
				logInPromise.Resolve(js);
			}).Catch(delegate(Exception err) {
				logInPromise.Reject(err);
			}).Done();
		userDataCall.StartCall();
	}
}
}
