/*
 * Represents a Game Center account whose Start reports ACCOUNT_EMPTY at once and whose link info
 * is a JSON object built with string.Format from private identity fields. The callback form of
 * GetLinkInfo hands off to the base class, which answers with an empty string and ACCOUNT_EMPTY.
 */
namespace Playground.App.Account
{
  using UnityEngine;
  using SL = SmartLocalization.LanguageManager;
 
  public class GameCenter : Account
  {
    #region Protocol
    public global::Playground.Protocol.Player Proto { get; set; }
    /// <summary>
    /// Reads as true every time, and assignments are discarded.
    /// </summary>
    public bool Create { get { return true; } set { } }
    #endregion

    #region Game Center Interface
    public string Name {get; set;}
    public string Pass {get; set;}
    private bool initted;
    private bool isAuthenticating;
    private bool skipPlaygroundAuth;
    private long timestamp;
    private string bundleID;
    private string playerID;
    private string publicKeyURL;
    private string salt;
    private string signature;
    #endregion

    public GameCenter()
    {
    }

    public override void Start(ReqDel del = null)
    {
      if(del != null)
        del(Error.ACCOUNT_EMPTY);
    }

    public override AccountType GetAccountType()
    {
      return AccountType.GAME_CENTER;
    }

    public override string GetLinkInfo()
    {
      // Doubled braces are literal braces in string.Format. Type and time are written unquoted as
      // numbers, and the other fields are quoted and inserted as they are.
      string fmt = "{{\"type\":{0},\"id\":\"{1}\",\"bundleID\":\"{2}\",\"salt\":\"{3}\",\"time\":{4},\"pword\":\"{5}\",\"publicKeyUrl\":\"{6}\"}}";
      return string.Format(fmt, (int)GetAccountType(), playerID, bundleID, salt, timestamp, signature, publicKeyURL);
    }

    public override void GetLinkInfo(Account.ReqLinkInfo infoDel)
    {
      // The base version calls infoDel with string.Empty and Error.ACCOUNT_EMPTY.
      base.GetLinkInfo(infoDel);
      return;
    }
  }
}
