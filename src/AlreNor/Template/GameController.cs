/*
 * Controls the gameplay page. When it is enabled in the GAME state, it subscribes to the "death"
 * notification of the "game" pool, tied to this object's lifetime. It then runs the BeforeEnable,
 * DuringEnable and AfterEnable hooks on the main thread. A true death value runs the lose
 * sequence, which ends on the end-game page.
 */
using UnityEngine;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Tools.Extensions;
using RSG;

namespace AlreNor.Template {
    public class GameController : MonoBehaviour {

        protected PageManager pager;
        protected ListenerPool GamePool;

        public void Init(PageManager pager) {
            this.pager = pager;
        }

        void OnEnable() {
            if (pager == null) return;
            if (pager.Status != PAGE_STATUS.GAME) return;

            // Saving Game Pool
            GamePool = EventListenerCenter.GetPool("game");

            // Only a true value triggers Lose. TakeUntilDestroy ends the subscription when this
            // object is destroyed.
            GamePool.GetNotification<bool>("death").Subscribe(v => {
                if (!v) return;
                Lose();
            }).TakeUntilDestroy(this);

            // AfterEnable is called right after DuringEnable returns. The promise returned by
            // DuringEnable is not waited on.
            BeforeEnable().ThenInMainThread(res => {
                DuringEnable();
            }).ThenInMainThread(res => {
                AfterEnable();
            }).Done();
        }

        protected virtual IPromise<bool> BeforeEnable() {
            return Promise<bool>.Resolved(true);
        }

        protected virtual IPromise<bool> DuringEnable() {
            return Promise<bool>.Resolved(true);
        }

        protected virtual IPromise<bool> AfterEnable() {
            return Promise<bool>.Resolved(true);
        }

        // This function must be called to call the lose event
        public void StartLose() {
            // SetValueAndForceNotify notifies subscribers even when the value is already true, so
            // a second call reaches Lose again.
            GamePool.GetNotification<bool>("death").SetValueAndForceNotify(true);
        }

        private void Lose() {


            BeforeLose().ThenInMainThread(res => {

                // If BeforeLose resolves to false, the lose sequence stops and the page does not
                // change.
                if (res) {
                    // The end-game page is shown once AfterLose resolves, and its bool result is
                    // ignored.
                    AfterLose().Then(_ => pager.DisplayEndGame());
                }

            }).Done();

        }

        protected virtual IPromise<bool> BeforeLose() {
            return Promise<bool>.Resolved(true);
        }
        
        protected virtual IPromise<bool> AfterLose() {
            return Promise<bool>.Resolved(true);
        }
    }
}
