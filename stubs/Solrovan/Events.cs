// Stand-in for the Solrovan SDK (namespace Solrovan.Events): an event server in this process that routes events
// between the end points connected to it.
using System;
using System.Collections.Generic;

namespace Solrovan.Events
{
	public interface IValueContainer
	{
		Object GetValue(String name);
		void SetValue(String name, Object value);
		IValueContainer FindNode(String name);
		/// <summary>
		/// Adds a named child node and returns it
		/// </summary>
		IValueContainer AddNode(String name);
	}

	public interface IEvent : IValueContainer
	{
		String Sender { get; set; }
		String Type { get; set; }
		String Receiver { get; set; }
	}

	public interface IEventEndPoint
	{
		String EventEndPointName { get; }
		bool OnAcceptEvent(IEvent evt);
		IEvent OnEvent(IEvent evt);
	}

	public interface IEventServerConnection
	{
		void Disconnect();
	}

	public class ValueContainer : IValueContainer
	{
		private Dictionary<String, Object> Values = new Dictionary<String, Object>();
		private Dictionary<String, IValueContainer> Nodes = new Dictionary<String, IValueContainer>();

		public Object GetValue(String name)
		{
			Object value;
			return this.Values.TryGetValue(name, out value) ? value : null;
		}

		public void SetValue(String name, Object value)
		{
			this.Values[name] = value;
		}

		public IValueContainer FindNode(String name)
		{
			IValueContainer node;
			return this.Nodes.TryGetValue(name, out node) ? node : null;
		}

		public IValueContainer AddNode(String name)
		{
			IValueContainer node = new ValueContainer();
			this.Nodes[name] = node;
			return node;
		}
	}

	public class DigiEvent : ValueContainer, IEvent
	{
		public String Sender { get; set; }
		public String Type { get; set; }
		public String Receiver { get; set; }
	}

	public static class EventManager
	{
		private static Dictionary<String, IEventEndPoint> EndPoints = new Dictionary<String, IEventEndPoint>();

		private class Connection : IEventServerConnection
		{
			private IEventEndPoint EndPoint;

			public Connection(IEventEndPoint endPoint)
			{
				this.EndPoint = endPoint;
			}

			public void Disconnect()
			{
				lock (EndPoints)
				{
					EndPoints.Remove(this.EndPoint.EventEndPointName);
				}
			}
		}

		/// <summary>
		/// Registers the end point under its EventEndPointName; events are handed to it on the firing thread
		/// </summary>
		public static IEventServerConnection Connect(IEventEndPoint endPoint, String threadName)
		{
			lock (EndPoints)
			{
				EndPoints[endPoint.EventEndPointName] = endPoint;
			}
			return new Connection(endPoint);
		}

		public static IEvent CreateDigiEvent()
		{
			return new DigiEvent();
		}

		/// <summary>
		/// Hands the event to the end point registered under its Receiver; drops it when there is none
		/// </summary>
		public static void FireEvent(IEvent evt)
		{
			IEventEndPoint endPoint;
			lock (EndPoints)
			{
				if (null == evt.Receiver || !EndPoints.TryGetValue(evt.Receiver, out endPoint))
				{
					return;
				}
			}
			if (endPoint.OnAcceptEvent(evt))
			{
				endPoint.OnEvent(evt);
			}
		}
	}
}
