namespace Microsoft.Xna.Framework.Net
{
	public sealed class NetworkMachine
	{
		private GamerCollection<NetworkGamer> gamers = new GamerCollection<NetworkGamer>();

		internal NetworkMachine()
		{
		}

		/// <summary>
		/// Queues a removal command for this machine's first gamer, only when the session is
		/// hosting and that gamer is remote and has not already left. With no gamers it does
		/// nothing.
		/// </summary>
		public unsafe void RemoveFromSession()
		{
			bool flag = this.gamers.Count == 0;
			if (!flag)
			{
				NetworkGamer networkGamer = this.gamers[0];
				bool hasLeftSession = networkGamer.HasLeftSession;
				if (!hasLeftSession)
				{
					bool isLocal = networkGamer.IsLocal;
					if (!isLocal)
					{
						bool isHost = networkGamer.Session.IsHost;
						if (isHost)
						{
							UserPacketBuffer packetBuffer = networkGamer.Session.PacketBuffer;
							lock (packetBuffer)
							{
								// Reserve room for two 4-byte ints, a command code and the gamer
								// index, before writing through the raw pointer.
								int num = packetBuffer.CurrentSize + 4 + 4;
								bool flag3 = num > packetBuffer.TotalSize;
								if (flag3)
								{
									packetBuffer.Grow(num);
								}
								byte* ptr = (byte*)(void*)packetBuffer.Data.MappedPointer;
								*(int*)(ptr + packetBuffer.CurrentSize) = 7;
								packetBuffer.CurrentSize += 4;
								*(int*)(ptr + packetBuffer.CurrentSize) = networkGamer.InternalIndex;
								packetBuffer.CurrentSize += 4;
							}
						}
					}
				}
			}
		}

		public GamerCollection<NetworkGamer> Gamers
		{
			get
			{
				return this.gamers;
			}
		}
	}
}
