using UnityEngine;

namespace AlreNor.Template {
    /// <summary>
    /// Switches between the menu, game and end-game pages that the scene holds.
    /// </summary>
    public class PageManager : MonoBehaviour {

        public MenuController Menu;
        public GameController Game;
        public EndGameController EndGame;

        public PAGE_STATUS Status { get; private set; }

        void Start() {
            Menu.Init(this);
            Game.Init(this);
            EndGame.Init(this);
            DisplayHome();
        }

        public void DisplayHome() {
            Display(PAGE_STATUS.MENU, Menu);
        }

        public void DisplayGame() {
            Display(PAGE_STATUS.GAME, Game);
        }

        public void DisplayEndGame() {
            Display(PAGE_STATUS.ENDGAME, EndGame);
        }

        /// <summary>
        /// Status is set first, because the controllers check it in OnEnable.
        /// </summary>
        private void Display(PAGE_STATUS status, MonoBehaviour page) {
            Status = status;
            foreach (MonoBehaviour other in new MonoBehaviour[] { Menu, Game, EndGame }) {
                if (other != page)
                    other.gameObject.SetActive(false);
            }
            page.gameObject.SetActive(true);
        }
    }
}
