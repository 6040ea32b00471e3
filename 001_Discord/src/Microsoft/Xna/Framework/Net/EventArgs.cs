/*
 * Carries the data handed to network session event handlers: each argument class captures its
 * values once in its constructor and exposes them through read-only properties. FinishedSpoof is
 * an IAsyncResult whose IsCompleted and CompletedSynchronously are always true, so a Begin call
 * that returns it lets the matching End call follow without waiting.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
	public class GamerJoinedEventArgs : EventArgs
	{
		private NetworkGamer gamer;

		public GamerJoinedEventArgs(NetworkGamer gamer)
		{
			this.gamer = gamer;
		}

		public NetworkGamer Gamer
		{
			get
			{
				return this.gamer;
			}
		}
	}

	public class GameStartedEventArgs : EventArgs
	{
		public GameStartedEventArgs()
		{
		}
	}

	public class NetworkSessionEndedEventArgs : EventArgs
	{
		private NetworkSessionEndReason endReason;

		public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
		{
			this.endReason = endReason;
		}

		public NetworkSessionEndReason EndReason
		{
			get
			{
				return this.endReason;
			}
		}
	}

	public class HostChangedEventArgs : EventArgs
	{
		private NetworkGamer newHost;

		private NetworkGamer oldHost;

		/// <summary>
		/// Takes the old host first and the new host second; both have the same type, so swapping
		/// the arguments would not be caught when compiling.
		/// </summary>
		public HostChangedEventArgs(NetworkGamer oldHost, NetworkGamer newHost)
		{
			this.oldHost = oldHost;
			this.newHost = newHost;
		}

		public NetworkGamer NewHost
		{
			get
			{
				return this.newHost;
			}
		}

		public NetworkGamer OldHost
		{
			get
			{
				return this.oldHost;
			}
		}
	}

	public class InviteAcceptedEventArgs : EventArgs
	{
		private SignedInGamer gamer;

		private bool isCurrentSession;

		public InviteAcceptedEventArgs(SignedInGamer gamer, bool isCurrentSession)
		{
			this.gamer = gamer;
			this.isCurrentSession = isCurrentSession;
		}

		public SignedInGamer Gamer
		{
			get
			{
				return this.gamer;
			}
		}

		public bool IsCurrentSession
		{
			get
			{
				return this.isCurrentSession;
			}
		}
	}

	/// <summary>
	/// NetworkSession's private BeginCreate returns one of these, so EndCreate can be called at
	/// once.
	/// </summary>
	public class FinishedSpoof : IAsyncResult
	{
		private object _AsyncState;

		public FinishedSpoof()
		{
			this._AsyncState = null;
		}

		/// <summary>
		/// The given object comes back unchanged through AsyncState; the parameterless constructor
		/// leaves it null.
		/// </summary>
		public FinishedSpoof(object o)
		{
			this._AsyncState = o;
		}

		public object AsyncState
		{
			get
			{
				return this._AsyncState;
			}
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return true;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return true;
			}
		}
	}
}
