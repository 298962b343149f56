/*
 * Handles a name-and-password account stored on the device. Start loads and decrypts the saved
 * credentials when Name is unset, saves them again with fresh salts, then posts them to the create
 * or validate endpoint depending on Create and sets the session through HandleLoginResponse.
 * linkToken and genCode post the same credentials to the token endpoints and treat a reply whose
 * first comma-separated field is "failed" as PLAYER_LOGIN_FAILED. Every user-supplied value placed
 * in a JSON body goes through JsonEscape.
 */
namespace Playground.App.Account
{
  using System;
  using UnityEngine;
  using SL = SmartLocalization.LanguageManager;

  public class Playground : Account
  {
    #region Protocol
    public global::Playground.Protocol.Player Proto { get; set; }
    /// <summary>
    /// Decides whether Start posts to CreateEndpoint (true) or ValidateEndpoint (false). Unlike the
    /// other account kinds, it can be set.
    /// </summary>
    public bool Create { get; set; }
    #endregion

    #region Playground Interface
    public string Name { get; set; }
    public string Pass { get; set; }
    #endregion

    public Playground()
    {

    }

    public override void Start(ReqDel d = null)
    {
      // The stored credentials are loaded only when Name is null. A Name that is already set is
      // used together with whatever Pass holds.
      if(Name == null)
      {
        string saltA = PlayerPrefs.GetString("playground_M1");
        string saltB = PlayerPrefs.GetString("playground_M2");
        string nameHashed = PlayerPrefs.GetString("playground_M3");
        string passHashed = PlayerPrefs.GetString("playground_M4");
        // The salts are passed as saltB then saltA, the same order SaveLocalData uses for Encrypt.
        string name = Crypto.Decrypt(nameHashed, saltB, saltA);
        string pass = Crypto.Decrypt(passHashed, saltB, saltA);
        Name = name;
        Pass = pass;
      }

      // Runs on every Start, so the stored ciphertexts are rewritten with new salts on each login.
      // The base call also stores the account type.
      SaveLocalData();

      string path = string.Empty;
      string postData = "{\"type\":" + ((int)AccountType.PLAYGROUND) + ",\"name\":\"" + JsonEscape(this.Name) + "\",\"pass\":\"" + JsonEscape(this.Pass) + "\"}";
      
      if(Create)
        path = CreateEndpoint;
      else
        path = ValidateEndpoint;

      string scheme = "https://";
      int port = 443;
      global::Playground.Transport.Http.Post(scheme+Manager.ServerIP, port, path, System.Text.Encoding.UTF8.GetBytes(postData),
          (byte[] data, Error err) =>
          {
            // On success, HandleLoginResponse fills Manager's token, socket address, keys and chat
            // address, or clears them.
            if (err == Error.NONE)
              err = HandleLoginResponse(data);
            if(d != null)
              d.Invoke(err);
          });
    }

    /// <summary>
    /// Gets the account type.
    /// </summary>
    /// <returns>The account type.</returns>
    public override AccountType GetAccountType()
    {
      return AccountType.PLAYGROUND;
    }

    /// <summary>
    /// Provides a description for the user to upgrade this account.
    /// </summary>
    /// <returns>The link info.</returns>
    public override string GetLinkInfo()
    {
      int type = (int) GetAccountType();
      // Example: Name a"b and Pass x give {"type":N,"name":"a\"b","pass":"x"}, where N is the enum
      // value.
      return "{\"type\":" + type + ",\"name\":\"" + JsonEscape(this.Name) + "\",\"pass\":\"" + JsonEscape(this.Pass) + "\"}";
    }

    /// <summary>
    /// Links the token to the account provided.
    /// </summary>
    /// <param name="code">Code.</param>
    /// <param name="d">D.</param>
    public void linkToken(string code, ReqDel d = null)
    {
      string path = LinkTokenEndpoint;
      // The body is the same as in GetLinkInfo plus a code field holding the escaped token.
      string postData = "{\"type\":" + ((int)GetAccountType()) + ",\"name\":\"" + JsonEscape(this.Name) + "\",\"pass\":\"" + JsonEscape(this.Pass) + "\", \"code\":\""+ JsonEscape(code) +"\"}";
      
      string scheme = "https://";
      int port = 443;

      global::Playground.Transport.Http.Post(scheme+Manager.ServerIP, port, path, System.Text.Encoding.UTF8.GetBytes(postData),
          (byte[] data, Error err) =>
          {
            if (err == Error.NONE)
            {
              string resp = System.Text.Encoding.Default.GetString(data);
              string[] subs = resp.Split(',');
              // Only a literal "failed" first field is turned into an error. Any other body,
              // including "down", is passed on as Error.NONE. Splitting an empty reply still
              // yields one empty element.
              if (string.Equals("failed", subs[0]))
              {
                err = Error.PLAYER_LOGIN_FAILED;
              }
            }
            
            if (d != null)
              d(err);
          });
    }

