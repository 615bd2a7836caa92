/*
 * Holds one raid's setup and moves the UI into and out of it. RaidData carries the location, the
 * mercenary and the enemy list, and can be marked to use video ads for reloading. RaidSession
 * takes that data with the two managers: Start closes every menu and shows RaidScreen, and End
 * hides RaidScreen and opens only the main menu, undoing Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DeadShell.AttackScene
{
    public class RaidData
    {
        public Location Location { get; private set; }
        public Mercenarie Mercenarie { get; private set; }
        public List<Pair<float, Monster>> Enemies { get; private set; }
        /// <summary>
        /// Stays false until UseVideoAdsForReload is called, and nothing here sets it back.
        /// </summary>
        public bool VideoAdsForReload { get; private set; }

        public RaidData(Location location, Mercenarie mercenarie, List<Pair<float, Monster>> enemies)
        {
            Location = location;
            Mercenarie = mercenarie;
            Enemies = enemies;
        }

        public void UseVideoAdsForReload()
        {
            VideoAdsForReload = true;
        }
    }

    public class RaidScreen : CommonScreen { }

    public class RaidSession
    {
        private readonly ScreenManager screenManager;
        private readonly MenuManager menuManager;

        public RaidData Data { get; private set; }

        public RaidSession(RaidData data, ScreenManager screenManager, MenuManager menuManager)
        {
            Data = data;
            this.screenManager = screenManager;
            this.menuManager = menuManager;
        }

        public void Start()
        {
            menuManager.CloseAllMenus();
            screenManager.ShowScreen<RaidScreen>();
        }

        public void End()
        {
            // Hiding also raises ScreenManager's ScreenDeactivated for this screen before the main
            // menu opens.
            screenManager.HideScreen<RaidScreen>();
            menuManager.OpenMenu<MainMenu>();
        }
    }
}
