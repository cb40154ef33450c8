// Stand-in for the NamedPipeWrapper library: a server and a client that exchange messages
// over a named pipe.
using System;

namespace NamedPipeWrapper
{
	public delegate void PipeExceptionEventHandler(Exception exception);

	public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message) where TRead : class where TWrite : class;

	public class NamedPipeConnection<TRead, TWrite> where TRead : class where TWrite : class
	{
	}

	public class NamedPipeServer<T> where T : class
	{
		public NamedPipeServer(string pipeName)
		{
		}

		public event PipeExceptionEventHandler Error;

		public void Start()
		{
		}

		public void Stop()
		{
		}

		public void PushMessage(T message)
		{
		}
	}

	public class NamedPipeClient<T> where T : class
	{
		public NamedPipeClient(string pipeName)
		{
		}

		public event ConnectionMessageEventHandler<T, T> ServerMessage;

		public event PipeExceptionEventHandler Error;

		public void Start()
		{
		}

		public void Stop()
		{
		}
	}
}
