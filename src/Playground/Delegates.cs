/*
 * Callback shapes for asynchronous requests, each ending with the Error result, plus the data
 * driver contract that turns objects into bytes and payloads back into objects.
 */
using System.Collections.Generic;
using System.IO;

namespace Playground
{
	public delegate void ReqDel(Error err);
	public delegate void ReqStringDel(string data, Error err);
	public delegate void ReqStringsDel(List<string> data, Error err);
	public delegate void ReqLongDel(long data, Error err);
	public delegate void ReqByteDel(byte[] data, Error err);
	public delegate void ReqFloatDel(float data, Error err);
	public delegate void ReqFileInfoDel(Dictionary<string, string> info, Error err);
	public delegate void ReqPlayerDataDel(string name, PayloadPlayer player, byte[] data, Error err);
	/// <summary>
	/// Generic form for requests whose result type the caller chooses.
	/// </summary>
	public delegate void ReqTypeDel<T>(T data, Error err);
	public delegate void ReqScriptRequestDel<T>(string type, T data, Error err);
	public delegate void ReqChatMsgsDel(ChatMsg[] msgs, Error err);
	public delegate void ReqChatPlayersDel(ChatPlayer[] players, Error err);
	public delegate void ReqChatPlayersMsgsDel(ChatPlayer[] players, ChatMsg[] msgs, Error err);

	/// <summary>
	/// Turns script arguments into bytes and payloads from the server back into objects. The game's implementation
	/// is Example.MsgPackHandler.
	/// </summary>
	public interface IDataDriver
	{
		byte[] Serialize<T>(T obj);
		T Deserialize<T>(byte[] data);
		T Deserialize<T>(Category category, string type, byte[] data);
		/// <summary>
		/// The untyped overload lets the driver choose the object type; the category and type name
		/// are passed along for drivers that use them.
		/// </summary>
		object Deserialize(Category category, string type, byte[] data);
		object Deserialize(Stream stream);
	}
}
