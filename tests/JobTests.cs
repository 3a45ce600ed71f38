/*
 * Drives player-facing behaviour through host commands such as die, wait, boss, join, hover,
 * console, respawn and logout. It checks the results in the local player's ZDO, the saved custom
 * data, the head and helmet transforms and the printed output. Ragnar is the local player
 * throughout. Roast sends one encoded roast through the routed RPC handler and reports whether a
 * new centered message appeared.
 */
using Xunit;

namespace PeldeBex.BigHeads.Tests
{
    /// <summary>The jobs a player sees, each through the host and the game's stand-in.</summary>
    public class JobTests : HostTest
    {
        /// <summary>
        /// This is the local player's network object, from which the scale and death keys are read
        /// through Plugin.Mod.ZdoKey.
        /// </summary>
        private static ZDO Zdo { get { return Local.m_nview.GetZDO(); } }

        [Fact]
        public void DeathGrowsTheHeadInTheZdoAndTheSave()
        {
            Host.Run("die $enemy_troll Troll");
            // One death from 1.0 at the default growth of 0.2 gives 1.2.
            Assert.Equal(1.2f, Zdo.GetFloat(Plugin.Mod.ZdoKey(Names.ScaleKey)), 4);
            Assert.Equal(1, Zdo.GetInt(Plugin.Mod.ZdoKey(Names.DeathsKey)));
            // The death count is also saved as text, "1", in the player's custom data.
            Assert.Equal("1", Local.m_customData[Plugin.Mod.ZdoKey(Names.SavedDeathsKey)]);
            Assert.Equal(1.2f, BigHeadsControl.MyScale, 4);
            Host.Run("die");
            Assert.Equal(1, BigHeadsControl.MyDeaths); // a dead body counts once
        }

        [Fact]
        public void TimeAliveShrinksTheHeadDownToNormal()
        {
            BigHeadsControl.SetMyScale(1.1f);
            Host.Run("wait 60");
            // The default shrink of 0.02 per minute takes 1.1 to 1.08 after 60 seconds.
            Assert.Equal(1.08f, BigHeadsControl.MyScale, 2);
            Host.Run("wait 600");
            // Ten more minutes would remove 0.2, but the scale stops at 1.
            Assert.Equal(1f, BigHeadsControl.MyScale);
            // At a slow rate each frame's loss is below the change threshold, and it still adds up.
            SetLocal(Plugin.Cfg.ShrinkPerMinute, 0.0005f);
            BigHeadsControl.SetMyScale(1.1f);
            Host.Run("wait 1200");
            // 1200 seconds is 20 minutes, and at 0.0005 per minute that removes 0.01, so 1.1
            // becomes 1.09.
            Assert.Equal(1.09f, BigHeadsControl.MyScale, 3);
        }

        [Fact]
        public void BossKillTakesReliefOffWithAMessage()
        {
            BigHeadsControl.SetMyScale(2f);
            Host.Run("boss bonemass");
            // A boss kill subtracts the relief of 0.5, so 2 becomes 1.5, which is printed as 150%.
            Assert.Equal(1.5f, BigHeadsControl.MyScale, 2);
            Assert.Contains("[TopLeft] The boss is down. Some air leaves your head: 150%.", Out.ToString());
            // A name that is not a boss must leave the scale alone.
            Host.Run("boss notaboss");
            Assert.Equal(1.5f, BigHeadsControl.MyScale, 2);
        }

        [Fact]
        public void HeadsAreDrawnAtTheirSizeAndRestored()
        {
            Host.Run("join Bob");
            Player bob = Player.GetAllPlayers().Find(p => p.GetPlayerName() == "Bob");
            // Moving Bob's helmet under his root means the head's scale no longer reaches it, so
            // the helmet must be scaled on its own.
            bob.m_visEquipment.m_helmet.parent = bob.transform; // a helmet joint not under the head
            bob.m_nview.GetZDO().Set(Plugin.Mod.ZdoKey(Names.ScaleKey), 2f);
            Host.Run("die");
            Assert.Equal(1.2f, Local.m_head.localScale.x, 4);
            Assert.Equal(2f, bob.m_head.localScale.x);
            Assert.Equal(2f, bob.m_visEquipment.m_helmet.localScale.x);
            Assert.Equal(1f, Local.m_visEquipment.m_helmet.localScale.x); // under the head, so not scaled twice
            // AppliedScaleOf reports the size actually drawn, which here equals the 2 set in Bob's
            // ZDO.
            Assert.Equal(2f, BigHeadsControl.AppliedScaleOf(bob));

            Plugin.Cfg.ShowMine.Value = false;
            Host.Frame();
            // With ShowMine off, the local head is drawn at 1 after one frame.
            Assert.Equal(1f, Local.m_head.localScale.x);

            // Disabling the plugin must put every scaled transform back, including Bob's detached
            // helmet.
            Host.Plugin.SendMessage("OnDisable");
            Assert.Equal(1f, bob.m_head.localScale.x);
            Assert.Equal(1f, bob.m_visEquipment.m_helmet.localScale.x);
        }

        [Fact]
        public void AHeadWithTheEyePointOrAColliderUnderItIsLeftAlone()
        {
            Host.Run("join Bob");
            Host.Run("join Eve");
            Player bob = Player.GetAllPlayers().Find(p => p.GetPlayerName() == "Bob");
            Player eve = Player.GetAllPlayers().Find(p => p.GetPlayerName() == "Eve");
            // The eye placed under Bob's head and the collider on Eve's head each make that head
            // refuse scaling, even with 2 in the ZDO.
            bob.m_eye.parent = bob.m_head;
            eve.m_head.gameObject.AddComponent<UnityEngine.Collider>();
            bob.m_nview.GetZDO().Set(Plugin.Mod.ZdoKey(Names.ScaleKey), 2f);
            eve.m_nview.GetZDO().Set(Plugin.Mod.ZdoKey(Names.ScaleKey), 2f);
            Host.Frame();
            Assert.Equal(1f, bob.m_head.localScale.x);
            Assert.Equal(1f, eve.m_head.localScale.x);
        }

