/*
 * Controls the menu page. When it is enabled in the MENU state, it runs BeforeEnable, then resets
 * the play guard and calls AfterEnable. Play ignores repeated clicks until BeforePlay resolves,
 * and then shows the game page.
 */
using UnityEngine;
using AlreNor.Tools.Extensions;
using RSG;

namespace AlreNor.Template {
    public class MenuController : MonoBehaviour {

        protected PageManager pager;
        private bool alreadyClickPlay;

        public void Init(PageManager pager) {
            this.pager = pager;
        }

        void OnEnable() {
            if (pager == null) return;
            if (pager.Status != PAGE_STATUS.MENU) return;

            // The guard is reset only after BeforeEnable resolves on the main thread, so Play
            // stays blocked until then if it was left set.
            BeforeEnable().ThenInMainThread(v => {
                alreadyClickPlay = false;
                AfterEnable();
            });

        }
        
        protected virtual IPromise<bool> BeforeEnable()
        {
            return Promise<bool>.Resolved(true);
        }
        
        protected void AfterEnable()
        {

        } 

        protected virtual IPromise<bool> BeforePlay()
        {
            return Promise<bool>.Resolved(true);
        } 

        public void Play() {

            // Play does nothing outside the MENU state or while an earlier Play is still waiting
            // on BeforePlay.
            if (pager.Status != PAGE_STATUS.MENU || alreadyClickPlay) return;
            alreadyClickPlay = true;                     

            BeforePlay().ThenInMainThread(v => {
                // If BeforePlay rejects, this never runs, so the guard stays set until the next
                // OnEnable resets it.
                alreadyClickPlay = false; 
                pager.DisplayGame();
            });

        }

    }
}
