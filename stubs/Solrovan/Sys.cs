// Stand-in for the Solrovan SDK (namespace Solrovan.Sys): the log and the enums the plug-in uses.
using System;

namespace Solrovan.Sys
{
	public enum EVT_LOG_TYPE
	{
		EVT_LOG_ADVANCED_DEBUG
	}

	public enum MediaType
	{
		MEDIA_UNDEFINED,
		MEDIA_COMMERCIAL,
		MEDIA_JINGLE,
		MEDIA_MUSIC,
		MEDIA_PROGRAM,
		MEDIA_NEWS
	}

	public static class DebugLog
	{
		/// <summary>
		/// Writes one line to standard error naming module and function
		/// </summary>
		public static void DoDbgLog(String module, String function, String message, EVT_LOG_TYPE type)
		{
			Console.Error.WriteLine("[{0}] {1}.{2}: {3}", type, module, function, message.TrimEnd());
		}
	}
}
