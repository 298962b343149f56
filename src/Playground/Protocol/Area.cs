/*
 * Each request method builds a Thrift request, fills any optional fields and hands it to
 * TransManager.Send with its command id and an optional callback. Replies and pushes come back
 * through OnReceive, which rejects ids outside the area range and decodes the payload with the
 * compact protocol. Replies go to static helpers that cast callbackArgs to the delegate type of
 * the matching request and unpack the reply into its arguments. Pushes go to instance helpers that
 * call Notify. Failures go through OnError, which calls the same callbacks with null data. A
 * manager must be attached before any request is sent.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Thrift.Protocol;
using Thrift.Transport;

using Playground;
using Playground.Utils;
using Playground.Common;
using Playground.Transport;


namespace Playground.Protocol
{
  /// <summary>
  /// Protocol handler for area messages. It sends area requests through the ServiceManager, hands
  /// each reply to the callback passed with its request, and forwards server-pushed area events to
  /// every registered IAreaDelegate.
  /// </summary>
  public class Area : Notifier<IAreaDelegate>, IProtocol, IManagerDelegate
  {

    #region Requests
    // Request Delegation prototypes
    public delegate void ReqAreaDataDel(InfoArea area, byte[] propsArea, byte[] profileArea, byte[] data, Error err);
    /// <summary>
    /// ReqAreaInfoDel is shared by the register, update and sync requests. The three nested lists
    /// are the reply area's Incoming, Outgoing and Updated fields, passed through unchanged.
    /// </summary>
    public delegate void ReqAreaInfoDel(InfoArea area, byte[] propsArea, byte[] profileArea, List<List<AreaEntity>> incoming, List<List<AreaEntity>> outgoing, List<List<AreaEntity>> updated, Error err);
    /// <summary>
    /// ReqAreaPlayerDel is shared by enter, exit and move. response is the reply's Data bytes, and
    /// the other arguments come from the reply's player record.
    /// </summary>
    public delegate void ReqAreaPlayerDel(byte[] response, InfoPlayer infoPlayer, byte[] propsPlayer, byte[] profilePlayer, List<string> groups, List<string> areas, Error err);
    #endregion

    /// <summary>
    /// Stays null until a manager is supplied through the constructor or the TransManager setter.
    /// Every request method and the setter dereference it.
    /// </summary>
    private ServiceManager mTransManager;


    /// <summary>
    /// Leaves the handler unregistered, so it receives no replies or pushes until TransManager is
    /// assigned.
    /// </summary>
    public Area()
    {
      mTransManager = null;
    }
    /// <summary>
    /// The manager must be non-null because Register is called on it immediately.
    /// </summary>
    public Area(ServiceManager mgr)
    {
      mTransManager = mgr;
      // Registering passes this IManagerDelegate to the manager. Without it, OnReceive and OnError
      // are not called for this instance.
      mTransManager.Register(this);
    }


    #region Public Interface
    public ServiceManager TransManager
    {
      get { return mTransManager; }
      // Unregisters from the old manager before registering with the new one, so this handler is
      // never attached to two managers at once. Assigning null throws on Register.
      set
      {
        // The getter returns the field, so this checks whether a manager is already attached. On
        // the first assignment there is nothing to unregister.
        if (TransManager != null)
        {
          mTransManager.Unregister(this);
        }
        mTransManager = value;
        mTransManager.Register(this);
      }
    }

    /// <summary>
    /// Every request method sends through TransManager, so a handler built with the parameterless
    /// constructor must have TransManager set first.
    /// </summary>
    public void RequestList(ReqStringsDel del = null)
    {
      // No fields are set on the request, so the command id alone asks for the area list.
      var req = new ReqAreas();

      // The RSP_AREAS reply is decoded in OnReceive, and OnRequestAreaList calls del with the area
      // names and the result.
      TransManager.Send((int)CommType.REQ_AREAS, req, del);
    }

    public void RequestListenerRegister(string areaName, byte[] options, ReqAreaInfoDel del = null)
    {
      var req = new ReqAreaListenerRegister(areaName);
      // A null options array is assigned unchanged, with no check here.
      req.Options = options;

      // The reply goes through OnRequestAreaRegister, which spreads the area's base, props,
      // profile and entity lists over del's arguments.
      TransManager.Send((int)CommType.REQ_AREA_LISTENER_REGISTER, req, del);
    }

    public void RequestListenerUnregister(string areaName, ReqDel del = null)
    {
      var req = new ReqAreaListenerUnregister(areaName);

      // Unregister replies carry only a result, which OnRequestAreaUnregister hands to del as a
      // ReqDel.
      TransManager.Send((int)CommType.REQ_AREA_LISTENER_UNREGISTER, req, del);
    }

    public void RequestListenerUpdate(string areaName, byte[] info, ReqAreaInfoDel del = null)
    {
      var req = new ReqAreaListenerUpdate(areaName);

      req.Info = info;

      // Although del has the full ReqAreaInfoDel shape, callers should read only its error
      // argument for this request.
      TransManager.Send((int)CommType.REQ_AREA_LISTENER_UPDATE, req, del);
    }

    public void RequestEnter(string area, sbyte layer, byte[] loc, byte[] args, ReqAreaPlayerDel del = null)
    {
      // The layer goes into the constructor together with the area name. The location and extra
      // data are optional fields set afterwards.
      var req = new ReqAreaEnter(area, layer);

      req.Loc = loc;
      req.Data = args;

      // Enter, exit and move share ReqAreaPlayerDel, so one callback method can serve all three.
      TransManager.Send((int)CommType.REQ_AREA_ENTER, req, del);
    }

    public void RequestExit(string area, sbyte layer, byte[] args, ReqAreaPlayerDel del = null)
    {
      var req = new ReqAreaExit(area, layer);

      // Exit sends no location, unlike enter and move.
      req.Data = args;

      TransManager.Send((int)CommType.REQ_AREA_EXIT, req, del);
    }

    public void RequestMove(string area, sbyte layer, byte[] loc, byte[] args, ReqAreaPlayerDel del = null)
    {
      var req = new ReqAreaMove(area, layer);

      req.Loc = loc;
      req.Data = args;

      TransManager.Send((int)CommType.REQ_AREA_MOVE, req, del);
    }

    public void RequestSync(string area, byte[] args, ReqAreaInfoDel del = null)
    {
      var req = new ReqAreaSync(area);

      req.Data = args;

      // The sync reply goes through OnRequestAreaSync, which passes the area snapshot to del when
      // the reply contains one.
      TransManager.Send((int)CommType.REQ_AREA_SYNC, req, del);
    }


    /// <summary>
    /// This overload leaves Data unset. The overload below sets it as well.
    /// </summary>
    public void RequestScriptRequest(string name, string type, ReqAreaDataDel del = null)
    {
      var req = new ReqAreaRequest(name, type);

      TransManager.Send((int)CommType.REQ_AREA_REQUEST, req, del);
    }

    public void RequestScriptRequest(string name, string type, byte[] data, ReqAreaDataDel del = null)
    {
      var req = new ReqAreaRequest(name, type);

      req.Data = data;

      TransManager.Send((int)CommType.REQ_AREA_REQUEST, req, del);
    }

    /// <summary>
    /// This is a one-way message. No callback is passed, so the server's outcome never reaches the
    /// caller.
    /// </summary>
    public void RequestScriptMessage(string name, string type, byte[] data = null)
    {
      // Uses the same name and type pair as RequestScriptRequest, but is sent under
      // REQ_AREA_MESSAGE, which has no case in OnError.
      var req = new ReqAreaMessage(name, type);

      req.Data = data;

      TransManager.Send((int)CommType.REQ_AREA_MESSAGE, req);
    }

    #endregion


    #region IManagerDelegate Interface

    /// <summary>
    /// Claims only type ids in the area range (501 to 600). Returning false lets the manager offer
    /// the message to other handlers. The payload is read with the compact protocol starting at
    /// offset.
    /// </summary>
    public bool OnReceive(int type, byte[] data, int offset, System.Object callbackArgs)
    {
      // The range test runs before any decoding, so messages for other protocols are never parsed
      // here.
      if (!IsCommType(type))
      {
        return false;
      }

      // Reading starts at offset, so any bytes in data before it are skipped.
      var trans = new TMemoryBuffer(data, offset);
      var protocol = new TCompactProtocol(trans);

      // Stays true for every listed case. Only the default branch clears it, so an in-range id
      // with no case still returns false and other handlers can be tried.
      var handled = true;

      switch ((CommType)type)
      {
        #region Responses
        // Each response case passes callbackArgs on, so the reply reaches the callback given with
        // its request. The helpers do nothing when it is null.
        case CommType.RSP_AREAS:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreas>(protocol);
            OnRequestAreaList(msg, callbackArgs);
          }
          break;

        case CommType.RSP_AREA_LISTENER_REGISTER:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreaListenerRegister>(protocol);
            OnRequestAreaRegister(msg, callbackArgs);
          }
          break;

        case CommType.RSP_AREA_LISTENER_UNREGISTER:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreaListenerUnregister>(protocol);
            OnRequestAreaUnregister(msg, callbackArgs);
          }
          break;

        case CommType.RSP_AREA_ENTER:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreaEnter>(protocol);
            OnRequestAreaEnter(msg, callbackArgs);
          }
          break;

        case CommType.RSP_AREA_EXIT:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreaExit>(protocol);
            OnRequestAreaExit(msg, callbackArgs);
          }
          break;

        case CommType.RSP_AREA_MOVE:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreaMove>(protocol);
            OnRequestAreaMove(msg, callbackArgs);
          }
          break;

        case CommType.RSP_AREA_LISTENER_UPDATE:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreaListenerUpdate>(protocol);
            OnRequestAreaUpdate(msg, callbackArgs);
          }
          break;

        case CommType.RSP_AREA_SYNC:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreaSync>(protocol);
            OnRequestAreaSync(msg, callbackArgs);
          }
          break;

        case CommType.RSP_AREA_REQUEST:
          {
            var msg = TMemoryBuffer.DeSerialize<RspAreaRequest>(protocol);
            OnRequestAreaRequest(msg, callbackArgs);
          }
          break;
        #endregion

        #region Area Messages

        // Push messages have no request behind them, so callbackArgs is ignored and the decoded
        // message goes to every registered IAreaDelegate.
        case CommType.MSG_AREA_DESTROY:
          {
            var msg = TMemoryBuffer.DeSerialize<MsgAreaDestroy>(protocol);
            OnMessageAreaDestroy(msg);
          }
          break;

        case CommType.MSG_AREA_DISPATCH:
        {
          var msg = TMemoryBuffer.DeSerialize<MsgAreaDispatch>(protocol);
          OnMessageAreaDispatch(msg);
        }
        break;

        case CommType.MSG_AREA_UPDATE:
          {
            var msg = TMemoryBuffer.DeSerialize<MsgAreaUpdate>(protocol);
            OnMessageAreaUpdate(msg);
          }
          break;

        case CommType.MSG_AREA_LISTENER_UPDATE:
          {
            var msg = TMemoryBuffer.DeSerialize<MsgAreaListenerUpdate>(protocol);
            OnMessageAreaListenerUpdate(msg);
          }
          break;

        case CommType.MSG_AREA_ENTITY_ENTER:
          {
            var msg = TMemoryBuffer.DeSerialize<MsgAreaEntityEnter>(protocol);
            OnMessageAreaEntityEnter(msg);
          }
          break;

        case CommType.MSG_AREA_ENTITY_MOVE:
          {
            var msg = TMemoryBuffer.DeSerialize<MsgAreaEntityMove>(protocol);
            OnMessageAreaEntityMove(msg);
          }
          break;

        case CommType.MSG_AREA_ENTITY_EXIT:
          {
            var msg = TMemoryBuffer.DeSerialize<MsgAreaEntityExit>(protocol);
            OnMessageAreaEntityExit(msg);
          }
          break;

        case CommType.MSG_AREA_ENTITY_UPDATE:
          {
            var msg = TMemoryBuffer.DeSerialize<MsgAreaEntityUpdate>(protocol);
            OnMessageAreaEntityUpdate(msg);
          }
          break;

        #endregion

      default:
        handled = false;
        break;
      }

      return handled;
    }

    /// <summary>
    /// Reports a failed request to its callback. The callback must be the delegate type its request
    /// method accepts, because a mismatched cast yields null and calling it throws. One-way
    /// messages carry no callback, so their errors are only logged.
    /// </summary>
    public void OnError(int type, System.Object cb, Error err)
    {
      // Errors for ids outside the area range are ignored here and left to other handlers.
      if (!IsCommType(type))
      {
        return;
      }

      switch ((CommType)type)
      {
        case CommType.REQ_AREAS:
          // A null callback means the caller asked for no result, so the error is dropped for that
          // request.
          if (cb != null)
          {
            var resp = cb as ReqStringsDel;
            resp(null, err);
          }
          break;

        // The register, update and sync callbacks receive only the error when these requests fail.
        case CommType.REQ_AREA_LISTENER_REGISTER:
        case CommType.REQ_AREA_LISTENER_UPDATE:
        case CommType.REQ_AREA_SYNC:
          if (cb != null)
          {
            var resp = cb as ReqAreaInfoDel;
            resp(null, null, null, null, null, null, err);
          }
          break;

        case CommType.REQ_AREA_LISTENER_UNREGISTER:
          if (cb != null)
          {
            var resp = cb as ReqDel;
            resp(err);
          }
          break;

        // Enter, exit and move each pass the error with all six data arguments null, including the
        // response bytes.
        case CommType.REQ_AREA_ENTER:
          if (cb != null)
          {
            var resp = cb as ReqAreaPlayerDel;
            resp(null, null, null, null, null, null, err);
          }
          break;

        case CommType.REQ_AREA_EXIT:
          if (cb != null)
          {
            var resp = cb as ReqAreaPlayerDel;
            resp(null, null, null, null, null, null, err);
          }
          break;

        case CommType.REQ_AREA_MOVE:
          if (cb != null)
          {
            var resp = cb as ReqAreaPlayerDel;
            resp(null, null, null, null, null, null, err);
          }
          break;

        // Both RequestScriptRequest overloads end up here on failure, because they share one
        // command id.
        case CommType.REQ_AREA_REQUEST:
          if (cb != null)
          {
            var resp = cb as ReqAreaDataDel;
            resp(null, null, null, null, err);
          }
          break;

        default:
          // The id is cast to CommType, so the log shows the enum name rather than the number.
          Debug.Log("Unhandled AreaProtocol Error: " + (CommType)type);
          break;
      }
    }
    #endregion

    #region Private Helpers

    /// <summary>
    /// Area message ids fill the half-open range [501, 601). Any id outside it belongs to another
    /// protocol handler.
    /// </summary>
    private static bool IsCommType(int commType)
    {
      // Example: 501 and 600 return true, while 500 and 601 return false.
      return commType >= 501 &&
             commType < 601;
    }

    #region Request Helpers

    #region Request Callback Handlers

    private static void OnRequestAreaList(RspAreas rsp, System.Object cb)
    {
      if (cb != null)
      {
        var resp = cb as ReqStringsDel;
        // Areas and Results are passed to del unchanged, so a null Areas list reaches the caller
        // as null.
        resp(rsp.Areas, rsp.Results);
      }
    }

    /// <summary>
    /// When the reply carries no area, the callback still runs, with every field null, so it can
    /// read Results.
    /// </summary>
    private static void OnRequestAreaRegister(RspAreaListenerRegister rsp, System.Object cb)
    {
      if (cb != null)
      {
        var resp = cb as ReqAreaInfoDel;
        if (rsp.Area != null)
        {
          // Base, Props and Profile fill the first three arguments, followed by the three entity
          // lists in the order Incoming, Outgoing, Updated.
          resp(rsp.Area.Base, rsp.Area.Props, rsp.Area.Profile, rsp.Area.Incoming, rsp.Area.Outgoing, rsp.Area.Updated, rsp.Results);
        }
        else
        {
          resp(null, null, null, null, null, null, rsp.Results);
        }
      }
    }

    private static void OnRequestAreaUnregister(RspAreaListenerUnregister rsp, System.Object cb)
    {
      if (cb != null)
      {
        var resp = cb as ReqDel;
        resp(rsp.Results);
      }
    }

    /// <summary>
    /// Reply data is forwarded even when the player record is absent. Only the player fields become
    /// null.
    /// </summary>
    private static void OnRequestAreaEnter(RspAreaEnter rsp, System.Object cb)
    {
      if (cb != null)
      {
        var resp = cb as ReqAreaPlayerDel;
        if (rsp.Player != null)
        {
          resp(rsp.Data, rsp.Player.Base, rsp.Player.Props, rsp.Player.Profile, rsp.Player.Groups, rsp.Player.Areas, rsp.Results);
        }
        else
        {
          resp(rsp.Data, null, null, null, null, null, rsp.Results);
        }
      }
    }

    private static void OnRequestAreaExit(RspAreaExit rsp, System.Object cb)
    {
      if (cb != null)
      {
        // Unpacks the reply the same way as OnRequestAreaEnter. Only the reply type differs.
        var resp = cb as ReqAreaPlayerDel;
        if (rsp.Player != null)
        {
          resp(rsp.Data, rsp.Player.Base, rsp.Player.Props, rsp.Player.Profile, rsp.Player.Groups, rsp.Player.Areas, rsp.Results);
        }
        else
        {
          resp(rsp.Data, null, null, null, null, null, rsp.Results);
        }
      }
    }
    private static void OnRequestAreaMove(RspAreaMove rsp, System.Object cb)
    {
      if (cb != null)
      {
        // Same unpacking as enter and exit, for the move reply.
        var resp = cb as ReqAreaPlayerDel;
        if (rsp.Player != null)
        {
          resp(rsp.Data, rsp.Player.Base, rsp.Player.Props, rsp.Player.Profile, rsp.Player.Groups, rsp.Player.Areas, rsp.Results);
        }
        else
        {
          resp(rsp.Data, null, null, null, null, null, rsp.Results);
        }
      }
    }

    /// <summary>
    /// An update reply carries only Results. All the area fields passed to the callback are always
    /// null.
    /// </summary>
    private static void OnRequestAreaUpdate(RspAreaListenerUpdate rsp, System.Object cb)
    {
      if (cb != null)
      {
        var resp = cb as ReqAreaInfoDel;
        resp(null, null, null, null, null, null, rsp.Results);
      }
    }

    private static void OnRequestAreaSync(RspAreaSync rsp, System.Object cb)
    {
      if (cb != null)
      {
        var resp = cb as ReqAreaInfoDel;
        // The local and rsp.Area refer to the same object, so the call below may read either one.
        var area = rsp.Area;
        if (area != null)
        {
          resp(rsp.Area.Base, rsp.Area.Props, rsp.Area.Profile, rsp.Area.Incoming, rsp.Area.Outgoing, rsp.Area.Updated, rsp.Results);
        }
        else
        {
          resp(null, null, null, null, null, null, rsp.Results);
        }
      }
    }

    private static void OnRequestAreaRequest(RspAreaRequest rsp, System.Object cb)
    {
      if (cb != null)
      {
        var resp = cb as ReqAreaDataDel;
        // Data is passed whether or not the area is present, so a script result can arrive with
        // null area fields.
        var area = rsp.Area;
        if (area != null)
        {
          resp(rsp.Area.Base, rsp.Area.Props, rsp.Area.Profile, rsp.Data, rsp.Results);
        }
        else
        {
          resp(null, null, null, rsp.Data, rsp.Results);
        }
      }
    }

    #endregion

    #endregion

    #region Message Helpers

    /// <summary>
    /// Notify runs the given action on each registered IAreaDelegate. msg is captured by the
    /// closure.
    /// </summary>
    private void OnMessageAreaDestroy(MsgAreaDestroy msg)
    {
      Notify(delegate (IAreaDelegate d)
      {
        d.OnAreaDestroy(msg.Name);
      });
    }

    private void OnMessageAreaDispatch(MsgAreaDispatch msg)
    {
      Notify(delegate (IAreaDelegate d)
      {
        // msg.Data is handed to delegates as received, and no decoding happens here.
        d.OnAreaDispatch(msg.Name, msg.Type, msg.Data);
      });
    }

    private void OnMessageAreaUpdate(MsgAreaUpdate msg)
    {
      Notify(delegate (IAreaDelegate d)
      {
        d.OnAreaUpdate(msg.Name, msg.Payload);
      });
    }

    /// <summary>
    /// Listener updates reach the same OnAreaUpdate call as area updates, so delegates cannot tell
    /// the two apart.
    /// </summary>
    private void OnMessageAreaListenerUpdate(MsgAreaListenerUpdate msg)
    {
      Notify(delegate (IAreaDelegate d)
      {
        d.OnAreaUpdate(msg.Name, msg.Payload);
      });
    }

    private void OnMessageAreaEntityEnter(MsgAreaEntityEnter msg)
    {
      Notify(delegate (IAreaDelegate d)
      {
        // Entity pushes pass the area name, layer and opaque Data, and each delegate decodes Data
        // itself.
        d.OnAreaEntityEnter(msg.Name, msg.Layer, msg.Data);
      });
    }

    private void OnMessageAreaEntityMove(MsgAreaEntityMove msg)
    {
      Notify(delegate (IAreaDelegate d)
      {
        // Move is the only entity push that also passes SrcLoc.
        d.OnAreaEntityMove(msg.Name, msg.Layer, msg.SrcLoc, msg.Data);
      });
    }

    private void OnMessageAreaEntityExit(MsgAreaEntityExit msg)
    {
      Notify(delegate (IAreaDelegate d)
      {
        d.OnAreaEntityExit(msg.Name, msg.Layer, msg.Data);
      });
    }

    private void OnMessageAreaEntityUpdate(MsgAreaEntityUpdate msg)
    {
      Notify(delegate (IAreaDelegate d)
      {
        d.OnAreaEntityUpdate(msg.Name, msg.Layer, msg.Data);
      });
    }

    #endregion

    #endregion
  }
}
