/*
 * Drives the level-select screen and the moves into and out of levels. Input moves a cursor from
 * -1, an empty slot, to the last level, and each move raises OnChangeLevel. EnterLevel and Back
 * swap the UI and pass a completion callback to OnEnterLevel or OnBack. EnterLeveling blocks input
 * until that callback runs, and InLevel records which side is active.
 */
using System;
using System.Collections.Generic;
using Bubble;
using DG.Tweening;
using Bubble.Ui;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using White.Core.Input;

namespace Bubble.Level
{
    public class SelectLevel:MonoBehaviour
    {
        [SerializeField] private List<Level>levels;
        [SerializeField] private List<RectTransform>outGameUis;
        [SerializeField] private List<Graphic>inGameUis;
        [SerializeField] private List<StarUi> starUis;
        public event Action<int>OnWarn;
        /// <summary>
        /// Level index, its status and the step direction: -1 for left, 1 for right, 0 for a
        /// refresh.
        /// </summary>
        public event Action<(int,LevelStatus,int)> OnChangeLevel;
        /// <summary>
        /// Level width plus a callback that finishes entering; until it runs, EnterLeveling stays
        /// true and input is ignored.
        /// </summary>
        public event Action<(float,Action)>OnEnterLevel;
        public event Action<Action>OnBack;
        public event Action<Level>OnPassLevel;
        public Level CurrentLevel { get; private set; }
        public static SelectLevel Instance { get; private set; }
        public bool InLevel { get; private set; }
        public bool EnterLeveling { get; private set; }

        private readonly Dictionary<int,LevelStatus>_levelPassedDic = new();
        private int _currentLevelIndex = -1;

        private void Awake()
        {
            Instance = this;
            // Each index from -1 to levels.Count-1 gets an entry, so the status lookups find a
            // key. The empty slot -1 is then marked Passed.
            for (int i = -1; i < levels.Count; i++)
            {
                _levelPassedDic[i] = LevelStatus.Unlock;
            }

            _levelPassedDic[-1] = LevelStatus.Passed;
        }

        private void Start()
        {
            InputHandler.Instance.OnLeft += LastLevel;
            InputHandler.Instance.OnRight += NextLevel;
            InputHandler.Instance.OnSubmit += EnterLevel;
            InputHandler.Instance.OnBack += Back;
            InputHandler.Instance.OnRestart += ReStartLevel;
            OnChangeLevel?.Invoke( (_currentLevelIndex, _levelPassedDic[_currentLevelIndex],0) );
            inGameUis.ForEach(graphic =>
            {
                graphic.DOFade(0, 0);
            });
        }

        public void LastLevel()
        {
            if(EnterLeveling)return;
            if(InLevel)return;
            // At index 0 the check is -1 < -1, which is false, so the cursor can move to -1. Only
            // at -1 does it warn.
            if (_currentLevelIndex - 1 < -1)
            {
                OnWarn?.Invoke(-1);
                return;
            }

            _currentLevelIndex--;
            OnChangeLevel?.Invoke( (_currentLevelIndex,_levelPassedDic[_currentLevelIndex],-1) );
        }
        public void NextLevel()
        {
            if(EnterLeveling)return;
            if(InLevel)return;
            if (_currentLevelIndex + 1 > levels.Count - 1)
            {
                OnWarn?.Invoke(1);
                return;
            }

            _currentLevelIndex++;
            OnChangeLevel?.Invoke( (_currentLevelIndex,_levelPassedDic[_currentLevelIndex],1) );
        }

        public void EnterLevel()
        {
            if(InLevel)return;

            if (_currentLevelIndex < 0)
            {
                OnWarn?.Invoke(0);
                return;
            }

            if(EnterLeveling)return;
            EnterLeveling = true;

            for (var i = 0; i < starUis.Count; i++)
            {
                starUis[i].UnLight();
                // Shows only as many star slots as the level has stars, e.g. a level with 2 stars
                // shows the first two slots.
                starUis[i].gameObject.SetActive(i < levels[_currentLevelIndex].AllStarAmount);
            }

            inGameUis.ForEach(graphic =>
            {
                graphic.DOFade(1, 0.3f);
            });
            outGameUis.ForEach(rect =>
            {
                rect.DOScale(0, 0.3f).SetEase(Ease.InBack);
            });

            // The new level is read from insHandle.Result[0] only inside the enter callback below.
            var insHandle = InstantiateAsync(levels[_currentLevelIndex], transform.parent);

            OnEnterLevel?.Invoke((levels[_currentLevelIndex].Width,()=>
            {
                EnterLeveling = false;
                InLevel = true;
                CurrentLevel = insHandle.Result[0];
                CurrentLevel.OnGetStar += CurrentLevelOnGetStar;
                CurrentLevel.Enter();
                BubbleLocate.Instance.Fade(0f, 1f, 0.3f);
            }));
        }
        private void CurrentLevelOnGetStar(int index)
        {
            starUis[index].Light();
        }
        public void Back()
        {
            if(!InLevel)return;
            if(EnterLeveling)return;
            EnterLeveling = true;
            
            // Unsubscribes before quitting, so the old level no longer lights the star UI.
            CurrentLevel.OnGetStar -= CurrentLevelOnGetStar;
            CurrentLevel.Quit();
            BubbleLocate.Instance.Fade(1f, 0f, 0.3f);
            
            inGameUis.ForEach(graphic =>
            {
                graphic.DOFade(0, 0.3f);
            });
            outGameUis.ForEach(rect =>
            {
                rect.DOScale(1, 0.3f).SetEase(Ease.OutBack);
            });

            OnChangeLevel?.Invoke( (_currentLevelIndex,_levelPassedDic[_currentLevelIndex],0) );
            OnBack?.Invoke(() =>
            {
                EnterLeveling = false;
                InLevel = false;
                BubbleLocate.Instance.DestroyBubbles();
                // The level object stays in the scene until OnBack's callback runs.
                Destroy(CurrentLevel.gameObject);
            });
        }

        public void PassLevel(LevelStatus status)
        {
            if(!InLevel)return;
            // Records the result, then advances the cursor, clamped to the last level, e.g.
            // passing the last of 5 levels leaves the index at 4.
            _levelPassedDic[_currentLevelIndex] = status;
            _currentLevelIndex = Mathf.Min(_currentLevelIndex + 1, levels.Count - 1);
            Back();
            // CurrentLevel still refers to the passed level here, because Back does not clear it.
            OnPassLevel?.Invoke(CurrentLevel);
        }

        public void ReStartLevel()
        {
            if(!InLevel)return;
            if(EnterLeveling)return;
            // Time scale 1.3 speeds up the back-out, the re-entry and both 0.5 s waits. The last
            // callback restores normal speed.
            var t = DOTween.Sequence(transform);
            Time.timeScale = 1.3f;
            t.AppendCallback(Back);
            t.AppendInterval(0.5f);
            t.AppendCallback(EnterLevel);
            t.AppendInterval(0.5f);
            t.AppendCallback(()=>Time.timeScale=1f);
        }
    }
}
