// Stand-in for the Solrovan SDK (namespace Solrovan.Plugins): what the host calls on a plug-in and hands to it.
using System;

namespace Solrovan.Plugins
{
	public interface IPluginSite
	{
		String UniqueId { get; }
	}

	public interface IBasePlugin
	{
		void SetSite(IPluginSite environment);
		void Shutdown();
	}

	public interface IConfigMember
	{
		bool ProcessConfig(String[] strings);
		void ConfigFinished();
	}
}
