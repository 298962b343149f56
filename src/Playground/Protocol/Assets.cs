/*
 * Passes asset-related service messages on to registered asset listeners. A ServiceManager hands
 * payloads to OnReceive, which declines types outside the asset range. It decodes a package update
 * with the compact Thrift protocol and forwards its package to every delegate. Errors in the range
 * are only logged.
 */
using System;

using UnityEngine;

using Thrift.Protocol;
using Thrift.Transport;

using Playground;
using Playground.Utils;
using Playground.Common;
using Playground.Transport;

namespace Playground.Protocol
{
  public class Assets : Notifier<IAssetsDelegate>, IProtocol, IManagerDelegate
  {
    private ServiceManager mTransManager;

    public Assets()
    {
      mTransManager = null;
    }
    public Assets(ServiceManager mgr)
    {
      mTransManager = mgr;
      mTransManager.Register(this);
    }

    public ServiceManager TransManager
    {
      get { return mTransManager; }
      set
      {
        // The current manager unregisters before the new one is stored, so this object is never
        // registered twice. The new value must not be null, because Register is called on it.
        if (TransManager != null)
        {
          mTransManager.Unregister(this);
        }
        mTransManager = value;
        mTransManager.Register(this);
      }
    }

    #region IManagerDelegate Interface

    public bool OnReceive(int type, byte[] data, int offset, System.Object callbackArgs)
    {
      if (!IsCommType(type))
      {
        return false;
      }

      var trans = new TMemoryBuffer(data, offset);
      var protocol = new TCompactProtocol(trans);

      // Stays true only if a case below takes the message, so types in the range without a case
      // report false.
      var handled = true;

      switch ((CommType)type)
      {
        case CommType.MSG_CMS_PACKAGE_UPDATE:
          {
            var msg = TMemoryBuffer.DeSerialize<MsgCmsPackageUpdate>(protocol);
            OnMsgPackageUpdate(msg);
          }
          break;

      default:
        handled = false;
        break;
      }

      return handled;
    }

    public void OnError(int type, System.Object cb, Error err)
    {
      if (!IsCommType(type))
      {
        return;
      }

      switch ((CommType)type)
      {

        default:
        {
          Debug.Log("Unhandled AssetsProtocol Error: " + (CommType)type);
        }
        break;
      }
    }
    #endregion

    #region Private Helpers

    private static bool IsCommType(int commType)
    {
      // The range is 801 through 900 inclusive: 900 passes, while 800 and 901 fail.
      return commType >= 801 &&
             commType < 901;
    }

    #region Message Helpers
    void OnMsgPackageUpdate(MsgCmsPackageUpdate msg)
    {
      Notify(delegate(IAssetsDelegate d)
              {
                d.OnPackageUpdate(msg.Pkg);
              });
    }
    #endregion

    #endregion
  }
}
