/*
 * Plays the star-award sequence on the battle screen. ShowStars queues the indices of stars that
 * should be shown but are not yet visible. Update starts one Animate coroutine at a time from that
 * queue. Each coroutine grows a star and its text at StarInitialPosition, then flies the star into
 * its slot and hides the slot. _canAnimateNext is the only gate between stars, and Reset restores
 * every slot, hides every star and reopens that gate.
 */
using System.Collections;
using System.Collections.Generic;
using BelriNex.Unity.Game.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public class BattleStars : MonoBehaviour
    {
        public GameObject[] StarSlots;
        public RectTransform StarInitialPosition;
        public Image[] Stars;
        public TextMeshProUGUI[] StarTexts;

        /// <summary>
        /// Starts false, so queued stars wait until Reset has run. Animate clears it on its first
        /// step and sets it again 0.4 seconds after the grow phase ends, so the next star can start
        /// while the previous one is still flying.
        /// </summary>
        private bool _canAnimateNext;

        private const float MaxScale = 12;
        private const float MinScale = 11;
        private const float DefaultScale = 1f;
        private const float MinAlpha = 0.1f;
        private const float MaxAlpha = 1f;

        private Color _color = new Color(1,1,1,1);
        private Vector3 _scale = new Vector3(DefaultScale, DefaultScale, DefaultScale);
        private readonly Queue<int> _starsAnimationQueue = new Queue<int>(3);

        public void Update()
        {
            // StartCoroutine runs Animate up to its first yield, which already clears
            // _canAnimateNext, so at most one star is dequeued per frame.
            if (_canAnimateNext && _starsAnimationQueue.Count > 0)
                StartCoroutine(Animate(_starsAnimationQueue.Dequeue()));
        }

        public void OnDisable()
        {
            StopAllCoroutines();
            Reset();
        }

        public void LoadStarsTextures()
        {
            for (var i = 0; i < Stars.Length; i++)
            {
                Share.ImageManager.LoadBattleStarSprite(Stars[i]);
            }
        }

        public void UnloadStarsTextures()
        {
            Share.ImageManager.UnloadSpritesFromImages(Stars);
        }

        public void Reset()
        {
            _starsAnimationQueue.Clear();
            _canAnimateNext = true;
            // Loops over StarSlots but also indexes Stars, so Stars must be at least as long as
            // StarSlots.
            for (var i = 0; i < StarSlots.Length; i++)
            {
                StarSlots[i].SetActive(true);
                Stars[i].gameObject.SetActive(false);
            }
        }

        public void ShowStars(int starsCount)
        {
            _starsAnimationQueue.Clear();
            for (var i = 0; i < StarSlots.Length; ++i)
            {
                // A star that is already active is not queued again, so ShowStars(3) after the
                // first two stars have started animates only the third.
                if (i < starsCount)
                {
                    if (!Stars[i].gameObject.activeSelf)
                        _starsAnimationQueue.Enqueue(i);
                }
                else
                {
                    StarSlots[i].SetActive(true);
                    Stars[i].gameObject.SetActive(false);
                }
            }
        }

        private IEnumerator Animate(int index)
        {
            AudioSoundExt.Play(AudioSounds.BattleStarAppeared);
            _canAnimateNext = false;

            var slot = StarSlots[index].transform;
            var image = Stars[index];
            var star = image.transform;
            var text = StarTexts[index];

            star.gameObject.SetActive(true);
            text.gameObject.SetActive(true);
            star.position = StarInitialPosition.position;

            // t advances by 4.5 per second of scaled time, so this grow phase lasts about 0.22
            // seconds. The loop exits once t passes 1, so the exact end values are set right after
            // it.
            for (var t = 0f; t <= 1; t += Time.deltaTime * 4.5f)
            {
                image.color = text.color = UpdateAlpha(Mathf.Lerp(MinAlpha, MaxAlpha, t));
                Stars[index].transform.localScale = UpdateScale(Mathf.Lerp(MinScale, MaxScale, t));
                yield return null;
            }
            image.color = text.color = UpdateAlpha(MaxAlpha);
            Stars[index].transform.localScale = UpdateScale(MaxScale);

            yield return new WaitForSeconds(0.4f);
            _canAnimateNext = true;

            // The fly phase advances at 2.5 per second, about 0.4 seconds. During it the text
            // fades out while the star shrinks from 12 to 1 and moves from the start point to its
            // slot.
            for (var t = 0f; t <= 1; t += Time.deltaTime * 2.5f)
            {
                text.color = UpdateAlpha(Mathf.Lerp(MaxAlpha, 0, t));
                Stars[index].transform.localScale = UpdateScale(Mathf.Lerp(MaxScale, DefaultScale, t));
                Stars[index].transform.position = Vector3.Lerp(StarInitialPosition.position, slot.position, t);
                yield return null;
            }

            text.gameObject.SetActive(false);
            slot.gameObject.SetActive(false);

            Stars[index].transform.localScale = UpdateScale(DefaultScale);
            Stars[index].transform.position = slot.position;
            AudioSoundExt.Play(AudioSounds.BattleStar);
        }
        
        /// <summary>
        /// Colour and scale are written into shared fields and returned by value. RGB stays white
        /// and only alpha or the uniform scale changes.
        /// </summary>
        public Color UpdateAlpha(float alpha)
        {
            _color.a = alpha;
            return _color;
        }

        public Vector3 UpdateScale(float scale)
        {
            _scale.Set(scale, scale, scale);
            return _scale;
        }
    }
}
