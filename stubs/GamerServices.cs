// Stand-in for XNA's GamerServices (the sign-in service), which MonoGame does not have.
// A plain local profile: exactly one gamer is signed in, for every player index, with the
// gamertag from the PROJECTX_GAMERTAG environment variable or else the user's login name.
// It is never signed in to Live, the guide shows nothing, and the copy answers as an unpaid
// (trial) copy; only a test's own call may change that.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ProjectX.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected set; }
        public object Tag { get; set; }

        public override string ToString()
        {
            return Gamertag;
        }
    }

    /// <summary>
    /// The signed-in gamers: the one local profile, whichever player index asks.
    /// </summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly SignedInGamer _gamer = new SignedInGamer(
            Environment.GetEnvironmentVariable("PROJECTX_GAMERTAG") ?? Environment.UserName, PlayerIndex.One);

        public int Count
        {
            get { return 1; }
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return _gamer; }
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            yield return _gamer;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
            Presence = new GamerPresence();
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive
        {
            get { return false; }
        }
        public bool IsDisposed
        {
            get { return false; }
        }
        public int InternalIndex
        {
            get { return (int)PlayerIndex; }
        }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; private set; }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// Presence modes, including the game's own names.
    /// </summary>
    public enum GamerPresenceMode
    {
        None,
        WatchingCredits,
        MainMenu,
        Options,
        InLobby,
        TeamMatch,
        InGame,
        InSystemLink,
        InParty,
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
        FriendsOnly,
        Everyone,
    }

    /// <summary>
    /// A local profile has no online privileges.
    /// </summary>
    public class GamerPrivileges
    {
        public bool AllowOnlineSessions
        {
            get { return false; }
        }
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
        public GamerPrivilegeSetting AllowProfileViewing
        {
            get { return GamerPrivilegeSetting.Blocked; }
        }
    }

    /// <summary>
    /// A local profile has no gamer picture.
    /// </summary>
    public class GamerProfile
    {
        public Stream GetGamerPicture()
        {
            return null;
        }
    }

    /// <summary>
    /// The system guide: nothing is shown here, so every call returns at once.
    /// </summary>
    public static class Guide
    {
        static bool _isTrialMode = true;

        public static bool IsTrialMode
        {
            get { return _isTrialMode; }
            internal set { _isTrialMode = value; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowGamerCard(PlayerIndex player, Gamer gamer)
        {
        }
    }

    public class NetworkException : Exception
    {
        public NetworkException(string message) : base(message) { }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message) { }
    }
}
