/*
 * Checks Message.Broadcast. With a shared folder, it writes a file of time, parameter and id
 * separated by commas, and renews the time on each call. A message made with an empty second
 * argument writes nothing. Also checks that MessageHelper.GetMessage finds names in any letter
 * case and returns null for an unknown name or a null list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace ZalreVo.Tests
{
	public class MessageTests
	{
		[Fact]
		public void BroadcastWritesASharedFileWithANewTimeEachTime()
		{
			// A fresh folder under the temp path, deleted in finally, so runs never share files.
			string shared = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			try
			{
				Message message = new Message("wave", "robots");
				message.Broadcast(shared, "hello", "bot1", null, message.Name);
				string[] parts = File.ReadAllText(message.FilePath(shared)).Split(',');
				Assert.True(DateTime.TryParse(parts[0], out DateTime first));
				Assert.Equal(new[] { "hello", "bot1" }, new[] { parts[1], parts[2] });

				// The pause lets the clock move, so the second time stamp can differ from the
				// first.
				Thread.Sleep(20);
				message.Broadcast(shared, "hello", "bot1", null, message.Name);
				DateTime.TryParse(File.ReadAllText(message.FilePath(shared)).Split(',')[0], out DateTime second);
				Assert.NotEqual(first, second);
			}
			finally
			{
				if (Directory.Exists(shared)) Directory.Delete(shared, true);
			}
		}

		[Fact]
		public void LocalMessageWritesNoFileAndIsFoundInAnyCase()
		{
			string shared = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// An empty second argument makes the message local, so Broadcast must not even create
			// the folder.
			Message local = new Message("message1", "");
			local.Broadcast(shared, "hello", "bot1", null, local.Name);
			Assert.False(Directory.Exists(shared));

			List<Message> messages = new List<Message> { local };
			Assert.Same(local, MessageHelper.GetMessage(messages, "MESSAGE1"));
			Assert.Null(MessageHelper.GetMessage(messages, "message2"));
			Assert.Null(MessageHelper.GetMessage(null, "message1"));
		}
	}
}
