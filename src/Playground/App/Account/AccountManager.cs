namespace Playground.App.Account
{
	using System;
	using UnityEngine;
	using SL = SmartLocalization.LanguageManager;

	/// <summary>
	/// Base for all account types: builds auth endpoints, posts link requests and applies the
	/// server's comma-separated login response to Manager.
	/// </summary>
	public class Account
	{
	  #region Endpoint
    /// <summary>
    /// Endpoint paths lowercase GameID, StageID and ClientBuild.
    /// </summary>
    public string GenTokenEndpoint { get { return "/auth/api/" + Manager.GameID.ToLower() + "/" + Manager.StageID.ToLower() + "/" + Manager.ClientBuild.ToLower() + "/genLinkToken"; } }
    public string LinkTokenEndpoint { get { return "/auth/api/" + Manager.GameID.ToLower() + "/" + Manager.StageID.ToLower() + "/" + Manager.ClientBuild.ToLower() + "/useLinkToken"; } }
    public string CreateEndpoint { get { return "/auth/api/" + Manager.GameID.ToLower() + "/" + Manager.StageID.ToLower() + "/" + Manager.ClientBuild.ToLower() + "/create"; } }
    public string ValidateEndpoint { get { return "/auth/api/" + Manager.GameID.ToLower() + "/" + Manager.StageID.ToLower() + "/" + Manager.ClientBuild.ToLower() + "/validate"; } }
    #endregion

    #region Protocol
    private global::Playground.Protocol.Player Proto { get; set; }
    private bool Create { get; set; }
    #endregion

    #region Current Callbacks
    protected ReqDel del;
    protected ReqLinkInfo infoDel;
	  #endregion

    /// <summary>
    /// Start the login process and sets up the rooted account model which allows
    /// us to begin to use the application.
    /// </summary>
    public virtual void Start(ReqDel del = null) { }

    /// <summary>
    /// Gets the type of account.
    /// </summary>
    /// <returns>The account type.</returns>
    public virtual AccountType GetAccountType()
    {
      return AccountType.PLAYGROUND;
    }

    /// <summary>
    /// Provides the necessary data to feed to the server for performing
    /// an UpdgradeAccount request which can be redirected to a Guest/Liite
    /// account type.
    /// </summary>
    /// <returns>The link info.</returns>
    public virtual string GetLinkInfo()
    {
      return string.Empty;
    }

    /// <summary>
    /// Gets the link info here.
    /// </summary>
    /// <param name="del">Del.</param>
    public virtual void GetLinkInfo(ReqLinkInfo del)
    {
      del(string.Empty, Error.ACCOUNT_EMPTY);
    }

    /// <summary>
    /// Build up and return the JSON object for linking an account.
    /// </summary>
    /// <returns>The link account JSO.</returns>
    /// <param name="srcInfo">Source info.</param>
    public string GetLinkAccountJSON(string srcInfo, bool force)
    {
      // srcInfo and this account's link info are embedded as raw JSON, so both must already be
      // valid JSON objects; force is not used.
      return "{ \"src\":" + srcInfo + ",\"dst\":" + GetLinkInfo() + "}";
    }

    /// <summary>
    /// Links the account.
    /// </summary>
    /// <param name="srcInfo">Source info.</param>
    /// <param name="d">D.</param>
	  public void LinkAccount(string srcInfo, bool force, ReqDel d = null)
    {
      Debug.Log("Linking account from " + GetAccountType());
      string postData = GetLinkAccountJSON(srcInfo, force);
      // Unlike the other endpoints, these path parts are not lowercased.
      string path = "/auth/api/link/" + Manager.GameID + "/" + Manager.StageID + "/" + Manager.ClientBuild;
      string scheme = "https://";
      int port = 443;
      global::Playground.Transport.Http.Post(scheme+Manager.ServerIP, port, path, System.Text.Encoding.UTF8.GetBytes(postData),
          (byte[] data, Error err) =>
          {
            if (err == Error.NONE)
             err = HandleLoginResponse(data);
            if(d != null)
              d(err);
          });
    }

    /// <summary>
    /// Handles the login response data.
    /// </summary>
    /// <param name="data">Data.</param>
    protected Error HandleLoginResponse(byte[] data)
    {
      string resp = System.Text.Encoding.Default.GetString(data);
      string[] subs = resp.Split(',');

      Error err = Error.NONE;
      // On failure or an unsupported protocol every session field is cleared, so a failed login
      // never leaves an older token behind.
      if (!AuthSuccess(subs))
      {
        err = GetAuthErrorCode(subs);
        Manager.Instance.Token = null;
        Manager.Instance.SocketIP = null;
        Manager.Instance.PKey = 0;
        Manager.Instance.GKey = 0;
        Manager.ChatIP = null;
      }
      else if (subs.Length >= 7 && Transport.ServiceManager.ValidProtocol(sbyte.Parse(subs[4])) && Manager.ValidProtocol(sbyte.Parse(subs[5])))
      {
        Manager.Instance.Token = subs[0];
        Manager.Instance.SocketIP = subs[1];
        Manager.Instance.GKey = long.Parse(subs[2]);
        Manager.Instance.PKey = long.Parse(subs[3]);
        if (string.Equals("none", subs[6], StringComparison.Ordinal))
          Manager.ChatIP = null;
        else
          Manager.ChatIP = subs[6];
      }
      else
      {
        Manager.Instance.Token = null;
        Manager.Instance.SocketIP = null;
        Manager.Instance.PKey = 0;
        Manager.Instance.GKey = 0;
        Manager.ChatIP = null;
        err = Error.SDK_PROTOCOL_OUT_OF_DATE;
      }
      return err;
    }

    /// <summary>
    /// Determines whether or not authorization has the success flag in the 
    /// first slot (or string) in the sub array.
    /// </summary>
    /// <returns><c>true</c> if this instance is authentication success the specified sub; otherwise, <c>false</c>.</returns>
    /// <param name="sub">Sub.</param>
    protected bool AuthSuccess(string[] sub)
    {
      return (sub.Length > 0 && AuthSuccess(sub[0]));
    }

    /// <summary>
    /// Determines whether this instance is authentication success the specified sub0.
    /// </summary>
    /// <returns><c>true</c> if this instance is authentication success the specified sub0; otherwise, <c>false</c>.</returns>
    /// <param name="sub0">Sub0.</param>
    protected bool AuthSuccess(string sub0)
    {
      // Any first field other than "failed" or "down" counts as success, including an empty
      // response.
      return !string.Equals("failed", sub0) && !string.Equals("down", sub0);
    }

    /// <summary>
    /// Gets the authentication error code.
    /// </summary>
    /// <returns>The authentication error code.</returns>
    /// <param name="sub">Sub.</param>
    protected Error GetAuthErrorCode(string[] sub)
    {
      if (sub.Length < 1)
        return Error.GENERIC;

      switch (sub[0])
      {
        case "down": return Error.GAME_SERVER_UNAVAILABLE;
        // "failed" without a reason field gives GENERIC.
        case "failed": return sub.Length > 1 ? GetFailedError(sub[1]) : Error.GENERIC;
      }

      return Error.GENERIC;
    }

    /// <summary>
    /// Gets the failed error code from the provided sub1 data.
    /// </summary>
    /// <returns>The failed error.</returns>
    /// <param name="sub1">Sub1.</param>
    private Error GetFailedError(string sub1)
    {
      switch (sub1)
      {
        case "invalid_auth_type": return Error.ACCOUNT_EMPTY;
        case "invalid_auth_data": return Error.ACCOUNT_EMPTY;
        case "invalid_auth_inuse": return Error.ACCOUNT_USERNAME_TAKEN;
        case "invalid_user": case "invalid_auth_info": return Error.ACCOUNT_INVALID_CREDENTIALS;
        case "empty": return Error.ACCOUNT_INVALID_CREDENTIALS;
        default: return Error.GENERIC;
      }
    }

    /// <summary>
    /// Deletes the local account information. This is necessary if we are 
    /// storing credentials locally so that a user can logout.
    /// </summary>
    public virtual void DeleteLocalData()
    {
      
    }

    /// <summary>
    /// Saves the credentials locally for future login requests.
    /// </summary>
    public virtual void SaveLocalData()
    {
      // Stores the account type so the next launch knows which sign-in to restore.
      PlayerPrefs.SetInt("playground_1", (int) GetAccountType());
      PlayerPrefs.Save();
    }

	  #region Definitions
    public delegate void ReqLinkInfo(string linkInfo, Error err);
	  #endregion
	}
}
