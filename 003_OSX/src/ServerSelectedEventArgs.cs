/*
 * Event data carrying one server string, set once at construction.
 */
using System;

namespace OSX
{
	public class ServerSelectedEventArgs : EventArgs
	{
		public string Server {get; private set;}

		public ServerSelectedEventArgs(string server)
		{
			this.Server = server;
		}
	}
}