    /// <summary>
    /// Gens the code.
    /// </summary>
    /// <param name="d">D.</param>
    public void genCode(ReqStringDel d = null)
    {
      string path = GenTokenEndpoint;
      string postData = "{\"type\":" + ((int)AccountType.PLAYGROUND) + ",\"name\":\"" + JsonEscape(this.Name) + "\",\"pass\":\"" + JsonEscape(this.Pass) + "\"}";
      
      string scheme = "https://";
      int port = 443;
      global::Playground.Transport.Http.Post(scheme+Manager.ServerIP, port, path, System.Text.Encoding.UTF8.GetBytes(postData),
          (byte[] data, Error err) =>
          {
            // The reply body is the code; setCode stays null and the error is PLAYER_LOGIN_FAILED
            // when the server refuses.
            string setCode = null;
            if (err == Error.NONE)
            {
              string resp = System.Text.Encoding.Default.GetString(data);
              string[] subs = resp.Split(',');
              if (string.Equals("failed", subs[0]))
              {
                Debug.Log("AccountMNet.getCode() Failed to auth on the server.");
                err = Error.PLAYER_LOGIN_FAILED;
              }
              else
                setCode = resp;
            }

            // setCode is also null when the transport itself failed, and err then carries the
            // transport error.
            if (d != null)
              d(setCode, err);
          });
    }

    /// <summary>
    /// Deletes the local account information. This is necessary if we are 
    /// storing credentials locally so that a user can logout.
    /// </summary>
    public override void DeleteLocalData()
    {
      // The base version has an empty body.
      base.DeleteLocalData();
      PlayerPrefs.DeleteKey("playground_M1");
      PlayerPrefs.DeleteKey("playground_M2");
      PlayerPrefs.DeleteKey("playground_M3");
      PlayerPrefs.DeleteKey("playground_M4");
      PlayerPrefs.Save();
    }

    /// <summary>
    /// Saves the credentials locally for future login requests.
    /// </summary>
    public override void SaveLocalData()
    {
      // Each save makes two new 64-length salts, so saving the same credentials twice gives
      // different stored strings.
      string saltA = Crypto.SaltGen(64);
      string saltB = Crypto.SaltGen(64);
      string nameHashed = Crypto.Encrypt(Name, saltB, saltA);
      string passHashed = Crypto.Encrypt(Pass, saltB, saltA);
	    PlayerPrefs.SetString("playground_M1", saltA);
	    PlayerPrefs.SetString("playground_M2", saltB);
	    PlayerPrefs.SetString("playground_M3", nameHashed);
	    PlayerPrefs.SetString("playground_M4", passHashed);
      // The base call stores the account type and calls PlayerPrefs.Save, which also writes the
      // four strings set above.
      base.SaveLocalData();
    }

    /// <summary>
    /// Escapes a value for use inside a JSON string literal.
    /// </summary>
    private static string JsonEscape(string s)
    {
      // A null value becomes an empty JSON string, for example "name":"".
      if (s == null)
        return string.Empty;
      // The extra 8 characters leave room for a few escapes before the builder has to grow.
      System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length + 8);
      foreach (char c in s)
      {
        switch (c)
        {
          case '"': sb.Append("\\\""); break;
          case '\\': sb.Append("\\\\"); break;
          case '\n': sb.Append("\\n"); break;
          case '\r': sb.Append("\\r"); break;
          case '\t': sb.Append("\\t"); break;
          default:
            if (c < 0x20 || c == '\u2028' || c == '\u2029')
              sb.Append("\\u").Append(((int)c).ToString("x4"));
            else
              sb.Append(c);
            break;
        }
      }
      return sb.ToString();
    }
  }
}
