/*
 * Signs the user in through Google Play Games and turns the server auth code into a backend login
 * or into link info. Start activates the platform, authenticates the local user, asks for a server
 * auth code, records the account type in PlayerPrefs, then posts the link JSON to the create
 * endpoint and sets the session through HandleLoginResponse. The callback form of GetLinkInfo
 * follows the same sign-in path but hands the JSON to the caller instead of posting it. userID and
 * authCode are state shared between these callbacks and GetLinkInfo, so the JSON holds current
 * values only after a code has arrived.
 */
namespace Playground.App.Account
{
  using System;
  using UnityEngine;
  using UnityEngine.SocialPlatforms;
  using SL = SmartLocalization.LanguageManager;
  using GPGames = GooglePlayGames;

  public class GooglePlay : Account
  {
    #region Protocol
    public global::Playground.Protocol.Player Proto { get; set; }
    /// <summary>
    /// Reads as true every time, and the setter ignores its value.
    /// </summary>
    public bool Create { get { return true; } set { } }
    #endregion

    #region Google Play Interface
    private string authCode;
    private string userID;
    #endregion

    public GooglePlay()
    {
    }

    public override void Start(ReqDel del = null)
    {
      // Activate makes Play Games the active Social platform, so the Authenticate call below goes
      // through it.
      GPGames.PlayGamesPlatform.Activate();
      UnityEngine.Social.localUser.Authenticate(success =>
      { 
        if(success)
        {
          GooglePlay self = this;
          GPGames.PlayGamesPlatform.Instance.GetServerAuthCode(
            (statusCode, code) =>
            {
              // Uses the same key as the base SaveLocalData. It is written before the request is
              // sent and whatever statusCode holds.
              PlayerPrefs.SetInt("playground_1", (int) AccountType.GOOGLE_PLAY);
              PlayerPrefs.Save();

              string path = CreateEndpoint;
              self.userID = UnityEngine.Social.localUser.id;
              self.authCode = code;
              // Has to come after userID and authCode are assigned, or the JSON would carry the
              // previous values.
              string postData = GetLinkInfo();
              string scheme = "https://";
              int port = 443;
              Debug.Log("<<< GooglePlay.Start");
              Debug.Log("POST " + scheme + Manager.ServerIP + ":" + port + path);
              Debug.Log(">>>");
              global::Playground.Transport.Http.Post(scheme+Manager.ServerIP, port, path, System.Text.Encoding.UTF8.GetBytes(postData),
                  (byte[] data, Error err) =>
                  {
                    // A transport success can still come back as an auth error or
                    // SDK_PROTOCOL_OUT_OF_DATE from HandleLoginResponse. A transport failure is
                    // reported as ACCOUNT_DECLINED_GOOGLEPLAY rather than as the transport error.
                    if (err == Error.NONE)
                    {
                    	err = HandleLoginResponse(data);
                    	if(del != null)
                    	  del(err);
                    }
                    else
                    {
                    	if(del != null)
                    		del(Error.ACCOUNT_DECLINED_GOOGLEPLAY);
                    }
                  });
            }); //Callback
          }
          else
          {
            // A refused or failed sign-in never reaches the server.
            if(del != null)
              del(Error.ACCOUNT_DECLINED_GOOGLEPLAY);
        }
      }
      );
    }

    public override string GetLinkInfo()
    {
      int type = (int) AccountType.GOOGLE_PLAY;
      // Example: with userID g1, authCode c, GameID Game and StageID Dev, this gives
      // {"type":N,"id":"g1","key":"c","guid": "game","suid": "dev"}, where N is the enum value. A
      // null field becomes an empty string through concatenation.
      return "{\"type\":" + type + ",\"id\":\"" + this.userID + "\",\"key\":\"" + this.authCode + "\",\"guid\": \"" + Manager.GameID.ToLower() + "\",\"suid\": \""+ Manager.StageID.ToLower() +"\"}";
    }

    public override void GetLinkInfo(Account.ReqLinkInfo infoDel)
    {
      androidGetLinkInfo (infoDel);
      return;
    }

    /// <summary>
    /// Stores the callback on the instance, then authenticates first when needed and fetches a
    /// fresh auth code, also when a user id is cached.
    /// </summary>
    private void androidGetLinkInfo(Account.ReqLinkInfo infoDel)
    {
      // Kept in the base-class field. The callbacks below use the parameter directly.
      this.infoDel = infoDel;
      
      // A cached userID still needs a new one-time authCode, so the stored one is discarded.
      if(!string.IsNullOrEmpty(this.userID))
      {
        this.authCode = null;
      }

      // Authenticates only when the user is not signed in yet. Otherwise it goes straight to
      // requesting the auth code.
      if(!UnityEngine.Social.localUser.authenticated)
      { 
        GooglePlay self = this;
        GooglePlayGames.PlayGamesPlatform.Activate();
        UnityEngine.Social.localUser.Authenticate(
          (bool success) =>
          {
            if(success)
            {
              GPGames.PlayGamesPlatform.Instance.GetServerAuthCode(
                (statusCode, code) =>
                {
                  PlayerPrefs.SetInt("playground_1", (int) AccountType.GOOGLE_PLAY);
                  PlayerPrefs.Save();

                  self.userID = UnityEngine.Social.localUser.id;
                  self.authCode = code;
                  // The JSON built from the new id and code is passed along with Error.NONE.
                  infoDel(self.GetLinkInfo(), Error.NONE);
                  return;
                }
              );
            }
            else
            {
              // On a failed sign-in the link info is null.
              infoDel(null, Error.ACCOUNT_DECLINED_GOOGLEPLAY);
            }
          }
        );
      }
      else
      {
        GooglePlay self = this;
        GPGames.PlayGamesPlatform.Instance.GetServerAuthCode(
          (statusCode, code) =>
          {
            PlayerPrefs.SetInt("playground_1", (int) AccountType.GOOGLE_PLAY);
            PlayerPrefs.Save();

            self.userID = UnityEngine.Social.localUser.id;
            self.authCode = code;
            infoDel(self.GetLinkInfo(), Error.NONE);
            return;
          }
        ); //Callback
      }//else
    }
  }
}
