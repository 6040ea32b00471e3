/*
 * Runs two kinds of HUD notices: a queue of large kill messages shown one at a time, and a stack
 * of small right-side alerts listed top to bottom. Each Add method takes an instance from a
 * per-type pool and initialises it. It then either enqueues it or appends it to the list with a
 * start height below the last entry. Update runs once per frame: it advances the current large
 * alert and every small alert, shifts the stack up as entries begin exiting, and gives expired
 * ones back to their pools. Draw then renders whatever is active.
 */
using System.Collections.Generic;
using Discord.Lists;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.Graphics.GUI;

public class AlertSystem
{
    private PlayerKillAlert CurrentAlert;
    private Queue<PlayerKillAlert> Alerts;
    private Pool<PlayerKillAlert> PlayerKillAlertPool;
    /// <summary>
    /// Vertical distance between stacked small alerts; KillAlert also uses it to place its second
    /// line.
    /// </summary>
    public static float TinyAlertSpacing = 27;
    /// <summary>
    /// Ordered oldest first; index 0 is the top entry and the one forced out when the list grows
    /// past three.
    /// </summary>
    private List<TinyAlert> TinyAlerts;
    private Pool<KillAlert> KillAlertPool;
    private Pool<FlagAlert> FlagAlertPool;
    private Pool<GenericAlert> GenericAlertPool;
    private Pool<JoinLeaveAlert> JoinLeaveAlertPool;

    public AlertSystem()
    {
        PlayerKillAlertPool = new Pool<PlayerKillAlert>(8);
        Alerts = new Queue<PlayerKillAlert>(8);
        TinyAlerts = new List<TinyAlert>(8);
        KillAlertPool = new Pool<KillAlert>(8);
        FlagAlertPool = new Pool<FlagAlert>(8);
        GenericAlertPool = new Pool<GenericAlert>(6);
        JoinLeaveAlertPool = new Pool<JoinLeaveAlert>(8);
    }

    public void AddPlayerKillAlert(PlayerData playerKilled)
    {
        var pkAlert = PlayerKillAlertPool.Fetch();
        pkAlert.Init(playerKilled);
        Alerts.Enqueue(pkAlert);
    }

    public void AddKillAlert(PlayerData playerKilled, PlayerData playerKilling)
    {
        var alert = KillAlertPool.Fetch();
        // New entries go to 35, or one spacing below the last entry's target, or two spacings if
        // that entry uses two lines. With spacing 27 the first goes to 35 and the second to 62;
        // after a two-line entry at 62 the next goes to 116.
        float startY = 35f;
        if (TinyAlerts.Count > 0)
        {
            if (TinyAlerts[TinyAlerts.Count - 1].DoubleLine)
                startY = TinyAlerts[TinyAlerts.Count - 1].TargetY + TinyAlertSpacing * 2f;
            else
                startY = TinyAlerts[TinyAlerts.Count - 1].TargetY + TinyAlertSpacing;
        }
        alert.Init(playerKilled, playerKilling, startY);
        // make sure the list is bounded to 3 visible items: the older ones must go out first
        TinyAlerts.Add(alert);
        // A fourth entry cuts the oldest entry's remaining time to 0.5, so the next Update pass
        // starts its exit and shifts the stack up.
        if (TinyAlerts.Count > 3)
        {
            TinyAlerts[0].DisplayTime = 0.5f;
        }
    }

    public void AddFlagAlert(FlagAlert.FlagMessage message, PlayerData player)
    {
        var alert = FlagAlertPool.Fetch();
        float startY = 35f;
        if (TinyAlerts.Count > 0)
        {
            if (TinyAlerts[TinyAlerts.Count - 1].DoubleLine)
                startY = TinyAlerts[TinyAlerts.Count - 1].TargetY + TinyAlertSpacing * 2f;
            else
                startY = TinyAlerts[TinyAlerts.Count - 1].TargetY + TinyAlertSpacing;
        }
        alert.Init(message, player, startY);
        // make sure the list is bounded to 3 visible items: the older ones must go out first
        TinyAlerts.Add(alert);
        if (TinyAlerts.Count > 3)
        {
            TinyAlerts[0].DisplayTime = 0.5f;
        }
    }

