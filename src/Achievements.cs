/*
 * Owns every Achievement beneath this object and checks each one against the game's stats.
 * Initialise must run first, since it fills Items and Game. NotifyGameLoaded then catches up
 * levels already earned in a saved game, and Update promotes newly earned levels each frame,
 * passing the collected upgrade modifiers to the achievement UI. Logging in to GPGames pushes each
 * achievement's progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Achievements : MonoBehaviour
{
    #region Fields

    [NonSerialized]
    public Achievement[] Items;

    [NonSerialized]
    public Game Game;

    UpgradeIntercept intercept = new UpgradeIntercept();

    #endregion

    #region Behaviour

    public void Initialise(Game game)
    {
        Game = game;
        Items = GetComponentsInChildren<Achievement>();

        if (GPGames.Instance != null)
        {
            GPGames.Instance.WhenLogIn(GPG_NotifyLoggedin);
        }
    }
	
    public void NotifyGameLoaded()
    {
        // Load-time promotions run inside a HoldChanges scope, without an intercept or first-time
        // flag, and NotifyAchivement is not called for them.
        using (Technology.HoldChanges holdLock = new Technology.HoldChanges(Game.TechnologyGlobal))
        {
            for (int i = 0; i < Items.Length; ++i)
            {
                Achievement item = Items[i];

                while (item.IsLevelComplete(Game.Stats))
                {
                    item.PromoteLevel();
                }
            }
        }
    }

    private void GPG_NotifyLoggedin(Boolean loggedIn)
    {
        if (loggedIn)
        {
            PushState();
        }
    }

    public void PushState()
    {
        for (Int32 i = 0; i < this.Items.Length; ++i)
        {
            this.Items[i].PushState();
        }
    }

    public void Update()
    {
        for (int i = 0; i < Items.Length; ++i)
        {
            Achievement item = Items[i];
            Boolean unlocked = false;

            while (item.IsLevelComplete(Game.Stats))
            {
                Debug.Log("Unlocking achievement " + item);
                item.PromoteLevel(isFirstTime: true, intercept: intercept);
                unlocked = true;
            }

            if (unlocked)
            {
                Game.AchievementUI.NotifyAchivement(item, intercept);
                // The shared intercept is cleared after each notified achievement so its modifiers
                // never carry over to the next one.
                intercept.Clear();
            }
        }
    }

    #endregion

    #region Fields

    public class UpgradeIntercept : IUpgradeIntercept
    {
        public List<ResourceItem.Modifier> Modifiers = new List<ResourceItem.Modifier>();

        public void Intercept(ResourceSet set)
        {
            // Each intercepted resource set is delivered through the scene's game, and the
            // returned modifier is kept for the UI.
            ResourceItem.Modifier modifier = Scene.Instance.Game.DeliverResource(set, 0f, 0f);
            Modifiers.Add(modifier);
        }

        public void Clear()
        {
            Modifiers.Clear();
        }
    }

    #endregion

}
