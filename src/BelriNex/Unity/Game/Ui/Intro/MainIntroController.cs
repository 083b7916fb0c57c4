/*
 * Runs the intro cutscene as a sequence of four dialog stages that alternate with character
 * animation. SetAction stores the completion callback and builds the dialogs, so it must run
 * before ShowDialog reads them. Start sets the music mute to the current effects mute state and
 * shows the first dialog 1.5 seconds later. Each dialog pauses the characters, and a click or a
 * 30-second timeout in Update advances _current and resumes them. EndScene2Animation, reached from
 * the ship animation, restores music, silences the falling sound and calls the callback.
 */
using System;
using System.Collections;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Pve;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Intro
{
    public class MainIntroController : MonoBehaviour, IMainIntroController
    {
        /// <summary>
        /// Paused while a dialog is open and resumed at each new stage; it also receives the
        /// background colour lerp callback from SetAction.
        /// </summary>
        public CharactersController Characters;
        private Action _onComplete;
        /// <summary>
        /// Set when Share.PrimaryScenes is null; ShowDialog then returns early, so no dialog timer
        /// ever starts and Update never touches the missing scenes.
        /// </summary>
        private bool _noDialogs;
        /// <summary>
        /// Seconds before Update advances an open dialog by itself; ShowDialog starts the timer
        /// only when this is positive.
        /// </summary>
        private int _dialogLimit;
        /// <summary>
        /// Music mute state from before the intro, written back by RestoreMusic.
        /// </summary>
        private bool _musicMuted;
        /// <summary>
        /// Makes RestoreMusic act once, whichever of EndScene2Animation or OnDestroy reaches it
        /// first.
        /// </summary>
        private bool _musicRestored;
        /// <summary>
        /// Index of the current stage and dialog, 0 to 3; StartNextStage raises it.
        /// </summary>
        private int _current;
        /// <summary>
        /// Unscaled time at which the open dialog was shown; 0 means no timer is running.
        /// </summary>
        private float _dialogStartTime;
        private Dialog[] _dialogs;
        public GameObject FallingSoundObject;

        public void SetAction(Action onComplete, Action<float> startBackgroundColorLerp)
        {
            _onComplete = onComplete;
            Characters.StartBackgroundColorLerp = startBackgroundColorLerp;
            CreateDialogs();
        }

        public void Start()
        {
            SetDarkMusic();
            _noDialogs = Share.PrimaryScenes == null;
            _dialogLimit = 30;
            StartCoroutine(ShowFirstDialog());
        }

        private IEnumerator ShowFirstDialog()
        {
            PauseAnimation();
            yield return new WaitForSeconds(1.5f);
            ShowDialog();
        }

        private void OnDestroy()
        {
            RestoreMusic();
        }

        private void SetDarkMusic()
        {
            var ae = Share.AudioEngine;
            _musicMuted = ae.MusicMute;
            ae.MusicMute = ae.EffectsMute;
            _musicRestored = false;
            Share.SoundManager.PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.IntroScenePreset, true);
        }

        public void RestoreMusic()
        {
            if (!_musicRestored)
            {
                Share.SoundManager.StopMusic();
                Share.AudioEngine.MusicMute = _musicMuted;
                _musicRestored = true;
            }
        }

        public void EndScene2Animation()
        {
            RestoreMusic();
            StopFallingSound();
            if (_onComplete != null) _onComplete();

        }

        public void Update()
        {
            // With a timer running, 30 seconds past the dialog start and a stage before index 3,
            // either close a dialog at its last position and advance, or click it forward one
            // item. E.g. dialog 1 opened at 100 s: at 130 s it moves to its second item and the
            // timer restarts, so at 160 s it is at its last position and the stage advances.
            if (_dialogStartTime > 0.0f && Time.realtimeSinceStartup > _dialogStartTime + _dialogLimit && _current < 3)
            {
                var dl = Share.PrimaryScenes.QuestDialog;
                if (dl.IsLastPosition())
                {
                    // уже закрыт
                    Share.PrimaryScenes.QuestDialog.Active = false;
                    StartNextStage();
                    return;
                }
                _dialogStartTime = Time.realtimeSinceStartup;
                dl.OnClick();
            }
        }

        public void OnDialogClick()
        {
            // Clicks that arrive after the controller's object was deactivated are ignored.
            if (!gameObject.activeSelf) return;
            StartNextStage();
        }

        /// <summary>
        /// Clearing the timer first stops Update from firing again; the increment precedes
        /// unpausing, so a following ShowDialog picks the next dialog.
        /// </summary>
        private void StartNextStage()
        {
            // остановили таймер
            _dialogStartTime = 0.0f;
            // начали следующую сцену
            _current++;
            Characters.UnPause();
            Characters.gameObject.SetActive(true);
        }

        public void ShowDialog()
        {
            if (_noDialogs) return;

            if (_dialogLimit > 0)
            {
                _dialogStartTime = Time.realtimeSinceStartup;
            }
            PauseAnimation();
            // An index past the array is pulled back to the last dialog and logged rather than
            // throwing.
            var last = _dialogs.Length - 1;
            if (_current > last)
            {
                _current = last;
                Debug.LogErrorFormat("Somehow (_current dialog index > {0}) WTF?", last);
            }
            // The final flag is true only for index 3; the statistics key follows the index, e.g.
            // "intr_2" for the third dialog.
            Share.PrimaryScenes.QuestDialog.Show(_dialogs[_current], OnDialogClick, 0.5f, _current == last);
            StatisticUtils.Dialog(string.Format("intr_{0}", _current));
        }

        private void PauseAnimation()
        {
            Characters.Pause();
            // The camera is paused only from the second stage on.
            if (_current > 0)
            {
                Characters.PauseCamera();
            }
        }

        private void CreateDialogs()
        {
            // Four dialogs indexed by _current; index 1 holds two items, which is why the timeout
            // can click it once before it closes.
            _dialogs = new []
            {
                new Dialog
                {
                    Items = new System.Collections.Generic.List<DialogItem>()
                    {new DialogItem("none", "intro_none", string.Empty)}
                },
                new Dialog
                {
                    Items = new System.Collections.Generic.List<DialogItem>()
                    {new DialogItem("intro_robot1", "intro_robot1", string.Empty),
                        new DialogItem("intro_robot1", "intro_robot1_1", string.Empty)}
                },
                new Dialog
                {
                    Items = new System.Collections.Generic.List<DialogItem>()
                    {new DialogItem("intro_bender", "intro_bender", string.Empty)}
                },
                new Dialog
                {
                    Items = new System.Collections.Generic.List<DialogItem>()
                    {new DialogItem("intro_james", "intro_james", string.Empty)}
                }
            };

        }

        public void PlayFallingSound()
        {
	        // Both falling sound methods do nothing when no object is assigned.
	        if (FallingSoundObject != null)
		        FallingSoundObject.SetActive(true);
        }

        public void StopFallingSound()
        {
	        if (FallingSoundObject != null)
		        FallingSoundObject.SetActive(false);
        }
    }
}
