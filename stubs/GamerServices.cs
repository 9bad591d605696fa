// Stand-in for Xbox LIVE (Microsoft.Xna.Framework.GamerServices), the sign-in and marketplace
// service of XNA 4.0 that MonoGame does not have. Nobody signs in here and nothing can be bought:
// the game runs as a trial (demo). Only the members that Game1 uses are here.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public enum GamerPresenceMode { WaitingForPlayers, SinglePlayer, Multiplayer }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public GamerPresence Presence { get; } = new GamerPresence();
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    // Nobody is signed in: the collection stays empty.
    public class SignedInGamerCollection : List<SignedInGamer>
    {
        public SignedInGamer this[PlayerIndex index] { get { return null; } }
    }

    public static class Guide
    {
        // Starts as a trial; only a test's own call may set it.
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        // There is no guide overlay here.
        public static bool IsVisible { get { return false; } }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Guide: marketplace asked for by player " + player + "; nothing can be bought here.");
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Guide: sign-in asked for (" + paneCount + " pane, online only: " + onlineOnly + "); nobody can sign in here.");
        }
    }
}
