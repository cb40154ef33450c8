// Stand-in for the NamedPipeWrapper library: a server and a client that exchange messages
// over a named pipe (System.IO.Pipes). Each message is a string sent as UTF-8 after a 4-byte
// length. Start returns at once, the work runs on background threads and faults go to Error.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace NamedPipeWrapper
{
	public delegate void PipeExceptionEventHandler(Exception exception);

	public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message) where TRead : class where TWrite : class;

	/// <summary>One connected pipe end; messages are strings.</summary>
	public class NamedPipeConnection<TRead, TWrite> where TRead : class where TWrite : class
	{
		private readonly PipeStream stream;

		internal NamedPipeConnection(PipeStream stream)
		{
			this.stream = stream;
		}

		public void PushMessage(TWrite message)
		{
			byte[] data = Encoding.UTF8.GetBytes((string)(object)message);
			stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
			stream.Write(data, 0, data.Length);
			stream.Flush();
		}

		/// <summary>The next message, or null when the other end has closed.</summary>
		internal TRead ReadMessage()
		{
			byte[] length = ReadBytes(4);
			if (length == null) return null;
			byte[] data = ReadBytes(BitConverter.ToInt32(length, 0));
			if (data == null) return null;
			return (TRead)(object)Encoding.UTF8.GetString(data);
		}

		private byte[] ReadBytes(int count)
		{
			byte[] buffer = new byte[count];
			int done = 0;
			while (done < count)
			{
				int n = stream.Read(buffer, done, count - done);
				if (n == 0) return null;
				done += n;
			}
			return buffer;
		}

		public void Close()
		{
			stream.Dispose();
		}
	}

	/// <summary>Takes any number of clients and sends each pushed message to all of them.</summary>
	public class NamedPipeServer<T> where T : class
	{
		private readonly string pipeName;
		private readonly List<NamedPipeConnection<T, T>> connections = new List<NamedPipeConnection<T, T>>();
		private NamedPipeServerStream listening;
		private bool stopped;

		public NamedPipeServer(string pipeName)
		{
			this.pipeName = pipeName;
		}

		public event PipeExceptionEventHandler Error;

		public void Start()
		{
			lock (connections) stopped = false;
			Listen();
		}

		public void Stop()
		{
			lock (connections)
			{
				stopped = true;
				if (listening != null) listening.Dispose();
				listening = null;
				foreach (NamedPipeConnection<T, T> connection in connections) connection.Close();
				connections.Clear();
			}
		}

		/// <summary>Sends the message to every connected client; a client that has gone is dropped.</summary>
		public void PushMessage(T message)
		{
			lock (connections)
			{
				foreach (NamedPipeConnection<T, T> connection in connections.ToArray())
				{
					try
					{
						connection.PushMessage(message);
					}
					catch (IOException)
					{
						connection.Close();
						connections.Remove(connection);
					}
				}
			}
		}

		/// <summary>Waits, without blocking a thread, for the next client.</summary>
		private void Listen()
		{
			try
			{
				NamedPipeServerStream stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
				lock (connections)
				{
					if (stopped)
					{
						stream.Dispose();
						return;
					}
					listening = stream;
				}
				stream.BeginWaitForConnection(Connected, stream);
			}
			catch (Exception ex)
			{
				if (Error != null) Error(ex);
			}
		}

		private void Connected(IAsyncResult result)
		{
			NamedPipeServerStream stream = (NamedPipeServerStream)result.AsyncState;
			try
			{
				stream.EndWaitForConnection(result);
				lock (connections)
				{
					if (stopped)
					{
						stream.Dispose();
						return;
					}
					connections.Add(new NamedPipeConnection<T, T>(stream));
				}
			}
			catch (Exception ex)
			{
				stream.Dispose();
				lock (connections) if (stopped) return;
				if (Error != null) Error(ex);
				return;
			}
			Listen();
		}
	}

	/// <summary>Connects to a server on this machine, reconnecting until stopped, and raises
	/// ServerMessage for each message on the thread that called Start.</summary>
	public class NamedPipeClient<T> where T : class
	{
		private readonly string pipeName;
		private NamedPipeClientStream stream;
		private SynchronizationContext context;
		private volatile bool stopped;

		public NamedPipeClient(string pipeName)
		{
			this.pipeName = pipeName;
		}

		public event ConnectionMessageEventHandler<T, T> ServerMessage;

		public event PipeExceptionEventHandler Error;

		public void Start()
		{
			stopped = false;
			context = SynchronizationContext.Current;
			new Thread(Run) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			lock (this)
			{
				stopped = true;
				if (stream != null) stream.Dispose();
			}
		}

		private void Run()
		{
			try
			{
				while (!stopped)
				{
					NamedPipeClientStream s = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
					lock (this)
					{
						if (stopped)
						{
							s.Dispose();
							return;
						}
						stream = s;
					}
					try
					{
						s.Connect(500);
					}
					catch (TimeoutException)
					{
						s.Dispose();
						Thread.Sleep(1000);
						continue;
					}
					NamedPipeConnection<T, T> connection = new NamedPipeConnection<T, T>(s);
					T message;
					while ((message = connection.ReadMessage()) != null) Raise(connection, message);
					s.Dispose();
				}
			}
			catch (Exception ex)
			{
				if (!stopped && Error != null) Error(ex);
			}
		}

		private void Raise(NamedPipeConnection<T, T> connection, T message)
		{
			ConnectionMessageEventHandler<T, T> handler = ServerMessage;
			if (handler == null) return;
			if (context != null) context.Post(delegate { handler(connection, message); }, null);
			else handler(connection, message);
		}
	}
}