        [Fact]
        public void HoverShowsAnotherPlayersHead()
        {
            Host.Run("join Bob");
            Host.Run("hover Bob");
            // Hovering the local player adds no head line, so the output ends right after the
            // name.
            Host.Run("hover Ragnar");
            Assert.Contains("[Hover] Bob | Head: 100% (0 deaths)", Out.ToString());
            // Carriage returns are stripped so the check holds whatever line ending the output
            // uses.
            Assert.Contains("[Hover] Ragnar\n", Out.ToString().Replace("\r", ""));
        }

        [Fact]
        public void ConsoleListsBiggestFirstResetsAndAnswersUsage()
        {
            Host.Run("join Bob");
            Host.Run("die");
            Host.Run("console bigheads");
            // The reset is matched regardless of case and puts the local head back to 1 with 0
            // deaths.
            Host.Run("console bigheads RESET");
            Host.Run("console bigheads nonsense");
            string text = Out.ToString();
            // Ragnar at 120% ranks above Bob at 100%, and a single death is written in the
            // singular.
            Assert.True(text.IndexOf("1. Ragnar  120% (1 death)") < text.IndexOf("2. Bob  100% (0 deaths)"));
            Assert.Equal(1f, BigHeadsControl.MyScale);
            Assert.Equal(0, BigHeadsControl.MyDeaths);
            Assert.Contains("[Console] Usage: bigheads | bigheads reset", text);

            // With the head feature off, the command prints a notice instead of the list.
            SetLocal(Plugin.Cfg.HeadEnabled, false);
            Host.Run("console bigheads");
            Assert.Contains("Big Heads is not running here.", Out.ToString());
        }

        [Fact]
        public void TheHeadSurvivesRespawnAndLoggingOutAndIn()
        {
            Host.Run("die Fall");
            Host.Run("respawn");
            Assert.Equal(1.2f, BigHeadsControl.ScaleOf(Local), 4);
            Host.Run("logout");
            BigHeadsControl.SetMyScale(1f); // nothing in memory may carry it over
            Host.Run("login");
            // With the in-memory scale set back to 1, the 1.2 and the single death must be read
            // back from what was saved.
            Assert.Equal(1.2f, BigHeadsControl.ScaleOf(Local), 4);
            Assert.Equal(1, BigHeadsControl.DeathsOf(Local));
        }

        [Fact]
        public void SimulateDeathTakesTheRealPath()
        {
            // A simulated death must count like a real one and fill a Drowning template with
            // Ragnar, no killer and 120%.
            BigHeadsControl.SimulateDeath("hit:Drowning");
            Assert.Equal(1, BigHeadsControl.MyDeaths);
            Assert.Contains(RoastBook.Templates(RoastCategory.Drowning), t => RoastBook.Fill(t, "Ragnar", "", "120%") == BigHeadsControl.LastRoast);
            BigHeadsControl.SimulateDeath("$enemy_neck");
            Assert.Contains("Neck", BigHeadsControl.LastRoast);
            // The second death brings the ZDO count to 2.
            Assert.Equal(2, Zdo.GetInt(Plugin.Mod.ZdoKey(Names.DeathsKey)));
        }

        [Fact]
        public void RoastsAreShownAndCheckedBeforeShowing()
        {
            Host.Run("die Fall");
            Assert.Contains("[Center] " + BigHeadsControl.LastRoast, Out.ToString());

            // Bob joins as a client on the same version, and his uid is the sender of the roasts
            // below.
            long bob = Client("Bob", "1.0.0").m_uid;
            // Refused roasts still count against the sender's limit, which is why the fourth call
            // fails.
            Assert.False(Roast(bob, "Alice", 1)); // names someone other than its sender
            Assert.False(Roast(bob, "Bob", 2)); // another protocol
            Assert.True(Roast(bob, "Bob", 1));
            Assert.False(Roast(bob, "Bob", 1)); // the sender's third roast in ten seconds was the last allowed
        }

        [Fact]
        public void AClientKnowsARoastsSenderFromTheServersPlayerList()
        {
            JoinServer().m_rpc.Receive(Handshake, Pkg(Plugin.Mod.Id, "1.0.0"));
            // Bob's sender id is the stable hash of his name. The player list entry ties that id
            // to the name Bob through its character id.
            long bob = "Bob".GetStableHashCode();
            ZNet.instance.GetPlayerList().Add(new ZNet.PlayerInfo { m_name = "Bob", m_characterID = new ZDOID(bob, 1u) });
            Assert.True(Roast(bob, "Bob", 1));
            Assert.False(Roast(bob, "Alice", 1));
        }

        /// <summary>A roast naming NAME arrives from the machine SENDER; true when a roast was shown.</summary>
        private bool Roast(long sender, string name, byte protocol)
        {
            // The helper counts "[Center] " pieces before and after the call. Any increase means a
            // roast was shown.
            int shown = Out.ToString().Split("[Center] ").Length;
            // Everything but the name is fixed, so only the name, the sender and the protocol byte
            // vary between calls.
            var wire = RoastWire.Encode(new RoastMessage { Name = name, HitType = HitKind.Fall, Scale = 1.4f, Deaths = 2, Seed = 7 });
            ZRoutedRpc.instance.HandleRoutedRPC(sender, Plugin.Mod.RpcName(Names.RoastRpc), Pkg(protocol, wire));
            return Out.ToString().Split("[Center] ").Length > shown;
        }
    }
}
