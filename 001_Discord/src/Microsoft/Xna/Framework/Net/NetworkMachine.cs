/*
 * Groups the gamers that share one machine and lets the session host queue a removal request for
 * them. Only the first gamer is examined: if that gamer is remote, has not left, and its session
 * is hosted here, an 8-byte command is appended to that session's shared packet buffer.
 */
namespace Microsoft.Xna.Framework.Net
{
	public sealed class NetworkMachine
	{
		private GamerCollection<NetworkGamer> gamers = new GamerCollection<NetworkGamer>();

		internal NetworkMachine()
		{
		}

		public unsafe void RemoveFromSession()
		{
			if (this.gamers.Count != 0)
			{
				NetworkGamer networkGamer = this.gamers[0];
				if (!networkGamer.HasLeftSession)
				{
					if (!networkGamer.IsLocal)
					{
						if (networkGamer.Session.IsHost)
						{
							UserPacketBuffer packetBuffer = networkGamer.Session.PacketBuffer;
							lock (packetBuffer)
							{
								// A command word plus the gamer's index, 4 bytes each; the buffer
								// grows first so both writes stay inside TotalSize.
								int requiredSize = packetBuffer.CurrentSize + 4 + 4;
								if (requiredSize > packetBuffer.TotalSize)
								{
									packetBuffer.Grow(requiredSize);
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