    public void AddGenericAlert(string message)
    {
        GenericAlert alert = GenericAlertPool.Fetch();
        float startY = 35f;
        if (TinyAlerts.Count > 0)
        {
            if (TinyAlerts[TinyAlerts.Count - 1].DoubleLine)
                startY = TinyAlerts[TinyAlerts.Count - 1].TargetY + TinyAlertSpacing * 2f;
            else
                startY = TinyAlerts[TinyAlerts.Count - 1].TargetY + TinyAlertSpacing;
        }
        alert.Init(message);
        // make sure the list is bounded to 3 visible items: the older ones must go out first
        TinyAlerts.Add(alert);
        if (TinyAlerts.Count > 3)
        {
            TinyAlerts[0].DisplayTime = 0.5f;
        }
    }

    public void AddJoinLeaveAlert(bool join, PlayerData player)
    {
        var alert = JoinLeaveAlertPool.Fetch();
        float startY = 35f;
        if (TinyAlerts.Count > 0)
        {
            if (TinyAlerts[TinyAlerts.Count - 1].DoubleLine)
                startY = TinyAlerts[TinyAlerts.Count - 1].TargetY + TinyAlertSpacing * 2f;
            else
                startY = TinyAlerts[TinyAlerts.Count - 1].TargetY + TinyAlertSpacing;
        }
        alert.Init(join, player, startY);
        // make sure the list is bounded to 3 visible items: the older ones must go out first
        TinyAlerts.Add(alert);
        if (TinyAlerts.Count > 3)
        {
            TinyAlerts[0].DisplayTime = 0.5f;
        }
    }

    /// <summary>
    /// A finished large alert is returned to its pool and the slot cleared; the next queued one is
    /// taken only on a later call that finds the slot empty, along with the kill sound cue, so
    /// consecutive large alerts have at least one frame with none shown.
    /// </summary>
    public void Update(float elapsedTime)
    {
        if (CurrentAlert != null)
        {
            CurrentAlert.Update(elapsedTime);
            if (CurrentAlert.DisplayTime <= 0)
            {
                PlayerKillAlertPool.Insert(CurrentAlert);
                CurrentAlert = null;
            }
        }
        else
        {
            if (Alerts.Count > 0)
            {
                CurrentAlert = Alerts.Dequeue();
                GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Kill_Msg);
            }
        }

        TinyAlert ta;
        // Walking backwards lets RemoveAt(i) drop an entry without skipping the next one to visit.
        for (int i = TinyAlerts.Count - 1; i > -1; i--)
        {
            ta = TinyAlerts[i];
            ta.Update(elapsedTime);
            // Exiting makes the shift happen once per alert: when an entry reaches 0.5 s left,
            // every entry's target, its own included, moves up one spacing, e.g. 62 and 89 become
            // 35 and 62.
            if (ta.DisplayTime <= 0.5f && !ta.Exiting)
            {
                ta.Exiting = true;
                for (int j = 0; j < TinyAlerts.Count; j++)
                    TinyAlerts[j].TargetY -= TinyAlertSpacing;
            }
            if (ta.DisplayTime <= 0)
            {
                // Each expired entry goes back to the pool of its concrete type before leaving the
                // list.
                if (TinyAlerts[i] is KillAlert)
                    KillAlertPool.Insert((KillAlert)TinyAlerts[i]);
                else if (TinyAlerts[i] is FlagAlert)
                    FlagAlertPool.Insert((FlagAlert)TinyAlerts[i]);
                else if (TinyAlerts[i] is JoinLeaveAlert)
                    JoinLeaveAlertPool.Insert((JoinLeaveAlert)TinyAlerts[i]);

                TinyAlerts.RemoveAt(i);
            }
        }
    }

    public void Draw(SpriteBatch sb)
    {
        if (CurrentAlert != null)
            CurrentAlert.Draw(sb);
        for (int i = 0; i < TinyAlerts.Count; i++)
            TinyAlerts[i].Draw(sb);

    }

    // note: this assumes the spritebatch given is already setup for additive blending
    public void DrawAdditive(SpriteBatch sb)
    {
        for (int i = 0; i < TinyAlerts.Count; i++)
            TinyAlerts[i].Draw(sb);

    }



}
