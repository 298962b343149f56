using MsgPack;

/// <summary>
/// The envelope of a script reply: {"success": bool, "data": any, "response": string, the reason of a failure}.
/// </summary>
public static class ScriptResults
{
	public static bool GetSuccess(this MessagePackObjectDictionary results)
	{
		return results != null && results.ContainsKey("success") && results["success"].AsBoolean();
	}

	public static MessagePackObject GetData(this MessagePackObjectDictionary results)
	{
		return results != null && results.ContainsKey("data") ? results["data"] : MessagePackObject.Nil;
	}

	public static string GetResponse(this MessagePackObjectDictionary results)
	{
		return results != null && results.ContainsKey("response") ? results["response"].AsString() : string.Empty;
	}
}
