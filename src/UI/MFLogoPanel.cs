/*
 * Runs the boot splash: shows the phone logo, reports first-init time and checks the expansion
 * files, then fades the logo out and a loading group in. It loads the Main scene additively at low
 * background priority and polls until loading is done and a ready game manager exists. It then
 * fades the background and loading group, turns off the splash camera when that fade ends, and
 * later unloads its own MFLogo scene. Start drives the whole sequence as one coroutine, and
 * VerifyObb relies on Start having set _analyticsManager first.
 */
using System.Collections;
using DG.Tweening;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class MFLogoPanel : MonoBehaviour
    {
        [SerializeField]
        private Image _logo = null;

        [SerializeField]
        private Image _logoIpad = null;

        [SerializeField]
        private Image _background = null;

        [SerializeField]
        private CanvasGroup _loadingCanvasGroup = null;

        [SerializeField]
        private Camera _mfCamera = null;

        private AnalyticsManager _analyticsManager;
        private Image _currentLogo;

        [UsedImplicitly]
        private IEnumerator Start()
        {
            _currentLogo = null;

            _logo.gameObject.SetActive(false);
            _logoIpad.gameObject.SetActive(false);
            _currentLogo = _logo;
            _logo.gameObject.SetActive(true);

            _analyticsManager = this.GetAnalyticsManager();
            _analyticsManager.ReportFirstInitTime();
            VerifyObb();

            yield return new WaitForSeconds(1f);

            _currentLogo.DOFade(0, 0.5f);

            yield return new WaitForSeconds(0.5f);

            _loadingCanvasGroup.DOFade(1, 0.5f);

            yield return new WaitForSeconds(0.6f);

            // The previous priority is kept and restored after loading; Low makes Unity spend less
            // time per frame on background loading.
            var priority = Application.backgroundLoadingPriority;
            Application.backgroundLoadingPriority = ThreadPriority.Low;

            var asyncOp = SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);

            var wait = new WaitForSeconds(0.05f);

            // Loops until the load completes (progress above 0.99), a game manager can be found
            // and it reports IsReady. The null check comes first so IsReady is never read on a
            // missing manager.
            while (asyncOp.progress <= 0.99f || this.GetGameManager() == null || !this.GetGameManager().IsReady)
            {
                yield return wait;
            }

            Application.backgroundLoadingPriority = priority;

            _background.DOFade(0f, 0.25f);

            // Players who have completed the tutorial get an extra second before the loading group
            // fades; others skip this wait.
            if (this.GetGameManager().UserStats.HasCompletedTutorial)
            {
                yield return new WaitForSeconds(1.0f);
            }

            _loadingCanvasGroup.DOFade(0, 0.5f).OnComplete(() =>
            {
                _mfCamera.enabled = false;
            });
            yield return new WaitForSeconds(30);

            SceneManager.UnloadSceneAsync("MFLogo");
        }

        private void VerifyObb()
        {
            var expPath = GooglePlayDownloader.GetExpansionFilePath();
            // With no expansion path, the message is shown, the failure is reported and no
            // download is tried.
            if (expPath == null)
            {
                GUI.Label(new Rect(10, 10, Screen.width - 10, 20),
                    "External storage is not available. Please reinstall the game.");
                _analyticsManager.ReportObbDownload("NullExpPath");
                return;
            }

            var mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            var patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);

            // A download is fetched only when the main or patch path is missing; when both exist
            // nothing is reported.
            if (mainPath == null || patchPath == null)
            {
                try
                {
                    GooglePlayDownloader.FetchOBB();
                    _analyticsManager.ReportObbDownload("Success");
                }
                catch (System.Exception e)
                {
                    GUI.Label(new Rect(10, 10, Screen.width - 10, 20),
                        @"Error downloading files. Please reinstall the game.");
                    // The exception message is the reported reason, and rethrowing it stops Start
                    // before its first wait.
                    _analyticsManager.ReportObbDownload(e.Message);
                    throw e;
                }
            }
        }
    }
}
