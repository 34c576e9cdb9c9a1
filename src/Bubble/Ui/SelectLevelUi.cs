/*
 * Reacts to SelectLevel through four events it subscribes to in Awake: it writes the level number
 * and status, shakes the camera on a warning, and on entering or backing out has the camera track
 * or release a square bound the size of the level, calling the done callback after duration
 * seconds.
 */
using System;
using Bubble.Level;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using White.Core.Input;

namespace Bubble.Ui
{
    /// <summary>
    /// 选关界面：显示关卡信息，警告时震动镜头，进出关卡时调整镜头
    /// </summary>
    public class SelectLevelUi : MonoBehaviour
    {
        [SerializeField] private SelectLevel selectLevel;
        [SerializeField] private Text levelText;
        [SerializeField] private float shakeDistance = 0.3f;
        [SerializeField] private float duration = 0.3f;
        private Func<Bounds> _levelBound;

        private void Awake()
        {
            selectLevel.OnChangeLevel += ChangeLevel;
            selectLevel.OnWarn += Warn;
            selectLevel.OnEnterLevel += EnterLevel;
            selectLevel.OnBack += Back;
        }

        private void ChangeLevel((int, LevelStatus, int) level)
        {
            var (index, status, _) = level;
            // Index 0 with status Success shows "1 Success"; a negative index clears the text.
            levelText.text = index < 0 ? "" : $"{index + 1} {status}";
        }

        // -1 左, 1 右, 0 不能进入
        private void Warn(int dir)
        {
            // With the default 0.3, dir -1 shakes 0.3 to the left, 1 to the right, and 0 shakes
            // 0.3 down.
            MainCam.Instance.Shake(dir == 0 ? Vector2.down * shakeDistance : Vector2.right * (dir * shakeDistance));
        }

        private void EnterLevel((float, Action) enter)
        {
            var (width, done) = enter;
            var bounds = new Bounds(Vector3.zero, Vector3.one * width);
            // The delegate is kept so Back passes the same one it gave when entering; Back before
            // any Enter passes null.
            _levelBound = () => bounds;
            MainCam.Instance.TrackBound(_levelBound, true);
            // DelayedCall runs in unscaled time by default, so done still comes while the time
            // scale is zero.
            DOVirtual.DelayedCall(duration, () => done());
        }

        private void Back(Action done)
        {
            MainCam.Instance.TrackBound(_levelBound, false);
            DOVirtual.DelayedCall(duration, () => done());
        }
    }
}
